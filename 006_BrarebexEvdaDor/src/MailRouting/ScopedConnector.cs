using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// A connector configuration together with the gateway roles it runs on.
	/// </summary>
	/// <typeparam name="TConnector">The type of the connector configuration element.</typeparam>
	public sealed class ScopedConnector<TConnector>
		where TConnector : class
	{
		/// <summary>
		/// Initializes a new instance for the given connector and gateway roles; no roles give an empty list.
		/// </summary>
		public ScopedConnector([NotNull] TConnector connector, [CanBeNull] IEnumerable<string> associatedGatewayRoles)
		{
			Connector = connector ?? throw new ArgumentNullException(nameof(connector));
			AssociatedGatewayRoles = (associatedGatewayRoles ?? Enumerable.Empty<string>()).ToList();
		}

		/// <summary>
		/// Gets the connector configuration.
		/// </summary>
		[NotNull]
		public TConnector Connector { get; }

		/// <summary>
		/// Gets the identifiers of the gateway roles the connector runs on.
		/// </summary>
		[NotNull]
		public IReadOnlyList<string> AssociatedGatewayRoles { get; }
	}
}
