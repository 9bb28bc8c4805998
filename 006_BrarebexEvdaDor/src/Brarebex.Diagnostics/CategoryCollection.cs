using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Diagnostics;

namespace Brarebex.Diagnostics
{
	/// <summary>
	/// The trace categories of a process, each a named trace source whose debug log is switched
	/// in the diagnostics configuration.
	/// </summary>
	public sealed class CategoryCollection : IEnumerable<Category>
	{
		private readonly object _Lock = new object();
		private readonly List<Category> _Categories = new List<Category>();

		/// <summary>
		/// Initializes a new instance of the <see cref="CategoryCollection"/> class.
		/// </summary>
		/// <param name="configuration">The configuration holding the debug log setting of each category.</param>
		public CategoryCollection([NotNull] DiagnosticsConfigurationSection configuration)
		{
			Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
		}

		internal DiagnosticsConfigurationSection Configuration { get; }

		/// <summary>
		/// Occurs when a category has been added.
		/// </summary>
		public event EventHandler<CategoryEventArgs> CategoryCreated;

		/// <summary>
		/// Occurs when the debug log of a category has been switched on or off.
		/// </summary>
		public event EventHandler<CategoryEventArgs> CategoryEnabledChanged;

		/// <summary>
		/// Adds a category, unless one of the same name or for the same trace source exists.
		/// </summary>
		/// <param name="name">The name shown for the category.</param>
		/// <param name="traceSource">The trace source of the category.</param>
		/// <returns><c>true</c> if the category has been added; otherwise, <c>false</c>.</returns>
		public bool TryAdd([NotNull] string name, [NotNull] TraceSource traceSource)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			if (traceSource == null)
			{
				throw new ArgumentNullException(nameof(traceSource));
			}

			Category category;
			lock (_Lock)
			{
				if (_Categories.Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase) || c.TraceSource == traceSource))
				{
					return false;
				}

				category = new Category(this, name, traceSource);
				_Categories.Add(category);
			}

			// Raised outside the lock: the handlers reconfigure the listeners of the source.
			CategoryCreated?.Invoke(this, new CategoryEventArgs(category));
			return true;
		}

		internal void OnCategoryEnabledChanged(Category category)
		{
			CategoryEnabledChanged?.Invoke(this, new CategoryEventArgs(category));
		}

		/// <summary>
		/// Returns an enumerator over a snapshot of the categories.
		/// </summary>
		public IEnumerator<Category> GetEnumerator()
		{
			lock (_Lock)
			{
				return _Categories.ToList().GetEnumerator();
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// A trace category: a named trace source.
	/// </summary>
	public sealed class Category
	{
		private readonly CategoryCollection _Owner;

		internal Category(CategoryCollection owner, string name, TraceSource traceSource)
		{
			_Owner = owner;
			Name = name;
			TraceSource = traceSource;
		}

		/// <summary>
		/// Gets the name shown for the category.
		/// </summary>
		public string Name { get; }

		public TraceSource TraceSource { get; }

		/// <summary>
		/// Gets whether the debug log of the category is enabled in the configuration.
		/// </summary>
		public bool IsEnabled => _Owner.Configuration.LogCategories.TryGet(TraceSource.Name, out LogCategoryElement element) && element.IsDebugLogEnabled;

		/// <summary>
		/// Switches the debug log of the category off in the configuration.
		/// </summary>
		public void Disable()
		{
			if (!IsEnabled)
			{
				return;
			}

			_Owner.Configuration.LogCategories.TryGet(TraceSource.Name, out LogCategoryElement element);
			element.IsDebugLogEnabled = false;
			_Owner.OnCategoryEnabledChanged(this);
		}
	}

	/// <summary>
	/// Names the category an event is about.
	/// </summary>
	public sealed class CategoryEventArgs : EventArgs
	{
		public CategoryEventArgs(Category category)
		{
			Category = category;
		}

		public Category Category { get; }
	}
}
