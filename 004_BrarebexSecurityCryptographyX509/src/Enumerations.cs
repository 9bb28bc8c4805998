using System;

namespace Brarebex.Security.Cryptography.X509Certificates
{
	/// <summary>
	/// Flags, so both download sources can be enabled together; None disables fetching missing
	/// certificates.
	/// </summary>
	[Flags]
	public enum CertificateDownloadSettings
	{
		None = 0,
		WindowsUpdate = 1,
		AuthorityInformationAccess = 2
	} //public enum CertificateDownloadSettings

	enum CertificateProperty
	{
		None = 0,
		CryptoProviderHandle = 1

	} //enum CertificateProperty

	[Flags]
	public enum ChainStores
	{
		None = 0,
		Own = 1,
		Windows = 2,
		/// <summary>
		/// Combines Own and Windows, so adding a store value later means updating this one.
		/// </summary>
		All = 3

	} //enum ChainStores

	[Flags]
	enum CryptContextFlags
	{
		None = 0,
		/// <summary>
		/// Values are OR-ed together when acquiring a crypt context.
		/// </summary>
		UseMachineKeyset = 32,
		Silent = 64

	} //enum CryptContextFlags

	enum CryptParameter
	{
		None = 0,
		CryptoProviderHandle = 1,
		KeyExchangePin = 32,
		KeyProvInfo = 2,
		SmartcardInfo = 91

	} //enum CryptParameter

} //namespace Brarebex.Security.Cryptography.X509Certificates
