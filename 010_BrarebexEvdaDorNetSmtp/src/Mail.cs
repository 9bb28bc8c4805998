namespace Brarebex.EvdaDor.Net.Smtp
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Threading.Tasks;

	using JetBrains.Annotations;

	using Brarebex.Net;

	/// <summary>
	/// Represents the body of an email consisting of the body contents
	/// and the metadata headers from an SMTP dialog.
	/// </summary>
	[Serializable]
	public sealed class Mail : MimePart, IMimePartWithChildren, IMailHeaderProvider
	{
		/// <summary>
		/// Initializes a new <see cref="Mail"/> instance with optional smtp headers.
		/// </summary>
		/// <param name="headers">Pre loaded <see cref="SmtpHeaderCollection"/> instance.</param>
		public Mail(SmtpHeaderCollection headers = null)
		{
			// A null argument keeps the header collection supplied by the base part, so the mail
			// is never left without headers.
			if (headers != null)
			{
				Headers = headers;
			}
		}

		/// <summary>
		/// Initializes a new <see cref="Mail"/> instance from a <see cref="MimePart"/>
		/// containing the body (plain, html) of the email.
		/// </summary>
		/// <param name="content"><see cref="MimePart"/> containing the contents of the email.</param>
		public Mail(MimePart content)
		{
			SetContent(content);
		}

		/// <summary>
		/// Sets or replaces the content of this email with a new part.
		/// </summary>
		/// <param name="content">New content to set.</param>
		public void SetContent(MimePart content)
		{
			// Content is assigned before the hash is copied, so a null content throws here with
			// Content already replaced.
			Content = content;
			Sha256Hash = content.Sha256Hash;
		}

		/// <summary>
		/// Initializes a new <see cref="Mail"/> instance by parsing a <see cref="Stream"/>.
		/// </summary>
		/// <param name="stream"><see cref="Stream"/> the contents of the Email are read from.</param>
		/// <param name="headers">Optional pre loaded <see cref="SmtpHeaderCollection"/> instance.</param>
		public Mail(Stream stream, SmtpHeaderCollection headers = null)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}

			using (var lineReader = new LineReader(stream))
			{
				// Passing null as the parent and 0 as the nesting level makes this mail the root
				// of the parsed tree; the reader is disposed once parsing finishes, so parts must
				// not read from it afterwards.
				SetContent(ParseMimePart(lineReader, null, headers, 0));
			}
		}

		internal Mail(ILineReader reader, int nestingLevel)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			SetContent(ParseMimePart(reader, nestingLevel));
		}

		internal Mail(ILineReader reader, SmtpHeaderCollection headers, int nestingLevel)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			if (headers == null)
			{
				throw new ArgumentNullException(nameof(headers));
			}

			SetContent(ParseMimePart(reader, null, headers, nestingLevel));
		}

		/// <summary>
		/// Gets or sets the value of the message id header "Message-Id".
		/// </summary>
		[PublicAPI]
		public string MessageId
		{
			// When several Message-Id headers exist, only the last one counts; a missing header
			// yields an empty string, never null.
			get => SafeGetValue("Message-Id", MultipleHeaderHandling.TakeLast);
			set
			{
				// All existing Message-Id headers are removed first, whatever their casing, so the
				// merge option on the next line never combines an old value with the new one.
				Headers.RemoveAll(predicate => "Message-Id".Equals(predicate, StringComparison.OrdinalIgnoreCase));
				Headers.Add("Message-Id", value, DuplicateHeaderOption.Merge, LineBreakHandling.Soft);
			}
		}

		/// <summary>
		/// Gets or sets the value of the subject header "Subject".
		/// </summary>
		[PublicAPI]
		public string Subject
		{
			get => SafeGetValue("Subject", MultipleHeaderHandling.TakeLast);
			set
			{
				// Removing every Subject header first leaves exactly one after the add, matching
				// the TakeLast read in the getter.
				Headers.RemoveAll(predicate => "Subject".Equals(predicate, StringComparison.OrdinalIgnoreCase));
				Headers.Add("Subject", value, DuplicateHeaderOption.Merge, LineBreakHandling.Soft);
			}
		}

		/// <summary>
		/// Gets a <see cref="TextReader"/> for the plain text alternative of the email.
		/// This is a convenience method for easier handling of the body.
		/// </summary>
		/// <returns><see cref="TextReader"/> for the plain text alternative of the email.</returns>
		[PublicAPI]
		public TextReader TextBody => GetContent(TextType.PlainText);

		/// <summary>
		/// Gets a <see cref="TextReader"/> for the html text alternative of the email.
		/// This is a convenience method for easier handling of the body.
		/// </summary>
		/// <returns><see cref="TextReader"/> for the html text alternative of the email.</returns>
		[PublicAPI]
		public TextReader HtmlBody => GetContent(TextType.Html);

		private TextReader GetContent(TextType textType)
		{
			var bodyMimePart = GetBodyMimePartOrNull(textType);
			if (bodyMimePart == null)
			{
				// An empty reader is returned instead of null, so callers can read the body
				// without a null check.
				return TextReader.Null;
			}
			// The cast assumes that any part matching IsBodyMimePart is a TextMimePart.
			return ((TextMimePart)bodyMimePart.Child).GetContentReader();
		}

		/// <summary>
		/// Gets the mime part holding the requested text alternative of the email.
		/// </summary>
		/// <returns>The <see cref="ParentChildMimePart"/> of the requested text alternative, or <c>null</c> if there is none.</returns>
		public ParentChildMimePart GetBodyMimePartOrNull(TextType type)
		{
			// The first match in traversal order wins, so with several text parts of the same type
			// only the earliest is used.
			return this.GetAllMimePartsWithParents()
				.FirstOrDefault(m => m.Child.IsBodyMimePart(type));
		}

        /// <summary>
        /// Gets or sets the email address of the message author by retrieving the value of the "From" header.
        /// </summary>
        [PublicAPI]
        public EmailAddressWithDisplayName Author
        {
            // Multiple From headers are merged with ", " so that Extract sees them as one address
            // list; only the first address is returned, and Empty stands in when none is found.
            get => EmailAddressWithDisplayName.Extract(SafeGetValue(WellKnownHeaders.Author.Name, MultipleHeaderHandling.Merge, ", ")).FirstOrDefault()
                   ?? EmailAddressWithDisplayName.Empty;
            set
            {
                if (value is null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // As with Subject, existing From headers are removed first, so the new address
                // replaces any that are already there.
                Headers.RemoveAll(predicate => WellKnownHeaders.Author.Name.Equals(predicate, StringComparison.OrdinalIgnoreCase));
                Headers.Add(new RecipientAddressSmtpHeader(WellKnownHeaders.Author.Name, value.ToString()), DuplicateHeaderOption.Merge);
            }
        }

        /// <summary>
        /// Gets or sets the email address of the message sender by retrieving the value of
        /// the "Sender" header.
        /// </summary>
        [PublicAPI]
        public EmailAddressWithDisplayName Sender
        {
            get => EmailAddressWithDisplayName.Extract(SafeGetValue(WellKnownHeaders.Sender.Name, MultipleHeaderHandling.Merge, ", ")).FirstOrDefault()
                   ?? EmailAddressWithDisplayName.Empty;
            set
            {
                if (value is null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // As with Author, an existing Sender header is replaced by the new value rather
                // than merged with it.
                Headers.RemoveAll(predicate => WellKnownHeaders.Sender.Name.Equals(predicate, StringComparison.OrdinalIgnoreCase));
                Headers.Add(new RecipientAddressSmtpHeader(WellKnownHeaders.Sender.Name, value.ToString()), DuplicateHeaderOption.Merge);
            }
        }

        /// <summary>
        /// Gets a list of email addresses of message recipeints by retrieving the value of
        /// the "To" header.
        /// </summary>
        public IEnumerable<EmailAddressWithDisplayName> ToRecipients => EmailAddressWithDisplayName.Extract(SafeGetValue(WellKnownHeaders.ToRecipients.Name, MultipleHeaderHandling.Merge, ", "));

        /// <summary>
        /// Gets a list of email addresses of message recipeints by retrieving the value of
        /// the "Cc" header.
        /// </summary>
        public IEnumerable<EmailAddressWithDisplayName> CcRecipients => EmailAddressWithDisplayName.Extract(SafeGetValue(WellKnownHeaders.CCRecipients.Name, MultipleHeaderHandling.Merge, ", "));

		/// <summary>
		/// Gets the date and time the email was created.
		/// </summary>
		[PublicAPI]
		public DateTime? CreatedOn
		{
			get
			{
				// Parsing uses the invariant culture and allows surrounding whitespace; an
				// unparsable date yields null rather than an exception.
				if (Headers.TryGetValue("Date", out var mailDate, MultipleHeaderHandling.Merge) && DateTime.TryParse(mailDate, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var dateTime))
				{
					return dateTime;
				}

				return null;
			}
		}

		/// <summary>
		/// Gets or sets the content of the mail.
		/// </summary>
		[PublicAPI]
		public MimePart Content { get; set; }

		/// <summary>
		/// Gets the size of the message.
		/// </summary>
		[PublicAPI]
		public long Size => _Size != 0 ? _Size : Content?.ContentSize + Content?.Headers.Size ?? 0;

        /// <summary>
        /// This holds the byte count measured during the last serialization to a seekable stream;
        /// zero means nothing has been measured, and Size then falls back to the content size plus
        /// the header size.
        /// </summary>
        private long _Size;

        /// <summary>
        /// Gets a <see cref="Stream"/> of the raw contents of the email.
        /// </summary>
        /// <remarks>
        /// This stream returns the originally send contents of the email completely
        /// unchanged. Since all further changes are discarded after the initial
        /// import, this is a shortcut for faster serialization by avoiding the conversion
        /// of the internal data structures.
        /// </remarks>
        protected internal override Stream RawContent
        {
            // Raw content is delegated to the content part when there is one, so the mail and its
            // content share a single raw stream.
            get => Content?.RawContent ?? base.RawContent;
            set
            {
                if (Content != null)
                {
                    Content.RawContent = value;
                }
                else
                {
                    base.RawContent = value;
                }
            }
        }

        /// <inheritdoc />
        public override bool HasChanges => base.HasChanges || ((IMimePartWithChildren)this).GetChildren().Any(x => x != null && x.HasChanges);

		/// <summary>
		/// Gets the date and time the email was sent.
		/// </summary>
		[PublicAPI]
		public DateTime? DateSent
		{
			get
			{
				if (!Headers.TryGetValue("Date", out var mailDate, MultipleHeaderHandling.Merge))
				{
					return null;
				}

				// Unlike CreatedOn, this parse uses the current culture, so the same Date header
				// can parse differently on different machines.
				if (!DateTime.TryParse(mailDate, out DateTime date))
				{
					return null;
				}

				return date;
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="SmtpHeaderCollection"/> for this mime part.
		/// </summary>
		[PublicAPI]
		public override SmtpHeaderCollection Headers
		{
			// Headers live on the content part once content is set; the base collection is used
			// only before that.
			get => Content?.Headers ?? base.Headers;
			protected internal set
			{
				if (Content != null)
				{
					Content.Headers = value;
				}
				else
				{
					base.Headers = value;
				}
			}
		}

		/// <summary>
		/// Missing headers map to an empty string so the property getters never return null; the
		/// default separator joins merged values with a space.
		/// </summary>
		private string SafeGetValue(string headerName, MultipleHeaderHandling multipleHeaderHandling, string mergeSeparator = " ")
		{
			return Headers.TryGetValue(headerName, out var value, multipleHeaderHandling, mergeSeparator) ? value : string.Empty;
		}

		protected internal override void Parse(ILineReader reader, int nestingLevel)
		{
			// The mail's own headers are passed in, so parsing fills the collection already
			// attached to this instance.
			Content = ParseMimePart(reader, null, Headers, nestingLevel);
			IsBodyPresent = true;
		}

		/// <inheritdoc />
		public override async Task<bool> SerializeAsync(Stream stream, SerializationOptions serializationOptions = SerializationOptions.None)
		{
			// Position is read only on seekable streams; on others _Size stays unchanged, and Size
			// keeps returning the earlier value or the computed estimate.
			var startPosition = 0L;
			if (stream.CanSeek)
			{
				startPosition = stream.Position;
			}

			var wasDowngradedTo7Bit = await Content.SerializeAsync(stream, serializationOptions);

			if (stream.CanSeek)
			{
				// Example: if the stream was at 100 before writing and at 5100 afterwards, Size
				// becomes 5000.
				_Size = stream.Position - startPosition;
			}

			return wasDowngradedTo7Bit;
		}

		/// <summary>
		/// Checks if the part was, or needs to be downgraded to a 7bit representation.
		/// </summary>
		/// <remarks>
		/// This is the recursive version of the <see cref="MimePart.WasDowngradedTo7Bit" /> property, it also
		/// checks if all children are 7bit or can be downgraded to 7Bit.
		/// </remarks>
		public override bool WasDowngradedTo7Bit => Content?.WasDowngradedTo7Bit ?? false;

		/// <summary>
		/// Downgrades the message to a 7 bit representation.
		/// </summary>
		public override void DowngradeTo7Bit() => Content?.DowngradeTo7Bit();

		/// <inheritdoc />
		public override Task<bool> SerializeContentAsync(Stream outputStream, SerializationOptions serializationOptions)
		{
            return Content.SerializeContentAsync(outputStream, serializationOptions);
		}

        /// <summary>Releases the resources used by this <see cref="Mail" />.</summary>
        /// <param name="disposing">
        ///   <see langword="true" /> to release both managed and unmanaged resources; <see langword="false" /> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            if (Content != null)
            {
                Content.Dispose();
                // Content is cleared after disposal so that Headers and RawContent fall back to
                // the base part instead of touching a disposed object.
                Content = null;
            }
        }

		IEnumerable<MimePart> IMimePartWithChildren.GetChildren()
		{
			// The single child is yielded even when Content is null, so callers of GetChildren
			// must allow for a null entry.
			yield return Content;
		}

		protected override MimePart CreateInstanceForCloning() =>
			new Mail();

		protected override void DeepClone(MimePart mimePart)
		{
			var target = (Mail)mimePart;
			// Without content, the headers sit on the base part and have to be copied directly;
			// with content, cloning the content also clones its headers.
			if (Content == null)
			{
				target.Headers = Headers.DeepClone();
			}
			else
			{
				target.Content = Content.DeepClone();
			}
		}

        /// <inheritdoc />
        SmtpHeaderCollection IMailHeaderProvider.GetSmtpHeaders() => Headers;
    }

    /// <summary>
    /// Helpers that normalize the MIME structure of a Mail.
    /// </summary>
    public static class MailExtension
    {
        /// <summary>
        /// In every multipart, the first inline text part is kept as the body and any further
        /// inline text parts are turned into attachments.
        /// </summary>
        public static void CanonicalizeContentDisposition([NotNull] this Mail mail)
        {
            if (mail is null)
            {
                throw new ArgumentNullException(nameof(mail));
            }

            var mimeParts = mail.GetAllMimeParts()
                                .OfType<MultipartMimePart>();

            foreach (var multipartMimePart in mimeParts)
            {
                IEnumerable<MimePart> discardedChildren;
                // In an alternative multipart, one inline part of each text media type is kept, so
                // a text/plain and a text/html alternative both stay; media types are compared
                // ignoring case.
                if (multipartMimePart.Headers.ContentType.IsOfMediaType("multipart/alternative"))
                {
                    discardedChildren = multipartMimePart.Children
                                                         .Where(child => !child.IsAttachment && child.IsOfMediaType("text/"))
                                                         .GroupBy(child => child.Headers.ContentType.MediaType, StringComparer.OrdinalIgnoreCase)
                                                         .SelectMany(childrenByMediaTypes => childrenByMediaTypes.Skip(1));
                }
                else
                {
                    // In any other multipart, only the first inline text part of any type is kept.
                    discardedChildren = multipartMimePart.Children
                                                         .Where(e => !e.IsAttachment && e.IsOfMediaType("text/"))
                                                         .Skip(1);
                }

                foreach (var discardedChild in discardedChildren)
                {
                    // ChangeFileName is called with the part's filename and true, which marks the
                    // extra text part as an attachment while keeping its filename.
                    discardedChild.Headers.ContentDisposition = discardedChild.Headers.ContentDisposition
                                                                              .ChangeFileName(discardedChild.Filename, true);
                }
            }
        }
    }
}
