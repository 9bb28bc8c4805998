/*
 * Paged filter for local users that combines a text filter and a status. Offset and count are
 * nullable, so each may be left unset.
 */
using System;

namespace Brarebex.EvdaDor.WebServices.Proxy
{
	[Serializable]
	// ReSharper disable once ClassNeverInstantiated.Global
	public sealed class LocalUserFilter : IPagedFilter
	{
		public string Filter { get; set; }

		public UserStatus Status { get; set; }

		public int? RowOffset { get; set; }

		public int? RowCount { get; set; }
	}
}
