// Stand-in for the OpenKeys key directory (see README): the certificates it holds, by mail address.
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace OpenKeys
{
    public sealed class CertificateDirectory
    {
        private readonly object _Lock = new object();
        private readonly List<X509Certificate2> _Certificates = new List<X509Certificate2>();

        public void Add(X509Certificate2 certificate)
        {
            lock (_Lock)
                _Certificates.Add(certificate);
        }

        /// <summary>The certificates issued for the address (compared without case).</summary>
        public IReadOnlyList<X509Certificate2> Find(string address)
        {
            lock (_Lock)
                return _Certificates.Where(c => GetMailAddresses(c).Contains(address, StringComparer.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// Adds a certificate; false if the directory holds it already. With <paramref name="overwrite"/> the other
        /// certificates of its addresses are removed first.
        /// </summary>
        public bool Publish(X509Certificate2 certificate, bool overwrite)
        {
            var addresses = GetMailAddresses(certificate);
            lock (_Lock)
            {
                if (_Certificates.Any(c => c.Thumbprint == certificate.Thumbprint))
                    return false;
                if (overwrite)
                    _Certificates.RemoveAll(c => GetMailAddresses(c).Intersect(addresses, StringComparer.OrdinalIgnoreCase).Any());
                _Certificates.Add(certificate);
                return true;
            }
        }

        /// <summary>The rfc822Name entries of the subject alternative name and the E attributes of the subject.</summary>
        public static IReadOnlyList<string> GetMailAddresses(X509Certificate2 certificate)
        {
            var result = new List<string>();
            X509Extension san = certificate.Extensions["2.5.29.17"];
            if (san != null)
            {
                AsnReader names = new AsnReader(san.RawData, AsnEncodingRules.DER).ReadSequence();
                var rfc822Name = new Asn1Tag(TagClass.ContextSpecific, 1);
                while (names.HasData)
                {
                    if (names.PeekTag().HasSameClassAndValue(rfc822Name))
                        result.Add(names.ReadCharacterString(UniversalTagNumber.IA5String, rfc822Name));
                    else
                        names.ReadEncodedValue();
                }
            }

            foreach (string line in certificate.SubjectName.Decode(X500DistinguishedNameFlags.UseNewLines | X500DistinguishedNameFlags.DoNotUseQuotes)
                                               .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (line.StartsWith("E=", StringComparison.OrdinalIgnoreCase))
                    result.Add(line.Substring(2).Trim());
            }

            return result.Where(a => a.Contains('@')).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
