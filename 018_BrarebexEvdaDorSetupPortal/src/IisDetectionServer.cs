using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;
using System.Security.Principal;

using InfiniTec.Collection.Generic;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Setup.Portal
{
	/// <summary>
	/// Implementation of the remote interface.
	/// </summary>
	internal sealed class IisDetectionServer : MarshalByRefObject, IIisDetectionServer
	{
		private IEnumerable<WebSite> _Sites;

		/// <summary>Executes the IIS examination server.</summary>
		/// <param name="startProxyProcessAction">The action that starts the proxy process.</param>
		/// <returns>The collection of IIS websites.</returns>
		public IEnumerable<WebSite> Execute(Func<bool> startProxyProcessAction)
		{
			// The Administrators group is resolved by SID rather than by name, so the lookup also
			// works on localized Windows. exclusiveAddressUse stops a second server from taking
			// the same port name.
			IDictionary props = new Hashtable
			{
				["portName"] = "BrarebexMailGatewaySetup",
				["exclusiveAddressUse"] = true,
				["authorizedGroup"] = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null).Translate(typeof(NTAccount)).Value
			};

			IpcChannel channel = new IpcChannel(props, null, null);

			// Mono's IPC channel (a Unix socket) cannot be secured: there the channel is registered without it.
			ChannelServices.RegisterChannel(channel, Type.GetType("Mono.Runtime") == null);
			RemotingServices.Marshal(this, "IISDetection");

			// Blocks until the helper process exits. The helper reports its sites through
			// ReportIisSites while the channel is still registered.
			startProxyProcessAction.Invoke();

			ChannelServices.UnregisterChannel(channel);

			// Stays null if the helper never called back, which the caller reads as a cancel.
			return _Sites;
		}

		/// <summary>Gets called by the service that examins the IIS server over its RPC interface.</summary>
		/// <param name="sites">The collection of IIS sites.</param>
		/// <exception cref="ArgumentNullException">Thrown if <paramref name="sites"/> is null.</exception>
		public void ReportIisSites([NotNull] WebSite[] sites)
		{
			if (sites == null)
			{
				throw new ArgumentNullException(nameof(sites));
			}

			// Materializes the remoted array locally before the channel is unregistered.
			_Sites = sites.Execute();
		}
	}
}
