using System;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.MailValidation.Extensibility
{
	/// <summary>
	/// Refers to a filter module (an add-in that rates mails) by its id, in the order in which the rule applies it.
	/// </summary>
	[Serializable]
	public sealed class FilterReference : IEquatable<FilterReference>
	{
		public FilterReference()
		{
		}

		public FilterReference([NotNull] string id, bool isEnabled = true)
		{
			Id = id ?? throw new ArgumentNullException(nameof(id));
			IsEnabled = isEnabled;
		}

		/// <summary>
		/// Gets or sets the id of the add-in module.
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// Gets or sets whether the rule applies the module.
		/// </summary>
		public bool IsEnabled { get; set; }

		/// <summary>
		/// Two references are equal when they name the same module; the ids are compared ignoring case.
		/// </summary>
		public bool Equals(FilterReference other)
		{
			return !(other is null) && string.Equals(Id, other.Id, StringComparison.OrdinalIgnoreCase);
		}

		public override bool Equals(object obj) => Equals(obj as FilterReference);

		public override int GetHashCode() => Id == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Id);

		public override string ToString() => Id;
	}
}
