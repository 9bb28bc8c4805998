namespace Brarebex.EvdaDor.WebServices.Proxy
{
	// ReSharper disable once ClassNeverInstantiated.Global
	public sealed class SecureDataServiceConfiguration
	{
		/// <summary>
		/// Holds the password in plain text.
		/// </summary>
		public string EncryptionPassword { get; set; }
	}
}
