using Brarebex.EvdaDor.Configuration;

namespace Brarebex.EvdaDor.TextMessaging
{
    /// <summary>
    /// Defines an interface that can be implemented in order to provide a new text message send method
    /// for EvdaDor.
    /// </summary>
    public interface ITextMessageProvider
    {
        /// <summary>
        /// Sends a text message. The method must block until EvdaDor can be sure that
        /// the message has been successfully delivered.
        /// </summary>
        /// <param name="text">Text of the notification message.</param>
        /// <param name="recipientId">Identifier of the recipient in the network of the provider 
        /// (e.g. phone number, handle, ...).</param>
        /// <param name="configuration">Key-value pairs configured by the operator.</param>
        /// <returns>A provider-specific message ID for the message sent or <see langword="null"/> if no message
        /// ID is available.</returns>
        string SendNotification(
            string text,
            string recipientId,
            TextMessageProviderConfigurationElement configuration);

        /// <summary>
        /// Defines the maximum amount of characters a message of this provider can hold. If the
        /// provider does not support messages or does not impose restrictions on message length
        /// this value may be <see langword="null"/>.
        /// </summary>
        int? MaximumNotificationLength { get; }
    }
}
