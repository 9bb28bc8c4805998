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
		AuthorityInformationAccess = 2,
		/// <summary>
		/// Missing certificates may be downloaded from intranet locations named in the Authority Information Access extension.
		/// </summary>
		Intranet = 4 | AuthorityInformationAccess,
		/// <summary>
		/// Missing certificates may be downloaded from internet locations named in the Authority Information Access extension.
		/// </summary>
		Internet = 8 | AuthorityInformationAccess,
		/// <summary>
		/// Nothing is downloaded; the chain is built from the stores and the certificates supplied.
		/// </summary>
		Restricted = 16,
		/// <summary>
		/// The signatures of retrieved objects are not checked on retrieval; the chain validation still checks them.
		/// </summary>
		SkipSignatureCheck = 32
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
		All = 3,
		/// <summary>
		/// For certificates of the personal ("My") stores; the chain uses the own and the Windows stores.
		/// </summary>
		StoreNameMy = All,
		/// <summary>
		/// For certificates of the users' address book; the chain uses the own and the Windows stores.
		/// </summary>
		StoreNameAddressBook = All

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
