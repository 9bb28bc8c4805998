using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Names the PGP keys that were added or changed.
	/// </summary>
	public class PgpKeyCollectionEventArgs : EventArgs
	{
		public PgpKeyCollectionEventArgs(IEnumerable<IPgpKey> keys)
		{
			PgpKeys = keys.ToList();
		}

		public IReadOnlyList<IPgpKey> PgpKeys { get; }
	}
}
