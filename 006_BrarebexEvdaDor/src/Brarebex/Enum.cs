using System;
using System.Collections.Generic;
using System.Linq;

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

		/// <summary>
		/// Throws when <paramref name="value"/> is not valid in the sense of <see cref="IsValid"/>.
		/// Without <paramref name="allowCombinations"/>, combinations are valid for a [Flags] enumeration.
		/// </summary>
		/// <exception cref="System.ComponentModel.InvalidEnumArgumentException"><paramref name="value"/> is not valid.</exception>
		public static void EnsureValueIsDefined(T value, bool? allowCombinations = null)
		{
			if (!IsValid(value, allowCombinations ?? typeof(T).IsDefined(typeof(FlagsAttribute), false)))
			{
				throw new System.ComponentModel.InvalidEnumArgumentException(nameof(value), Convert.ToInt32(value), typeof(T));
			}
		}

		/// <summary>
		/// Converts the name of a value, or a comma-separated list of names of flags, to the value.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="value"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="value"/> names no value of <typeparamref name="T"/>.</exception>
		public static T Parse(string value)
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}

			return (T)Enum.Parse(typeof(T), value);
		}

		/// <summary>
		/// Splits a combination of flags into the defined single-bit values it contains, in
		/// ascending order, e.g. Read | Write into Read and Write. Bits that no single-bit value
		/// defines are left out; zero gives no value.
		/// </summary>
		public static IEnumerable<T> ExplodeFlags(T value)
		{
			ulong bits = ToBits(value);
			return ((T[])Enum.GetValues(typeof(T)))
				.Where(flag => IsSingleBit(ToBits(flag)) && (bits & ToBits(flag)) != 0)
				.Distinct()
				.OrderBy(ToBits);
		}

		private static bool IsSingleBit(ulong bits)
		{
			return bits != 0 && (bits & (bits - 1)) == 0;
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
