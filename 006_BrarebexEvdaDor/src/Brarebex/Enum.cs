using System;

namespace Brarebex
{
	/// <summary>
	/// Checks of enumeration values against the values that <typeparamref name="T"/> defines.
	/// </summary>
	/// <typeparam name="T">An enumeration type.</typeparam>
	public static class Enum<T> where T : struct, Enum
	{
		private static readonly ulong _DefinedBits = GetDefinedBits();

		/// <summary>
		/// Determines whether <paramref name="value"/> is one of the defined values. With
		/// <paramref name="allowCombinations"/> set, a combination of defined flags counts as valid too,
		/// e.g. Read | Write for a [Flags] enumeration that defines Read and Write.
		/// </summary>
		public static bool IsValid(T value, bool allowCombinations = false)
		{
			if (Enum.IsDefined(typeof(T), value))
			{
				return true;
			}

			if (!allowCombinations)
			{
				return false;
			}

			ulong bits = ToBits(value);
			return bits != 0 && (bits & ~_DefinedBits) == 0;
		}

		private static ulong GetDefinedBits()
		{
			ulong bits = 0;
			foreach (T value in (T[])Enum.GetValues(typeof(T)))
			{
				bits |= ToBits(value);
			}

			return bits;
		}

		private static ulong ToBits(T value)
		{
			if (Type.GetTypeCode(Enum.GetUnderlyingType(typeof(T))) == TypeCode.UInt64)
			{
				return Convert.ToUInt64(value);
			}

			return unchecked((ulong)Convert.ToInt64(value));
		}
	}
}
