/*
 * Pairs a connection string with the name it is known by.
 */
namespace Brarebex.EvdaDor.IntranetServices
{
    public sealed class ConnectionStringEntry
    {
        public string Name { get; set; }

        public string ConnectionString { get; set; }
    }
}
