using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using InfiniTec.Collection.Generic;
using JetBrains.Annotations;
using Brarebex;
using Brarebex.Collections.Generic;
using Brarebex.EvdaDor.Dmarc;

namespace Brarebex.EvdaDor.Net.Smtp.Dmarc
{
	/// <summary>
	/// Represents a DomainKeys Identified Mail header.
	/// </summary>
	public sealed class DkimHeader : StructuredHeader
	{
		private static readonly char[] ColonSeparator = { ':' };

		/// <summary>
		/// Defines the <i>Signature Algorithm</i> parameter.
		/// </summary>
		protected internal const string SignatureAlgorithmParameterName = "a";

		/// <summary>
		/// Defines the <i>Version</i> parameter.
		/// </summary>
		protected internal const string VersionParameterName = "v";

		/// <summary>
		/// Defines the <i>Signature Data</i> parameter.
		/// </summary>
		protected internal const string SignatureDataParameterName = "b";

		/// <summary>
		/// Defines the <i>Message Body Hash</i> parameter.
		/// </summary>
		protected internal const string BodyHashParameterName = "bh";

		/// <summary>
		/// Defines the <i>Header and Body Canonicalization</i> parameter.
		/// </summary>
		protected internal const string CanonicalizationParameterName = "c";

		/// <summary>
		/// Defines the <i>Signing Domain Identifier</i> parameter.
		/// </summary>
		protected internal const string SigningDomainParameterName = "d";

		/// <summary>
		/// Defines the <i>Signed Header Fields</i> parameter.
		/// </summary>
		protected internal const string SignedHeadersParameterName = "h";

		/// <summary>
		/// Defines the <i>Body Length Count</i> parameter.
		/// </summary>
		protected internal const string BodyLengthParameterName = "l";

		/// <summary>
		/// Defines the <i>Query Method</i> parameter.
		/// </summary>
		protected internal const string QueryMethodParameterName = "q";

		/// <summary>
		/// Defines the <i>Selector</i> parameter.
		/// </summary>
		protected internal const string NamespaceSelectorParameterName = "s";

		/// <summary>
		/// Defines the <i>Signature Timestamp</i> parameter.
		/// </summary>
		protected internal const string SignatureTimestampParameterName = "t";

		/// <summary>
		/// Defines the <i>Signature Expiration</i> parameter.
		/// </summary>
		protected internal const string SignatureExpirationParameterName = "x";

		/// <summary>
		/// The value stops at the first ';', so a quoted value that contains ';' is cut at that
		/// point.
		/// </summary>
		private static readonly Regex _HeaderParseRegex = new Regex(
			pattern: "(?:(?<keyword>[a-zA-Z0-9][a-zA-Z0-9\\-]*?)\\s*=\\s*)(?<value>\\\"?[^;]*\\\"?)",
			options: RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture
		);

		/// <summary>
		/// Gets the <see cref="SmtpHeaderDefinition{T}" /> for the DKIM header.
		/// </summary>
		public static SmtpHeaderDefinition<DkimHeader> Definition { get; } = Create();

		/// <summary>
		/// Initializes a new instance of the <see cref="DkimHeader" /> class.
		/// </summary>
		public DkimHeader()
			: base("DKIM-Signature")
		{
		}

		/// <summary>
		/// Creates a <see cref="SmtpHeaderDefinition{T}" /> that can be used to parse a DKIM header from an
		/// SMTP mail message.
		/// </summary>
		/// <returns>A <see cref="SmtpHeaderDefinition{T}" /> that can be used to parse DKIM header from an SMTP mail message.</returns>
		public static SmtpHeaderDefinition<DkimHeader> Create()
		{
			return new SmtpHeaderDefinition<DkimHeader>("DKIM-Signature", (name, value) => Parse(value));
		}

		/// <inheritdoc />
		protected override Regex HeaderParseRegex => _HeaderParseRegex;

		internal static DkimHeader Parse(string value)
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}

