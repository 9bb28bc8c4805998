/*
 * Immutable description of a disclaimer image: pixel width and height, format and creation time,
 * all set once by the constructor.
 */
using System;
using Brarebex.EvdaDor.Disclaimer;

namespace Brarebex.EvdaDor.Disclaimer
{
	public class DisclaimerImageMetadata
	{
		public DisclaimerImageMetadata(int width, int height, DisclaimerImageFormat format, DateTime created)
		{
			Width = width;
			Height = height;
			Format = format;
			Created = created;
		}

		public int Width { get; }

		public int Height { get; }

		public DisclaimerImageFormat Format { get; }

		public DateTime Created { get; }
	}
}
