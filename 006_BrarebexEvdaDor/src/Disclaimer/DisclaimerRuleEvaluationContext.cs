using System;
using System.Linq;

using InfiniTec.Diagnostics;

using JetBrains.Annotations;

using Brarebex.Net;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.Text;

namespace Brarebex.EvdaDor.Disclaimer
{
	/// <summary>
	/// Represents the rule context for a disclaimer rule.
	/// </summary>
	public sealed class DisclaimerRuleEvaluationContext : IDisclaimerRuleEvaluationContext
	{
		/// <summary>
		/// Settings are looked up on first use only, so rules that never read them never call the
		/// local user service.
		/// </summary>
		private readonly Lazy<IUserSettings> _UserSettings;
		private readonly MailFork _Fork;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="DisclaimerRuleEvaluationContext"/> class.
		/// </summary>
		/// <param name="fork">The fork the rule checks.</param>
		/// <param name="recipient">The recipient.</param>
		/// <param name="localUserService">The local user service.</param>
		/// <param name="trace">Trace instance.</param>
		public DisclaimerRuleEvaluationContext(
			[NotNull] MailFork fork,
			[NotNull] EmailAddress recipient,
			[NotNull] Lazy<ILocalUserService> localUserService,
			[NotNull] Trace trace)
		{
			if (recipient == null)
			{
				throw new ArgumentNullException(nameof(recipient));
			}

			if (localUserService == null)
			{
				throw new ArgumentNullException(nameof(localUserService));
			}

			if (trace == null)
			{
				throw new ArgumentNullException(nameof(trace));
			}

			_Fork = fork ?? throw new ArgumentNullException(nameof(fork));

			Recipient = recipient;

			// The lambda reads Sender at first access, not here. The result is then cached for the
			// lifetime of this context.
			_UserSettings = new Lazy<IUserSettings>(() => { return localUserService.Value.GetSettingsForLocalAddress(Sender); });

			Trace = trace;
		}

		/// <summary>
		/// Gets the sender.
		/// </summary>
		/// <value>The sender.</value>
		public EmailAddress Sender
		{
			get
			{
				// The envelope sender takes precedence over the author. When both are empty, Empty
				// is returned instead of null.
				if (_Fork.Envelope.Sender.IsNotNullOrEmpty())
				{
					return _Fork.Envelope.Sender;
				}

				if (_Fork.Mail.Author.IsNotNullOrEmpty())
				{
					// An author is used only when the envelope has no sender.
					return (EmailAddress)_Fork.Mail.Author;
				}

				return EmailAddress.Empty;
			}
		}

		/// <summary>
		/// Gets the recipient.
		/// </summary>
		/// <value>The recipient.</value>
		public EmailAddress Recipient { get; }

		/// <summary>
		/// Gets the trace instance.
		/// </summary>
		public Trace Trace { get; }

		/// <summary>
		/// Gets the mail subject.
		/// </summary>
		public string Subject => _Fork.Mail.Subject;

		/// <summary>
		/// Gets the html representation of the mail body.
		/// </summary>
		public string HtmlBody => _Fork.Mail.HtmlBody.ReadAll(true).Trim();

		/// <summary>
		/// Gets the text representation of the mail body.
		/// </summary>
		public string TextBody => _Fork.Mail.TextBody.ReadAll(true).Trim();

		/// <summary>
		/// Gets the date on which the message was sent.
		/// </summary>
		public DateTime DateSent => _Fork.Mail.DateSent ?? Time.Now();

		/// <summary>
		/// Gets the settings for the sender.
		/// </summary>
		public IUserSettings UserSettings => _UserSettings.Value;

		/// <summary>
		/// Gets a header value from the message
		/// </summary>
		/// <param name="name">The name of the header.</param>
		/// <param name="value">The value.</param>
		/// <returns><c>true</c> if the header has been found and the value has been retrieved.</returns>
		public bool TryGetHeaderValue(string name, out string value)
		{
			// Repeated headers are joined with one space, so two headers "a" and "b" yield "a b".
			// A missing header returns false.
			return _Fork.Mail.Headers.TryGetValue(name, out value, MultipleHeaderHandling.Merge, " ");
		}
	}
}
