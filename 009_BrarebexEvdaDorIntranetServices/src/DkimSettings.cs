/*
 * Serializable DKIM settings holding an enabled flag plus a name and domain.
 */
using System;

namespace Brarebex.EvdaDor.IntranetServices
{
	[Serializable]
	public class DkimSettings
	{
		public bool IsEnabled { get; set; }

		public string Name { get; set; }

		public string Domain { get; set; }
	}
}
