/*
 * CryptographicException subtype with only a message, so callers can catch this case apart from
 * other cryptographic errors.
 */
using System.Security.Cryptography;

namespace Brarebex.EvdaDor.Cryptography
{
    public class AuthenticationTagMismatchException : CryptographicException
    {
        public AuthenticationTagMismatchException(string message) : base(message)
        {
        }
    }
}
