/*
 * Holds the text for five SMTP conversation messages: refusal, welcome, end of session and relay
 * denial.
 */
namespace Brarebex.EvdaDor.WebServices.Proxy
{
	// ReSharper disable once ClassNeverInstantiated.Global
	public sealed class MessageConfiguration
	{
		public string MessageRefused { get; set; }

		public string ConnectionRefused { get; set; }

		public string Welcome { get; set; }

		public string ConnectionEnd { get; set; }

		public string UnableToRelay { get; set; }
	}
}
