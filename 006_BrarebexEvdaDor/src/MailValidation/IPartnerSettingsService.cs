using System;

using Brarebex.EvdaDor.Configuration;

namespace Brarebex.EvdaDor.MailValidation
{
	/// <summary>
	/// The settings kept per partner (a domain, or one address of it), and their changes.
	/// </summary>
	public interface IPartnerSettingsService
	{
		/// <summary>
		/// Gets the DKIM settings of a partner domain.
		/// </summary>
		/// <returns>Whether the domain has DKIM settings.</returns>
		bool TryGetDkimConfiguration(string domain, out DkimConfigurationElement configuration);

		/// <summary>
		/// Raised when the settings of a partner are removed.
		/// </summary>
		event EventHandler<PartnerSettingsEventArgs> PartnerRemoved;

		/// <summary>
		/// Raised when the settings of a partner are added or changed, with its PDF password.
		/// </summary>
		event EventHandler<PartnerPasswordChangedEventArgs> PartnerAddedOrUpdated;
	}

	/// <summary>
	/// Names the partner whose settings changed; a null local part stands for the whole domain.
	/// </summary>
	public class PartnerSettingsEventArgs : EventArgs
	{
		public PartnerSettingsEventArgs(string domain, string localPart)
		{
			Domain = domain;
			LocalPart = localPart;
		}

		public string Domain { get; }

		public string LocalPart { get; }
	}

	/// <summary>
	/// Names the partner whose settings changed, with its PDF password encrypted with the secure data service.
	/// </summary>
	public class PartnerPasswordChangedEventArgs : PartnerSettingsEventArgs
	{
		public PartnerPasswordChangedEventArgs(string domain, string localPart, byte[] encryptedPassword)
			: base(domain, localPart)
		{
			EncryptedPassword = encryptedPassword;
		}

		public byte[] EncryptedPassword { get; }
	}
}
