namespace Brarebex.EvdaDor.UserManagement
{
	/// <summary>
	/// A custom field of a user: the id of its definition and the user's value.
	/// </summary>
	public interface ICustomField
	{
		/// <summary>
		/// Gets the id of the custom field definition.
		/// </summary>
		int Id { get; }

		/// <summary>
		/// Gets the value of the custom field.
		/// </summary>
		string Value { get; }
	}
}
