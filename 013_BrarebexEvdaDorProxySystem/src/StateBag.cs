using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// Represents a collection of Id-value-pairs to attach state data to an object or data.
	/// </summary>
	internal class StateBag : IStateBag, IDisposable
	{
		/// <summary>
		/// Every access to this dictionary goes through _StateBagLock, so derived classes must take
		/// that same lock.
		/// </summary>
		protected readonly Dictionary<string, object> _StateBag = new Dictionary<string, object>();
		protected readonly object _StateBagLock = new object();

		#region Add/update

		/// <summary>
		/// Adds the state a new state with the given Id or updates an existing state.
		/// </summary>
		/// <param name="name">The Id of the state to add or update.</param>
		/// <param name="instance">The value of the state to add or update.</param>
		public void AddOrUpdate<T>(string name, T instance)
		{
			lock (_StateBagLock)
			{
				_StateBag[name] = instance;
			}
		}

		/// <summary>
		/// Adds the state or updates an existing state given by the full qualified name of the type of the instance.
		/// </summary>
		/// <typeparam name="T">The type of the state to save.</typeparam>
		/// <param name="instance">The state to save.</param>
		public void AddOrUpdate<T>(T instance)
		{
			// The key is the compile-time type argument, not the runtime type. A derived instance
			// stored as its base type can only be found under the base type's name.
			AddOrUpdate(typeof(T).FullName, instance);
		}

		#endregion
		#region TryGet

		/// <summary>
		/// Tries to get the state of a given type.
		/// </summary>
		/// <typeparam name="T">The type of the state to request.</typeparam>
		/// <param name="result">null or the requested state.</param>
		/// <returns>True, if the state could be get.</returns>
		public bool TryGet<T>(out T result)
		{
			return TryGet(typeof(T).FullName, out result);
		}

		/// <summary>
		/// Tries to get a state by the given name.
		/// </summary>
		/// <typeparam name="T">The type of the state to be get.</typeparam>
		/// <param name="name">The name of the state to be get.</param>
		/// <param name="result">null or the requested state.</param>
		public bool TryGet<T>(string name, out T result)
		{
			lock (_StateBagLock)
			{
				object state;
				if (_StateBag.TryGetValue(name, out state))
				{
					// If the stored value is not a T, this cast throws InvalidCastException rather
					// than returning false.
					result = (T)state;
					return true;
				}

				result = default(T);
				return false;
			}
		}

		/// <summary>
		/// Gets a state of the given type or returns a given default value.
		/// </summary>
		/// <typeparam name="T">The type of the state to be get.</typeparam>
		/// <param name="defaultValue">The value returned when no state of the type is stored.</param>
		/// <returns>The state or null.</returns>
		public T GetOrDefault<T>(T defaultValue = default(T))
		{
			T state;
			if (!TryGet(out state))
			{
				return defaultValue;
			}
			return state;
		}

		/// <summary>
		/// Gets a state by the given name or returns a default value.
		/// </summary>
		/// <typeparam name="T">The type of the state to be get.</typeparam>
        /// <param name="name">The name of the state to be get.</param>
        /// <param name="defaultValue">The value returned when no state of that name is stored.</param>
        /// <returns>The state or null.</returns>
		public T GetOrDefault<T>(string name, T defaultValue = default(T))
		{
			T state;
			if (!TryGet(name, out state))
			{
				return defaultValue;
			}

			return state;
		}

        /// <summary>
        ///     Gibt den im StateBag gespeicherten Status zurück oder fügt, wenn das Element noch
        ///     nicht vorhanden ist, einen neuen Status ein.
        /// </summary>
        /// <typeparam name="T">
        ///     Der Typ des Status-Objektes
        /// </typeparam>
        /// <param name="instanceFactory">
        ///     Die Factory mit der der neue Default-Wert generiert wird.
        /// </param>
        /// <returns>
        ///     Der gespeicherte oder der eingefügte Wert.
        /// </returns>
        public T GetOrAdd<T>(Func<T> instanceFactory)
		{
			// The check and the insert take the lock separately. Two threads can both run the
			// factory, and the value stored last wins.
			T result;

			if (!TryGet(out result))
			{
				result = instanceFactory();
				AddOrUpdate(result);
			}

			return result;
		}

		#endregion

		public void Dispose()
		{
			// Only the values that implement IDisposable are disposed, and null values are
			// skipped. The entries stay in the dictionary, so they remain reachable through TryGet
			// after disposal.
			lock (_StateBagLock)
			{
				foreach (IDisposable disposable in _StateBag.Values.OfType<IDisposable>())
				{
					disposable.Dispose();
				}
			}
		}
	}
}
