using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Linq;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.TextMessaging
{
	/// <summary>
	/// This provider does not to work with given credentials as it is ignoring
	/// the http basic authentication mechanism.
	/// </summary>
	[UsedImplicitly]
	public class CmTelecomHttpTextMessageProvider : HttpTextMessageProvider
	{
		private const string ErrorMessagePrefix = "Error: ERROR";

		/// <summary>
		/// Gets the maximum length of the notification text.
		/// </summary>
		/// <value>
		/// The maximum length of the notification text.
		/// </value>
		public override int? MaximumNotificationLength => 160;

		/// <summary>
		/// Get the authentication type of the provider
		/// </summary>
		protected override HttpAuthenticationType AuthenticationType => HttpAuthenticationType.ViaHttpGet;

		/// <summary>
		/// Processes the response.
		/// </summary>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		protected override string ProcessResponse(HttpWebResponse response)
		{
			var statusCode = response.StatusCode;
			var statusDescription = response.StatusDescription;

			// Any status other than 200 fails with that status code and description.
			if (statusCode != HttpStatusCode.OK)
			{
				throw new NotificationDeliveryFailedException(RecipientAddress, (int)statusCode, statusDescription, ProfileName);
			}

			string textResponse;
			using (Stream responseStream = response.GetResponseStream())
			using (StreamReader reader = new StreamReader(responseStream))
			{
				textResponse = reader.ReadToEnd();
			}

			if (textResponse.IsNullOrEmpty())
			{
				// We don't get a message id back, therefore we return an empty string
				return string.Empty;
			}

			// At this point any non-empty body counts as a failure.
			var errorResponse = ParseErrorMessage(textResponse);
			throw new NotificationDeliveryFailedException(RecipientAddress, errorResponse.Key, errorResponse.Value, ProfileName);
		}

		/// <summary>
		/// Parses the returned string from the provider and returns an error message for NSP
		/// </summary>
		/// <param name="errorMessage"></param>
		/// <returns></returns>
		private static KeyValuePair<int, string> ParseErrorMessage(string errorMessage)
		{
			if (string.Equals(errorMessage, ErrorMessagePrefix))
			{
				return new KeyValuePair<int, string>(0, "Unknown error: An unexpected error occurred. Check the provided values.");
			}

			var formattedResponse = errorMessage.StartsWith(ErrorMessagePrefix) ? errorMessage.Substring(ErrorMessagePrefix.Length) : errorMessage;
			formattedResponse = formattedResponse.Trim();
			return new KeyValuePair<int, string>(0, formattedResponse);
		}
	}
}
