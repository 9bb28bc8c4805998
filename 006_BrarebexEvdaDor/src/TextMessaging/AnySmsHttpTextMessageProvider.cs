/*
 * Sends text messages through an HTTP gateway that answers in XML, with the credentials passed as
 * request parameters. It adds a gateway parameter, taken from its own configuration type, to the
 * base class request. It turns the XML reply into either a message id or a delivery failure: a
 * missing or non-numeric error element fails with code -1, a non-zero code fails with a mapped
 * description, and zero returns the text of the first msgid element, or null if there is none.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Brarebex.EvdaDor.Configuration;
using JetBrains.Annotations;


namespace Brarebex.EvdaDor.TextMessaging
{
	[UsedImplicitly]
	internal sealed class AnySmsHttpTextMessageProvider : HttpTextMessageProvider
	{
		/// <summary>
		/// Gets the maximum length of the notification text.
		/// </summary>
		/// <value>
		/// The maximum length of the notification text.
		/// </value>
		public override int? MaximumNotificationLength => 160;

		/// <summary>
		/// Processes the response.
		/// </summary>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		protected override string ProcessResponse(HttpWebResponse response)
		{
			using (Stream responseStream = response.GetResponseStream())
			using (StreamReader reader = new StreamReader(responseStream))
			{
				XDocument xmlDocument = XDocument.Load(reader);

				// Only the first error element anywhere in the document is read; its text must
				// parse with an optional sign and no surrounding whitespace, so "-2" parses but "
				// -2" takes the -1 path.
				var errorCodeString = xmlDocument.Descendants("error").Select(element => element.Value).FirstOrDefault();

				int errorCode;
				if (errorCodeString == null || !int.TryParse(errorCodeString, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out errorCode))
				{
					throw new NotificationDeliveryFailedException(RecipientAddress, -1, "The service did not return a property response.", ProfileName);
				}

				if (errorCode != 0)
				{
					// For example, an error value of -3 throws with code -3 and the text about
					// insufficient funds in the main account.
					throw new NotificationDeliveryFailedException(RecipientAddress, errorCode, GetErrorText(errorCode), ProfileName);
				}

				return xmlDocument.Descendants("msgid").Select(element => element.Value).FirstOrDefault();
			}
		}

		protected override IEnumerable<KeyValuePair<string, string>> GetParameterBag(HttpTextMessageProviderConfigurationElement configuration)
		{
			// The profile configuration must be this provider's own element type; any other type
			// fails the cast.
			AnySmsHttpTextMessageProviderConfigurationElement genericHttpConfiguration = (AnySmsHttpTextMessageProviderConfigurationElement)configuration;

			// The gateway number is formatted with the invariant culture, so the parameter is the
			// same on every server locale.
			yield return new KeyValuePair<string, string>("gateway", genericHttpConfiguration.Gateway.ToString(CultureInfo.InvariantCulture));
		}

		private static string GetErrorText(int errorCode)
		{
			// Any code not listed, such as -7 or a positive value, falls through to the
			// unknown-error text; case 0 is not reached from ProcessResponse, which returns before
			// calling this for zero.
			switch (errorCode)
			{
				case 0:
					return "No error";
				case -1:
					return "Invalid username or password";
				case -2:
					return "Wrong IP address";
				case -3:
					return "Insufficient funds in the main account";
				case -4:
					return "Insufficient funds in the sub account";
				case -5:
					return "The text message could not be sent";
				case -6:
					return "Gateway is not available for the target mobile network";
				case -9:
					return "The text message was not accepted by the gateway because it was considered spam";
				case -18:
					return "The pricing information is missing";
				default:
					return "An unknown error has occurred";
			}
		}

		/// <summary>
		/// Gets the authentication type of the HTTP request.
		/// </summary>
		protected override HttpAuthenticationType AuthenticationType => HttpAuthenticationType.ViaHttpGet;
	}
}
