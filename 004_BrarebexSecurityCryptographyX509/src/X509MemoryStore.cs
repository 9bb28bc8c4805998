/*
 * Creates the empty in-memory store that the chain engine casts to X509WindowsMemoryStore.
 */
namespace Brarebex.Security.Cryptography.X509Certificates
{
    public static class X509MemoryStore
    {
        public static IX509Store Create() => new X509WindowsMemoryStore();
    }
}
