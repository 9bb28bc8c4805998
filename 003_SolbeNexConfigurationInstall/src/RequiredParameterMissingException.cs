/*
 * Exception that carries the name of the required parameter that was not supplied, with a
 * localized default message. The name survives serialization.
 */
using SolbeNex.Configuration.Install.Properties;
using System;
using System.Runtime.Serialization;

namespace SolbeNex.Configuration.Install {
    [Serializable]
    public sealed class RequiredParameterMissingException : Exception {
        private readonly String _ParameterName;

        #region Constructors
        public RequiredParameterMissingException() {
        }

        /// <summary>
        /// Builds the message from the resource format string, with parameterName filling its
        /// placeholder.
        /// </summary>
        public RequiredParameterMissingException(String parameterName) : this(parameterName, Resources.RequiredParameterMissingException_DefaultTextFormat(parameterName)) { }

        public RequiredParameterMissingException(String parameterName, String message)
            : base(message) {
            _ParameterName = parameterName;
        }

        public RequiredParameterMissingException(String parameterName, String message, Exception innerException)
            : base(message, innerException) {
            _ParameterName = parameterName;
        }

        private RequiredParameterMissingException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            // The key must match the one written in GetObjectData, or deserialization fails to
            // find the name.
            _ParameterName = info.GetString("ParameterName");
        }
        #endregion

        public String ParameterName {
            get { return _ParameterName; }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);

            info.AddValue("ParameterName", _ParameterName);
        }
    }
}
