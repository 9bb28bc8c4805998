using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml.Linq;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// Provides access to the EvdaDor event log entries.
	/// </summary>
	[UsedImplicitly]
	public sealed class EventLogService : IEventLogService
	{
		private const string EvdaDorLogName = "Net at Work Mail Gateway";

		/// <summary>
		/// This order decides the order of the provider clauses in the query.
		/// </summary>
		private static readonly EvdaDorRoles[] RolesToCheck = { EvdaDorRoles.Gateway, EvdaDorRoles.Management, EvdaDorRoles.Local, EvdaDorRoles.Intranet, EvdaDorRoles.EnqsigWebPortal };

		/// <summary>
		/// Retrieves the specified number of event log entries with their types and roles from the log source.
		/// </summary>
		/// <param name="logEntryTypes">The type of log entries.</param>
		/// <param name="roles">The roles from which to read logs.</param>
		/// <param name="rowOffset">Amount of log entries to skip from top.</param>
		/// <param name="rowCount">The total amount.</param>
		/// <returns>The list of log entries.</returns>
		public IEnumerable<EventLogEntry> GetEvents(LogEntryTypes logEntryTypes, EvdaDorRoles roles, int rowOffset, int rowCount)
		{
			if (logEntryTypes == LogEntryTypes.None)
			{
				return Enumerable.Empty<EventLogEntry>();
			}

			// Roles whose event source is not registered are dropped, so the query names only
			// known providers. When none remain, the result is empty.
			roles = RemoveNonExistingSources(roles);

			if (roles == EvdaDorRoles.None)
			{
				return Enumerable.Empty<EventLogEntry>();
			}

			StringBuilder queryString = new StringBuilder();
			// This builds an XPath such as "*[System[Provider[@Name='Gateway Role' or ...] and
			// (Level=3 or ...) and " and then trims it.
			queryString.AppendFormat(@"*[System[", Array.Empty<object>());

			if (roles != EvdaDorRoles.None)
			{
				int length = queryString.Length;
				queryString.Append("Provider[");
				// The non-short-circuiting | makes every role append its clause, not just the
				// first match.
				if (RolesToCheck.Aggregate(false, (current, roleToCheck) => current | AddRoleRestriction(roles, roleToCheck, queryString)))
				{
					// This removes the trailing "or " of the last provider clause.
					queryString.Length -= 3;
					queryString.Append("] and ");
				}
				else
				{
					// When no provider clause was written, the text goes back to its state before
					// "Provider[".
					queryString.Length = length;
				}
			}

			if (logEntryTypes != LogEntryTypes.None)
			{
				queryString.Append("(");

				if (logEntryTypes.HasFlag(LogEntryTypes.Information))
				{
					queryString.Append("Level=5 or Level=4 or ");
				}

				if (logEntryTypes.HasFlag(LogEntryTypes.Warning))
				{
					queryString.Append("Level=3 or ");
				}

				if (logEntryTypes.HasFlag(LogEntryTypes.Error))
				{
					queryString.Append("Level=2 or Level=1 or ");
				}

				// This removes the trailing "or " of the last level clause.
				queryString.Length -= 3;
				queryString.Append(") and ");
			}

			// This strips "and " plus the preceding space from the final " and ", leaving the
			// closing ")" or "]" before "]]".
			queryString.Length -= 5;
			queryString.Append("]]");

			XElement query = new XElement("QueryList",
				new XElement("Query",
					new XAttribute("Id", 0),
					new XAttribute("Path", EvdaDorLogName),

					new XElement("Select",
						new XAttribute("Path", EvdaDorLogName),
						queryString)));

			try
			{
				// With reverse direction the newest entries come first, so rowOffset skips the
				// newest ones.
				EventLogQuery eventLogQuery = new EventLogQuery(
					EvdaDorLogName,
					PathType.LogName,
					query.ToString(SaveOptions.DisableFormatting))
				{
					ReverseDirection = true
				};

				using (EventLogReader logReader = new EventLogReader(eventLogQuery))
				{
					logReader.Seek(SeekOrigin.Begin, rowOffset);
					// The entries are read before the reader is disposed.
					return ReadEvents(logReader, rowCount).ToList();
				}
			}
			catch (Exception ex)
			{
				// Any failure is wrapped, and the query text is added to the message.
				throw new InvalidOperationException($"Failed to query the eventlog. {ex.Message}\r\n\r\nQuery: {query}", ex);
			}
		}

		private static EvdaDorRoles RemoveNonExistingSources(EvdaDorRoles roles)
		{
			foreach (EvdaDorRoles roleToCheck in RolesToCheck)
			{
				if (roles.HasFlag(roleToCheck))
				{
					bool sourceExists;
					try
					{
						// A SecurityException while probing a source counts as a missing source.
						sourceExists = EventLog.SourceExists(EventLogSources.SourceNames[roleToCheck]);
					}
					catch (SecurityException)
					{
						sourceExists = false;
					}

					if (!sourceExists)
					{
						roles = roles & ~roleToCheck;
					}
				}
			}

			return roles;
		}

		/// <summary>
		/// Appends a provider restriction for the given role to the query string, if the role is selected.
		/// </summary>
		/// <param name="roles">The selected roles.</param>
		/// <param name="roleToCheck">The role to add.</param>
		/// <param name="queryString">The query being built.</param>
		private static bool AddRoleRestriction(EvdaDorRoles roles, EvdaDorRoles roleToCheck, StringBuilder queryString)
		{
			if (!roles.HasFlag(roleToCheck))
			{
				return false;
			}
			queryString.AppendFormat(@"@Name='{0}' or ", EventLogSources.SourceNames[roleToCheck]);
			return true;
		}

		/// <summary>
		/// Extracts the log entries from the number of event log entries.
		/// </summary>
		/// <param name="logReader">The collection of log entries being read.</param>
		/// <param name="rowCount">The number of entries to read.</param>
		/// <returns>The list of log entries.</returns>
		[NotNull]
		private static IEnumerable<EventLogEntry> ReadEvents([NotNull] EventLogReader logReader, int rowCount)
		{
			if (logReader == null)
			{
				throw new ArgumentNullException(nameof(logReader));
			}

			// Read into a list rather than by an iterator: an iterator would keep the reader in a field
			// of a compiled class, and Mono, which has no EventLogReader, could then not load that class
			// when the assembly's types are scanned.
			var entries = new List<EventLogEntry>();

			// The do-while reads at least one entry, even when rowCount is zero or less.
			int count = 0;
			do
			{
				count++;
				EventLogRecord eventRecord = (EventLogRecord)logReader.ReadEvent();
				if (eventRecord == null)
				{
					break;
				}

				// This sets the current thread's culture before FormatDescription runs.
				Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfoByIetfLanguageTag("en-us");

				entries.Add(new EventLogEntry
				{
					Message = eventRecord.FormatDescription(),
					EventId = eventRecord.Id,
					EntryType = GetEntryTypeFromLevel(eventRecord.Level),
					TimeGenerated = eventRecord.TimeCreated ?? DateTime.MinValue,
					Source = eventRecord.ProviderName
				});
			}
			while (count < rowCount);

			return entries;
		}

		/// <summary>
		/// Levels 1 and 2 map to Error and 3 to Warning. Levels 4, 5, others and null map to
		/// Information, matching the level filter in the query.
		/// </summary>
		private static EventLogEntryType GetEntryTypeFromLevel(byte? level)
		{
			if (level == null)
			{
				return EventLogEntryType.Information;
			}

			switch (level)
			{
				case 1:
				case 2:
					return EventLogEntryType.Error;
				case 3:
					return EventLogEntryType.Warning;
				default:
					return EventLogEntryType.Information;
			}
		}
	}
}
