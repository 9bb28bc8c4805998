using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The kinds of elements registered for the dynamic configuration element collections, by the
	/// base class of the elements and the tag name of the kind. Collections of the same base class
	/// share them, whatever their key.
	/// </summary>
	internal static class DynamicConfigurationElementTypes
	{
		private static readonly Dictionary<Type, Dictionary<string, Type>> ElementTypes = new Dictionary<Type, Dictionary<string, Type>>();

		public static void Register(Type baseType, string elementName, Type elementType)
		{
			lock (ElementTypes)
			{
				if (!ElementTypes.TryGetValue(baseType, out Dictionary<string, Type> types))
				{
					types = new Dictionary<string, Type>(StringComparer.Ordinal);
					ElementTypes.Add(baseType, types);
				}

				types[elementName] = elementType;
			}
		}

		public static bool TryGetType(Type baseType, string elementName, out Type elementType)
		{
			lock (ElementTypes)
			{
				elementType = null;
				return elementName != null && ElementTypes.TryGetValue(baseType, out Dictionary<string, Type> types) && types.TryGetValue(elementName, out elementType);
			}
		}

		public static string GetElementName(Type baseType, Type elementType)
		{
			lock (ElementTypes)
			{
				return ElementTypes.TryGetValue(baseType, out Dictionary<string, Type> types)
					       ? types.Where(pair => pair.Value == elementType).Select(pair => pair.Key).FirstOrDefault()
					       : null;
			}
		}

		public static string GetFirstElementName(Type baseType)
		{
			lock (ElementTypes)
			{
				return ElementTypes.TryGetValue(baseType, out Dictionary<string, Type> types) ? types.Keys.FirstOrDefault() : null;
			}
		}
	}
}
