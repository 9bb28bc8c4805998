// Replacement for the InfiniTec library: the helpers of the root InfiniTec namespace.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace InfiniTec
{
    /// <summary>
    /// CRC-64 with the ECMA-182 polynomial, reflected, as XZ computes it; text is taken as UTF-8.
    /// </summary>
    public static class Crc64
    {
        private static readonly ulong[] _Table = Enumerable.Range(0, 256).Select(i =>
        {
            var crc = (ulong)i;
            for (var bit = 0; bit < 8; bit++)
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xC96C5795D7870F42UL : crc >> 1;
            return crc;
        }).ToArray();

        public static long Compute(string value) => Compute(Encoding.UTF8.GetBytes(value ?? string.Empty));

        public static long Compute(byte[] data)
        {
            var crc = ulong.MaxValue;
            foreach (var b in data)
                crc = _Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return unchecked((long)~crc);
        }
    }

    public static class ExceptionExtension
    {
        /// <summary>
        /// The type, message and stack trace of the exception and of each inner exception.
        /// </summary>
        public static string FormatException(this Exception exception)
        {
            var builder = new StringBuilder();
            exception.FormatException(builder);
            return builder.ToString();
        }

        public static void FormatException(this Exception exception, StringBuilder builder)
        {
            for (var e = exception; e != null; e = e.InnerException)
            {
                if (e != exception) builder.AppendLine("---> Inner exception:");
                builder.AppendFormat("{0}: {1}", e.GetType().FullName, e.Message).AppendLine();
                if (e.StackTrace != null) builder.AppendLine(e.StackTrace);
            }
        }

        /// <summary>
        /// The messages of the exception and its inner exceptions, joined.
        /// </summary>
        public static string FormatMessage(this Exception exception)
        {
            var inner = exception is AggregateException aggregate ? aggregate.Flatten().InnerExceptions.AsEnumerable() : new[] { exception.InnerException };
            return string.Join(" ---> ", new[] { exception.Message }.Concat(inner.Where(e => e != null).Select(e => e.FormatMessage())));
        }
    }

    public static class EventHandlerExtension
    {
        /// <summary>
        /// Calls the handlers, if there are any.
        /// </summary>
        public static void Raise(this EventHandler handler, object sender) => handler?.Invoke(sender, EventArgs.Empty);

        public static void Raise(this EventHandler handler, object sender, EventArgs e) => handler?.Invoke(sender, e);

        public static void Raise<T>(this EventHandler<T> handler, object sender, T e) => handler?.Invoke(sender, e);
    }

    /// <summary>
    /// The Windows error codes that a CryptographicException carries as its HResult.
    /// </summary>
    public enum CryptographicError
    {
        Unknown = 0,
        /// <summary>ERROR_INVALID_PASSWORD: the password of a protected container is wrong.</summary>
        AuthenticationFailed = unchecked((int)0x80070056)
    }

    public static class CryptographicExceptionExtension
    {
        public static CryptographicError GetCryptographicError(this CryptographicException exception) => (CryptographicError)exception.HResult;
    }
}

namespace InfiniTec.Security.Cryptography
{
    public static class CryptoErrorCode
    {
        /// <summary>
        /// Decrypting a protected container failed because its password is wrong.
        /// </summary>
        public const CryptographicError DecryptFailed = CryptographicError.AuthenticationFailed;
    }
}

// Namespaces that the parts import and take nothing from: each needs a type to exist in the assembly.
namespace InfiniTec.ServiceModel.Server
{
    internal static class NamespaceMarker { }
}

namespace InfiniTec.Web.Routing
{
    internal static class NamespaceMarker { }
}

namespace InfiniTec.Native
{
    internal static class NamespaceMarker { }
}
