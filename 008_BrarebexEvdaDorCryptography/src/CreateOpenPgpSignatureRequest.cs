/*
 * OpenPGP signature request that adds a key to the shared stream, length, algorithm and placement
 * settings; the base rejects null streams, but the key is stored without a check.
 */
using System.IO;
using Brarebex.EvdaDor.Security;
using Brarebex.Security.Cryptography.Keys;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Cryptography
{
    public sealed class CreateOpenPgpSignatureRequest : CreateSignatureRequest
    {
        public IPgpKey Key { get; }

        public CreateOpenPgpSignatureRequest([NotNull] Stream message, [NotNull] Stream output, int length, MessageIntegrityCheckAlgorithm algorithm, SignaturePlacement placement, IPgpKey key) : base(message, output, length, algorithm, placement)
        {
            Key = key;
        }
    }
}
