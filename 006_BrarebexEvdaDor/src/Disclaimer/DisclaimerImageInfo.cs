/*
 * Stored image metadata extended with an id and a name. The JSON constructor takes every field,
 * while the second constructor copies width, height, format and creation time from an existing
 * metadata object.
 */
using System;

using JetBrains.Annotations;

using Newtonsoft.Json;

namespace Brarebex.EvdaDor.Disclaimer
{
	[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
	public class DisclaimerImageInfo : DisclaimerImageMetadata
	{
		[JsonConstructor]
		public DisclaimerImageInfo(int id, string name, int width, int height, DisclaimerImageFormat format, DateTime created) : base(width, height, format, created)
		{
			Id = id;
			Name = name;
		}

		public DisclaimerImageInfo(int id, string name, DisclaimerImageMetadata metadata)
			: this(id, name, metadata.Width, metadata.Height, metadata.Format, metadata.Created)
		{
		}

		public int Id { get; }

		public string Name { get; }
	}
}
