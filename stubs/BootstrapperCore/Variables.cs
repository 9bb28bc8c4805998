// Stand-in for the engine variables of the WiX Burn bootstrapper (BootstrapperCore): one set of named values, seen
// as strings, numbers or versions.
using System;
using System.Collections.Concurrent;

namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
	public sealed class Variables<T>
	{
		private readonly ConcurrentDictionary<string, object> _Values;
		private readonly Func<object, T> _Convert;

		internal Variables(ConcurrentDictionary<string, object> values, Func<object, T> convert)
		{
			_Values = values;
			_Convert = convert;
		}

		/// <summary>An unknown variable throws, as in Burn.</summary>
		public T this[string name]
		{
			get => _Convert(_Values[name]);
			set => _Values[name] = value;
		}

		public bool Contains(string name) => _Values.ContainsKey(name);
	}
}
