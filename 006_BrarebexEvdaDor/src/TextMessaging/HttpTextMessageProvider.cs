using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.Text;

namespace Brarebex.EvdaDor.TextMessaging
{
	/// <summary>
	/// Provides text messaging capabilities over HTTP.
	/// </summary>
	public abstract class HttpTextMessageProvider : ITextMessageProvider
	{
		/// <summary>
		/// Gets the maximum length of the notification text.
		/// </summary>
		/// <value>The maximum length of the notification text.</value>
		public abstract int? MaximumNotificationLength { get; }

		/// <summary>
		/// Processes the response.
		/// </summary>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		protected abstract string ProcessResponse(HttpWebResponse response);

		/// <summary>
		/// Gets the authentication type of the HTTP request.
		/// </summary>
		protected abstract HttpAuthenticationType AuthenticationType { get; }

		/// <summary>
		/// Gets the name of the configuration profile.
		/// </summary>
		/// <value>The name of the configuration profile.</value>
		protected string ProfileName { get; private set; }

		/// <summary>
		/// Gets the address to which the notification is send.
		/// </summary>
		/// <value>The recipient.</value>
		protected string RecipientAddress { get; private set; }

		/// <summary>
		/// Sends a text message to the specified user.
		/// </summary>
		/// <param name="text">The text that is send to the user.</param>
		/// <param name="recipientId">The id of the recipient.</param>
		/// <param name="configuration">The configuration.</param>
		/// <returns>A string containing an id that can be used for debugging and support.</returns>
		public string SendNotification(string text, string recipientId, TextMessageProviderConfigurationElement configuration)
		{
			if (configuration == null)
			{
				throw new ArgumentNullException("configuration");
			}

			var profileConfiguration = (HttpTextMessageProviderConfigurationElement)configuration;

			ProfileName = profileConfiguration.Name;
			RecipientAddress = recipientId;

			// The TLS setting picks https or http; the port comes from the profile, not from the
			// scheme default.
			UriBuilder builder = new UriBuilder(profileConfiguration.ProtocolEncryption == ProtocolEncryption.Tls ? Uri.UriSchemeHttps : Uri.UriSchemeHttp, profileConfiguration.Hostname)
			{
				Port = profileConfiguration.Port,
			};

			// Keys ignore case, so template variables such as {Sender} still match. The fixed
			// entries below overwrite subclass values with the same name.
			var parameters = new Dictionary<string, object>(GetParameterBag((HttpTextMessageProviderConfigurationElement)configuration).ToDictionary(pair => pair.Key, pair => (object)pair.Value), StringComparer.OrdinalIgnoreCase);
			parameters["sender"] = profileConfiguration.Sender;
			parameters["recipient"] = ConvertToInternationalNumber(recipientId, profileConfiguration.DefaultCountryCode);
			parameters["body"] = text;

			if (AuthenticationType == HttpAuthenticationType.ViaHttpGet)
			{
				parameters["username"] = profileConfiguration.Username;
				parameters["password"] = profileConfiguration.Password;
			}

			var template = new UriTemplate(profileConfiguration.RelativePathTemplate);
			// Only values used as query variables in the template are URL-encoded, in ISO-8859-1.
			// Values used elsewhere in the path are put in raw. Every value is cast to string
			// here.
			foreach (var variableName in template.QueryValueVariableNames)
			{
				object variableValue;
				if (parameters.TryGetValue(variableName, out variableValue))
				{
					parameters[variableName] = HttpUtility.UrlEncode((string)variableValue, Encoding.GetEncoding("ISO-8859-1"));
				}
			}

			WebRequest request = WebRequest.Create(new Uri(builder.Uri, TemplateManager.ProcessTemplate(profileConfiguration.RelativePathTemplate, new ReplacementCollection(parameters.Select(e => new Replacement(e.Key, e.Value, false))), true)));

			if (AuthenticationType == HttpAuthenticationType.Basic)
			{
				request.Credentials = new NetworkCredential(profileConfiguration.Username, profileConfiguration.Password);
				request.PreAuthenticate = true;
			}

			try
			{
				using (var webResponse = (HttpWebResponse)request.GetResponse())
				{
					return ProcessResponse(webResponse);
				}
			}
			catch (WebException exception)
			{
				// Error status codes arrive as WebException; when the exception carries a
				// response, it still goes through ProcessResponse so gateway error bodies are
				// mapped. Without a response, the WebExceptionStatus becomes the code.
				var response = exception.Response as HttpWebResponse;

				if (response == null)
				{
					throw new NotificationDeliveryFailedException(RecipientAddress, (int)exception.Status, exception.Message, ProfileName, exception);
				}

				using (response)
				{
					return ProcessResponse(response);
				}
			}
		}

		/// <summary>
		/// Returns the number in "00" form with all non-digits removed. "+49 171-23" gives
		/// "004917123". "0171 23" with country code "0049" gives "004917123", so the country code
		/// must already carry its "00" prefix.
		/// </summary>
		private static string ConvertToInternationalNumber(string number, string defaultCountryCode)
		{
			if (string.IsNullOrEmpty(number))
			{
				throw new ArgumentNullException("number");
			}

			if (number[0] == '+')
			{
				return "00" + Regex.Replace(number.Substring(1), @"\D", string.Empty);
			}

			if (number.StartsWith("00"))
			{
				return Regex.Replace(number, @"\D", string.Empty);
			}

			// Numbers without "+", "00" or a leading "0" are rejected, because no country code can
			// be placed in front of them.
			if (!number.StartsWith("0"))
			{
				throw new InvalidOperationException("The number for an SMS notification must start with a zero digit.");
			}

			return defaultCountryCode + Regex.Replace(number.Substring(1), @"\D", string.Empty);
		}

		/// <summary>
		/// Gets the parameter bag.
		/// </summary>
		/// <param name="configuration">The configuration.</param>
		/// <returns></returns>
		protected virtual IEnumerable<KeyValuePair<string, string>> GetParameterBag(HttpTextMessageProviderConfigurationElement configuration)
		{
			yield break;
		}
	}
}
