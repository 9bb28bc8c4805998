using System;

namespace Brarebex
{
	/// <summary>
	/// The clock of the product: all code reads the current time through this class.
	/// </summary>
	public static class Time
	{
		/// <summary>
		/// Gets the current local date and time.
		/// </summary>
		public static DateTime Now()
		{
			return DateTime.Now;
		}

		/// <summary>
		/// Gets the current date and time in UTC.
		/// </summary>
		public static DateTime UtcNow()
		{
			return DateTime.UtcNow;
		}

		/// <summary>
		/// Gets the current local date and time with its offset from UTC.
		/// </summary>
		public static DateTimeOffset NowWithOffset()
		{
			return DateTimeOffset.Now;
		}
	}
}
