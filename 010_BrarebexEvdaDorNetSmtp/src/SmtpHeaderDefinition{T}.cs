/*
 * Binds a header name to a factory that turns a raw value into a typed header. ParseValue serves
 * callers holding the untyped base, and Parse casts that same result back to T.
 */
using System;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp
{
	public class SmtpHeaderDefinition<T> : SmtpHeaderDefinition, ISmtpHeaderDefinition<T>
		where T : SmtpHeader
	{
		private readonly Func<string, string, T> _Factory;

		public SmtpHeaderDefinition(string name, [NotNull] Func<string, string, T> factory)
			: base(name)
		{
			if (factory == null)
				throw new ArgumentNullException("factory");
			_Factory = factory;
		}

		protected internal override SmtpHeader ParseValue(string value)
		{
			return _Factory(Name, value);
		}

		public T Parse(string value)
		{
			return (T) ParseValue(value);
		}
	}
}
