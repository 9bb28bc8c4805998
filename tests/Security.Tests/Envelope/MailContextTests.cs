/*
 * Tests how a MailContext splits its recipients into forks. CreateSplitContext starts with three
 * recipients, replaces the single fork with an encrypted fork for a and a plain fork for b, and
 * records c as dropped. The tests check that each fork owns its own copy of the mail and that the
 * context's own envelope is untouched. They also check that Clone copies forks and dropped
 * recipients independently, that a context without mail can be cloned, and that SetMail gives
 * every fork the new mail while keeping its recipients.
 */
using System.IO;
using System.Linq;
using System.Text;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.Net;
using Xunit;
using SmtpEnvelope = Brarebex.EvdaDor.Net.Smtp.Envelope;

namespace Security.Tests.Envelope
{
	public class MailContextTests
	{
		private static Recipient R(string address) => new Recipient(new EmailAddress(address));

		/// <summary>
		/// A minimal message with only the given subject and a short plain-text body.
		/// </summary>
		private static Mail ParseMail(string subject) =>
			new Mail(new MemoryStream(Encoding.ASCII.GetBytes("Subject: " + subject + "\r\nContent-Type: text/plain\r\n\r\nHello\r\n")));

		// Splits the single fork of a new context into one fork per group of recipients and drops the third recipient.
		private static MailContext CreateSplitContext()
		{
			var context = new MailContext(new SmtpEnvelope(new EmailAddress("sender@example.com"), new[] { R("a@example.com"), R("b@example.com"), R("c@example.com") }), ParseMail("Original"), null);
			// A new context starts with exactly one fork holding all its recipients.
			MailFork original = context.Forks.Single();
			MailFork encrypted = original.ForkForRecipients(new[] { R("a@example.com") });
			encrypted.RequireEncryption();
			MailFork plain = original.ForkForRecipients(new[] { R("b@example.com") });
			// The two new forks take the original's place in this order, which is why Forks[0] is
			// the encrypted one in the tests.
			context.ReplaceOrAppendFork(original, new[] { encrypted, plain });
			context.DroppedRecipients.Add(new DroppedRecipient(R("c@example.com"), DropReason.CannotEncrypt));
			return context;
		}

		[Fact]
		public void Forks_SplitRecipientsIntoGroupsWithTheirOwnMail()
		{
			MailContext context = CreateSplitContext();

			Assert.Equal(new[] { R("a@example.com") }, context.Forks[0].Envelope.Recipients);
			Assert.Equal(new[] { R("b@example.com") }, context.Forks[1].Envelope.Recipients);
			Assert.Equal(CryptographicStatus.Encrypted, context.Forks[0].RequestedCryptographicStatus);
			Assert.All(context.Forks, fork => Assert.Equal("sender@example.com", fork.Envelope.Sender.ToString()));
			Assert.All(context.Forks, fork => Assert.Equal("Original", fork.Mail.Subject));
			// Each fork carries a separate Mail instance, and neither is the context's own mail.
			Assert.NotSame(context.Forks[0].Mail, context.Forks[1].Mail);
			Assert.NotSame(context.Mail, context.Forks[0].Mail);
			// The envelope of the context itself is not changed by forking.
			Assert.Equal(3, context.Envelope.Recipients.Count);
		}

		[Fact]
		public void Clone_CopiesForksAndDroppedRecipientsIndependently()
		{
			MailContext context = CreateSplitContext();

			MailContext clone = context.Clone();
			// Removing the clone's first fork leaves the original context with both forks, as
			// checked below.
			clone.RemoveForks(clone.Forks.Take(1).ToList());
			clone.DroppedRecipients.Clear();

			Assert.Equal(new[] { R("b@example.com") }, clone.Forks.Single().Envelope.Recipients);
			Assert.Equal(2, context.Forks.Count);
			// Comparing with a newly built DroppedRecipient passes only because dropped recipients
			// compare by value.
			Assert.Equal(new[] { new DroppedRecipient(R("c@example.com"), DropReason.CannotEncrypt) }, context.DroppedRecipients);
			Assert.Equal("Original", clone.Mail.Subject);
			Assert.NotSame(context.Mail, clone.Mail);
		}

		[Fact]
		public void Clone_OfAContextWhoseMailIsNotYetReceived_KeepsTheRecipients()
		{
			// A null mail stands for a message whose data has not been received yet.
			var context = new MailContext(new SmtpEnvelope(new EmailAddress("sender@example.com"), R("a@example.com")), null, null);

			MailContext clone = context.Clone();

			Assert.Equal(new[] { R("a@example.com") }, clone.Forks.Single().Envelope.Recipients);
			// The cloned fork keeps the recipient and keeps a null mail.
			Assert.Null(clone.Forks.Single().Mail);
		}

		[Fact]
		public void SetMail_GivesEveryForkTheNewMailAndKeepsItsRecipients()
		{
			MailContext context = CreateSplitContext();

			context.SetMail(ParseMail("Replaced"));

			Assert.Equal(new[] { R("a@example.com") }, context.Forks[0].Envelope.Recipients);
			Assert.Equal(new[] { R("b@example.com") }, context.Forks[1].Envelope.Recipients);
			Assert.All(context.Forks, fork => Assert.Equal("Replaced", fork.Mail.Subject));
			Assert.NotSame(context.Forks[0].Mail, context.Forks[1].Mail);
			// MailHeaders reads from the new mail, not from the one the context was built with.
			Assert.Equal("Replaced", context.MailHeaders.GetValueOrDefault("Subject"));
		}
	}
}
