using System;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor
{
    /// <summary>
    /// A serializable description of an exception, so that an error can be passed to a remote caller or stored.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ExceptionDescription
    {
        public ExceptionDescription()
        {
        }

        public ExceptionDescription(Exception exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            Message = exception.Message;
            ExceptionType = exception.GetType().FullName;
            StackTrace = exception.StackTrace;

            if (exception.InnerException != null)
            {
                InnerException = new ExceptionDescription(exception.InnerException);
            }
        }

        /// <summary>
        /// Gets or sets the message of the exception.
        /// </summary>
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the full name of the type of the exception.
        /// </summary>
        [DataMember]
        public string ExceptionType { get; set; }

        [DataMember]
        public string StackTrace { get; set; }

        /// <summary>
        /// Gets or sets the description of the exception that caused this one, if any.
        /// </summary>
        [DataMember]
        public ExceptionDescription InnerException { get; set; }

        public override string ToString()
        {
            return InnerException == null
                       ? $"{ExceptionType}: {Message}"
                       : $"{ExceptionType}: {Message} ---> {InnerException}";
        }
    }
}
