using System;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// Marks an artifact class whose artifacts are sent only to the bridgehead gateway role, not
	/// to all partners. Derived artifact classes inherit the mark.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
	public sealed class ReplicateOnlyToBridgeheadGatewayRole : Attribute
	{
		/// <summary>
		/// Determines whether the class of the given artifact carries the mark.
		/// </summary>
		/// <param name="artifact">The artifact.</param>
		public static bool IsDefined([NotNull] ReplicationArtifact artifact)
		{
			if (artifact == null)
			{
				throw new ArgumentNullException(nameof(artifact));
			}

			return IsDefined(artifact.GetType(), typeof(ReplicateOnlyToBridgeheadGatewayRole), true);
		}
	}
}
