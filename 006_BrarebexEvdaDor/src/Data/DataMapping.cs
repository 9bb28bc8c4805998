/*
 * Binds one property of T to a column name, keeping its storage type and a compiled delegate that
 * reads the value from an instance.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Brarebex.EvdaDor.Data
{
	internal class DataMapping<T>
	{
		public Type DataType { get; }

		public string ColumnName { get; }

		public Func<T, object> ValueExtractor { get; }

		public DataMapping(string columnName, PropertyInfo property)
		{
			ColumnName = columnName;
			// Enums report their underlying integer type instead, e.g. an int-backed enum yields
			// Int32.
			DataType = property.PropertyType.IsEnum ? Enum.GetUnderlyingType(property.PropertyType) : property.PropertyType;
			ValueExtractor = CreateGetter(property);
		}

		private static Func<T, object> CreateGetter(PropertyInfo info)
		{
			ParameterExpression parameter = Expression.Parameter(typeof(T));
			return Expression.Lambda<Func<T, object>>(
				Expression.Convert(Expression.MakeMemberAccess(parameter, info), typeof(object)), parameter).Compile();
		}
	}
}
