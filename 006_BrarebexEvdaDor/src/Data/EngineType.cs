namespace Brarebex.EvdaDor.Data
{
	/// <summary>
	/// The database engine of a SQL server, as SERVERPROPERTY('EngineEdition') reports it.
	/// </summary>
	public enum EngineType
	{
		Unknown = 0,

		/// <summary>
		/// Personal or Desktop Engine.
		/// </summary>
		Personal = 1,

		/// <summary>
		/// Standard, Web and Business Intelligence.
		/// </summary>
		Standard = 2,

		/// <summary>
		/// Enterprise, Developer and Evaluation.
		/// </summary>
		Enterprise = 3,

		Express = 4,

		AzureSQLDatabase = 5
	}
}
