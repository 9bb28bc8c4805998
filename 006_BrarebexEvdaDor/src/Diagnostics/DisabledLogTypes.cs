using System;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// The logs that were disabled because the drive holding them ran out of space.
	/// </summary>
	[Flags]
	public enum DisabledLogTypes
	{
		None = 0,

		/// <summary>
		/// The debug log of the trace categories.
		/// </summary>
		TraceLog = 1
	}
}
