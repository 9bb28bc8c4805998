using System;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Selects a window of a result: <see cref="Offset"/> entries are skipped, at most <see cref="Count"/> returned. Null means
	/// no limit.
	/// </summary>
	[Serializable]
	public class RangeFilter
	{
		public int? Offset { get; set; }

		public int? Count { get; set; }
	}
}
