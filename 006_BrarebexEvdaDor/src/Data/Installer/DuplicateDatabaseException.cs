/*
 * A sealed, serializable exception type that carries an optional message and inner exception, with
 * the usual constructor set.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Brarebex.EvdaDor.Data.Installer
{
	[Serializable]
	public sealed class DuplicateDatabaseException : Exception
	{
		public DuplicateDatabaseException() { }

		public DuplicateDatabaseException(string message) : base(message) { }

		public DuplicateDatabaseException(string message, Exception innerException) : base(message, innerException) { }

		/// <summary>
		/// Runtime serialization calls this to rebuild the exception from stored SerializationInfo;
		/// it can be private because no subclass can exist.
		/// </summary>
		private DuplicateDatabaseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
