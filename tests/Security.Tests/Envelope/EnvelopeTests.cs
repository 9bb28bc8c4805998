/*
 * Tests the SMTP Envelope, aliased as SmtpEnvelope because its name clashes with this namespace.
 * The tests cover disabling recipients, refusing duplicate addresses, round trips through both
 * serializers, reading an older stored layout, and ChangeSender. RoundTrip writes the envelope to
 * a memory stream, rewinds it and reads a new instance back. The rebuilt copy is then used as a
 * live envelope to show that its internal lookup still works.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.Net;
using Xunit;
using SmtpEnvelope = Brarebex.EvdaDor.Net.Smtp.Envelope;

namespace Security.Tests.Envelope
{
	public class EnvelopeTests
	{
		private static Recipient R(string address) => new Recipient(new EmailAddress(address));

		[Fact]
		public void DisableRecipient_MovesTheRecipientOutOfTheActiveList()
		{
			var envelope = new SmtpEnvelope(new EmailAddress("sender@example.com"), new[] { R("a@example.com"), R("b@example.com") });

			// Recipients are matched by address, whatever the case.
			envelope.DisableRecipient(R("A@Example.com"));

			// The disabled recipient leaves Recipients and appears only in DisabledRecipients.
			Assert.Equal(new[] { R("b@example.com") }, envelope.Recipients);
			Assert.Equal(new[] { R("a@example.com") }, envelope.DisabledRecipients);
			// Disabling it a second time throws, because it is no longer among the active
			// recipients.
			Assert.Throws<ArgumentException>(() => envelope.DisableRecipient(R("a@example.com")));
		}

		[Fact]
		public void Constructor_RejectsTwoRecipientsWithTheSameAddress()
		{
			// Two addresses that differ only in case count as the same recipient, so the
			// constructor refuses them.
			Assert.Throws<InvalidOperationException>(() =>
				new SmtpEnvelope(new EmailAddress("sender@example.com"), new[] { R("a@example.com"), R("A@EXAMPLE.COM") }));
		}

		[Theory]
		[InlineData("binary")]
		[InlineData("datacontract")]
		public void Serialization_KeepsSenderRecipientsDisabledRecipientsAndSettings(string format)
		{
			var envelope = new SmtpEnvelope(new EmailAddress("sender@example.com"), new[] { R("a@example.com"), R("b@example.com") }, "session-1", ReturnContentRequestType.Full);
			envelope.DisableRecipient(R("a@example.com"));

			SmtpEnvelope copy = RoundTrip(envelope, format);

			Assert.Equal(new EmailAddress("sender@example.com"), copy.Sender);
			Assert.Equal("session-1", copy.Id);
			Assert.Equal(ReturnContentRequestType.Full, copy.ReturnContentRequestType);
			Assert.Equal(new[] { R("b@example.com") }, copy.Recipients);
			Assert.Equal(new[] { R("a@example.com") }, copy.DisabledRecipients);

			// The rebuilt recipient list still works by address.
			copy.DisableRecipient(R("b@example.com"));
			// Disabling the last active recipient after the round trip leaves the active list
			// empty, so lookup by address works on the deserialized copy.
			Assert.Empty(copy.Recipients);
		}

		[Fact]
		public void Deserialization_ReadsEnvelopesWithTheSenderAsStringAndNoDisabledRecipients()
		{
			SmtpEnvelope copy = RoundTrip(new LegacyEnvelope(), "binary");

			Assert.Equal(new EmailAddress("sender@example.com"), copy.Sender);
			Assert.Equal(new[] { R("a@example.com") }, copy.Recipients);
			Assert.Empty(copy.DisabledRecipients);
		}

		// Writes an envelope as older versions did: the sender as a string and no disabled recipients.
		[Serializable]
		private sealed class LegacyEnvelope : ISerializable
		{
			/// <summary>
			/// SetType makes BinaryFormatter record SmtpEnvelope as the stored type, so Deserialize
			/// builds a real SmtpEnvelope from these values. The sender is written as a string and
			/// no disabled-recipients entry is written at all, so reading must cope with both.
			/// </summary>
			public void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.SetType(typeof(SmtpEnvelope));
				info.AddValue("Sender", "sender@example.com");
				info.AddValue("Recipients", new[] { R("a@example.com") });
				info.AddValue("Id", "session-1");
				info.AddValue("ReturnContentRequestType", ReturnContentRequestType.HeadersOnly);
			}
		}

		/// <summary>
		/// The parameter is object so LegacyEnvelope can be written too. The data contract branch
		/// is only used with real envelopes.
		/// </summary>
		private static SmtpEnvelope RoundTrip(object envelope, string format)
		{
			var stream = new MemoryStream();
			if (format == "datacontract")
			{
				var serializer = new DataContractSerializer(typeof(SmtpEnvelope));
				serializer.WriteObject(stream, envelope);
				// The stream must be rewound before reading, or the reader would start at the end.
				stream.Position = 0;
				return (SmtpEnvelope)serializer.ReadObject(stream);
			}

			var formatter = new BinaryFormatter();
			formatter.Serialize(stream, envelope);
			stream.Position = 0;
			return (SmtpEnvelope)formatter.Deserialize(stream);
		}

		[Fact]
		public void ChangeSender_KeepsActiveRecipientsIdAndReturnContent()
		{
			var envelope = new SmtpEnvelope(new EmailAddress("sender@example.com"), new[] { R("a@example.com"), R("b@example.com") }, "session-1", ReturnContentRequestType.Full);
			envelope.DisableRecipient(R("a@example.com"));

			// Only the active recipient b is carried over. The disabled a is not kept in
			// DisabledRecipients of the new envelope.
			var changed = envelope.ChangeSender(EmailAddress.Empty);

			Assert.Equal(EmailAddress.Empty, changed.Sender);
			Assert.Equal("session-1", changed.Id);
			Assert.Equal(ReturnContentRequestType.Full, changed.ReturnContentRequestType);
			Assert.Equal(new[] { R("b@example.com") }, changed.Recipients);
			Assert.Empty(changed.DisabledRecipients);
		}
	}
}
