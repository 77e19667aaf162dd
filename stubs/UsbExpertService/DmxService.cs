// Stand-in for the USB panel service ("UsbExpert"): its DMX output ports. The ports are those of the DMX panels the
// hub holds; frames written to a port are merged as the dongle does (per channel the highest priority stream wins, a
// channel priority of 0 leaves the stream out, equal priorities take the highest level) and sent out on each pulse
// as NewDmxOutput to the other subscribers. No DMX line or RDM device is behind it: the line settings do nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.UsbExpert;
using Weltezo.Acw.UsbExpert.Contracts;
using Weltezo.Acw.UsbExpert.Dmx;

namespace UsbExpertService
{
    public class DmxService : Publisher<IDmxEvents>, IDmxPublisher
    {
        class Stream
        {
            public byte[] Levels = new byte[512];
            public int Priority;
            public byte[] ChannelPriorities;
        }

        readonly HubService hub;
        readonly Dictionary<Tuple<int, int>, Dictionary<Guid, Stream>> ports = new Dictionary<Tuple<int, int>, Dictionary<Guid, Stream>>();
        readonly Dictionary<Tuple<int, int>, byte[]> lastFrames = new Dictionary<Tuple<int, int>, byte[]>();

        public DmxService(HubService hub)
        {
            this.hub = hub;
        }

        public List<DmxPortInformation> DmxPorts => hub.GetPanelsByRole(PanelRoles.Dmx).SelectMany(p => p.DmxPorts).ToList();

        public DmxPortInformation GetDmxPort(int panelId, int portId) => DmxPorts.FirstOrDefault(p => p.PanelId == panelId && p.ItemId == portId);

        Stream StreamOf(int panelId, int portId, Guid streamId)
        {
            Dictionary<Guid, Stream> streams;
            var key = Tuple.Create(panelId, portId);
            if (!ports.TryGetValue(key, out streams))
                ports[key] = streams = new Dictionary<Guid, Stream>();
            Stream stream;
            if (!streams.TryGetValue(streamId, out stream))
                streams[streamId] = stream = new Stream();
            return stream;
        }

        /// <summary>startAddress is the first slot, from 1.</summary>
        public void MergeDmx(int panelId, int portId, Guid streamId, int startAddress, byte[] dmxData, int priority)
        {
            lock (ports)
            {
                var stream = StreamOf(panelId, portId, streamId);
                Array.Copy(dmxData, 0, stream.Levels, startAddress - 1, Math.Min(dmxData.Length, 513 - startAddress));
                stream.Priority = priority;
            }
        }

        public void MergeDmxChannelPriority(int panelId, int portId, Guid streamId, byte[] dmxData)
        {
            lock (ports)
                StreamOf(panelId, portId, streamId).ChannelPriorities = dmxData;
        }

        public void PulseDmx(int panelId, IEnumerable<int> portIds, Guid streamId, TimeSpan frameTimeStamp)
        {
            foreach (int portId in portIds)
            {
                var frame = new byte[512];
                var key = Tuple.Create(panelId, portId);
                lock (ports)
                {
                    Dictionary<Guid, Stream> streams;
                    if (!ports.TryGetValue(key, out streams))
                        continue;
                    for (int slot = 0; slot < frame.Length; slot++)
                    {
                        int best = 0;
                        foreach (var stream in streams.Values)
                        {
                            int priority = stream.ChannelPriorities != null && slot < stream.ChannelPriorities.Length ? stream.ChannelPriorities[slot] : stream.Priority;
                            if (priority > 0 && (priority > best || priority == best && stream.Levels[slot] > frame[slot]))
                            {
                                best = priority;
                                frame[slot] = stream.Levels[slot];
                            }
                        }
                    }
                }
                Output(new DmxData(panelId, portId, 1, frame, frameTimeStamp));
            }
        }

        public void SendDmx(int panelId, int portId, int startAddress, byte[] dmxData)
        {
            Output(new DmxData(panelId, portId, startAddress, dmxData, TimeSpan.FromTicks(DateTime.UtcNow.Ticks)));
        }

        /// <summary>Sends the frame out of the port: to the subscribers, and to the console when it has changed.</summary>
        void Output(DmxData data)
        {
            var key = Tuple.Create(data.PanelId, data.ItemId);
            lock (lastFrames)
            {
                byte[] last;
                if (!lastFrames.TryGetValue(key, out last) || !last.SequenceEqual(data.Data))
                    Console.WriteLine("DMX panel {0} port {1}: {2}", data.PanelId, data.ItemId, string.Join(" ", data.Data.Reverse().SkipWhile(b => b == 0).Reverse()));
                lastFrames[key] = data.Data;
            }
            Relay(c => c.NewDmxOutput(data));
        }

        // the DMX line and RDM of a physical port
        public void SetPortStateTx(int panelId, int portId, byte frameCount, short frameSize, short listenTime) { }
        public void SetPortTxOnPulse(int panelId, int portId, float autoSendTimeout) { }
        public void SetBreakLength(int panelId, int portId, short value) { }
        public void SetMarkAfterBreakLength(int panelId, int portId, short value) { }
        public void SetExtraStopBit(int panelId, int portId, short value) { }
        public void SetMergeMethod(int panelId, int portId, DmxMergeMethod type) { }
        public void IdentifyPort(int panelId, int portId, bool identifyOn) { }
        public void EnableRdm(int panelId, int portId, bool enabled) { }
        public void StartRdmDiscovery(int panelId, int portId, ushort manufacturerId, uint deviceId, byte endpointId, bool fullDiscovery) { }
        public void SendRdm(int panelId, int portId, byte[] data) { }
        public void SetRdmBreak(int panelId, int portId, short value) { }
        public void SetRdmTimeout(int panelId, int portId, short value) { }
        public void SetRdmMaxResponseWindow(int panelId, int portId, short value) { }
    }
}
