using System;
using JetBrains.Annotations;
using Brarebex.Net;
using Brarebex.EvdaDor;

namespace Brarebex.EvdaDor.ProxySystem
{
    /// <inheritdoc />
    [PublicAPI]
    public sealed class SenderValidation : AddresseeValidation
    {
        /// <inheritdoc />
        public SenderValidation(EmailAddress sender, ConnectionContext connectionContext)
            : base(sender, connectionContext)
        {
        }

        /// <summary>
        ///     Rewrites the sender address.
        ///     <example>
        ///         This sample shows a sender validation rule that changes the sender address to newsender@example.com
        ///         <code language="cs">this.SenderValidation.RewriteSender(new EmailAddress("newsender@example.com"))</code>
        ///     </example>
        /// </summary>
        /// <param name="sender"> The new sender address.</param>
        /// <returns><see cref="PipelineStatus.Continue" />.</returns>
        public PipelineStatus RewriteSender([NotNull] EmailAddress sender)
        {
            // Reject null before assigning, so this method never replaces Sender with null.
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }

            // Sender is the inherited property; the previous address is overwritten, not kept.
            Sender = sender;

            // Rewriting does not stop the pipeline: the result equals Ignore(), so later steps run
            // with the new address in Sender.
            return PipelineStatus.Continue;
        }

        /// <summary>
        ///     Returns the result to ignore this validation step.
        /// </summary>
        /// <returns><see cref="PipelineStatus.Continue" />.</returns>
        public static PipelineStatus Ignore() => PipelineStatus.Continue;
    }
}
