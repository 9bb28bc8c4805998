/*
 * Paging filter for domain trusts, with text, row offset and row count, serialized as XML under
 * the namespace set below.
 */
using System;
using System.Xml.Serialization;

namespace Brarebex.EvdaDor.WebServices.Trusts
{
	[Serializable]
	[XmlRoot(Namespace = "http://evdador.example/WebServices/Trusts/")]
	public class DomainTrustFilter
	{
		public string Filter { get; set; }

		public int RowOffset { get; set; }

		public int RowCount { get; set; }

		public DomainTrustFilter(string filter, int rowOffset, int rowCount)
		{
			Filter = filter;
			RowOffset = rowOffset;
			RowCount = rowCount;
		}

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor, so this one stays even though it
		/// sets nothing.
		/// </summary>
		public DomainTrustFilter()
		{
		}
	}
}
