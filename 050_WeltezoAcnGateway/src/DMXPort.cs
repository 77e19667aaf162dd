/*
 * Represents one USB DMX port as an RDM message broker, sending RDM requests to the port's device
 * and returning the matching replies. ProcessPacket frames a request, records it as a pending
 * RdmTransaction in a shared set, sends it, and blocks until a reply arrives or the wait times
 * out. The device's NewRdmData handler runs on the event's thread, matches incoming replies to
 * pending transactions and wakes the waiting caller. Both sides lock the same set. DmxPortComparer
 * treats two ports as equal when their panel and port ids match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Acn.Rdm;

using Weltezo.Acw.UsbExpert.Dmx;
using Weltezo.Acn.Gateway.Setting;

namespace Weltezo.Acn.Gateway
{
    public class DmxPort : global::Acn.Rdm.Broker.RdmMessageBroker, IDisposable
    {
        /// <summary>
        /// Created in the constructor before UsbDmx is assigned, because the UsbDmx setter calls
        /// settings.ApplyPortState().
        /// </summary>
        DmxPortSettings settings;
        Dmx usbDmx;
        /// <summary>
        /// Requests still waiting for a reply. It is shared between ProcessPacket and the
        /// NewRdmData handler, so every access locks the set itself.
        /// </summary>
        HashSet<RdmTransaction> rdmTransactionQueue = new HashSet<RdmTransaction>();

		public DmxPort(Dmx usbDmx)
        {
            settings = new DmxPortSettings(this);
			
			// Goes through the property setter so the data handler is attached to the device.
			UsbDmx = usbDmx;
        }

        public int EndpointID
        {
            // Gives the port a number across all panels. For example, PanelIndex 2, PortCount 4
            // and PortId 3 give (2-1)*4+3 = 7.
            get { return (Settings.PanelIndex - 1) * Settings.PortCount + Settings.PortId; }
        }

        public bool Available { get; set; }

        public DmxPortSettings Settings
        {
            get { return settings; }
        }

        public Dmx UsbDmx
        {
            get { return usbDmx; }
            set
            {
                // Assigning the same device again does nothing, so the handler is never attached
                // twice.
                if (usbDmx != value)
                {
                    if (usbDmx != null)
                    {
                        usbDmx.NewRdmData -= new Weltezo.Acw.UsbExpert.PanelItemEventHandler<DmxData>(usbDmx_NewRdmData);
                    }

                    usbDmx = value;

                    // Runs after the field holds the new device, which may be null, and before the
                    // new handler is attached.
                    settings.ApplyPortState();

                    if (usbDmx != null)
                    {
                        usbDmx.NewRdmData += new Weltezo.Acw.UsbExpert.PanelItemEventHandler<DmxData>(usbDmx_NewRdmData);
                    }
                }
            }
        }

        /// <summary>
        /// Receives data from every panel item of the device, not just this port.
        /// </summary>
        void usbDmx_NewRdmData(DmxData value)
        {
            try
            {
                // Data for other panels or ports is ignored.
                if (value.PanelId == Settings.PanelId && value.ItemId == Settings.PortId)
                {
                    var reader = new RdmBinaryReader(new MemoryStream(value.Data));

                    // Only buffers whose first byte is 1 are parsed, which is the same marker byte
                    // ProcessPacket writes before each request.
                    if (reader.ReadByte() == 1)
                    {
                        var packet = RdmPacket.ReadPacketRaw(reader);

                        // The lock covers the whole loop, so ProcessPacket cannot add or remove
                        // entries while the set is being scanned.
                        lock(rdmTransactionQueue)
                        foreach (var transaction in rdmTransactionQueue)
                        {
                            if (transaction.TryAssignResponse(packet))
                            {
                                // The break right after Remove stops the enumeration before the
                                // changed set is read again. Only the first matching transaction
                                // receives the packet.
                                this.rdmTransactionQueue.Remove(transaction);
                                break;
                            }
                        }
                    }
                }
            }
            catch (EndOfStreamException) { }
        }

        /// <summary>
        /// Blocks the calling thread for up to 60 seconds. It returns null when no device is
        /// attached or no reply arrives in time.
        /// </summary>
        public override RdmPacket ProcessPacket(RdmPacket packet)
        {
            if (UsbDmx != null)
            {
                var ms = new MemoryStream();
                var msWriter = new RdmBinaryWriter(ms);

                // Marker byte that the receive handler checks on replies.
                msWriter.Write((byte)0x01);
                RdmPacket.WritePacket(packet, msWriter);
                // The checksum is computed over the stream's buffer holding the marker and packet,
                // 0xcc is added, and the result is written in network byte order.
                msWriter.WriteNetwork((short)(RdmPacket.CalculateChecksum(ms.GetBuffer()) + 0xcc));

                var transaction = new RdmTransaction();

                transaction.RequestPacket = packet;

                // The transaction is registered before SendRdm, so a reply that arrives straight
                // away can still be matched.
                lock (rdmTransactionQueue)
                    rdmTransactionQueue.Add(transaction);

                UsbDmx.SendRdm(Settings.PanelId, Settings.PortId, ms.ToArray());

                if (transaction.WaitForReply(60000))
                {
                    return transaction.ReplyPacket;
                }
                else
                {
                    // On timeout the transaction is removed here. On success the receive handler
                    // has already removed it.
                    lock (rdmTransactionQueue)
                        rdmTransactionQueue.Remove(transaction);
                }
            }

            return null;
        }

        #region IDisposable

        public void Dispose()
        {
            // Setting the device to null detaches the data handler and calls ApplyPortState once
            // more.
            UsbDmx = null;
        }

        #endregion
    }

    /// <summary>
    /// Compares ports by identity on the hardware, so two DmxPort instances for the same panel and
    /// port are treated as one in hashed collections.
    /// </summary>
    public class DmxPortComparer : IEqualityComparer<DmxPort>
    {
        #region IEqualityComparer<DmxPort> Members

        public bool Equals(DmxPort x, DmxPort y)
        {
            if (x.Settings.PanelId.Equals(y.Settings.PanelId))
                return x.Settings.PortId.Equals(y.Settings.PortId);
            return false;
        }

        public int GetHashCode(DmxPort obj)
        {
            // Uses the same two fields as Equals, so ports that compare equal always get the same
            // hash.
            return (obj.Settings.PanelId.GetHashCode() + obj.Settings.PortId).GetHashCode();
        }

        #endregion
    }
}
