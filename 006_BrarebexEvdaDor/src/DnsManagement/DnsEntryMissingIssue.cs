/*
 * Actionable warning about one DNS entry that is missing or could not be checked. Its Id is the
 * fixed prefix plus the DNS entry, so every report for the same entry carries the same Id. Format
 * picks the message text by error kind, and Execute reruns the supplied check in the background.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using JetBrains.Annotations;

using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.DnsManagement;
using Brarebex.EvdaDor.Properties;

namespace Brarebex.EvdaDor.DnsManagement
{
	internal class DnsEntryMissingIssue : IActionableIssue
	{
		private const string IssueIdPrefix = "DnsEntryMissingIssue_";

		private readonly string _Name;

		[NotNull]
		private readonly string _DnsEntry;

		private readonly DnsEntryValidationError _ValidationError;

		private readonly Func<string>            _CategoryProvider;
		private readonly Func<Task>              _CheckDnsEntryAction;

		public DnsEntryMissingIssue([NotNull] string dnsEntry, [NotNull] string name, DnsEntryValidationError validationError, [NotNull] Func<string> categoryProvider, [CanBeNull] Func<Task> checkDnsEntryAction)
		{
			// Rejects values outside the enum. None is accepted, and it is the value the
			// monitoring service uses when it marks an issue solved.
			if (!Enum.IsDefined(typeof (DnsEntryValidationError), validationError))
				throw new InvalidEnumArgumentException(nameof(validationError), (int) validationError, typeof (DnsEntryValidationError));

			_Name = name ?? throw new ArgumentNullException(nameof(name));
			_DnsEntry = dnsEntry;
			_ValidationError = validationError;
			_CategoryProvider = categoryProvider ?? throw new ArgumentNullException(nameof(categoryProvider));
			_CheckDnsEntryAction = checkDnsEntryAction;
		}

		public Severity Severity => Severity.Warning;

		public string Id => IssueIdPrefix + _DnsEntry;

		public string ClaimResource => "http://mailgateway.example/identity/resources/peopleandidentities";

		public void Format(FormatAction formatAction)
		{
			// For None no text is written, because neither case applies.
			switch (_ValidationError)
			{
				case DnsEntryValidationError.DnsRecordMissing:
					formatAction.Invoke(Resources.DnsEntryMissingIssue_Format_EntryMissing, _DnsEntry, _CategoryProvider());
					break;
				case DnsEntryValidationError.Error:
					formatAction.Invoke(Resources.DnsEntryMissingIssue_Format_GenericError, _DnsEntry, _CategoryProvider());
					break;
			}
		}

		public void Execute()
		{
			// Starts the check on the thread pool and returns at once. CanExecute reports false
			// when no action was given.
			Task.Run(() => _CheckDnsEntryAction());
		}

		public string ActionName => Resources.DnsEntryMissingIssue_ActionName;

		public bool CanExecute()
		{
			return _CheckDnsEntryAction != null;
		}
	}
}
