using System;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Thrown when data holds no usable PGP key.
	/// </summary>
	[Serializable]
	public class PgpKeyInvalidException : Exception
	{
		public PgpKeyInvalidException(string message) : base(message)
		{
		}
	}
}
