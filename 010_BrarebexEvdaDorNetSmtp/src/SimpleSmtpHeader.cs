/*
 * A header whose value is plain text, with a per-instance rule for combining it with an earlier
 * header of the same name. Define builds a definition whose factory decodes the raw value through
 * Parse. Merge then either joins the two values, keeps the existing header, or replaces it with
 * this one.
 */
using System;

namespace Brarebex.EvdaDor.Net.Smtp
{
	public class SimpleSmtpHeader : UnstructuredHeader
	{
		private readonly SmtpHeaderMergeOption _MergeOption;

		public SimpleSmtpHeader(
			string name,
			string rawValue,
			SmtpHeaderMergeOption mergeOption = SmtpHeaderMergeOption.Append,
			LineBreakHandling lineBreakHandling = LineBreakHandling.Soft
		)
			: base(name, rawValue)
		{
			_MergeOption = mergeOption;
		}

		public override SmtpHeader Merge(SmtpHeader existingHeader)
		{
			switch (_MergeOption)
			{
				case SmtpHeaderMergeOption.Append:
					// Joins the old and new values with a space, e.g. "a" then "b" gives "a b".
					// The existing header must be a SimpleSmtpHeader or the cast throws.
					return new SimpleSmtpHeader(
						Name,
						((SimpleSmtpHeader) existingHeader).Value + " " + Value,
						SmtpHeaderMergeOption.Append,
						LineBreakHandling.Soft
					);

				case SmtpHeaderMergeOption.KeepExisting:
					return existingHeader;

				case SmtpHeaderMergeOption.ReplaceExisting:
					return this;

				default:
					throw new InvalidOperationException(
						string.Format(
							"The merge option {0} is invalid.",
							_MergeOption
						)
					);
			}
		}

		public string Value
		{
			get { return RawValue; }
		}

		public static SmtpHeaderDefinition<SimpleSmtpHeader> Define(string name, SmtpHeaderMergeOption mergeOption = SmtpHeaderMergeOption.Append)
		{
			return new SmtpHeaderDefinition<SimpleSmtpHeader>(name, (n, v) => { return Parse(n, v, mergeOption); });
		}

		internal static SimpleSmtpHeader Parse(string name, string value, SmtpHeaderMergeOption mergeOption)
		{
			return new SimpleSmtpHeader(name, DecodeValue(value), mergeOption);
		}
	}
}
