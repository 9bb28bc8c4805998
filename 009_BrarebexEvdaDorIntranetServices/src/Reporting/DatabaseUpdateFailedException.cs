using System;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.IntranetServices.Reporting
{
    /// <summary>
    /// Represents an exception thrown when the database update fails.
    /// </summary>
    [Serializable]
    public sealed class DatabaseUpdateFailedException : Exception
    {
        /// <summary>
        /// Kept in a private field and written in GetObjectData, so the SQL log survives
        /// serialization across boundaries.
        /// </summary>
        private readonly string _SqlLog;

        /// <summary>
        /// Generates a new Instance of the <see cref="DatabaseUpdateFailedException"/>.
        /// </summary>
        /// <param name="sqlLog">The log showing the sql that results in the exception.</param>
        /// <param name="innerException">The exception the DatabaseUpdateFailedException wraps.</param>
        public DatabaseUpdateFailedException(string sqlLog, Exception innerException) : base(GetExceptionMessage(innerException), innerException)
        {
            _SqlLog = sqlLog;
        }

        /// <summary>
        /// Serialization constructor; reads the key that GetObjectData writes, and the two key
        /// names must match.
        /// </summary>
        DatabaseUpdateFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _SqlLog = info.GetString(@"SqlLog");
        }

        /// <summary>
        /// Gets the SQL log showing the re-creation of the database, up to the point that fails.
        /// </summary>
        public string SqlLog
        {
            get
            {
                return _SqlLog;
            }
        }

        /// <summary>
        /// When overidden in a derived class sets the <see cref="SerializationInfo" /> with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or destination.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue(@"SqlLog", _SqlLog);
        }

        private static string GetExceptionMessage(Exception innerException)
        {
            if (innerException == null)
            {
                throw new ArgumentNullException(nameof(innerException));
            }

            return innerException.Message;
        }
    }
}
