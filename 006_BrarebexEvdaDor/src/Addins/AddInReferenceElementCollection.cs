using System.Configuration;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Addins
{
	/// <summary>
	/// The add-ins to load, keyed by the full name of their type.
	/// </summary>
	[ConfigurationCollection(typeof(AddInReferenceElement))]
	public sealed class AddInReferenceElementCollection : ConfigurationElementCollection<AddInReferenceElement, string>
	{
		/// <summary>
		/// Returns whether the add-in type of the given full name is listed.
		/// </summary>
		public bool Contains(string typeName)
		{
			return TryGet(typeName, out _);
		}

		protected override object GetElementKey(AddInReferenceElement element)
		{
			return element.Name;
		}
	}
}
