using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Brarebex.Net;
using Brarebex.EvdaDor.RazorModels;
using Brarebex.EvdaDor.Security;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// Represents an information object that can be transported as password reset token in e-mail messages.
    /// </summary>
    public class RegistrationInfo
    {
        private const int HashLength = 20;

        private const byte RegistrationInfoVersion = 4;

        /// <summary>
        /// Gets the e-mail address for which the object applies.
        /// </summary>
        public EmailAddress MailAddress { get; }

        public InvitationType InvitationType { get; }

        public DateTime? Expires { get; }

        /// <summary>
        /// Encodes the object to a string representation.
        /// </summary>
        /// <param name="secureDataService">The data service to use.</param>
        /// <returns>The encoded object.</returns>
        public string Export(ISecureDataService secureDataService)
        {
            byte[] iv;
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                iv = new byte[8];
                rng.GetBytes(iv);
            }

            var hmac = secureDataService.GetHMAC(iv);

            var valueBytes = Encoding.UTF8.GetBytes(MailAddress.Address + InvitationType + Expires?.Ticks);
            var hashBytes = hmac.ComputeHash(valueBytes);

            byte[] result;
            using (var outputStream = new MemoryStream())
            {
                var outputWriter = new BinaryWriter(outputStream);

                outputWriter.WriteVersion(RegistrationInfoVersion);
                outputWriter.Write(iv);
                outputWriter.Write(hashBytes);
                outputWriter.Write(MailAddress.Address);
                outputWriter.Write((byte)InvitationType);
                outputWriter.WriteOptional(Expires, (w, d) => w.Write(d.Ticks));

                outputWriter.Flush();
                result = outputStream.ToArray();
            }

            return HttpServerUtility.UrlTokenEncode(result);
        }

        /// <summary>
        /// Attempts to decode the specified string token to an object.
        /// Throws an exception when the value does not have a valid format.
        /// </summary>
        /// <param name="value">The value to decode.</param>
        /// <param name="secureDataService">The data service to use.</param>
        /// <returns>True when the object has always been able to decode the value, otherwise false.</returns>
        public static bool TryParse(string value, ISecureDataService secureDataService, out RegistrationInfo info)
        {
            if (value.IsNullOrEmpty()) throw new ArgumentNullException(nameof(value));

            var reader = new BinaryReader(new MemoryStream(HttpServerUtility.UrlTokenDecode(value)));
            var version = reader.EnsureVersion(RegistrationInfoVersion);

            var iv = reader.ReadBytes(8);
            var hash = reader.ReadBytes(HashLength);
            var mailAddressString = reader.ReadString();
            var userType = version > 1 ? (InvitationType)reader.ReadByte() : InvitationType.EmailnvitationToRegisterOrLogin;

            DateTime? expires = version > 2 ? reader.ReadOptional<DateTime?>(r => new DateTime(r.ReadInt64()), null) : default(DateTime?);

            var hmac = secureDataService.GetHMAC(iv);
            var valueBytes = Encoding.UTF8.GetBytes(version > 3 ? mailAddressString + userType + expires?.Ticks : mailAddressString);

            if (!hmac.ComputeHash(valueBytes, 0, valueBytes.Length).SequenceEqual(hash) || !EmailAddress.TryParse(mailAddressString, out var mailAddress, false))
            {
                info = null;
                return false;
            }

            info = new RegistrationInfo(mailAddress, userType, expires);
            return true;
        }

        public RegistrationInfo(EmailAddress mailAddress, InvitationType invitationType, DateTime? expires)
        {
            MailAddress = mailAddress;
            InvitationType = invitationType;
            Expires = expires;
        }
    }
}
