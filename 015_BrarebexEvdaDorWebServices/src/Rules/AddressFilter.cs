/*
 * Rule condition that matches by sender type, recipient type and a list of sender and recipient
 * address pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Brarebex.EvdaDor.Configuration;

namespace Brarebex.EvdaDor.WebServices.Rules
{
	[Serializable]
	[KnownType(typeof(AddressFilterType))]
	[KnownType(typeof(AddressFilterEntry))]
	public class AddressFilter
	{
		public AddressFilterType SenderType { get; set; }

		public AddressFilterType RecipientType { get; set; }

		public List<AddressFilterEntry> Addresses { get; set; }

		/// <summary>
		/// By default both sides accept Any address and the list starts empty, so callers can add
		/// entries right away.
		/// </summary>
		public AddressFilter()
		{
			Addresses = new List<AddressFilterEntry>();

			SenderType = AddressFilterType.Any;
			RecipientType = AddressFilterType.Any;
		}

		public AddressFilter(AddressFilterType senderType, AddressFilterType recipientType, IEnumerable<AddressFilterEntry> addresses)
		{
			SenderType = senderType;
			RecipientType = recipientType;

			// ToList copies the input into a new list, so later changes to the source do not reach
			// this filter; a null sequence throws ArgumentNullException.
			Addresses = addresses.ToList();
		}
	}
}
