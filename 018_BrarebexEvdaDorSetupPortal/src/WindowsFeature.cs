using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Setup.Portal
{
	/// <summary>
	/// Represents a windows feature.
	/// </summary>
	public class WindowsFeature
	{
		/// <summary>Initializes a new instance of the <see cref="WindowsFeature"/> class.</summary>
		/// <param name="name">The ASCII-compatible windows features name.</param>
		/// <param name="isInstalled">Determines whether the feature is installed.</param>
		/// <param name="displayName">The non-ASCII compatible localized feature name.</param>
		public WindowsFeature(string name, bool isInstalled, string displayName)
		{
			Name = name;
			IsInstalled = isInstalled;
			DisplayName = displayName;
		}

		/// <summary>The windows feature name.</summary>
		public string Name { get; private set; }

		/// <summary>Indicates whether the windows feature is installed or not.</summary>
		public bool IsInstalled { get; private set; }

		/// <summary>
		/// The display name of the feature, localized with the Windows setup language.
		/// </summary>
		public string DisplayName { get; private set; }
	}
}
