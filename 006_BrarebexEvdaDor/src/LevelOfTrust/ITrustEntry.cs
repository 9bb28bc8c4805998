using System;
using System.Threading;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.LevelOfTrust
{
	/// <summary>
	/// A trust score for one element, named by <typeparamref name="T"/>, that decays with age.
	/// </summary>
	public interface ITrustEntry<out T>
	{
		/// <summary>
		/// The decayed trust level, between -100 and 100. Setting it resets <see cref="ValidFrom"/> to now.
		/// </summary>
		int TrustLevel { get; set; }

		/// <summary>
		/// Determines how fast the level decays. 0 keeps it, 1 is the default.
		/// </summary>
		int Gravity { get; set; }

		/// <summary>
		/// The time the decay starts from.
		/// </summary>
		DateTime ValidFrom { get; set; }

		/// <summary>
		/// The element the entry belongs to.
		/// </summary>
		T Name { get; }

		/// <summary>
		/// True when the entry was not stored yet.
		/// </summary>
		bool IsNewEntry { get; }

		Task SaveAsync(CancellationToken cancellationToken);

		/// <summary>
		/// Saves without waiting for the result.
		/// </summary>
		void DangerousSave();
	}
}
