/*
 * Exposes a COM-visible client for DMX and RDM control that talks to a service over a named pipe
 * through the subscriber base class. Commands and queries go straight to ConnectedChannel. The
 * service's callbacks arrive through the IDmxEvents methods and are re-raised as .NET events.
 * Incoming DMX input is also copied into a queue that callers can poll with ReadDmx, but only
 * after the first ReadDmx call has created that queue. That queue is the only state shared between
 * callback threads and readers, and a single lock guards it.
 */
namespace Weltezo.Acw.UsbExpert.Dmx
{
    using Weltezo.Acw.UsbExpert;
    using Weltezo.Acw.UsbExpert.Dmx;
    using Weltezo.Acw.UsbExpert.Contracts;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.ServiceModel;

    /// <summary>
    /// Description: COM DMX Interface.
    /// </summary>
    #region COM Interop Class
    [ComVisible(true)]
    [Guid("EEA5BE10-0C1D-4F94-AF66-699AA846920E")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IDmxEvents))]
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class Dmx : AcwSubscriberBase<IDmxPublisher>, IDmx, IDmxEvents, IDmxReader
    {
        /// <summary>
        /// FIFO of received input frames. It stays null, so nothing is buffered, until ReadDmx
        /// first runs. Only ReadDmx removes items, so once created the queue grows until it is
        /// drained.
        /// </summary>
        private Queue<DmxData> dmxDataCache;

        /// <summary>
        /// Guards dmxDataCache between callback threads and readers.
        /// </summary>
        private readonly object dmxDataCacheLock = new object();

        /// <summary>
        /// Binds the subscriber base to the service's DMX pipe endpoint on the local machine.
        /// </summary>
        public Dmx()
            : base(new EndpointAddress("net.pipe://localhost/UsbExpert/Dmx"))
        {
        }

        #region IDmx Members

        /// <summary>
        /// Each IDmx command here passes its arguments unchanged to ConnectedChannel. While no
        /// channel is connected the call is dropped with no error or result, so the caller cannot
        /// tell that the command went nowhere.
        /// </summary>
        public void SendDmx(int panelId, int portId, int startAddress, byte[] dmxData)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SendDmx(panelId, portId, startAddress, dmxData);
        }

        public void MergeDmx(int panelId, int portId, Guid streamId, int startAddress, byte[] dmxData, int priority)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.MergeDmx(panelId, portId, streamId, startAddress, dmxData, priority);
        }

        public void MergeDmxChannelPriority(int panelId, int portId, Guid streamId, byte[] priorityData)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.MergeDmxChannelPriority(panelId, portId, streamId, priorityData);
        }

        public void PulseDmx(int panelId, IEnumerable<int> portIds, Guid streamId, TimeSpan frameTimeStamp)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.PulseDmx(panelId, portIds, streamId, frameTimeStamp);
        }

        public void SetPortStateTx(int panelId, int portId, byte frameCount, Int16 frameSize, Int16 listenTime)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SetPortStateTx(panelId, portId, frameCount, frameSize, listenTime);
        }

        public void SetPortTxOnPulse(int panelId, int portId, float autoSendTimeout)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SetPortTxOnPulse(panelId, portId, autoSendTimeout);
        }

        public void SetBreakLength(int panelId, int portId, Int16 value)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SetBreakLength(panelId, portId, value);
        }

        public void SetMarkAfterBreakLength(int panelId, int portId, Int16 value)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SetMarkAfterBreakLength(panelId, portId, value);
        }

        public void SetExtraStopBit(int panelId, int portId, Int16 value)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SetExtraStopBit(panelId, portId, value);
        }

        public void SetMergeMethod(int panelId, int portId, DmxMergeMethod type)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SetMergeMethod(panelId, portId, type);
        }
        /// <summary>
        /// Returns the service's port list, or null when not connected, so callers must handle null
        /// as well as an empty list.
        /// </summary>
        public List<DmxPortInformation> DmxPorts
        {
            get 
            {
                if (ConnectedChannel != null)
                    return ConnectedChannel.DmxPorts;
                return null;
            }
        }
        /// <summary>
        /// Follows the same rule as DmxPorts: it returns null when there is no connected channel.
        /// </summary>
        public DmxPortInformation GetDmxPort(int panelId, int portId)
        {
            if (ConnectedChannel != null)
                return ConnectedChannel.GetDmxPort(panelId, portId);
            return null;
        }

        public void IdentifyPort(int panelId, int portId, bool identifyOn)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.IdentifyPort(panelId, portId, identifyOn);
        }

        public void EnableRdm(int panelId, int portId, bool enabled)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.EnableRdm(panelId, portId, enabled);
        }

        public void StartRdmDiscovery(int panelId, int portId, UInt16 manufacturerId, UInt32 deviceId, byte endpointId, bool fullDiscovery)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.StartRdmDiscovery(panelId, portId, manufacturerId, deviceId, endpointId, fullDiscovery);
        }

        public void SendRdm(int panelId, int portId, byte[] data)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SendRdm(panelId, portId, data);
        }

        public void SetRdmBreak(int panelId, int portId, Int16 value)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SetRdmBreak(panelId, portId, value);
        }

        public void SetRdmTimeout(int panelId, int portId, Int16 value)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SetRdmTimeout(panelId, portId, value);
        }

        public void SetRdmMaxResponseWindow(int panelId, int portId, Int16 value)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SetRdmMaxResponseWindow(panelId, portId, value);
        }

        #endregion

        #region IDmxEvents Members

        /// <summary>
        /// Handlers run on the thread that delivered the callback. With ConcurrencyMode.Multiple
        /// and no synchronization context, calls are not marshalled to a UI thread and may overlap.
        /// </summary>
        public event PanelItemEventHandler<DmxData> NewDmxInput;

        /// <summary>
        /// Raises the event first and caches afterwards, so if a handler throws, the frame is not
        /// queued for ReadDmx.
        /// </summary>
        void IDmxEvents.NewDmxInput(DmxData data)
        {
            if (NewDmxInput != null)
                NewDmxInput(data);
            // Locked because callbacks may arrive on several threads while ReadDmx dequeues.
            lock (dmxDataCacheLock)
            {
                if (dmxDataCache != null)
                    dmxDataCache.Enqueue(data);
            }
        }

        public event PanelItemEventHandler<DmxData> NewDmxOutput;

        /// <summary>
        /// Output, RDM and discovery callbacks only raise their events; none of them is cached for
        /// polling.
        /// </summary>
        void IDmxEvents.NewDmxOutput(DmxData data)
        {
            if (NewDmxOutput != null)
                NewDmxOutput(data);
        }

        public event PanelItemEventHandler<DmxData> NewRdmData;

        void IDmxEvents.NewRdmData(DmxData data)
        {
            if (NewRdmData != null)
                NewRdmData(data);
        }

        public event PanelItemsEventHandler<RdmDeviceValue> NewRdmDeviceFound;

        /// <summary>
        /// Passes the whole list of found devices in a single event call.
        /// </summary>
        void IDmxEvents.NewRdmDeviceFound(List<RdmDeviceValue> data)
        {
            if (NewRdmDeviceFound != null)
                NewRdmDeviceFound(data);
        }

        #endregion

        #region IDmxReader Members

        /// <summary>
        /// Polling counterpart to the NewDmxInput event that returns the oldest unread frame, or
        /// null when the queue is empty. For example, if three frames arrived since the last read,
        /// three calls return them in arrival order and a fourth returns null.
        /// </summary>
        public IDmxData ReadDmx()
        {
            lock (dmxDataCacheLock)
            {
                // The first call creates the queue, which switches caching on. Frames that arrived
                // earlier are never queued, and this first call always returns null.
                if (dmxDataCache == null)
                    dmxDataCache = new Queue<DmxData>();
                if (dmxDataCache.Count != 0)
                    return dmxDataCache.Dequeue();
                return null;
            }
        }

        #endregion
    }
    #endregion

}
