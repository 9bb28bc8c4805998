using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// Global repository of statistic entries used to collect information about the running applications.
	/// </summary>
	[UsedImplicitly]
    public sealed class StatisticsService : IStatisticsService
	{
	    private readonly Dictionary<string, PerformanceCounterInfo> _CounterSetup;
		private readonly object _InstanceLock = new object();
		/// <summary>
		/// Cache of counters built once and reused; entries are never removed, so they are created
		/// with isCachedEntry so Dispose leaves them open.
		/// </summary>
		private readonly Dictionary<Key, object> _Instances = new Dictionary<Key, object>();

		/// <summary>
		/// Initializes a new instance of the <see cref="StatisticsService"/> class.
		/// </summary>
		public StatisticsService()
		{
			_CounterSetup = new Dictionary<string, PerformanceCounterInfo>();

			LoadConfiguration();
		}

		private void LoadConfiguration()
		{
			// No entry assembly (for example when hosted by unmanaged code) means no counter
			// configuration; every lookup then fails and yields a null counter.
			if (Assembly.GetEntryAssembly() == null)
			{
				return;
			}

			string[] resourceNames = Assembly.GetEntryAssembly().GetManifestResourceNames();
			int i = 0;
			// Takes the first manifest resource whose lowercased name contains the configuration
			// name.
			while (i < resourceNames.Length && resourceNames[i].ToLower().IndexOf("auditionsystem.config", StringComparison.Ordinal) == -1)
				++i;

			if (i >= resourceNames.Length)
				return;

			XmlDocument configuration;
			using (Stream config = Assembly.GetEntryAssembly().GetManifestResourceStream(resourceNames[i]))
			{
				configuration = new XmlDocument();
				configuration.Load(config);
			}

			ParsePerformanceCounterSetup(configuration);
		}

		private void ParsePerformanceCounterSetup(XmlNode config)
		{
			// We select all nodes (categories) of the type "counter"
			// and parse its metadata as type PerformanceCounterInfo
			XmlNodeList counters = config.SelectNodes("//Category/Counter");
			if (counters == null)
				throw new InvalidOperationException("The PerformanceCounter configuration file is not valid.");

			foreach (XmlElement counter in counters)
			{
				XmlElement category = (XmlElement)counter.ParentNode;

				// Enum.Parse throws on an unknown counter type, which aborts construction of the
				// service.
				PerformanceCounterInfo info = new PerformanceCounterInfo(
						category.GetAttribute("Name"),
						counter.GetAttribute("Name"),
						(PerformanceCounterType)Enum.Parse(typeof(PerformanceCounterType), counter.GetAttribute("Type")),
						category.GetAttribute("Type") == "MultiInstance");

				bool zeroOnStartup;
				if (bool.TryParse(counter.GetAttribute("ZeroOnStartup"), out zeroOnStartup))
				{
					info.ZeroOnStartup = zeroOnStartup;
				}

				// Dictionary.Add throws on a duplicate Id in the configuration.
				_CounterSetup.Add(counter.GetAttribute("Id"), info);
			}
		}

		/// <summary>
		/// Gets a multi instance performance counter.
		/// </summary>
		/// <typeparam name="T">The type of the discriminator.</typeparam>
		/// <param name="id">The id of the entry within the ressource file.</param>
		/// <returns>The requested counter.</returns>
		public IMultiInstancePerformanceCounter<T> GetMultiInstanceCounter<T>(string id)
		{
			lock (_InstanceLock)
			{
			    object value;
				try
				{
					// The indexer throws for an unknown id; the catch below turns that into a null
					// counter.
					if (_CounterSetup[id] == null)
					{
						return new NullMultiPerformanceCounter<T>();
					}

					if (_Instances.TryGetValue(new Key(id), out value))
					{
						return (IMultiInstancePerformanceCounter<T>)value;
					}

				    value = new MultiInstancePerformanceCounter<T>(id, this);
					_Instances[new Key(id)] = value;
					return (IMultiInstancePerformanceCounter<T>)value;
				}
				catch
				{
					return new NullMultiPerformanceCounter<T>();
				}
			}
		}

		/// <summary>
		/// Resets the value of a total counter.
		/// </summary>
		/// <param name="id">The id of the entry within the ressource file.</param>
		public void ResetTotalCounter(string id)
		{
		    lock (_InstanceLock)
			{
				PerformanceCounterInfo info = _CounterSetup[id];

				if (!PerformanceCounterExists(info))
					return;

			    // Only the _Total instance is reset; the indexer throws for an unknown id since
			    // there is no catch here.
			    using (PerformanceCounter counter = new PerformanceCounter(info.Category, info.Name, "_Total", false))
			    {
			        counter.RawValue = 0;
			    }
			}
		}

		/// <summary>
		/// Gets a (multi instance) counter.
		/// </summary>
		/// <param name="id">The id of the entry within the ressource file.</param>
		/// <param name="instance">The instance to look for, if the counter is a multiple instance one.</param>
		/// <param name="intern">Add the performance counter to the global counter and enable caching.</param>
		/// <returns>The requested counter or <c>null</c> if the given id was invalid.</returns>
		public IPerformanceCounter GetCounter(string id, string instance = null, bool intern = false)
		{
			lock (_InstanceLock)
			{
				try
				{
					if (_CounterSetup[id] == null)
					{
						return null;
					}
					PerformanceCounterInfo info = _CounterSetup[id];

					object value;
					// Without an instance the counter is single-instance and always cached per id.
					if (String.IsNullOrEmpty(instance))
					{
						if (_Instances.TryGetValue(new Key(id), out value))
						{
							return (IPerformanceCounter)value;
						}

						if (!PerformanceCounterExists(info))
							return NullPerformanceCounter.Instance;

						if (info.Type == PerformanceCounterType.AverageTimer32)
							value = new AveragePerformanceCounter(new PerformanceCounter(info.Category, info.Name, false), isCachedEntry: true);
						else
							value = new SystemPerformanceCounter(new PerformanceCounter(info.Category, info.Name, false), isCachedEntry: true);
						_Instances[new Key(id)] = value;
						return (IPerformanceCounter)value;
					}
					// Average timers with an instance are neither cached nor checked for
					// existence; a missing counter surfaces as an exception and yields the null
					// counter.
					if (info.Type == PerformanceCounterType.AverageTimer32)
					{
						return new AveragePerformanceCounter(new PerformanceCounter(info.Category, info.Name, instance, false));
					}
					else if (intern)
					{
						if (!_Instances.TryGetValue(new Key(id, instance), out value))
						{
							if (!PerformanceCounterExists(info))
								return NullPerformanceCounter.Instance;

							// Cached per id and instance so the instance value and the _Total
							// delta stay tracked by one object.
							value = new SystemPerformanceCounter(new PerformanceCounter(info.Category, info.Name, instance, false),
								new PerformanceCounter(info.Category, info.Name, "_Total", false), isCachedEntry: true);
							_Instances.Add(new Key(id, instance), value);
						}
						return (IPerformanceCounter)value;
					}
					else
					{
						if (!PerformanceCounterExists(info))
							return NullPerformanceCounter.Instance;

						return new SystemPerformanceCounter(new PerformanceCounter(info.Category, info.Name, instance, false),
							new PerformanceCounter(info.Category, info.Name, "_Total", false));
					}
				}
				catch
				{
					return NullPerformanceCounter.Instance;
				}
			}
		}

		private static bool PerformanceCounterExists(PerformanceCounterInfo info)
		{
			return PerformanceCounterCategory.Exists(info.Category) && PerformanceCounterCategory.CounterExists(info.Name, info.Category);
		}

		#region Key
		/// <summary>
		/// Value equality of a struct with two strings is used as the dictionary key; a null
		/// Instance marks the single-instance entry.
		/// </summary>
		private struct Key
		{
			public Key(string name, string instance = null) : this()
			{
				Name = name;
				Instance = instance;
			}

            public string Name { get; }

            public string Instance { get; }
        }
		#endregion Key
	}
}
