using System;

namespace Brarebex.EvdaDor.TextMessaging
{
	/// <summary>
	/// The outcome of a text message sent to one recipient.
	/// </summary>
	[Serializable]
	public sealed class NotificationResult
	{
		/// <summary>
		/// Creates the result of a message that was sent.
		/// </summary>
		public NotificationResult(string recipientAddress, string notificationId)
		{
			RecipientAddress = recipientAddress;
			NotificationId = notificationId;
			Success = true;
		}

		/// <summary>
		/// Creates the result of a message that could not be sent.
		/// </summary>
		public NotificationResult(string recipientAddress, int errorCode, string errorMessage)
		{
			RecipientAddress = recipientAddress;
			ErrorCode = errorCode;
			ErrorMessage = errorMessage;
		}

		/// <summary>
		/// Gets the address the message was sent to.
		/// </summary>
		public string RecipientAddress { get; }

		/// <summary>
		/// Gets whether the message was sent.
		/// </summary>
		public bool Success { get; }

		/// <summary>
		/// Gets the id the provider gave the message, if any.
		/// </summary>
		public string NotificationId { get; }

		/// <summary>
		/// Gets the error code of a failed message.
		/// </summary>
		public int ErrorCode { get; }

		/// <summary>
		/// Gets the error text of a failed message.
		/// </summary>
		public string ErrorMessage { get; }
	}
}
