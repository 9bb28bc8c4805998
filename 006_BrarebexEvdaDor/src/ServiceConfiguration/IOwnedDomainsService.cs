using System;
using System.Collections.Generic;

using JetBrains.Annotations;

using Brarebex.Net;

namespace Brarebex.EvdaDor.ServiceConfiguration
{
	/// <summary>
	/// Gives the domains this installation is responsible for.
	/// </summary>
	public interface IOwnedDomainsService
	{
		/// <summary>
		/// Gets the owned domains.
		/// </summary>
		ISet<string> GetOwnedDomains();

		/// <summary>
		/// Prepares the service before its first use.
		/// </summary>
		void Initialize();

		/// <summary>
		/// Returns whether the address belongs to an owned domain.
		/// </summary>
		bool Contains([NotNull] EmailAddress mailAddress);

		/// <summary>
		/// Raised when domains are added or removed.
		/// </summary>
		event EventHandler<OwnedDomainsChangedEventArgs> OwnedDomainsChanged;
	}

	/// <summary>
	/// How the owned domains changed.
	/// </summary>
	[Flags]
	public enum OwnedDomainChangeTypes
	{
		None = 0,
		Added = 1,
		Removed = 2,
	}

	/// <summary>
	/// Data of <see cref="IOwnedDomainsService.OwnedDomainsChanged"/>.
	/// </summary>
	public class OwnedDomainsChangedEventArgs : EventArgs
	{
		public OwnedDomainsChangedEventArgs(OwnedDomainChangeTypes changeType)
		{
			ChangeType = changeType;
		}

		public OwnedDomainChangeTypes ChangeType { get; }
	}
}
