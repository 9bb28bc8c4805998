/*
 * Logs details of HTTPS server certificates that fail validation, and rejects them. The
 * constructor registers a trace category and hooks a static callback into ServicePointManager,
 * which applies to requests made through that process-wide API. The callback accepts only
 * certificates with no SSL policy errors. For any other certificate it builds a multi-line warning
 * with the request URL, the policy errors, the certificate and every chain element with its
 * status, then returns false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using JetBrains.Annotations;

using Brarebex.Collections.Generic;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Security.X509Certificates;
using Brarebex.EvdaDor.Text;

using InfiniTec.Diagnostics;

namespace Brarebex.EvdaDor
{
    [UsedImplicitly]
    public class HttpServerCertificateValidation
    {
        #region ctor

        /// <summary>
        ///     Initializes a new instance of the <see cref="HttpServerCertificateValidation" /> class.
        /// </summary>
        /// <param name="diagnosticsService">
        ///     Diagnostics service implementation.
        /// </param>
        public HttpServerCertificateValidation([NotNull] IDiagnosticsService diagnosticsService)
        {
            // Registers the shared static Trace under a readable category name so its output can
            // be controlled through the diagnostics service.
            diagnosticsService.RegisterTraceCategory("HTTP server certificate validation", Trace);
            ServicePointManager.ServerCertificateValidationCallback +=
                ServerCertificateValidationCallback;
        }

        #endregion

        #region Private methods

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private static bool ServerCertificateValidationCallback(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // Only HttpWebRequest senders give a URL. Any other sender is traced as "(null)".
            var url = GetUrlFromRequestOrNull(sender)?.AbsoluteUri ?? "(null)";

            using (Trace.StartOperation(
                "Validating server certificate '{0}' for request '{1}'",
                certificate.Subject,
                url))
            {
                // If no error occurred, the certificate is okay.
                if (sslPolicyErrors == SslPolicyErrors.None)
                {
                    Trace.Verbose("Server certificate validated successfully.");
                    return true;
                }

                // X509Certificate2 is needed for Thumbprint, NotBefore, NotAfter and the DNS name
                // lookup used in the report.
                var certificateInfo = new X509Certificate2(certificate);
                TraceCertificateInfo(url, certificateInfo, chain, sslPolicyErrors);

                // Any policy error rejects the certificate. There is no exception list.
                return false;
            }
        }

        /// <summary>
        /// Returns the request's Address for HttpWebRequest, otherwise traces the sender's type and
        /// returns null.
        /// </summary>
        private static Uri GetUrlFromRequestOrNull(object request)
        {
            if (request is HttpWebRequest webRequest)
            {
                return webRequest.Address;
            }

            Trace.Verbose(
                "Can't retrieve request URL from object of type '{0}'.",
                request.GetType().FullName);

            return null;
        }

        private static void TraceCertificateInfo(
            [NotNull] string requestUrl,
            [NotNull] X509Certificate2 certificate,
            [NotNull] X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // The whole report is built in one pooled builder and written as a single trace entry.
            var pooledStringBuilder = PooledStringBuilder.GetInstance();
            var builder = pooledStringBuilder.Builder;

            builder.AppendLineFormat(
                "Server certificate validation failed for a request to '{0}'.",
                requestUrl);

            // None is excluded so that only the real error flags are listed, for example
            // "RemoteCertificateNameMismatch, RemoteCertificateChainErrors".
            builder.AppendLineFormat(
                "SSL policy errors: {0}",
                Enum<SslPolicyErrors>.ExplodeFlags(sslPolicyErrors)
                    .Except(SslPolicyErrors.None.AsEnumerable())
                    .Select(x => x.ToString())
                    .Join(", "));

            builder.AppendLine();

            builder.AppendLine("Certificate:");
            builder.AppendLineFormat("\tSubject: {0}", certificate.Subject);
            builder.AppendLineFormat("\tThumbprint: {0}", certificate.Thumbprint);
            // The R format prints dates in RFC1123 form, for example "Mon, 01 Jan 2024 00:00:00
            // GMT".
            builder.AppendLineFormat(
                "\tValid from '{0:R}' until '{1:R}'.",
                certificate.NotBefore,
                certificate.NotAfter);
            builder.AppendLineFormat(
                "\tAssociated DNS names: {0}",
                certificate.GetAssociatedDnsNames().Join(", "));

            builder.AppendLine();

            builder.AppendLineFormat(
                "Certificate chain contains {0} elements.",
                chain.ChainElements.Count);

            if (chain.ChainElements.Count > 0)
            {
                for (var index = 0; index < chain.ChainElements.Count; index++)
                {
                    // Chain elements are numbered from 1 in the report, so index 0 prints as "#1".
                    builder.AppendLineFormat("Chain certificate #{0}:", index + 1);

                    X509ChainElement element = chain.ChainElements[index];
                    builder.AppendLineFormat("\tSubject: {0}", element.Certificate.Subject);
                    builder.AppendLineFormat(
                        "\tThumbprint: {0}",
                        element.Certificate.Thumbprint);
                    builder.AppendLineFormat(
                        "\tValid from '{0:R}' until '{1:R}'.",
                        element.Certificate.NotBefore,
                        element.Certificate.NotAfter);

                    foreach (X509ChainStatus elementChainStatus in element.ChainElementStatus)
                    {
                        // NoError is zero, so removing it from the exploded flags would leave an
                        // empty list. That case is printed as "NoError" explicitly instead.
                        string statusText = elementChainStatus.Status
                                            == X509ChainStatusFlags.NoError
                                                ? X509ChainStatusFlags.NoError.ToString()
                                                : Enum<X509ChainStatusFlags>
                                                    .ExplodeFlags(elementChainStatus.Status)
                                                    .Except(
                                                        X509ChainStatusFlags.NoError
                                                            .AsEnumerable())
                                                    .Select(x => x.ToString())
                                                    .Join(", ");

                        builder.AppendLineFormat("\tStatus: {0}", statusText);
                    }
                }
            }

            Trace.Warning(
                5449,
                pooledStringBuilder.ToStringAndFree());
        }

        #endregion

        #region Private fields

        /// <summary>
        /// A single static Trace is shared by the static callback and the registered diagnostics
        /// category.
        /// </summary>
        private static readonly Trace Trace = new Trace(
            "Brarebex.EvdaDor.HttpServerCertificateValidation");

        #endregion
    }
}
