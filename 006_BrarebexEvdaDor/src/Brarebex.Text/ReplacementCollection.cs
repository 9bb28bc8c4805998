using System;
using System.Collections.Generic;

using JetBrains.Annotations;

namespace Brarebex.Text
{
	/// <summary>
	/// The replacements of the placeholders of a template, keyed by placeholder name
	/// (case-insensitive).
	/// </summary>
	public sealed class ReplacementCollection : System.Collections.ObjectModel.KeyedCollection<string, Replacement>
	{
		public ReplacementCollection()
			: base(StringComparer.OrdinalIgnoreCase)
		{
		}

		/// <exception cref="ArgumentException">Two replacements have the same name.</exception>
		public ReplacementCollection([NotNull] IEnumerable<Replacement> replacements)
			: this()
		{
			if (replacements == null)
			{
				throw new ArgumentNullException(nameof(replacements));
			}

			foreach (var replacement in replacements)
			{
				Add(replacement);
			}
		}

		protected override string GetKeyForItem(Replacement item)
		{
			return item.Name;
		}

		protected override void InsertItem(int index, Replacement item)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			base.InsertItem(index, item);
		}

		protected override void SetItem(int index, Replacement item)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			base.SetItem(index, item);
		}

		/// <summary>
		/// Returns the replacement for the placeholder name, or null if there is none.
		/// </summary>
		[CanBeNull]
		public Replacement Find([CanBeNull] string name)
		{
			if (name == null)
			{
				return null;
			}

			// The lookup dictionary is only created once the collection holds items.
			if (Dictionary != null)
			{
				return Dictionary.TryGetValue(name, out var result) ? result : null;
			}

			foreach (var replacement in this)
			{
				if (Comparer.Equals(replacement.Name, name))
				{
					return replacement;
				}
			}

			return null;
		}
	}
}