			// After the null check this only catches an empty string, which yields a header with
			// no parameters rather than an exception.
			if (value.IsNullOrEmpty())
			{
				return new DkimHeader();
			}

			var retVal = new DkimHeader();
			if (!retVal.TryParse(value))
			{
				throw new InvalidMessageHeaderException($"The DKIM header '{value}' is invalid.");
			}

			return retVal;
		}

		/// <summary>
		/// Gets or sets the version of DKIM signature this header uses.
		/// </summary>
		public string Version
		{
			get => GetTrimmedParameterValue(VersionParameterName);
			set => SetParameterValue(VersionParameterName, value, HeaderValueQuoting.WhenRequired);
		}

		/// <summary>
		/// Gets or sets the signature algorithm. Valid values are:
		/// <see cref="DkimAlgorithm.Rsa_Sha1" />, <see cref="DkimAlgorithm.Rsa_Sha256" />,
		/// <see cref="DkimAlgorithm.Ed25519_Sha256" />.
		/// </summary>
		/// <value>
		/// One of the <see cref="DkimAlgorithm" /> values; <see cref="DkimAlgorithm.Unknown" />
		/// if the value isn't supported or if the header doesn't contain a valid value.
		/// </value>
		public DkimAlgorithm SignatureAlgorithm
		{
			get
			{
				var value = GetTrimmedParameterValue(SignatureAlgorithmParameterName);
				switch (value)
				{
					case "rsa-sha1":
						return DkimAlgorithm.Rsa_Sha1;
					case "rsa-sha256":
						return DkimAlgorithm.Rsa_Sha256;
					case "ed25519-sha256":
						return DkimAlgorithm.Ed25519_Sha256;
					default:
						return DkimAlgorithm.Unknown;
				}
			}
			set
			{
				switch (value)
				{
					case DkimAlgorithm.Rsa_Sha1:
						SetParameterValue(SignatureAlgorithmParameterName, "rsa-sha1", HeaderValueQuoting.WhenRequired);
						break;
					case DkimAlgorithm.Rsa_Sha256:
						SetParameterValue(SignatureAlgorithmParameterName, "rsa-sha256", HeaderValueQuoting.WhenRequired);
						break;
					case DkimAlgorithm.Ed25519_Sha256:
						SetParameterValue(SignatureAlgorithmParameterName, "ed25519-sha256", HeaderValueQuoting.WhenRequired);
						break;
					default:
						throw new InvalidEnumArgumentException(nameof(value), (int)value, typeof(DkimAlgorithm));
				}
			}
		}

		/// <summary>
		/// Gets or sets the signature data.
		/// </summary>
		public byte[] SignatureData
		{
			get
			{
				var serializedData = GetTrimmedParameterValue(SignatureDataParameterName);
				try
				{
					// A missing or empty "b" tag reads as null; bad Base64 throws
					// InvalidDkimHeaderValueException, which IsValid turns into false.
					return serializedData.IsNullOrEmpty() ? null : Convert.FromBase64String(serializedData);
				}
				catch (Exception ex)
				{
					// At this point, the string value is not a valid base64 encoded string.
					throw new InvalidDkimHeaderValueException("The signature data is invalid. " + ex.Message, ex);
				}
			}
			// Setting null writes an empty "b" value, leaving room for the signature to be filled
			// in later while the tag keeps its place.
			set => SetParameterValue(SignatureDataParameterName, value == null ? string.Empty : Convert.ToBase64String(value), HeaderValueQuoting.WhenRequired);
		}

		/// <summary>
		/// Gets or sets the hash of the body as it was been sent.
		/// </summary>
		public byte[] BodyHash
		{
			get
			{
				var bodyHash = GetTrimmedParameterValue(BodyHashParameterName);
				//handle null-values gracefully.
				return !bodyHash.IsNullOrEmpty() ? Convert.FromBase64String(bodyHash) : null;
			}
			// Convert.ToBase64String throws on null, so a body hash cannot be cleared through this
			// setter.
			set => SetParameterValue(BodyHashParameterName, Convert.ToBase64String(value), HeaderValueQuoting.WhenRequired);
		}

		/// <summary>
		/// Gets or sets the canocalization to use to hash the DKIM header fields.
		/// </summary>
		public DkimCanonicalization HeaderCanonicalization
		{
			get
			{
				// Without a "c" tag the default is "simple/simple"; "relaxed" alone gives header
				// relaxed and body simple.
				var canonicalization = GetRawCanonicalizationValue();
				int indexOfSlash = canonicalization.IndexOf("/", StringComparison.Ordinal);
				if (indexOfSlash != -1)
				{
					canonicalization = canonicalization.Substring(0, indexOfSlash);
				}

				return GetCanonicalization(canonicalization);
			}
			set
			{
				// Both halves are rewritten together, so setting the header form keeps the current
				// body form.
				string bodyCanonicalization = GetCanonicalizationString(BodyCanonicalization);
				string headerCanonicalization = GetCanonicalizationString(value);

				SetParameterValue(CanonicalizationParameterName, headerCanonicalization + "/" + bodyCanonicalization,
					HeaderValueQuoting.WhenRequired);
			}
		}

		private string GetRawCanonicalizationValue()
		{
			//handle null-values gracefully.
			return GetTrimmedParameterValue(CanonicalizationParameterName, "simple/simple");
		}

		private static string GetCanonicalizationString(DkimCanonicalization canonicalization)
		{
			switch (canonicalization)
			{
				case DkimCanonicalization.Relaxed:
					return "relaxed";
				case DkimCanonicalization.Simple:
					return "simple";
				default:
					// Unknown cannot be written back; a header that was read with an unrecognised
					// form throws when the other half is set.
					throw new InvalidEnumArgumentException(nameof(canonicalization), (int)canonicalization, typeof(DkimCanonicalization));
			}
		}

		/// <summary>
		/// Gets or sets the procedure used to canonicalize the
		/// message body before applying the signature algorithm.
		/// </summary>
		public DkimCanonicalization BodyCanonicalization
		{
			get
			{
				var canonicalization = GetRawCanonicalizationValue();
				int indexOfSlash = canonicalization.IndexOf("/", StringComparison.Ordinal);
				if (indexOfSlash != -1)
				{
					return GetCanonicalization(canonicalization.Substring(indexOfSlash + 1));
				}

				// simple is the default value for the body canonicalization.
				return DkimCanonicalization.Simple;
			}
			set
			{
				string bodyCanonicalization = GetCanonicalizationString(value);
				string headerCanonicalization = GetCanonicalizationString(HeaderCanonicalization);

				SetParameterValue(
					CanonicalizationParameterName,
					headerCanonicalization + "/" + bodyCanonicalization,
					HeaderValueQuoting.WhenRequired
				);
			}
		}

		/// <summary>
		/// Gets or sets the signing domain identifier.
		/// </summary>
		public string SigningDomainIdentifier
		{
			get => GetTrimmedParameterValue(SigningDomainParameterName);
			set => SetParameterValue(SigningDomainParameterName, value, HeaderValueQuoting.WhenRequired);
		}

		/// <summary>
		/// Gets or sets the signed header fields.
		/// </summary>
		public IReadOnlyCollection<string> SignedHeaders
		{
			// A missing "h" tag gives no signed headers, so IsValid returns false.
			get { return GetTrimmedParameterValue(SignedHeadersParameterName, string.Empty).Split(ColonSeparator, StringSplitOptions.RemoveEmptyEntries).Select(e => e.Trim()).MaterializeIfRequired(); }
			set => SetParameterValue(SignedHeadersParameterName, value.Join(":"), HeaderValueQuoting.WhenRequired);
		}

		/// <summary>
		/// Gets the agent or user identifier.
		/// </summary>
		public string AgentOrUserIdentifier => GetTrimmedParameterValue("i");

		/// <summary>
		/// Gets or sets the count of octets of the
		/// canonicalized body that has been signed.
		/// </summary>
		/// <value>The number of octets in the canicalized message body or <see langword="null" />if unspecified.</value>
		public int? BodyLengthCount
		{
			// A missing or non-numeric "l" tag reads as null, which means the whole body is
			// signed.
			get { return int.TryParse(GetTrimmedParameterValue(BodyLengthParameterName), out var value) ? (int?)value : null; }
			set
			{
				if (value.HasValue)
				{
					SetParameterValue(
						BodyLengthParameterName,
						value.Value.ToString(CultureInfo.InvariantCulture),
						HeaderValueQuoting.WhenRequired
					);
				}
				else
				{
					RemoveParameter(BodyLengthParameterName);
				}
			}
		}

		/// <summary>
		/// Gets the accepted method for querying public keys.
		/// </summary>
		public IEnumerable<DkimKeyQueryMethod> PublicKeyQueryMethod
		{
			// An "a:b" list maps each entry, and anything other than "dns/txt" becomes Unknown;
			// the default is DNS.
			get { return GetTrimmedParameterValue(QueryMethodParameterName, "dns/txt").Split(ColonSeparator, StringSplitOptions.RemoveEmptyEntries).Select(e => e == "dns/txt" ? DkimKeyQueryMethod.DnsText : DkimKeyQueryMethod.Unknown).MaterializeIfRequired(); }
		}

		/// <summary>
		/// Gets or sets the selector.
		/// </summary>
		public string NamespaceSelector
		{
			get => GetTrimmedParameterValue(NamespaceSelectorParameterName);
			set => SetParameterValue(NamespaceSelectorParameterName, value, HeaderValueQuoting.WhenRequired);
		}

		/// <summary>
		/// Gets or sets the timestamp for the signature.
		/// </summary>
		/// <value>A <see cref="DateTime" /> value that represents the moment
		/// in the UTC time zone or <see langword="null" />.</value>
		public DateTime? SignatureTimestamp
		{
			get => ParseDate(SignatureTimestampParameterName);

			set
			{
				if (value.HasValue)
				{
					SetParameterValue(SignatureTimestampParameterName, SerializeDate(value.Value), HeaderValueQuoting.WhenRequired);
				}
				else
				{
					RemoveParameter(SignatureTimestampParameterName);
				}
			}
		}
		private static string SerializeDate(DateTime value)
		{
			// Stored as whole Unix seconds in UTC; fractions are cut off, e.g. 1970-01-01
			// 00:01:30.9 UTC gives "90".
			long timestamp = (long)(value.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

			return timestamp.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Gets or sets the expiration time for the signature.
		/// </summary>
		/// <value>A <see cref="DateTime" /> value that represents the moment
		/// in the UTC time zone or <see langword="null" />.</value>
		public DateTime? SignatureExpiration
		{
			get => ParseDate(SignatureExpirationParameterName);

			set
			{
				if (value.HasValue)
				{
					SetParameterValue(SignatureExpirationParameterName, SerializeDate(value.Value), HeaderValueQuoting.WhenRequired);
				}
				else
				{
					RemoveParameter(SignatureExpirationParameterName);
				}
			}
		}

		/// <summary>
		/// Gets the copied header fields.
		/// </summary>
		public string CopiedHeaderFields => GetTrimmedParameterValue("z");

		private DateTime? ParseDate(string parameterName)
		{
			if (!long.TryParse(GetTrimmedParameterValue(parameterName), out long timestampValue))
			{
				return null;
			}

			// The value is counted from the Unix epoch and then converted to local time, so a
			// value read back does not keep UTC kind.
			var time = new DateTime(1970, 1, 1);
			time = time.AddSeconds(timestampValue);

			return time.ToLocalTime();
		}

		private static DkimCanonicalization GetCanonicalization(string value)
		{
			switch (value)
			{
				case "relaxed":
					return DkimCanonicalization.Relaxed;
				case "simple":
					return DkimCanonicalization.Simple;
				default:
					return DkimCanonicalization.Unknown;
			}
		}

		/// <summary>
		/// Merges two DKIM headers together and returns a new header instance.
		/// </summary>
		/// <param name="existingHeader">The header instance that is used to merge the header with.</param>
		/// <returns>A <see cref="SmtpHeader" /> that does represent a merged instance of the two headers.</returns>
		public override SmtpHeader Merge(SmtpHeader existingHeader)
		{
			// There isn't anything to merge here. Receivers should treat an received
			// mail that actually contains more than one DKIM header as invalid.
			return this;
		}

		/// <inheritdoc />
		protected override int GetParameterOrder([NotNull] HeaderParameter p)
		{
			if (p == null)
			{
				throw new ArgumentNullException(nameof(p));
			}

			// Ordering puts "v" first and "b" last, with all other tags in between.
			switch (p.Name)
			{
				case VersionParameterName:
					return -1;
				case SignatureDataParameterName:
					return 1;
				default:
					return 0;
			}
		}

		/// <inheritdoc />
		protected override string MainValue
		{
			// A DKIM header has only tag parameters and no main value, so writes are ignored.
			get => "";
			set { }
		}

		/// <summary>
		/// Determines whether this DKIM header containes all mandatory values.
		/// In production, this method is indented as a secondary check after parsing.
		/// </summary>
		/// <returns><see langword="false" /> when this header is not valid, otherwise <see langword="true" />.</returns>
		public bool IsValid()
		{
			return IsValid(out _);
		}

		/// <summary>
		/// Determines whether this DKIM header containes all mandatory values.
		/// In production, this method is indented as a secondary check after parsing.
		/// </summary>
		/// <param name="exception">The reason why this header is invalid or <c>null</c> if it's valid.</param>
		/// <returns><see langword="false" /> when this header is not valid, otherwise <see langword="true" />.</returns>
		public bool IsValid(out Exception exception)
		{
			exception = null;
			try
			{
				// Any parse error in a property makes the header invalid rather than throwing to
				// the caller.
				var signatureAlgorithm = SignatureAlgorithm;
				// Only version "1" with a selector, a domain, a body hash, a signature, a known
				// algorithm and at least one signed header counts as valid.
				return Version == "1"
					&& NamespaceSelector.IsNotNullOrEmpty()
					&& SigningDomainIdentifier.IsNotNullOrEmpty()
					&& BodyHash.IsNotNullOrEmpty()
					&& SignatureData.IsNotNullOrEmpty()
					&& (signatureAlgorithm == DkimAlgorithm.Rsa_Sha1 || signatureAlgorithm == DkimAlgorithm.Rsa_Sha256 || signatureAlgorithm == DkimAlgorithm.Ed25519_Sha256)
					&& SignedHeaders.Any();
			}
			catch (Exception ex)
			{
				exception = ex;
				return false;
			}
		}

		public bool IsEquivalent(DkimHeader header)
		{
			// A header without "b" or "bh" yields null, which the span comparison of SequenceEqual
			// treats as empty.
			return Version == header.Version
				   && SignatureAlgorithm == header.SignatureAlgorithm
				   && SignatureData.SequenceEqual(header.SignatureData)
				   && BodyHash.SequenceEqual(header.BodyHash)
				   && HeaderCanonicalization == header.HeaderCanonicalization
				   && BodyCanonicalization == header.BodyCanonicalization
				   && SigningDomainIdentifier == header.SigningDomainIdentifier
				   && SignedHeaders.SequenceEqual(header.SignedHeaders)
				   && AgentOrUserIdentifier == header.AgentOrUserIdentifier
				   && BodyLengthCount == header.BodyLengthCount
				   && PublicKeyQueryMethod.SequenceEqual(header.PublicKeyQueryMethod)
				   && NamespaceSelector == header.NamespaceSelector
				   && SignatureTimestamp == header.SignatureTimestamp
				   && SignatureExpiration == header.SignatureExpiration
				   && CopiedHeaderFields == header.CopiedHeaderFields;
		}

		private string GetTrimmedParameterValue(string parameterName, string defaultValue = null)
		{
			// A missing parameter without a default gives null, not an empty string.
			return GetParameterValue(parameterName, defaultValue)?.Trim();
		}
	}
}
