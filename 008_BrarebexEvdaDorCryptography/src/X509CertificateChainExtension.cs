/*
 * Writes a readable report of X.509 chain validation failures to a trace. TraceChainErrors checks
 * its arguments and returns early when the chain reports no error. Otherwise it builds the text in
 * a pooled string builder: an optional prefix line, then FormatChainErrors adds a summary of the
 * chain-level flags and a breakdown per certificate. The finished text goes to trace.Error when
 * traceAsError is set, otherwise to trace.Verbose.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using JetBrains.Annotations;

using Brarebex.Security.Cryptography.X509Certificates;

namespace Brarebex.EvdaDor.Cryptography
{
	public static class X509CertificateChainExtension
	{
		public static void TraceChainErrors([NotNull] this X509CertificateChain chain, [NotNull] X509Certificate2 certificate, [NotNull] InfiniTec.Diagnostics.Trace trace, string prefix = null, bool traceAsError = false)
		{
			if (chain == null)
			{
				throw new ArgumentNullException(nameof(chain));
			}

			if (certificate == null)
			{
				throw new ArgumentNullException(nameof(certificate));
			}

			if (trace == null)
			{
				throw new ArgumentNullException(nameof(trace));
			}

			// A chain with no error produces no output, and no builder is taken.
			if (chain.Status == X509ChainStatusFlags.NoError)
			{
				return;
			}

			// The builder comes from a pool, and each branch below ends with ToStringAndFree on
			// it.
			Text.PooledStringBuilder stringBuilder = Text.PooledStringBuilder.GetInstance();
			var target = stringBuilder.Builder;

			if (StringExtension.IsNotNullOrEmpty(prefix))
			{
				target.AppendLine(prefix);
			}

			chain.FormatChainErrors(certificate, target);

			if (traceAsError)
			{
				trace.Error(9354, stringBuilder.ToStringAndFree());
			}
			else
			{
				trace.Verbose(stringBuilder.ToStringAndFree());
			}
		}

		[SuppressMessage("ReSharper", "PossibleNullReferenceException")]
		private static void FormatChainErrors([NotNull] this X509CertificateChain chain, [NotNull] X509Certificate2 certificate, [NotNull] StringBuilder target)
		{
			target.AppendLineFormat("The validation of the certificate issued to {0} (Thumbprint {1}, valid from {2} to {3}) failed. The validation results for each certificate in the chain are displayed below.", certificate.Subject, certificate.Thumbprint, certificate.NotBefore, certificate.NotAfter);
			target.AppendLine();

			// ORs together the flags reported by the chain elements. The summary then lists only
			// chain-level flags that no element reports. For example, chain status
			// NotTimeValid|PartialChain with elements that report only NotTimeValid lists just
			// PartialChain.
			X509ChainStatusFlags okVerdictFlags = chain.ChainElements.Select(e => e.ChainStatus).Aggregate(X509ChainStatusFlags.NoError, (flags, @new) => flags | @new);
			foreach (X509ChainStatusFlags status in Enum<X509ChainStatusFlags>.ExplodeFlags(chain.Status & ~okVerdictFlags))
			{
				target.AppendLineFormat("\t- {0}", status);
			}

			target.AppendLine();

			// Each element is then listed with its subject, thumbprint, validity and combined
			// status, followed by one line per flag, or by an all-clear line when the element has
			// no flags.
			foreach (X509CertificateChainElement certificateChainElement in chain.ChainElements)
			{
				target.AppendLineFormat("- {0} (Thumbprint {1}, valid from {2} to {3}): {4}", certificateChainElement.Subject, certificateChainElement.Thumbprint, certificateChainElement.NotBefore, certificateChainElement.NotAfter, certificateChainElement.ChainStatus);

				if (certificateChainElement.ChainStatus == X509ChainStatusFlags.NoError)
				{
					target.AppendLineFormat("\t- Everything is okay with this certificate");
				}
				else
				{
					foreach (X509ChainStatusFlags status in Enum<X509ChainStatusFlags>.ExplodeFlags(certificateChainElement.ChainStatus))
					{
						target.AppendLineFormat("\t- {0}", status);
					}
				}

				target.AppendLine();
			}
		}
	}
}
