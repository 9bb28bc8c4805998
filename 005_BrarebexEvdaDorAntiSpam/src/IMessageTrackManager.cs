/*
 * Manages message tracks: creating and replicating initial track info, creating a track from a
 * delivery result with its mail and connection context, and updating a track by mail id.
 */
using System;

using Brarebex.EvdaDor.MessageTracking;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.EvdaDor.ProxySystem;
using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.AntiSpam
{
    public interface IMessageTrackManager
    {
        InitialMessageTrackInfo CreateAndReplicateInitialMessageTrackInfo(ConnectionContext context, DeliveryStatus deliveryStatus, MailContext mailContext);
        void CreateMessageTrack(DeliveryResult deliveryResult, MailContext mailContext, ConnectionContext connectionContext);

        void UpdateMessageTrack(DeliveryResult deliveryResult, Guid mailId);
    }
}
