using System;
using System.Security.Cryptography.X509Certificates;

using Brarebex.Common;
using Brarebex.Common.Validation;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Describes in which situations an email should be delivered through a certain delivery method.
    /// </summary>
    /// <remarks>
    /// See the notes of the <see cref="DeMailSendConnector" /> class for DE-Mail specific planning
    /// delivery parameters.
    /// </remarks>
    [Serializable]
    public sealed class ConnectorNamespace
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectorNamespace" /> class.
        /// </summary>
        /// <param name="senderDomainPattern">The sender domain pattern.</param>
        /// <param name="destinationDomainPattern">The destination domain pattern.</param>
        public ConnectorNamespace(string senderDomainPattern, string destinationDomainPattern)
        {
            SenderDomainPattern = senderDomainPattern;
            DestinationDomainPattern = destinationDomainPattern;
        }

        /// <summary>
        /// Gets or sets the sender domain pattern.
        /// </summary>
        public string SenderDomainPattern { get; set; }

        /// <summary>
        /// Gets or sets the email domain pattern.
        /// </summary>
        public string DestinationDomainPattern { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectorNamespace" /> class.
        /// </summary>
        public ConnectorNamespace()
        {
        }

        /// <summary>
        /// Converts <paramref name="input"/> to a <see cref="ConnectorNamespace" /> object.
        /// </summary>
        /// <param name="input">A string representation of a <see cref="ConnectorNamespace" />.</param>
        /// <returns>
        /// The <see cref="ConnectorNamespace" /> ("Sender:Destination") represented by <paramref name="input" />.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="input"/> is null or an empty string.</exception>
        /// <exception cref="ArgumentException"><paramref name="input"/> does not represent a valid namespace.</exception>
        public static ConnectorNamespace Parse(string input)
        {
            // A null or empty input is reported as ArgumentNullException, not ArgumentException.
            if(input.IsNullOrEmpty()) { throw new ArgumentNullException("input"); }

            // Empty pieces are dropped, so ":b.com" or "a.com:" yields one part and is rejected,
            // while "a.com::b.com" yields two parts and is accepted.
            string[] split = input.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

            // Exactly one sender and one destination part are required; "a:b:c" fails because it
            // has three.
            if(split.Length != 2) { throw new ArgumentException("The input must be in the form of Sender:Destination."); }

            return new ConnectorNamespace
                   {
                       SenderDomainPattern = split[0],
                       DestinationDomainPattern = split[1]
                   };
        }

        /// <summary>
        /// Returns a string representing the object.
        /// </summary>
        /// <returns>A string representing the object.</returns>
        public override string ToString()
        {
            // Inverse of Parse for patterns without a colon, e.g. "*.example.com:*" round-trips
            // unchanged.
            return SenderDomainPattern + ":" + DestinationDomainPattern;
        }
    }
}
