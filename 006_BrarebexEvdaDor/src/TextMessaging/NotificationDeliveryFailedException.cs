using System;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.TextMessaging
{
	/// <summary>
	/// The exception that is thrown when a provider refuses or fails to deliver a text message.
	/// </summary>
	[Serializable]
	public sealed class NotificationDeliveryFailedException : Exception
	{
		/// <summary>
		/// Creates the exception for the recipient with the provider's error code and text.
		/// </summary>
		public NotificationDeliveryFailedException(string recipientAddress, int errorCode, string errorMessage, string profileName)
			: this(recipientAddress, errorCode, errorMessage, profileName, null)
		{
		}

		/// <summary>
		/// Creates the exception for the recipient with the provider's error code and text and the exception that caused it.
		/// </summary>
		public NotificationDeliveryFailedException(string recipientAddress, int errorCode, string errorMessage, string profileName, Exception innerException)
			: base($"The text message to '{recipientAddress}' could not be sent through the profile '{profileName}': {errorMessage} ({errorCode})", innerException)
		{
			RecipientAddress = recipientAddress;
			ErrorCode = errorCode;
			ErrorMessage = errorMessage;
			ProfileName = profileName;
		}

		private NotificationDeliveryFailedException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			RecipientAddress = info.GetString(nameof(RecipientAddress));
			ErrorCode = info.GetInt32(nameof(ErrorCode));
			ErrorMessage = info.GetString(nameof(ErrorMessage));
			ProfileName = info.GetString(nameof(ProfileName));
		}

		/// <summary>
		/// Gets the address the message was sent to.
		/// </summary>
		public string RecipientAddress { get; }

		/// <summary>
		/// Gets the error code of the provider.
		/// </summary>
		public int ErrorCode { get; }

		/// <summary>
		/// Gets the error text of the provider.
		/// </summary>
		public string ErrorMessage { get; }

		/// <summary>
		/// Gets the name of the provider profile.
		/// </summary>
		public string ProfileName { get; }

		/// <inheritdoc />
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue(nameof(RecipientAddress), RecipientAddress);
			info.AddValue(nameof(ErrorCode), ErrorCode);
			info.AddValue(nameof(ErrorMessage), ErrorMessage);
			info.AddValue(nameof(ProfileName), ProfileName);
		}
	}
}
