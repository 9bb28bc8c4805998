/*
 * Tests SMTP reply parsing and formatting. The internal Parse, reached by reflection with the text
 * split into lines, must take a reply's code, severity, enhanced status code and text up to the
 * last line of a multi-line reply, and must yield an empty reply for lines without a leading
 * three-digit code. The predefined static replies and the greeting and EHLO builders are checked
 * against their exact text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brarebex.EvdaDor.ProxySystem;
using Xunit;

namespace Security.Tests.ProxySystem
{
    public class SmtpReplyTests
    {
        // Parse is internal: the SMTP client of the product reads the lines of a reply with it.
        private static SmtpReply Parse(string reply) =>
            (SmtpReply)typeof(SmtpReply).GetMethod("Parse", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { reply.Split(new[] { "\r\n" }, StringSplitOptions.None) });

        /// <summary>
        /// Reads a static reply field by name, public or not, so the theory below can name the
        /// replies as strings.
        /// </summary>
        private static SmtpReply Standard(string name) =>
            (SmtpReply)typeof(SmtpReply).GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        [Fact]
        public void AMultiLineReplyIsReadUpToItsLastLine()
        {
            // 250 followed by a space marks the third line as the last one, so the fourth line,
            // 221, belongs to a separate reply and is not read.
            SmtpReply reply = Parse("250-first\r\n250-second\r\n250 last\r\n221 next reply");

            Assert.Equal(250, reply.StatusCode);
            Assert.Equal(StatusCodeSeverity.Positive, reply.Severity);
            Assert.Equal(new[] { "first", "second", "last" }, reply.Lines);
        }

        [Theory]
        [InlineData("250 OK", 250, "2.0.0", "OK")]
        [InlineData("550 5.1.1 User unknown", 550, "5.1.1", "User unknown")]
        [InlineData("451-4.7.1 Try\r\n451 4.7.1 later", 451, "4.7.1", "later")]
        [InlineData("421 Service not available", 421, "4.0.0", "Service not available")]
        public void CodeEnhancedCodeAndTextAreTakenFromTheReply(string text, int code, string enhancedCode, string lastLine)
        {
            // An enhanced code written in the text is taken out of the line, as in 5.1.1 leaving
            // User unknown. When there is none, 250 gives 2.0.0 and 421 gives 4.0.0, following the
            // first digit of the basic code.
            SmtpReply reply = Parse(text);

            Assert.Equal(code, reply.StatusCode);
            Assert.Equal(enhancedCode, reply.EnhancedStatusCode.ToString());
            Assert.Equal(lastLine, reply.Lines.Last().Trim());
        }

        [Theory]
        [InlineData("2500 OK")]
        [InlineData("Hello 250 OK")]
        [InlineData("25 OK")]
        [InlineData("")]
        public void LinesWithoutALeadingReplyCodeAreNotTakenAsAReply(string text)
        {
            // Four digits, two digits, leading text and an empty string all give status 0 and no
            // lines, so a code must be exactly three digits at the start of the line.
            SmtpReply reply = Parse(text);

            Assert.Equal(0, reply.StatusCode);
            Assert.Empty(reply.Lines);
        }

        [Theory]
        [InlineData("MailTooLarge", "552 5.3.4 Message size exceeds fixed maximum message size")]
        [InlineData("DeliveryTimout", "550 5.4.7 The delivery timeout for this recipient has been exceeded.")]
        [InlineData("AuthenticationSucceeded", "235 2.7.0 Authentication Succeeded")]
        [InlineData("EncryptionRequired", "538 5.7.11 Encryption required for requested authentication mechanism")]
        [InlineData("TlsTransientSetupFailure", "454 4.7.0 TLS not available due to temporary reason")]
        [InlineData("BadSequence", "503 5.5.1 Bad sequence of commands")]
        [InlineData("ErrorInProcessing", "451 4.0.0 Requested action aborted: error in processing")]
        [InlineData("ContinueAuthentication", "334 ")]
        public void StandardRepliesAreWrittenWithCodeEnhancedCodeAndText(string name, string expected)
        {
            // ToString writes the code, the enhanced code and the text separated by spaces.
            // ContinueAuthentication has no enhanced code and no text, yet keeps one space after
            // 334.
            Assert.Equal(expected, Standard(name).ToString());
        }

        [Fact]
        public void GreetingAndEhloRepliesCarryNoEnhancedCode()
        {
            // Greeting and EHLO replies have no enhanced code. EHLO lines are joined with
            // Environment.NewLine, and every line but the last has a hyphen after 250.
            Assert.Equal("220 mx.example.org ESMTP", SmtpReply.GenerateWelcomeReply("mx.example.org ESMTP").ToString());
            Assert.Equal(
                string.Join(Environment.NewLine, "250-mx.example.org welcome", "250-PIPELINING", "250 SIZE 1000"),
                SmtpReply.GenerateEhloReply("mx.example.org", new[] { "PIPELINING", "SIZE 1000" }).ToString());
        }
    }
}
