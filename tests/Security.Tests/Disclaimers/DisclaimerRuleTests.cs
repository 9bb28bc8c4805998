/*
 * Checks disclaimer rule conditions against a mail fork built from a fixed plain-text message. It
 * also checks which rule is picked after the rule set has made a JSON replication round trip.
 * Context builds the evaluation context, Groups stands in for the local user service and records
 * whose groups were requested, and Pick chooses among rules. Conditions take a match type, terms,
 * a target and a flag; the assertions show that the flag makes matching case-sensitive when true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Brarebex.EvdaDor;
using Brarebex.EvdaDor.Disclaimer;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.EvdaDor.Replication;
using Brarebex.Net;
using InfiniTec.Diagnostics;
using Newtonsoft.Json;
using Xunit;
using SmtpEnvelope = Brarebex.EvdaDor.Net.Smtp.Envelope;

namespace Security.Tests.Disclaimers
{
	public class DisclaimerRuleTests
	{
		/// <summary>
		/// Serves as both the user service and the settings it returns: every address yields the
		/// same group list, and the last address requested is kept in LookedUp.
		/// </summary>
		private sealed class Groups : ILocalUserService, IUserSettings
		{
			private readonly string[] _Groups;
			public Groups(params string[] groups) { _Groups = groups; }
			IEnumerable<string> IUserSettings.Groups => _Groups;
			public EmailAddress LookedUp { get; private set; }
			public IUserSettings GetSettingsForLocalAddress(EmailAddress address) { LookedUp = address; return this; }
		}

		private static DisclaimerRuleEvaluationContext Context(string envelopeSender, Groups groups, string extraHeaders = "")
		{
			// The message has From, Subject and Date headers, optional extra headers, and a body
			// that mentions figures but never the word confidential.
			var mail = new Mail(new MemoryStream(Encoding.ASCII.GetBytes(
				"From: Author <author@example.com>\r\nSubject: Quarterly Report\r\nDate: Tue, 10 Mar 2026 09:00:00 +0000\r\n" + extraHeaders +
				"Content-Type: text/plain\r\n\r\nPlease find the figures attached.\r\n")));
			var fork = new MailFork(new SmtpEnvelope(envelopeSender == null ? EmailAddress.Empty : new EmailAddress(envelopeSender), new Recipient(new EmailAddress("partner@example.org"))), mail);
			return new DisclaimerRuleEvaluationContext(fork, new EmailAddress("partner@example.org"), new Lazy<ILocalUserService>(() => groups), new Trace("Tests.Disclaimer"));
		}

		// The first enabled rule, by index, whose conditions all match and none of whose exceptions match.
		private static DisclaimerRule Pick(IEnumerable<DisclaimerRule> rules, IDisclaimerRuleEvaluationContext context) =>
			rules.Where(r => r.IsEnabled).OrderBy(r => r.Index)
			     .FirstOrDefault(r => r.Conditions.All(c => c.IsMatch(context)) && !r.Exceptions.Any(c => c.IsMatch(context)));

		[Fact]
		public void Rules_PickTheFirstWhoseConditionsMatchAndSurviveReplication()
		{
			// The group name differs in case from the condition's sales-team, so group membership
			// is compared without regard to case.
			var groups = new Groups("Sales-Team");
			// There are two X-Department headers. The case-sensitive exact term Sales EMEA matches
			// only because their values are joined with a space, and the lower-case header name
			// shows that header names are compared without regard to case.
			DisclaimerRuleEvaluationContext context = Context("sales@example.com", groups, "X-Department: Sales\r\nX-Department: EMEA\r\n");
			// The Marketing rule fails because neither header value is exactly Marketing. Every
			// Sales condition holds, including the date range that starts at the Date header
			// itself, and its confidential exception is absent, so Sales is picked.
			var rules = new[]
			{
				new DisclaimerRuleInfo(1, new DisclaimerRule("Marketing", 7, 0, true, new DisclaimerRuleCondition[] { new HeaderContainsCondition(MatchType.ExactMatch, new[] { "Marketing" }, "X-Department", false) }, null, true, InsertionStrategy.Top), DateTime.UtcNow, DateTime.UtcNow),
				new DisclaimerRuleInfo(2, new DisclaimerRule("Sales", 8, 1, true,
					new DisclaimerRuleCondition[]
					{
						new ContainsCondition(MatchType.Contains, new[] { "report" }, MatchTarget.Subject, false),
						new HeaderContainsCondition(MatchType.ExactMatch, new[] { "Sales EMEA" }, "x-department", true),
						new DateRangeCondition(new DateTime(2026, 3, 10, 9, 0, 0, DateTimeKind.Utc).ToLocalTime(), null),
						new SenderIsInGroupCondition(new[] { "sales-team" })
					},
					new DisclaimerRuleCondition[] { new ContainsCondition(MatchType.Contains, new[] { "confidential" }, MatchTarget.Body, false) },
					false, InsertionStrategy.Bottom), DateTime.UtcNow, DateTime.UtcNow)
			};

			// The rules travel to the gateway as a replication artefact; the conditions keep their concrete types.
			JsonSerializer serializer = ReplicationService.CreateSerializer();
			var json = new StringWriter();
			// The artefact is written and read as its base type ReplicationArtifact, so the cast
			// and the condition checks below succeed only if the serializer restores the concrete
			// types.
			serializer.Serialize(json, new DisclaimerRuleConfigurationReplicationArtefact(rules), typeof(ReplicationArtifact));
			var received = (DisclaimerRuleConfigurationReplicationArtefact)serializer.Deserialize<ReplicationArtifact>(new JsonTextReader(new StringReader(json.ToString())));

			DisclaimerRule picked = Pick(received.Rules, context);

			Assert.Equal("Sales", picked.Name);
			Assert.Equal(InsertionStrategy.Bottom, picked.InsertionStrategy);
			// The group condition looked up the envelope sender.
			Assert.Equal(new EmailAddress("sales@example.com"), groups.LookedUp);
			// A body term named as an exception turns the rule off again.
			var excepted = new DisclaimerRule("Sales", 8, 1, true, picked.Conditions, new[] { new ContainsCondition(MatchType.Contains, new[] { "FIGURES" }, MatchTarget.Body, false) }, false, InsertionStrategy.Bottom);
			Assert.Null(Pick(new[] { excepted }, context));
		}

		[Fact]
		public void ContainsConditions_AnchorTermsByMatchTypeAndCase()
		{
			DisclaimerRuleEvaluationContext context = Context("sales@example.com", new Groups());

			// Any one term is enough: "x" fails, while "quarterly" matches the start of Quarterly
			// Report regardless of case.
			Assert.True(new ContainsCondition(MatchType.StartsWith, new[] { "x", "quarterly" }, MatchTarget.Subject, false).IsMatch(context));
			// Report appears in the subject, but not at its start.
			Assert.False(new ContainsCondition(MatchType.StartsWith, new[] { "Report" }, MatchTarget.Subject, false).IsMatch(context));
			Assert.True(new ContainsCondition(MatchType.EndsWith, new[] { "Report" }, MatchTarget.Subject, true).IsMatch(context));
			// With case-sensitivity on, "report" no longer matches the subject's "Report".
			Assert.False(new ContainsCondition(MatchType.EndsWith, new[] { "report" }, MatchTarget.Subject, true).IsMatch(context));
			// ExactMatch needs the whole subject, not one word of it.
			Assert.False(new ContainsCondition(MatchType.ExactMatch, new[] { "Quarterly" }, MatchTarget.Subject, false).IsMatch(context));
			// Terms are literal: a dot matches only a dot.
			Assert.True(new ContainsCondition(MatchType.EndsWith, new[] { ".org" }, MatchTarget.Recipient, false).IsMatch(context));
			Assert.False(new ContainsCondition(MatchType.Contains, new[] { "example.org" }, MatchTarget.Sender, false).IsMatch(context));
			// A missing header never matches.
			Assert.False(new HeaderContainsCondition(MatchType.Contains, new[] { "" }, "X-Missing", false).IsMatch(context));
		}

		[Fact]
		public void Context_FallsBackToTheAuthorAndDateRangeIsInclusive()
		{
			var groups = new Groups("Other");
			// With no envelope sender, the context falls back to the From address, both for Sender
			// and for the group lookup.
			DisclaimerRuleEvaluationContext context = Context(null, groups);
			DateTime sent = context.DateSent;

			Assert.Equal(new EmailAddress("author@example.com"), context.Sender);
			Assert.False(new SenderIsInGroupCondition(new[] { "sales-team" }).IsMatch(context));
			Assert.Equal(new EmailAddress("author@example.com"), groups.LookedUp);
			// The range includes both ends: a range set exactly to the send time matches, but one
			// that ends or starts a second away does not.
			Assert.True(new DateRangeCondition(sent, sent).IsMatch(context));
			Assert.False(new DateRangeCondition(null, sent.AddSeconds(-1)).IsMatch(context));
			Assert.False(new DateRangeCondition(sent.AddSeconds(1), null).IsMatch(context));
		}
	}
}
