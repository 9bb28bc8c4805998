using System;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// A collection of name-value pairs that attaches state data to an object. State stored without
	/// a name is kept under the full name of its type.
	/// </summary>
	public interface IStateBag
	{
		/// <summary>
		/// Adds a state with the given name or replaces an existing one.
		/// </summary>
		void AddOrUpdate<T>(string name, T instance);

		/// <summary>
		/// Adds a state under the full name of <typeparamref name="T"/> or replaces an existing one.
		/// </summary>
		void AddOrUpdate<T>(T instance);

		/// <summary>
		/// Tries to get the state stored under the full name of <typeparamref name="T"/>.
		/// </summary>
		bool TryGet<T>(out T result);

		/// <summary>
		/// Tries to get the state stored under the given name.
		/// </summary>
		bool TryGet<T>(string name, out T result);

		/// <summary>
		/// Gets the state stored under the full name of <typeparamref name="T"/>, or
		/// <paramref name="result"/> if there is none.
		/// </summary>
		T GetOrDefault<T>(T result = default(T));

		/// <summary>
		/// Gets the state stored under the given name, or <paramref name="result"/> if there is none.
		/// </summary>
		T GetOrDefault<T>(string name, T result = default(T));

		/// <summary>
		/// Gets the state stored under the full name of <typeparamref name="T"/>, or stores and
		/// returns a new one created by <paramref name="instanceFactory"/>.
		/// </summary>
		T GetOrAdd<T>(Func<T> instanceFactory);
	}
}
