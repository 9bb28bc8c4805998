using System.Runtime.CompilerServices;

// The tests serialize replication artifacts with the serializer the replication service uses.
[assembly: InternalsVisibleTo("Security.Tests")]
