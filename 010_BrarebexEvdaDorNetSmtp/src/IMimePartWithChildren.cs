using System.Collections.Generic;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// A MIME part that contains nested parts.
	/// </summary>
	internal interface IMimePartWithChildren
	{
		/// <summary>
		/// Gets all children.
		/// </summary>
		/// <returns>An enumerable of <see cref="MimePart"/>.</returns>
		IEnumerable<MimePart> GetChildren();
	}
}
