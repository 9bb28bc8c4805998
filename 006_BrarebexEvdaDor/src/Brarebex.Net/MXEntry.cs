using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Brarebex.Net
{
	/// <summary>
	/// Represents a mail exchanger of a domain with its addresses.
	/// </summary>
	public class MXEntry
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MXEntry"/> class.
		/// </summary>
		/// <param name="name">The host name of the mail exchanger.</param>
		/// <param name="addresses">The addresses of the mail exchanger.</param>
		/// <param name="priority">The preference; lower values are tried first.</param>
		/// <param name="targetHostName">The host name the addresses belong to, after following CNAME records.</param>
		public MXEntry(string name, IEnumerable<IPAddress> addresses, int priority, string targetHostName)
		{
			Name = name;
			Addresses = addresses.ToList().AsReadOnly();
			Priority = priority;
			TargetHostName = targetHostName;
		}

		/// <summary>
		/// Gets the host name of the mail exchanger.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Gets the addresses of the mail exchanger.
		/// </summary>
		public IReadOnlyList<IPAddress> Addresses { get; }

		/// <summary>
		/// Gets the preference; lower values are tried first.
		/// </summary>
		public int Priority { get; }

		/// <summary>
		/// Gets the host name the addresses belong to, after following CNAME records.
		/// </summary>
		public string TargetHostName { get; }
	}
}
