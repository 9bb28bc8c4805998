/*
 * Reads processing instructions from "X-Instruction-" headers and checks that they follow the mail
 * through a fork, a header import, and serialization followed by re-parsing. Extract turns each
 * matching header into a boolean instruction when its value parses as a bool, and into a string
 * instruction otherwise. AssertInstructions holds the expected result used at every step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.Net;
using Xunit;
using SmtpEnvelope = Brarebex.EvdaDor.Net.Smtp.Envelope;

namespace Security.Tests.Envelope
{
	public class ProcessingInstructionTests
	{
		/// <summary>
		/// The prefix is matched without regard to case and cut off to form the instruction name.
		/// For example, "X-Instruction-Encrypt" becomes "Encrypt".
		/// </summary>
		private const string Prefix = "X-Instruction-";

		/// <summary>
		/// Reads instructions from the headers "X-Instruction-name: value", as a gateway module would.
		/// </summary>
		private static IEnumerable<ProcessingInstruction> Extract(SmtpHeaderCollection headers) =>
			headers.Where(h => h.Name.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
				.Select(h => bool.TryParse(h.RawValue.Trim(), out bool flag)
					? (ProcessingInstruction)new BooleanProcessingInstruction(h.Name.Substring(Prefix.Length), flag)
					: new StringProcessingInstruction(h.Name.Substring(Prefix.Length), h.RawValue.Trim()));

		private static Mail ParseMail(string text) => new Mail(new MemoryStream(Encoding.ASCII.GetBytes(text)));

		private static void AssertInstructions(ProcessingInstructionCollection instructions)
		{
			// Exactly two names remain although Template appears twice. Sorting keeps the check
			// independent of order.
			Assert.Equal(new[] { "Encrypt", "Template" }, instructions.Select(i => i.Name).OrderBy(n => n).ToArray());
			Assert.True(instructions.Get<BooleanProcessingInstruction>("Encrypt").Value);
			// Of the two Template headers, the first value, "secure", is the one kept.
			Assert.True(instructions.TryGet("Template", out StringProcessingInstruction template));
			Assert.Equal("secure", template.Value);
			// TryGet on a missing name returns false and sets the out value to null.
			Assert.False(instructions.TryGet("Sign", out BooleanProcessingInstruction missing));
			Assert.Null(missing);
		}

		[Fact]
		public void ExtractedInstructions_TravelWithTheMailThroughForksAndSerialisation()
		{
			Mail mail = ParseMail(
				"Subject: Hi\r\n" +
				"X-Instruction-Encrypt: true\r\n" +
				"X-Instruction-Template: secure\r\n" +
				"X-Instruction-Template: other\r\n" +
				"Content-Type: text/plain\r\n\r\nHello\r\n");

			// Extracting twice, and a header given twice, add each instruction only once.
			mail.Headers.ExtractProcessingInstructions(Extract);
			mail.Headers.ExtractProcessingInstructions(Extract);
			AssertInstructions(mail.Headers.ProcessingInstructions);

			var context = new MailContext(new SmtpEnvelope(new EmailAddress("sender@example.com"), new Recipient(new EmailAddress("a@example.com"))), mail, null);
			// Forking for another recipient copies the mail, and its headers keep the
			// instructions.
			Mail forked = context.Forks.Single().ForkForRecipients(new[] { new Recipient(new EmailAddress("b@example.com")) }).Mail;
			AssertInstructions(forked.Headers.ProcessingInstructions);

			var imported = new SmtpHeaderCollection();
			imported.Import(forked.Headers);
			AssertInstructions(imported.ProcessingInstructions);

			var stream = new MemoryStream();
			// The instruction headers are written back when serialized, so extracting again after
			// re-parsing finds the same instructions.
			forked.SerializeAsync(stream).GetAwaiter().GetResult();
			Mail reparsed = ParseMail(Encoding.ASCII.GetString(stream.ToArray()));
			reparsed.Headers.ExtractProcessingInstructions(Extract);
			AssertInstructions(reparsed.Headers.ProcessingInstructions);
		}
	}
}
