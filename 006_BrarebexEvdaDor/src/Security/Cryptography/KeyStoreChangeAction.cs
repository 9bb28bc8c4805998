/*
 * Names the kinds of change to a key store: add, update, remove.
 */
namespace Brarebex.EvdaDor.Security.Cryptography
{
	public enum KeyStoreChangeAction
	{
		Add,

		Update,

		Remove
	}
}
