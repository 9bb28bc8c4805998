using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Brarebex.Collections.Generic
{
	/// <summary>
	/// Typed access to the values of a <see cref="SerializationInfo"/>.
	/// </summary>
	public static class SerializationInfoExtension
	{
		/// <summary>
		/// Gets the value stored under <paramref name="name"/>. A stored value that cannot be converted to
		/// <typeparamref name="T"/> throws an <see cref="InvalidCastException"/>.
		/// </summary>
		public static T GetValue<T>(this SerializationInfo info, string name)
		{
			if (info == null)
			{
				throw new ArgumentNullException(nameof(info));
			}

			return (T)info.GetValue(name, typeof(T));
		}

		/// <summary>
		/// Gets the value stored under the name of the property or field that <paramref name="member"/> reads,
		/// e.g. <c>() =&gt; Sender</c> reads the entry "Sender".
		/// </summary>
		public static T GetValue<T>(this SerializationInfo info, Expression<Func<T>> member)
		{
			if (member == null)
			{
				throw new ArgumentNullException(nameof(member));
			}

			return info.GetValue<T>(GetMemberName(member));
		}

		/// <summary>
		/// Gets the value stored under <paramref name="name"/>, or <paramref name="defaultValue"/> if there is no such entry.
		/// </summary>
		public static T GetValueOrDefault<T>(this SerializationInfo info, string name, T defaultValue)
		{
			if (info == null)
			{
				throw new ArgumentNullException(nameof(info));
			}

			foreach (SerializationEntry entry in info)
			{
				if (entry.Name == name)
				{
					return (T)info.GetValue(name, typeof(T));
				}
			}

			return defaultValue;
		}

		private static string GetMemberName(LambdaExpression expression)
		{
			Expression body = expression.Body;
			if (body is UnaryExpression unary && unary.NodeType == ExpressionType.Convert)
			{
				body = unary.Operand;
			}

			if (body is MemberExpression memberExpression)
			{
				return memberExpression.Member.Name;
			}

			throw new ArgumentException("The expression must read a property or a field.", nameof(expression));
		}
	}
}
