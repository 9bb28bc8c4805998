using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.TextMessaging
{
	/// <summary>
	/// The exception that is thrown when a notification profile cannot be found.
	/// </summary>
	[Serializable]
	public sealed class NotificationProfileNotFoundException : Exception
	{
		private readonly string _Profilename;

		/// <summary>
		/// Gets the name of the profile that does not exist.
		/// </summary>
		/// <value>The name of the profile.</value>
		public string Profilename => _Profilename;

		/// <summary>
		/// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with information about the exception.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
		/// <exception cref="T:System.ArgumentNullException">The <paramref name="info" /> parameter is a null reference (Nothing in Visual Basic).</exception>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Profilename", _Profilename);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NotificationProfileNotFoundException"/> class.
		/// </summary>
		public NotificationProfileNotFoundException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NotificationProfileNotFoundException"/> class.
		/// </summary>
		/// <param name="profilename">The profilename.</param>
		public NotificationProfileNotFoundException(string profilename) : this(profilename, $"The notification profile '{profilename}' was not found.")
		{
			if (string.IsNullOrEmpty(profilename))
			{
				throw new ArgumentNullException(nameof(profilename));
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NotificationProfileNotFoundException"/> class.
		/// </summary>
		/// <param name="profilename">The profilename.</param>
		/// <param name="message">The message.</param>
		public NotificationProfileNotFoundException(string profilename, string message) : base(message)
		{
			// The two-argument constructors accept any name, null and empty included.
			_Profilename = profilename;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NotificationProfileNotFoundException"/> class.
		/// </summary>
		/// <param name="profilename">The profilename.</param>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public NotificationProfileNotFoundException(string profilename, string message, Exception innerException) : base(message, innerException)
		{
			_Profilename = profilename;
		}

		private NotificationProfileNotFoundException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			_Profilename = info.GetString("Profilename");
		}
	}
}
