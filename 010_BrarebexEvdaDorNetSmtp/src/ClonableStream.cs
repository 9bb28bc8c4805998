using System;
using System.IO;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// A stream that can make an independent copy of itself, so a mime part and its clone do not
	/// share one stream position or content.
	/// </summary>
	public abstract class ClonableStream : Stream, ICloneable
	{
		/// <summary>
		/// Creates a new stream with a copy of the content and the same position.
		/// </summary>
		/// <returns>The copy, a <see cref="ClonableStream"/> as well.</returns>
		public abstract object Clone();
	}
}
