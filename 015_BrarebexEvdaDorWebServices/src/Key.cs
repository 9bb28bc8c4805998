using System;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Represents a key in the Configuration database.
    /// </summary>
    [Serializable]
    public class Key
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Key"/> class.
        /// </summary>
        public Key()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Key"/> class.
        /// </summary>
        /// <param name="name"> Name of the key. </param>
        /// <param name="value"> Value of the key. </param>
        public Key(string name, string value)
        {
            // Both values are stored as given; null name or value is not rejected.
            Name = name;
            Value = value;
        }
        #region Public properties


        /// <summary>
        /// Gets or sets the name of the key.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value of the key.
        /// </summary>
        public string Value { get; set; }

        #endregion
    }
}
