using System;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// Names the roles a replication artifact is sent to and the priority it is replicated with.
	/// Derived artifact classes inherit the attribute of their base class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
	public sealed class ReplicationArtefactConfigurationAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ReplicationArtefactConfigurationAttribute"/> class.
		/// </summary>
		/// <param name="targetRoles">The roles the artifact is sent to.</param>
		public ReplicationArtefactConfigurationAttribute(ReplicationTargetRoles targetRoles)
		{
			TargetRoles = targetRoles;
		}

		/// <summary>
		/// Gets the roles the artifact is sent to.
		/// </summary>
		public ReplicationTargetRoles TargetRoles { get; }

		/// <summary>
		/// Gets or sets the priority the artifact is replicated with. The default is <see cref="Replication.ReplicationPriority.Normal"/>.
		/// </summary>
		public ReplicationPriority ReplicationPriority { get; set; } = ReplicationPriority.Normal;

		/// <summary>
		/// Reads the configuration of the class of the given artifact.
		/// </summary>
		/// <param name="artifact">The artifact.</param>
		/// <param name="roles">The roles the artifact is sent to, or <see cref="ReplicationTargetRoles.None"/>.</param>
		/// <param name="priority">The priority of the artifact, or <see cref="Replication.ReplicationPriority.Normal"/>.</param>
		/// <returns><c>true</c> if the class of the artifact carries the attribute; otherwise, <c>false</c>.</returns>
		public static bool TryGetReplicationArtefactConfiguration([NotNull] ReplicationArtifact artifact, out ReplicationTargetRoles roles, out ReplicationPriority priority)
		{
			if (artifact == null)
			{
				throw new ArgumentNullException(nameof(artifact));
			}

			var attribute = (ReplicationArtefactConfigurationAttribute)GetCustomAttribute(artifact.GetType(), typeof(ReplicationArtefactConfigurationAttribute), true);
			if (attribute == null)
			{
				roles = ReplicationTargetRoles.None;
				priority = ReplicationPriority.Normal;
				return false;
			}

			roles = attribute.TargetRoles;
			priority = attribute.ReplicationPriority;
			return true;
		}
	}
}
