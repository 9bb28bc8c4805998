using System;
using System.Diagnostics;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// Information about a specific <see cref="PerformanceCounter"/>.
	/// </summary>
	internal class PerformanceCounterInfo
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PerformanceCounterInfo"/> class.
		/// </summary>
		public PerformanceCounterInfo(string category, string name, PerformanceCounterType type, bool isMultiInstance)
		{
			// Both names are required to open the Windows counter; an empty value is rejected like
			// null.
			if (String.IsNullOrEmpty(category)) throw new ArgumentNullException(nameof(category));
			if (String.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));


			Name = name;
			Type = type;
			Category = category;
			IsMultiInstance = isMultiInstance;
		}

		/// <summary>
		/// Gets a value indicating whether multi instance.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is a <see cref="IMultiInstancePerformanceCounter{T}"/>, <c>false</c> otherwise.
		/// </value>
		public bool IsMultiInstance { get; private set; }

		/// <summary>
		/// Gets or sets can the performance counter be reset to zero on service startup.
		/// </summary>
		public bool ZeroOnStartup { get; set; }

		/// <summary>
		/// Gets the name of the value.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets the category.
		/// </summary>
		public string Category { get; private set; }

		/// <summary>
		/// Gets the type.
		/// </summary>
		public PerformanceCounterType Type { get; private set; }
	}
}
