using System.Collections.Generic;

namespace Brarebex.EvdaDor.TextMessaging
{
	/// <summary>
	/// Sends text messages through the configured provider profiles.
	/// </summary>
	public interface ITextMessagingService
	{
		/// <summary>
		/// Reads the configuration and subscribes to the replication of the provider profiles.
		/// </summary>
		void Initialize();

		/// <summary>
		/// Gets the maximum length of a message sent through the named profile, or <see langword="null"/> if there is none.
		/// </summary>
		int? GetMaximumNotificationLength(string profileName);

		/// <summary>
		/// Sends the text to each recipient through the named profile.
		/// </summary>
		IEnumerable<NotificationResult> SendNotification(string text, IEnumerable<string> recipientId, string profileName);
	}
}
