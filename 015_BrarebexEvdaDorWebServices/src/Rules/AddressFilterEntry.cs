/*
 * One filter entry made of a sender part and a recipient part.
 */
using System;

namespace Brarebex.EvdaDor.WebServices.Rules
{
	[Serializable]
	public class AddressFilterEntry
	{
		public AddresseeFilterEntry Sender { get; set; }

		public AddresseeFilterEntry Recipient { get; set; }
	}
}
