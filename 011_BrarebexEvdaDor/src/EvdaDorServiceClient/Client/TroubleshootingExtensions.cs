using System.Threading;
using System.Threading.Tasks;
using Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models;
using Microsoft.Rest;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client
{
    /// <summary>
    /// Extension methods for Troubleshooting.
    /// </summary>
    public static class TroubleshootingExtensions
    {
        /// <summary>
        /// Gets the SMTP session logging configuration.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        public static SmtpLoggingConfiguration GetSmtpLoggingConfiguration(this ITroubleshooting operations)
        {
            // Blocking variant; it waits on the async call, which does not resume on the caller's
            // context, so the wait does not deadlock there.
            return operations.GetSmtpLoggingConfigurationAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets the SMTP session logging configuration.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task<SmtpLoggingConfiguration> GetSmtpLoggingConfigurationAsync(this ITroubleshooting operations, CancellationToken cancellationToken = default(CancellationToken))
        {
            // No extra headers are sent, hence the null; the response is disposed after the body
            // is taken.
            using (var _result = await operations.GetSmtpLoggingConfigurationWithHttpMessagesAsync(null, cancellationToken).ConfigureAwait(false))
            {
                // The body is returned as received, including null if the service sent none.
                return _result.Body;
            }
        }

        /// <summary>
        /// Enables or disables detailed SMTP session logging.
        /// </summary>
        /// <remarks>
        /// Enables or disables detailed SMTP session logging.
        /// </remarks>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='configuration'>
        /// SmtpLoggingConfiguration
        /// </param>
        public static void SetSmtpLoggingConfiguration(this ITroubleshooting operations, SmtpLoggingConfiguration configuration)
        {
            // The same configuration type is read and written, so a value from
            // GetSmtpLoggingConfiguration can be changed and sent back here; failure surfaces only
            // as an exception.
            operations.SetSmtpLoggingConfigurationAsync(configuration).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Enables or disables detailed SMTP session logging.
        /// </summary>
        /// <remarks>
        /// Enables or disables detailed SMTP session logging.
        /// </remarks>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='configuration'>
        /// SmtpLoggingConfiguration
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task SetSmtpLoggingConfigurationAsync(this ITroubleshooting operations, SmtpLoggingConfiguration configuration, CancellationToken cancellationToken = default(CancellationToken))
        {
            (await operations.SetSmtpLoggingConfigurationWithHttpMessagesAsync(configuration, null, cancellationToken).ConfigureAwait(false)).Dispose();
        }
    }
}
