/*
 * Builds an ordered list of column mappings over the properties of T, either the named ones or all
 * public ones, and serves them by ordinal the way a data reader does. Ordinals follow the order in
 * which properties are added. A dictionary maps each property name back to its ordinal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using Brarebex.Collections.Generic;

namespace Brarebex.EvdaDor.Data
{
	internal class DataReaderMapping<T> where T : class
	{
		private readonly List<DataMapping<T>> _Mapping = new List<DataMapping<T>>();
		private readonly Dictionary<string, int> _ReverseMapping = new Dictionary<string, int>();

		public DataReaderMapping(ICollection<string> propertyNames)
		{
			Type type = typeof(T);

			// A null or empty name list falls back to every public property of T.
			if (propertyNames.IsNotNullOrEmpty())
			{
				foreach (string property in propertyNames)
				{
					PropertyInfo info = type.GetProperty(property);
					AddPropertyMapping(info);
				}
			}
			else
			{
				foreach (PropertyInfo info in type.GetProperties())
				{
					AddPropertyMapping(info);
				}
			}
		}

		public int FieldCount
		{
			get { return _Mapping.Count; }
		}

		public string GetName(int index)
		{
			return _Mapping[index].ColumnName;
		}

		public int GetOrdinal(string name)
		{
			return _ReverseMapping[name];
		}

		public object GetValue(T instance, int index)
		{
			return _Mapping[index].ValueExtractor(instance);
		}

		private void AddPropertyMapping(PropertyInfo property)
		{
			ColumnAttribute columnMapping = property.GetCustomAttributes(typeof(ColumnAttribute), false).OfType<ColumnAttribute>().FirstOrDefault();
			DatabaseGeneratedAttribute databaseGenerated = property.GetCustomAttributes(typeof(DatabaseGeneratedAttribute), false).OfType<DatabaseGeneratedAttribute>().FirstOrDefault();
			// Identity and computed properties are skipped, so they get no ordinal at all.
			if (databaseGenerated != null && databaseGenerated.DatabaseGeneratedOption != DatabaseGeneratedOption.None)
				return;

			string columnName = columnMapping != null ? columnMapping.Name ?? property.Name : property.Name;
			_Mapping.Add(new DataMapping<T>(columnName, property));
			// Keyed by property name, not column name, so GetOrdinal expects property names; a
			// repeated name throws.
			_ReverseMapping.Add(property.Name, _Mapping.Count - 1);
		}

		internal Type GetType(int ordinal)
		{
			return _Mapping[ordinal].DataType;
		}
	}
}
