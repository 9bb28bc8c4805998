// Replaces SecureBlackbox's OpenPGP classes (here: the SBPGPUtils helpers) and hands the work on to BouncyCastle.
using System.Text;

namespace SBPGPUtils
{
	/// <summary>
	/// Conversions between BouncyCastle's key ids and user ids and the forms the keyring classes give out.
	/// </summary>
	public static class PGPUtils
	{
		/// <summary>
		/// The 8 bytes of a key id, most significant first (as OpenPGP writes it).
		/// </summary>
		public static byte[] KeyIDToBytes(long keyId)
		{
			byte[] result = new byte[8];
			for (int i = 7; i >= 0; i--)
			{
				result[i] = (byte)keyId;
				keyId >>= 8;
			}
			return result;
		}

		/// <summary>
		/// A user id packet's bytes as text (OpenPGP user ids are UTF-8).
		/// </summary>
		public static string UserIDToString(byte[] rawId)
		{
			return Encoding.UTF8.GetString(rawId);
		}

		/// <summary>
		/// A user id as the bytes of its packet.
		/// </summary>
		public static byte[] StringToUserID(string name)
		{
			return Encoding.UTF8.GetBytes(name ?? string.Empty);
		}
	}
}
