/*
 * One trust entry: a name with integer trust level and gravity values.
 */
using System;

namespace Brarebex.EvdaDor.WebServices.Trusts
{
	[Serializable]
	public class TrustEntry
	{
		public int TrustLevel { get; set; }

		public int Gravity { get; set; }

		public string Name { get; set; }
	}
}
