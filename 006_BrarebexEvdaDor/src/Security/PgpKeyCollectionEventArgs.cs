using System;
using System.Collections.Generic;

using InfiniTec.Collection.Generic;

namespace Brarebex.EvdaDor.Security
{
	public sealed class PgpKeyCollectionEventArgs : EventArgs
	{
		public PgpKeyCollectionEventArgs(IEnumerable<IPgpKey> pgpKeys)
		{
			PgpKeys = pgpKeys.MaterializeOrEmpty();
		}

		public IReadOnlyCollection<IPgpKey> PgpKeys { get; }
	}
}
