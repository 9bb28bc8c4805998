using System;

namespace Brarebex.EvdaDor.UserManagement
{
    /// <inheritdoc cref="ICustomField" />
    [Serializable]
    public class CustomField : ICustomField
    {
        /// <inheritdoc cref="ICustomField.Id" />
        public int Id { get; }

        /// <inheritdoc cref="ICustomField.Value" />
        public string Value { get; }

        /// <summary>
        /// Initializes a new instance of the  <see cref="CustomField"/> class.
        /// </summary>
        /// <param name="id">The id of the custom field.</param>
        /// <param name="value">The value of the custom field.</param>
        public CustomField(int id, string value)
        {
            // The value is stored exactly as passed; neither null nor an empty string is rejected
            // here.
            Id = id;
            Value = value;
        }
    }
}
