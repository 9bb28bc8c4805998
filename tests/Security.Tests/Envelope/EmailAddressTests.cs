/*
 * Checks that EmailAddress.Parse strips whitespace, angle brackets and source routes; keeps quoted
 * local parts, address literals and non-ASCII names; turns "<>" into an empty address; and rejects
 * malformed input with FormatException.
 */
using System;
using Brarebex.Net;
using Xunit;

namespace Security.Tests.Envelope
{
	public class EmailAddressTests
	{
		[Theory]
		[InlineData(" <User.Name+tag@Example.COM> ", "User.Name+tag@Example.COM")]
		[InlineData("<>", "")]
		[InlineData("@relay1,@relay2:user@example.com", "user@example.com")]
		[InlineData("\"a@b\\\"c\"@example.com", "\"a@b\\\"c\"@example.com")]
		[InlineData("user@[192.168.0.1]", "user@[192.168.0.1]")]
		[InlineData("müller@bücher.de", "müller@bücher.de")]
		[InlineData("a..b@example.com", null)]
		[InlineData("a b@example.com", null)]
		[InlineData("user@-example.com", null)]
		[InlineData("user@", null)]
		[InlineData("example.com", null)]
		public void Parse_AcceptsEnvelopeAddressesAndRejectsMalformedOnes(string input, string expected)
		{
			// A null expectation marks input that must be rejected.
			if (expected == null)
			{
				Assert.Throws<FormatException>(() => EmailAddress.Parse(input));
				return;
			}

			EmailAddress address = EmailAddress.Parse(input);

			Assert.Equal(expected, address.ToString());
			// Addresses compare without regard to case.
			Assert.Equal(address, EmailAddress.Parse(expected.ToUpperInvariant()));
		}
	}
}
