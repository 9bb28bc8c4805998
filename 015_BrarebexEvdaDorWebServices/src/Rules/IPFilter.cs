/*
 * Rule condition that lists subnets to match against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Brarebex.Net;

namespace Brarebex.EvdaDor.WebServices.Rules
{
	[Serializable]
	[KnownType(typeof(Subnet))]
	public class IPFilter
	{
		public List<Subnet> Ranges { get; set; }

		/// <summary>
		/// Starts with an empty list so Ranges is never null by default.
		/// </summary>
		public IPFilter()
		{
			Ranges = new List<Subnet>();
		}

		public IPFilter(IEnumerable<Subnet> ranges)
		{
			// Copies the given subnets; a null input throws.
			Ranges = ranges.ToList();
		}
	}
}
