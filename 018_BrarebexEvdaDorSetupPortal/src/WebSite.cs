using JetBrains.Annotations;
using System;

namespace Brarebex.EvdaDor.Setup.Portal
{
	/// <summary>
	/// An entry in the IIS.
	/// </summary>
	[Serializable]
	public class WebSite
	{
		/// <summary>Initializes a new instance of the <see cref="WebSite"/> class.</summary>
		/// <param name="name">The name of the site.</param>
		/// <param name="id">The ID of the site.</param>
		/// <param name="isSslEnabled">Determines whether SSL is enabled.</param>
		public WebSite(string name, long id, bool isSslEnabled)
		{
			Name = name;
			IsSslEnabled = isSslEnabled;
			Id = id;
		}

		/// <summary>The name of the web site.</summary>
		public string Name { get; private set; }

		/// <summary>Determines if SSL is enabled for this web site.</summary>
		public bool IsSslEnabled { get; private set; }

		/// <summary>
		/// The unique ID of the web site.
		/// </summary>
		public long Id { get; private set; }
	}
}
