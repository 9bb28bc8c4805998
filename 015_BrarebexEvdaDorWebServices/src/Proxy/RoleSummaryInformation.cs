/*
 * Reports how long the service has been up, together with an array of current issues.
 */
using System;

namespace Brarebex.EvdaDor.WebServices.Proxy
{
	// ReSharper disable once ClassNeverInstantiated.Global
	public sealed class RoleSummaryInformation
	{
		public TimeSpan ServiceUptime { get; set; }

		public Issue[] Issues { get; set; }
	}
}
