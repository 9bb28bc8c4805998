/*
 * Abstract base for signature requests that holds the input message stream, the output stream, a
 * length, the algorithm and the placement; subclasses add key or certificate material.
 */
using System;
using System.IO;
using Brarebex.Security.Cryptography.Keys;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Provides information to create a signature.
    /// </summary>
    public abstract class CreateSignatureRequest
    {
        public Stream Message { get; }
        public Stream Output { get; }
        public int Length { get; }
        /// <summary>
        /// The signing algorithm.
        /// </summary>
        public MessageIntegrityCheckAlgorithm Algorithm { get; }
        public SignaturePlacement Placement { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateSignatureRequest"/> class.
        /// </summary>
        protected CreateSignatureRequest([NotNull] Stream message, [NotNull] Stream output, int length, MessageIntegrityCheckAlgorithm algorithm, SignaturePlacement placement)
        {
            // The streams are checked in order, so when both are null the message parameter is
            // reported; length, algorithm and placement are taken without any range check.
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }
            
            Message = message;
            Output = output;
            Length = length;
            Algorithm = algorithm;
            Placement = placement;
        }
    }
}
