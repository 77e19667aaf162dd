/*
 * Pairs one RDM request with its reply. A caller blocks in WaitForReply while another thread
 * offers packets to TryAssignResponse. The first packet that matches the request sets ReplyPacket
 * and releases the waiter.
 */
using System;

using Acn.Rdm;
using System.Threading;

namespace Weltezo.Acn.Gateway
{
    public class RdmTransaction
    {
        public RdmPacket RequestPacket { get; set; }

        public RdmPacket ReplyPacket { get; set; }

        /// <summary>
        /// RequestPacket must be set before this is called. A reply matches when its source is the
        /// request's destination and its transaction number and parameter id are the same.
        /// </summary>
        public bool TryAssignResponse(RdmPacket packet)
        {
            if (packet.Header.SourceId.Equals(RequestPacket.Header.DestinationId) &&
                packet.Header.TransactionNumber == RequestPacket.Header.TransactionNumber &&
                packet.Header.ParameterId == RequestPacket.Header.ParameterId)
            {
                ReplyPacket = packet;
                wait.Set();
                return true;
            }

            return false;
        }

        /// <summary>
        /// A manual-reset event stays signalled once set, so a reply that arrives before
        /// WaitForReply is called still returns true.
        /// </summary>
        ManualResetEvent wait = new ManualResetEvent(false);

        /// <summary>
        /// Returns false if no reply has matched within the given milliseconds.
        /// </summary>
        public bool WaitForReply(int mmillisecondsTimeout)
        {
            return wait.WaitOne(mmillisecondsTimeout);
        }
    }
}
