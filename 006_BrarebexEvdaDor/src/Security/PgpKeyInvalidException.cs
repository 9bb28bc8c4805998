using System;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// A PGP key cannot be used.
	/// </summary>
	[Serializable]
	public class PgpKeyInvalidException : Exception
	{
		public PgpKeyInvalidException(string message)
			: base(message)
		{
		}
	}
}
