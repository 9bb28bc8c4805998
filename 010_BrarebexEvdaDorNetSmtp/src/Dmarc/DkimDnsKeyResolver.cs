/*
 * Looks up a DKIM public key in DNS by reading the TXT records at selector._domainkey.domain and
 * returning the first record that parses into a usable key. ResolveAsync does the query and passes
 * each TXT string to ParsePublicKeyFromDnsRecord, which checks the record's tags and builds an RSA
 * or Ed25519 key. ConvertToHashAlgorithms turns the h tag into flags, and GetPublicKey decodes the
 * RSA key material. No state is shared between calls, so the single Default instance is enough.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;
using JetBrains.Annotations;
using Brarebex;
using Brarebex.Asn1.Primitives;
using Brarebex.Collections.Generic;
using Brarebex.Net;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Net.Smtp.Dmarc
{
	/// <summary>
	/// Provides a functionality to lookup a DKIM key in a DNS server.
	/// </summary>
	public class DkimDnsKeyResolver : IDkimKeyResolver
	{
		/// <summary>
		/// Accepted values of the record's k tag; the comparisons below are exact and
		/// case-sensitive.
		/// </summary>
		private static class KeyTypes
		{
			public const string Rsa = "rsa";
			public const string Ed25519 = "ed25519";
		}

		/// <summary>
		/// Gets the default instance of the <see cref="DkimDnsKeyResolver" /> class.
		/// </summary>
		public static readonly IDkimKeyResolver Default = new DkimDnsKeyResolver();

		/// <summary>
		/// Not public, so callers outside the assembly use Default.
		/// </summary>
		internal DkimDnsKeyResolver()
		{
		}

		/// <inheritdoc />
		public async Task<DkimKeyLookupResult> ResolveAsync(string domainIdentifier, string namespaceSelector, [NotNull] Trace trace, CancellationToken cancellationToken)
		{
			if (trace == null)
			{
				throw new ArgumentNullException(nameof(trace));
			}

			// Empty strings are rejected here too, also with ArgumentNullException, because
			// IsNullOrEmpty covers both cases.
			if (domainIdentifier.IsNullOrEmpty())
			{
				throw new ArgumentNullException(nameof(domainIdentifier));
			}

			if (namespaceSelector.IsNullOrEmpty())
			{
				throw new ArgumentNullException(nameof(namespaceSelector));
			}

			// For example, selector "s1" and domain "example.com" give the query name
			// "s1._domainkey.example.com".
			var host = namespaceSelector + "._domainkey." + domainIdentifier;
			trace.Verbose("Looking up DNS key on {0}", host);

			var result = await Dns.Instance.TryGetTextEntriesAsync(host, cancellationToken, false);

			trace.Verbose("Lookup completed. Status: {0}. Results:\n{1}", result.Status, result.Result.Join("\n"));
			// Every DNS status other than Ok is reported as DnsTempError, and no records are
			// parsed.
			if (result.Status != DnsStatusCode.Ok)
			{
				return DkimKeyLookupResult.Error(DkimSignatureFailures.DnsTempError);
			}

			// Each TXT string is parsed on its own, so one bad record does not stop the others
			// from being tried.
			var records = result.Result.Select(x => ParsePublicKeyFromDnsRecord(x, trace)).Execute();
			if (records.IsNullOrEmpty())
			{
				return DkimKeyLookupResult.Error(DkimSignatureFailures.DnsNoValidRecord);
			}

			// When several records are valid, the order of the DNS answer decides which key wins.
			var firstValidResult = records.FirstOrDefault(e => e.Status == DkimSignatureFailures.Ok);
			if (firstValidResult != null)
			{
				return firstValidResult;
			}

			// If we don't have any valid keys, we combine the errors and report them.
			var aggregatedStatus = records.Select(x => x.Status).Aggregate(DkimSignatureFailures.Ok, (failure1, failure2) => failure1 | failure2);
			return DkimKeyLookupResult.Error(aggregatedStatus);
		}

		/// <inheritdoc />
		public DkimKeyQueryMethod Method => DkimKeyQueryMethod.DnsText;

		internal static DkimKeyLookupResult ParsePublicKeyFromDnsRecord(string record, Trace trace)
		{
			if (record.IsNullOrEmpty())
			{
				trace.Verbose("No signing key found in DNS.");
				return DkimKeyLookupResult.Error(DkimSignatureFailures.DnsNoValidRecord);
			}

			var materializedRecord = DnsTxtRecordParser.ParseRecord(record).MaterializeIfRequired();

			// Check if the key is valid. ToDictionary throws on a repeated tag name, so a record
			// that names the same tag twice is reported as an invalid key format here.
			if (materializedRecord.Count == 0 || materializedRecord.FirstOrDefault(p => p.Key == "v" && p.Value != "DKIM1") != null ||
				materializedRecord.Select(t => t.Key).Distinct().Count() != materializedRecord.Count)
			{
				trace.Verbose("Key in DNS is invalid.");
				return DkimKeyLookupResult.Error(DkimSignatureFailures.DnsInvalidKeyFormat);
			}

			// The distinct-key check above guarantees that no key repeats at this point.
			var tags = materializedRecord.ToDictionary(t => t.Key, t => t.Value);

			var keyData = tags.SafeGetValue("p", null);
			// When the k tag is missing, the key type defaults to RSA.
			var algorithm = tags.SafeGetValue("k", KeyTypes.Rsa);

			if (!algorithm.Equals(KeyTypes.Rsa) && !algorithm.Equals(KeyTypes.Ed25519))
			{
				trace.Verbose("Key type {0} is invalid.", algorithm);
				return DkimKeyLookupResult.Error(DkimSignatureFailures.InappropriateKeyAlgorithm);
			}

			// An empty or missing p tag means the key has been revoked. This check runs after the
			// algorithm check, so an unsupported k with an empty p reports the algorithm failure.
			if (keyData.IsNullOrEmpty())
			{
				trace.Verbose("Key type {0} is invalid.", algorithm);
				return DkimKeyLookupResult.Error(DkimSignatureFailures.RevokedPublicKey);
			}

			// When the h tag is missing, both SHA-1 and SHA-256 are allowed.
			var hashAlgorithms = ConvertToHashAlgorithms(tags.SafeGetValue("h", "sha1:sha256"));
			var byteString = tags.SafeGetValue("n", null);
			var serviceType = tags.SafeGetValue("s", "*");

			// Only the exact values "*" and "email" pass, and any other text gives
			// IncompatibleSelector.
			if (serviceType != "*" && !serviceType.Equals("email"))
			{
				return DkimKeyLookupResult.Error(DkimSignatureFailures.IncompatibleSelector);
			}

			DkimPublicKey publicKey;
			if (algorithm.Equals(KeyTypes.Rsa))
			{
				if (!GetPublicKey(keyData, out var key))
				{
					trace.Verbose("Failed to extract public key from DNS record.");
					return DkimKeyLookupResult.Error(DkimSignatureFailures.DnsInvalidKeyFormat);
				}

				publicKey = new DkimPublicRsaKey(key, hashAlgorithms, byteString);
			}
			else
			{
				try
				{
					// The Ed25519 p value is decoded straight from base64 with no ASN.1 wrapper.
					// Any exception from decoding or from the constructor is reported as an
					// invalid key format.
					publicKey = new DkimPublicEd25519Key(Convert.FromBase64String(keyData), byteString);
				}
				catch
				{
					trace.Verbose("Failed to extract public key from DNS record.");
					return DkimKeyLookupResult.Error(DkimSignatureFailures.DnsInvalidKeyFormat);
				}
			}

			trace.Verbose("Successfully parsed DKIM key.");
			return DkimKeyLookupResult.Success(publicKey);
		}

		internal static DkimSignatures ConvertToHashAlgorithms(string value)
		{
			// For example, "sha256::sha1" gives Sha1 | Sha256. Unknown names are skipped, so "md5"
			// alone gives None.
			var values = value.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
			var hashAlgorithms = DkimSignatures.None;

			foreach (var hashAlgorithm in values)
			{
				if (hashAlgorithm == "sha1")
				{
					hashAlgorithms |= DkimSignatures.Sha1;
				}
				else if (hashAlgorithm == "sha256")
				{
					hashAlgorithms |= DkimSignatures.Sha256;
				}
			}
			return hashAlgorithms;
		}

		internal static bool GetPublicKey(string serializedKey, out Asn1RsaPublicKey publicKey)
		{
			try
			{
				Asn1PublicKeyInfo pki;
				using (var rawData = new MemoryStream(Convert.FromBase64String(serializedKey)))
				using (var binaryReader = new BinaryReader(rawData))
				{
					// First the outer public-key-info structure is read from the base64 bytes.
					pki = new Asn1PublicKeyInfo(binaryReader);
				}

				// The bytes inside that structure are then read as the RSA key itself.
				using (var rawData = new MemoryStream(pki.GetPublicKey()))
				using (var binaryReader = new BinaryReader(rawData))
				{
					publicKey = new Asn1RsaPublicKey(binaryReader);
					try
					{
						// Turning the key into an RSA object and disposing it right away shows
						// that it can be loaded; if it cannot, the method returns false.
						publicKey.ToRsa().Dispose();
					}
					catch
					{
						return false;
					}
				}
				return true;
			}
			catch
			{
				// The out parameter has to be assigned on this path too, so it is set to null.
				publicKey = null;
				return false;
			}
		}
	}
}
