using System.Globalization;
using System.Text;

using JetBrains.Annotations;

namespace Brarebex
{
	/// <summary>
	/// Extension methods for <see cref="StringBuilder"/>.
	/// </summary>
	public static class StringBuilderExtension
	{
		/// <summary>
		/// Appends the formatted text and a line terminator. The text is formatted with the current
		/// culture; without arguments, <paramref name="format"/> is appended as it is, braces included.
		/// </summary>
		[StringFormatMethod("format")]
		public static StringBuilder AppendLineFormat([NotNull] this StringBuilder builder, [NotNull] string format, params object[] args)
		{
			if (args == null || args.Length == 0)
			{
				return builder.AppendLine(format);
			}

			return builder.AppendFormat(CultureInfo.CurrentCulture, format, args).AppendLine();
		}
	}
}
