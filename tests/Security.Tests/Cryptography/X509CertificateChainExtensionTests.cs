/*
 * Routes an InfiniTec trace source into a recording listener and checks the text TraceChainErrors
 * writes. A chain without errors produces nothing. A broken chain produces one event holding a
 * heading, the certificate's thumbprint, the chain-level flags no element repeats, and each
 * element's flags under its subject.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Brarebex.EvdaDor.Cryptography;
using Brarebex.Security.Cryptography.X509Certificates;
using Xunit;

namespace Security.Tests.Cryptography
{
	public class X509CertificateChainExtensionTests
	{
		/// <summary>
		/// Keeps only TraceEvent calls; Write and WriteLine are abstract in TraceListener and do
		/// nothing here.
		/// </summary>
		private sealed class RecordingListener : TraceListener
		{
			public readonly List<(TraceEventType Type, int Id, string Message)> Events = new List<(TraceEventType, int, string)>();

			public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message) => Events.Add((eventType, id, message));

			public override void Write(string message) { }

			public override void WriteLine(string message) { }
		}

		[Fact]
		public void TraceChainErrorsListsChainFlagsNotShownUnderAnElementAndEachElementsFlags()
		{
			X509Certificate2 ca = TestCertificates.CreateCa();
			X509Certificate2 leaf = TestCertificates.CreateMailCertificate("CN=Alice", X509KeyUsageFlags.DigitalSignature);
			var listener = new RecordingListener();
			var trace = new InfiniTec.Diagnostics.Trace("Security.Tests.ChainErrors");
			// Level All lets every event type past the switch.
			trace.Source.Switch.Level = SourceLevels.All;
			trace.Source.Listeners.Add(listener);

			// With no flags on the chain or its element, no event is written at all.
			new X509CertificateChain(X509ChainStatusFlags.NoError, new[] { Element(leaf, X509ChainStatusFlags.NoError) }).TraceChainErrors(leaf, trace);
			Assert.Empty(listener.Events);

			// Revoked and RevocationStatusUnknown also sit on the leaf element, so PartialChain is
			// the only chain flag that no element shows.
			var chain = new X509CertificateChain(X509ChainStatusFlags.Revoked | X509ChainStatusFlags.PartialChain | X509ChainStatusFlags.RevocationStatusUnknown,
				new[] { Element(leaf, X509ChainStatusFlags.Revoked | X509ChainStatusFlags.RevocationStatusUnknown), Element(ca, X509ChainStatusFlags.NoError) });
			// traceAsError makes the event an Error, and the heading text becomes its first line.
			chain.TraceChainErrors(leaf, trace, "Signer certificate", traceAsError: true);

			var (type, id, message) = Assert.Single(listener.Events);
			Assert.Equal((TraceEventType.Error, 9354), (type, id));
			// Line endings are normalised so the split works for both CRLF and LF.
			string[] lines = message.Replace("\r\n", "\n").Split('\n');
			Assert.Equal("Signer certificate", lines[0]);
			Assert.Contains(leaf.Thumbprint, lines[1]);
			// The chain's own list (between the first two blank lines) holds only what no element shows.
			Assert.Equal(new[] { "", "\t- PartialChain", "" }, lines.Skip(2).Take(3));
			// Each element starts with a line made of "- " plus its subject, followed by its flags
			// indented with a tab.
			Assert.Equal(new[] { "\t- Revoked", "\t- RevocationStatusUnknown" }, lines.SkipWhile(l => !l.StartsWith("- " + leaf.Subject)).Skip(1).Take(2));
			Assert.Equal("\t- Everything is okay with this certificate", lines.SkipWhile(l => !l.StartsWith("- " + ca.Subject)).ElementAt(1));
		}

		/// <summary>
		/// Builds a chain element from the certificate's own fields with the given status.
		/// </summary>
		private static X509CertificateChainElement Element(X509Certificate2 certificate, X509ChainStatusFlags status) =>
			new X509CertificateChainElement(certificate.Subject, certificate.Issuer, certificate.NotAfter, certificate.NotBefore, null, certificate.Thumbprint, status, certificate);
	}
}
