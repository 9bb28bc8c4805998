using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using JetBrains.Annotations;

using Brarebex.Asn1;
using Brarebex.Net;

namespace Brarebex.EvdaDor.Security.X509Certificates
{
	/// <summary>
	/// Extensions of <see cref="X509Certificate2"/> for mail certificates.
	/// </summary>
	public static class X509Certificate2Extension
	{
		private const string SubjectAlternativeNameOid = "2.5.29.17";

		/// <summary>
		/// The context tag of an rfc822Name in a GeneralNames sequence (RFC 5280, 4.2.1.6).
		/// </summary>
		private const byte Rfc822NameTag = 0x81;

		/// <summary>
		/// Returns the mail addresses a certificate is issued for: the rfc822Name entries of its
		/// subject alternative name, then the E attribute of its subject. Each address appears once;
		/// values that are no valid address are skipped.
		/// </summary>
		[NotNull]
		public static IReadOnlyCollection<EmailAddress> GetAssociatedEmailAddresses([NotNull] this X509Certificate2 certificate)
		{
			if (certificate == null)
			{
				throw new ArgumentNullException(nameof(certificate));
			}

			var result = new List<EmailAddress>();
			foreach (string candidate in GetSubjectAlternativeMailNames(certificate).Concat(GetSubjectMailNames(certificate)))
			{
				if (EmailAddress.TryParse(candidate, out EmailAddress address) && address.LocalPart.Length != 0 && !result.Contains(address))
				{
					result.Add(address);
				}
			}

			return result;
		}

		private static IEnumerable<string> GetSubjectAlternativeMailNames(X509Certificate2 certificate)
		{
			X509Extension extension = certificate.Extensions.Cast<X509Extension>().FirstOrDefault(e => e.Oid?.Value == SubjectAlternativeNameOid);
			if (extension == null)
			{
				return Enumerable.Empty<string>();
			}

			var names = new List<string>();
			try
			{
				using (var reader = new BinaryReader(new MemoryStream(extension.RawData, false)))
				using (var generalNames = DerReader.ReadSequence(reader))
				{
					while (generalNames.BaseStream.Position < generalNames.BaseStream.Length)
					{
						byte tag = DerReader.PeekTag(generalNames);
						byte[] contents = DerReader.ReadElement(generalNames, tag);
						if (tag == Rfc822NameTag)
						{
							names.Add(Encoding.ASCII.GetString(contents));
						}
					}
				}
			}
			catch (InvalidDataException)
			{
				// An extension that cannot be read contributes the names read up to the damage.
			}

			return names;
		}

		private static IEnumerable<string> GetSubjectMailNames(X509Certificate2 certificate)
		{
			string decoded = certificate.SubjectName.Decode(X500DistinguishedNameFlags.UseNewLines | X500DistinguishedNameFlags.DoNotUseQuotes);
			return decoded.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(line => line.Trim())
				.Where(line => line.StartsWith("E=", StringComparison.OrdinalIgnoreCase))
				.Select(line => line.Substring(2).Trim());
		}
	}
}
