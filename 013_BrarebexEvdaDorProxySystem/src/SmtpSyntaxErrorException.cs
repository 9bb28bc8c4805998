using System;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// Signals that a received command was untyped and could not be recognized.
	/// </summary>
	[Serializable]
	public sealed class SmtpSyntaxErrorException : SmtpParserException
	{
		private readonly string _Parameters;

		/// <summary>
		/// Gets the parameters of the command that caused the error.
		/// </summary>
		public string Parameters
		{
			get { return _Parameters; }
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The key "Parameters" must match the one read in the serialization constructor.
			info.AddValue("Parameters", _Parameters);
		}

		public SmtpSyntaxErrorException()
		{
		}

		public SmtpSyntaxErrorException(string parameters, string message) : base(message)
		{
			_Parameters = parameters;
		}

		public SmtpSyntaxErrorException(string parameters, string message, Exception innerException)
			: base(message, innerException)
		{
			_Parameters = parameters;
		}

		private SmtpSyntaxErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			_Parameters = info.GetString("Parameters");
		}

		/// <summary>
		/// A syntax error is always answered with the shared 500 "command unrecognized" reply.
		/// </summary>
		internal override SmtpReply SmtpReply
		{
			get { return SmtpReply.SyntaxError; }
		}
	}
}
