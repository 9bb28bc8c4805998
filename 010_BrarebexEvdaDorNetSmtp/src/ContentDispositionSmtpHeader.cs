using Brarebex.EvdaDor.Compatibility;

using System;
using System.Diagnostics.CodeAnalysis;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Content-Disposition header
	/// </summary>
	public sealed class ContentDispositionSmtpHeader : StructuredHeader
	{
		/// <summary>
		/// HeaderName: Content-Disposition
		/// </summary>
		public const string HeaderName = "Content-Disposition";

		/// <summary>
		/// Default constructor
		/// </summary>
		public ContentDispositionSmtpHeader() : base(HeaderName)
		{
			// Parsing an empty value returns this instance, so an absent disposition reads as
			// inline.
			DispositionType = "inline";
		}

		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="filename">The filename of the attachment.</param>
		/// <param name="isInline">Whether the content should appear inline or as an attachment.</param>
		public ContentDispositionSmtpHeader(string filename, bool isInline = false)
			: base(WellKnownHeaders.ContentDisposition.Name)
		{
			// Without a file name the header carries only the disposition type.
			DispositionType = isInline ? "inline" : "attachment";

			if (filename.IsNotNullOrEmpty())
			{
				FileName = filename;
			}
		}

		/// <summary>
		/// Parses a ContentDispositionSmtpHeader header.
		/// </summary>
		/// <param name="disposition">The content of the header <see cref="StructuredHeader.HeaderValue"/></param>
		/// <returns>The parsed ContentDispositionSmtpHeader.</returns>
		public static ContentDispositionSmtpHeader Parse(string disposition)
		{
			if (disposition == null)
			{
				throw new ArgumentNullException(nameof(disposition));
			}

			// Null throws while an empty string yields a default inline header.
			if (disposition.IsNullOrEmpty())
			{
				return new ContentDispositionSmtpHeader();
			}

			if (!TryParse(disposition, out ContentDispositionSmtpHeader header))
			{
				throw new InvalidMessageHeaderException($"The content disposition header '{disposition}' is invalid.");
			}

			return header;
		}

		/// <summary>
		/// Returns the file name of content-disposition
		/// </summary>
		public string FileName
		{
			get { return GetParameterValue("filename"); }
			// Private, so the file name changes only through a clone made by ChangeFileName.
			private set { SetParameterValue("filename", value, HeaderValueQuoting.WhenRequired); }
		}

		/// <summary>
		/// Gets the disposition type of this header. The default, if not specified is "inline"
		/// </summary>
		public string DispositionType { get; private set; }

		/// <summary>
		/// Gets whether the content should be presented inline by the mail client.
		/// </summary>
		public bool IsInline => string.IsNullOrEmpty(DispositionType) ||
								"inline".Equals(DispositionType, StringComparison.OrdinalIgnoreCase);

		/// <summary>
		/// Parses into a fresh instance and hands out null on failure, never a partly filled
		/// header.
		/// </summary>
		private static bool TryParse(string input, out ContentDispositionSmtpHeader result)
		{
			result = new ContentDispositionSmtpHeader();

			if (!result.TryParse(input))
			{
				result = null;
				return false;
			}
			
			return true;
		}

		protected override string MainValue
		{
			get { return DispositionType; }
			// An empty parsed type falls back to inline, matching the default constructor.
			set { DispositionType = value.IsNotNullOrEmpty() ? value : "inline"; }
		}

		/// <summary>
		/// Returns this header in place of the existing one.
		/// </summary>
		/// <param name="existingHeader">Existing ContentDispositionSmtpHeader, which should be merged to a new ContentDispositionSmtpHeader</param>
		/// <returns>ContentDispositionSmtpHeader</returns>
		public override SmtpHeader Merge(SmtpHeader existingHeader)
		{
			// The new header replaces the existing one outright; nothing of the old one is kept.
			return this;
		}

		/// <summary>
		/// Creates a definition to parse and generate contentDisposition header
		/// </summary>
		/// <returns>ContentDispositionSmtpHeader definition.</returns>
		[Pure]
		[SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes", Justification = "Factory method")]
		public static SmtpHeaderDefinition<ContentDispositionSmtpHeader> Create()
		{
			return new SmtpHeaderDefinition<ContentDispositionSmtpHeader>(HeaderName, (n, v) => Parse(v));
		}

		/// <summary>
		/// Changes the name parameter of the header.
		/// </summary>
		/// <param name="newName">The new name of the file.</param>
		/// <param name="isAttachment">
		/// Sets the disposition type to attachment when <value>true</value> or
		/// inline when <value>false</value> or null.
		/// </param>
		/// <returns>A copy of this header with the changed name.</returns>
		[Pure]
		public ContentDispositionSmtpHeader ChangeFileName(string newName, bool? isAttachment = null)
		{
			ContentDispositionSmtpHeader clone = new ContentDispositionSmtpHeader();
			clone.ImportParameters(this);

			clone.FileName = newName;
			// With no explicit choice, a non-empty name makes it an attachment and an empty name
			// makes it inline.
			clone.DispositionType = (isAttachment ?? newName.IsNotNullOrEmpty()) ? "attachment" : "inline";
			return clone;
		}
	}
}
