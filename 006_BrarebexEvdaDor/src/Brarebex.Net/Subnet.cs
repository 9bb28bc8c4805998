using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

using JetBrains.Annotations;

namespace Brarebex.Net
{
	/// <summary>
	/// A range of IP addresses given by a network address and a prefix length, written as in
	/// CIDR notation ("192.168.0.0/16", "2001:db8::/32"). A single address is a subnet with the
	/// full prefix length.
	/// </summary>
	[Serializable]
	public sealed class Subnet : IEquatable<Subnet>
	{
		private byte[] _NetworkBytes;

		/// <summary>
		/// Initializes a new instance; the host bits of <paramref name="address"/> are cleared.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="prefixLength"/> is negative or longer than the address.</exception>
		public Subnet([NotNull] IPAddress address, int prefixLength)
		{
			if (address == null)
			{
				throw new ArgumentNullException(nameof(address));
			}

			byte[] bytes = address.GetAddressBytes();
			if (prefixLength < 0 || prefixLength > bytes.Length * 8)
			{
				throw new ArgumentOutOfRangeException(nameof(prefixLength), prefixLength, "The prefix length does not fit the address family.");
			}

			Mask(bytes, prefixLength);
			_NetworkBytes = bytes;
			PrefixLength = prefixLength;
		}

		/// <summary>
		/// Initializes an empty instance for deserialization.
		/// </summary>
		public Subnet()
		{
			_NetworkBytes = IPAddress.Any.GetAddressBytes();
		}

		/// <summary>
		/// Gets or sets the network address. Host bits set here are ignored: the getter and every
		/// comparison clear them, whatever the order in which a deserializer sets the two properties.
		/// </summary>
		public IPAddress Address
		{
			get
			{
				byte[] bytes = (byte[])_NetworkBytes.Clone();
				Mask(bytes, PrefixLength);
				return new IPAddress(bytes);
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				_NetworkBytes = value.GetAddressBytes();
			}
		}

		/// <summary>
		/// Gets or sets the number of leading bits that form the network part.
		/// </summary>
		public int PrefixLength { get; set; }

		/// <summary>
		/// Gets the address family of the subnet.
		/// </summary>
		public AddressFamily AddressFamily => _NetworkBytes.Length == 4 ? AddressFamily.InterNetwork : AddressFamily.InterNetworkV6;

		/// <summary>
		/// Determines whether <paramref name="address"/> lies in this subnet. IPv4 addresses mapped to
		/// IPv6 are compared as IPv4 addresses.
		/// </summary>
		public bool Contains([NotNull] IPAddress address)
		{
			if (address == null)
			{
				throw new ArgumentNullException(nameof(address));
			}

			if (address.IsIPv4MappedToIPv6 && _NetworkBytes.Length == 4)
			{
				address = address.MapToIPv4();
			}

			byte[] bytes = address.GetAddressBytes();
			if (bytes.Length != _NetworkBytes.Length)
			{
				return false;
			}

			byte[] network = (byte[])_NetworkBytes.Clone();
			Mask(bytes, PrefixLength);
			Mask(network, PrefixLength);
			for (int i = 0; i < bytes.Length; i++)
			{
				if (bytes[i] != network[i])
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Parses a subnet in CIDR notation; an address without a prefix length is a single address.
		/// </summary>
		/// <exception cref="FormatException"><paramref name="input"/> is not a subnet.</exception>
		public static Subnet Parse([NotNull] string input)
		{
			if (input == null)
			{
				throw new ArgumentNullException(nameof(input));
			}

			if (!TryParse(input, out Subnet result))
			{
				throw new FormatException($"'{input}' is not a valid subnet.");
			}

			return result;
		}

		public static bool TryParse(string input, out Subnet result)
		{
			result = null;
			if (string.IsNullOrWhiteSpace(input))
			{
				return false;
			}

			string[] parts = input.Trim().Split('/');
			if (parts.Length > 2 || !IPAddress.TryParse(parts[0], out IPAddress address))
			{
				return false;
			}

			int maxLength = address.GetAddressBytes().Length * 8;
			int prefixLength = maxLength;
			if (parts.Length == 2 && (!int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out prefixLength) || prefixLength > maxLength))
			{
				return false;
			}

			result = new Subnet(address, prefixLength);
			return true;
		}

		private static void Mask(byte[] bytes, int prefixLength)
		{
			for (int i = 0; i < bytes.Length; i++)
			{
				int bitsInByte = Math.Max(0, Math.Min(8, prefixLength - i * 8));
				bytes[i] &= (byte)(0xFF << (8 - bitsInByte));
			}
		}

		public bool Equals(Subnet other)
		{
			if (other is null)
			{
				return false;
			}

			return PrefixLength == other.PrefixLength && Address.Equals(other.Address);
		}

		public override bool Equals(object obj) => Equals(obj as Subnet);

		public override int GetHashCode() => Address.GetHashCode() ^ PrefixLength;

		public override string ToString()
		{
			return Address + "/" + PrefixLength.ToString(CultureInfo.InvariantCulture);
		}
	}
}
