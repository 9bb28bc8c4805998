using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using JetBrains.Annotations;
using Brarebex.EvdaDor.Compatibility;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Content-Type Header
	/// </summary>
	public sealed class ContentTypeSmtpHeader : StructuredHeader
	{
		private const string HeaderName = "Content-Type";
		/// <summary>
		/// Shared instance returned by Parse for an empty value; every caller gets the same object.
		/// </summary>
		private static readonly ContentTypeSmtpHeader DefaultContentType = new ContentTypeSmtpHeader("text/plain",
			Encoding.ASCII);

		/// <summary>
		/// Used only by parsing, which fills media type and parameters from the input.
		/// </summary>
		private ContentTypeSmtpHeader() : base(WellKnownHeaders.ContentType.Name)
		{}

		/// <summary>
		/// Creates a new content type SMTP header with the specified media type.
		/// </summary>
		/// <param name="mediaType">The media type.</param>
		public ContentTypeSmtpHeader(string mediaType)
			: base(HeaderName)
		{
			MediaType = mediaType;

			// Every new multipart header gets a unique boundary, so nested parts never share one.
			if (IsOfMediaType("multipart/"))
			{
				Boundary = $"EvdaDor_{Guid.NewGuid()}";
			}
		}

		/// <summary>
		/// Creates a new content type SMTP header with the specified media type and encoding.
		/// </summary>
		/// <param name="mediaType">The media type.</param>
		/// <param name="encoding">The encoding.</param>
		public ContentTypeSmtpHeader(string mediaType, Encoding encoding)
			: this(mediaType)
		{
			// A null encoding leaves charset unset, so CharSet reports ASCII.
			if (encoding != null)
			{
				CharSet = encoding.HeaderName;
			}
		}

		/// <summary>
		/// Creates a new content type SMTP header with the specified media type, encoding and boundary.
		/// </summary>
		/// <param name="mediaType">The media type.</param>
		/// <param name="encoding">The encoding.</param>
		/// <param name="boundary">The boundary.</param>
		/// <exception cref="System.ArgumentException">The mediatype must be a multipart type to set a boundary</exception>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
			Justification =
				"This is only a shortcut to directly setting the headers and not supposed to be used by user code."
			)]
		public ContentTypeSmtpHeader(string mediaType, Encoding encoding, string boundary) : this(mediaType, encoding)
		{
			// A boundary on a non-multipart type is rejected; a null boundary keeps the generated
			// one.
			if (!IsOfMediaType("multipart/") && boundary != null)
			{
				throw new ArgumentException("The mediatype must be a multipart type to set a boundary", nameof(mediaType));
			}

			if (boundary != null)
			{
				Boundary = boundary;
			}
		}

		/// <summary>
		/// Creates a new content type SMTP header with the specified media type and additional parameters.
		/// </summary>
		/// <param name="mediaType">The media type.</param>
		/// <param name="additionalParameters">The additional parameters.</param>
		public ContentTypeSmtpHeader(string mediaType, params HeaderParameter[] additionalParameters)
					: this(mediaType)
		{
			// Added after the constructor's own parameters, so an entry with the same name can
			// override the generated boundary.
			RegisterAdditionalParameters(additionalParameters);
		}

		/// <summary>
		/// Creates a new content type SMTP header with the specified media type, name and additional parameters.
		/// </summary>
		/// <param name="mediaType">The media type.</param>
		/// <param name="name">The name.</param>
		/// <param name="additionalParameters">The additional parameters.</param>
		public ContentTypeSmtpHeader(string mediaType, string name, params HeaderParameter[] additionalParameters)
							: this(mediaType, null, null, name, additionalParameters)
		{ }

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
			Justification =
				"This is only a shortcut to directly setting the headers and not supposed to be used by user code.")]
		private void RegisterAdditionalParameters(IEnumerable<HeaderParameter> additionalParameters)
		{
			foreach (HeaderParameter additionalParameter in additionalParameters)
			{
				// Each parameter keeps its own quoting rule.
				SetParameterValue(additionalParameter.Name, additionalParameter.Value, additionalParameter.Quoting);
			}
		}

		/// <summary>
		/// Creates a new content type SMTP header with the specified media type, encoding, boundary, name and additional parameters.
		/// </summary>
		/// <param name="mediaType">The media type.</param>
		/// <param name="encoding">The encoding.</param>
		/// <param name="boundary">The boundary.</param>
		/// <param name="name">The name.</param>
		/// <param name="additionalParameters">The additional parameters.</param>
		public ContentTypeSmtpHeader(string mediaType, Encoding encoding = null, string boundary = null, string name = null,
			params HeaderParameter[] additionalParameters) :
				this(mediaType, encoding, boundary)
		{
			// An empty name adds no name parameter.
			if (name.IsNotNullOrEmpty())
			{
				ContentName = name;
			}

			RegisterAdditionalParameters(additionalParameters);
		}

		/// <summary>
		/// Boundary of multi-part content
		/// </summary>
		public string Boundary
		{
			get { return GetParameterValue("boundary"); }
			private set { SetParameterValue("boundary", value, HeaderValueQuoting.WhenRequired); }
		}

		/// <summary>
		/// Character set of the content, default alue is ascii.
		/// </summary>
		public string CharSet
		{
			// A missing charset reads as ASCII instead of null.
			get { return GetParameterValue("charset") ?? Encoding.ASCII.HeaderName; }
			private set { SetParameterValue("charset", value, HeaderValueQuoting.WhenRequired); }
		}

		/// <summary>
		/// MIME type of the content, default value is "text/plain"
		/// </summary>
		public string MediaType { get; private set; }

		/// <summary>
		/// Gets the ContentName
		/// </summary>
		public string ContentName
		{
			get { return GetParameterValue("name"); }
			private set { SetParameterValue("name", value, HeaderValueQuoting.WhenRequired); }
		}

		/// <summary>
		/// Determines whether the media type of this header is of the specified media type.
		/// </summary>
		/// <param name="mediaType">The media type to compare with, e.g. "multipart/"</param>
		/// <returns>
		///   <c>true</c> if the specified media type is of type any type; otherwise, <c>false</c>.
		/// </returns>
		public bool IsOfMediaType(string mediaType)
		{
			return MediaTypes.IsOfMediaType(MediaType, mediaType);
		}

		/// <summary>
		/// Gets the encoding.
		/// </summary>
		public Encoding ContentEncoding
		{
			get
			{
				// Charset is never null here because of the ASCII fallback, so the ASCII branch is
				// reached only for an empty value.
				if (!CharSet.IsNullOrEmpty())
				{
					return TransferEncodingTool.GetEncoding(CharSet);
				}

				return Encoding.ASCII;
			}
		}

		/// <summary>
		/// Parses a content type header
		/// </summary>
		/// <param name="input">Header field value</param>
		/// <param name="result">The parsed header. <value>null</value> when parsing fails.</param>
		/// <returns><value>false</value> when parsing fails, <value>true</value> otherwise.</returns>
		public static bool TryParse(string input, out ContentTypeSmtpHeader result)
		{
			// On failure the out value is null and the partly parsed instance is dropped.
			result = new ContentTypeSmtpHeader();
			
			if (!result.TryParse(input))
			{
				result = null;
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Ctor. Creates a new <see cref="ContentTypeSmtpHeader"/> that is a clone of this instance, but with a changed media type.
		/// </summary>
		/// <param name="mediaType">The media type.</param>
		/// <param name="additionalParameters">Additional parameters of the content type header.</param>
		public ContentTypeSmtpHeader ChangeMediaType(string mediaType, params HeaderParameter[] additionalParameters)
		{
			// The constructor creates a fresh boundary for multipart types, but importing the old
			// parameters afterwards can overwrite it with the original one.
			ContentTypeSmtpHeader clone = new ContentTypeSmtpHeader(mediaType);
			clone.ImportParameters(this);
			clone.RegisterAdditionalParameters(additionalParameters);

			return clone;
		}

		/// <summary>
		/// Ctor. Creates a new <see cref="ContentTypeSmtpHeader"/> that is a clone of this instance,
		/// but with a changed media type and content name.
		/// </summary>
		/// <param name="mediaType">The media type.</param>
		/// <param name="name">The name.</param>
		public ContentTypeSmtpHeader ChangeMediaTypeAndName(string mediaType, string name)
		{
			// A null name is passed to the setter as is, unlike the constructor, which skips empty
			// names.
			ContentTypeSmtpHeader clone = new ContentTypeSmtpHeader(mediaType);
			clone.ImportParameters(this);
			clone.ContentName = name;

			return clone;
		}

		/// <summary>
		/// Ctor. Creates a new <see cref="ContentTypeSmtpHeader"/> that is a clone of this instance,
		/// but with a changed content name.
		/// </summary>
		/// <param name="newName">The new name of the content.</param>
		[Pure]
		public ContentTypeSmtpHeader ChangeContentName(string newName)
		{
			ContentTypeSmtpHeader clone = new ContentTypeSmtpHeader(MediaType);
			clone.ImportParameters(this);
			clone.ContentName = newName;

			return clone;
		}

		protected override string MainValue
		{
			get { return MediaType; }
			// An empty parsed media type falls back to text/plain.
			set { MediaType = value.IsNotNullOrEmpty() ? value : "text/plain"; }
		}

		/// <summary>
		/// Returns this header in place of the existing one.
		/// </summary>
		/// <param name="existingHeader">ContentTypeSmtpHeader</param>
		/// <returns>ContentTypeSmtpHeader</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
			Justification =
				"This is only a shortcut to directly setting the headers and not supposed to be used by user code."
			)]
		public override SmtpHeader Merge(SmtpHeader existingHeader)
		{
			// The new header replaces the existing one outright.
			return this;
		}

		/// <summary>
		/// Parses the specified content type and returnes it.
		/// </summary>
		/// <param name="contentType">Value of the content type header</param>
		/// <returns>ContentTypeSmtpHeader</returns>
		public static ContentTypeSmtpHeader Parse(string contentType)
		{
			// Null and empty both yield the shared default header, unlike
			// ContentDispositionSmtpHeader.Parse, which throws on null.
			if (string.IsNullOrEmpty(contentType))
			{
				return DefaultContentType;
			}

			if (!TryParse(contentType, out ContentTypeSmtpHeader header))
			{
				throw new InvalidMessageHeaderException($"The content type header '{contentType}' is invalid.");
			}

			return header;
		}

		/// <summary>
		/// Creates a definition to parse and generate <see cref="ContentTypeSmtpHeader"/> instances.
		/// </summary>
		/// <returns>The header definition to parse and generate <see cref="ContentTypeSmtpHeader"/> instances.</returns>
		public static SmtpHeaderDefinition<ContentTypeSmtpHeader> Create()
		{
			return new SmtpHeaderDefinition<ContentTypeSmtpHeader>(HeaderName, (name, value) => Parse(value));
		}
	}
}
