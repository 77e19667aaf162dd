/*
 * Exposes a COM-visible MIDI client that forwards commands and timecode control to a service over
 * a named pipe and turns the service's callbacks into .NET events. Received data, commands and
 * timecodes are also cached for polling: two FIFO queues, plus a dictionary holding the latest
 * timecode per panel and port. Each cache stays null, and so records nothing, until its Read
 * method is first called. Generator timecode is only raised as an event and is never cached.
 */
namespace Weltezo.Acw.UsbExpert.Midi
{
    using Weltezo.Acw.UsbExpert;
    using Weltezo.Acw.UsbExpert.Contracts;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.ServiceModel;

    /// <summary>
    /// Description: COM MIDI Interface.
    /// </summary>
    #region COM Interop Class
    [ComVisible(true)]
    [Guid("587BA88A-41B5-4D10-8E16-8CA0778BF5AE")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IMidiEvents))]
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class Midi : AcwSubscriberBase<IMidiPublisher>, IMidi, IMidiEvents, IMidiReader
    {
        private Queue<MidiData> midiDataCache;
        private Queue<MidiCommand> midiCommandCache;
        /// <summary>
        /// Keyed by (panelId, portId). Each new timecode replaces the previous one for that port,
        /// so only the latest is kept.
        /// </summary>
        private Dictionary<Tuple<int, int>, MidiTimeInformation> timecodeCache;
        /// <summary>
        /// Shared by the data queue and the timecode dictionary.
        /// </summary>
        private readonly object cacheLock = new object();

        public Midi()
            : base(new EndpointAddress("net.pipe://localhost/UsbExpert/Midi"))
        {
        }

        #region IMidi Members

        /// <summary>
        /// Marked obsolete and forwards its raw arguments. Like every command in this class, it is
        /// dropped silently when no channel is connected.
        /// </summary>
        [Obsolete]
        public void SendMidiData(int panelId, int portId, byte[] data)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SendMidiData(panelId, portId, data);
        }

        public void SendMidiDatMessage(MidiData data)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SendMidiDatMessage(data);
        }

        [Obsolete]
        public void SendMidiCommand(int panelId, int portId, byte channel, MidiCommands command, byte data1, byte data2)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SendMidiCommand(panelId, portId, channel, command, data1, data2);
        }

        public void SendMidiCommandMessage(MidiCommand command)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SendMidiCommandMessage(command);
        }

        public void StartTimecode(int panelId, int portId)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.StartTimecode(panelId, portId);
        }

        public void StopTimecode(int panelId, int portId)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.StopTimecode(panelId, portId);
        }

        public void SetTimecode(int panelId, int portId, MidiTime time)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SetTimecode(panelId, portId, time);
        }

        public void SetStartTimecode(int panelId, int portId, MidiTime startTime)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SetStartTimecode(panelId, portId, startTime);
        }

        public void SetStopTimecode(int panelId, int portId, MidiTime stopTime)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SetStopTimecode(panelId, portId, stopTime);
        }

        public void SetLoopTimecode(int panelId, int portId, bool loop)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SetLoopTimecode(panelId, portId, loop);
        }

        public void SetTimecodeFrameRate(int panelId, int portId, int frameRate)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.SetTimecodeFrameRate(panelId, portId, frameRate);
        }

        /// <summary>
        /// Converts the time slot to whole seconds by truncation, so 2.9 seconds becomes 2 and
        /// anything under one second becomes 0.
        /// </summary>
        public void OpenMidiPort(int panelId, int portId, PortDirections direction, TimeSpan timeSlot)
        {
            OpenMidiPort(panelId, portId, direction, (int)timeSlot.TotalSeconds);
        }

        public void OpenMidiPort(int panelId, int portId, PortDirections direction, int timeSlot)
        {
            if (ConnectedChannel != null)
                ConnectedChannel.OpenMidiPort(panelId, portId, direction, timeSlot);
        }

        #endregion

        #region IMidiEvents Members

        public event PanelItemEventHandler<MidiData> NewMidiData;

        /// <summary>
        /// Raises the event before caching, so a handler that throws keeps the item out of the
        /// queue.
        /// </summary>
        void IMidiEvents.NewMidiData(MidiData data)
        {
            if (NewMidiData != null)
                NewMidiData(data);
            lock (cacheLock)
            {
                if (midiDataCache != null)
                    midiDataCache.Enqueue(data);
            }
        }

        public event PanelItemEventHandler<MidiCommand> NewMidiCommand;

        /// <summary>
        /// Same order as NewMidiData: the event is raised first, and the command is queued only
        /// once ReadMidiCommand has created the queue.
        /// </summary>
        void IMidiEvents.NewMidiCommand(MidiCommand command)
        {
            if (NewMidiCommand != null)
                NewMidiCommand(command);
            if (midiCommandCache != null)
                midiCommandCache.Enqueue(command);
        }

        public event PanelItemEventHandler<MidiTimeInformation> NewMidiTimecode;

        void IMidiEvents.NewMidiTimecode(MidiTimeInformation timecode)
        {
            if (NewMidiTimecode != null)
                NewMidiTimecode(timecode);
            lock (cacheLock)
            {
                // Overwrites by key, so readers see only the newest timecode per port; ItemId
                // serves as the port id in the key.
                if (timecodeCache != null)
                    timecodeCache[new Tuple<int, int>(timecode.PanelId, timecode.ItemId)] = timecode;
            }
        }

        public event PanelItemEventHandler<MidiTimeInformation> NewGeneratorTimecode;

        /// <summary>
        /// Generator timecode goes to the event only; ReadTimecode never returns it.
        /// </summary>
        void IMidiEvents.NewGeneratorTimecode(MidiTimeInformation timecode)
        {
            if (NewGeneratorTimecode != null)
                NewGeneratorTimecode(timecode);
        }

        #endregion

        #region IMidiReader Members

        /// <summary>
        /// Returns the oldest unread data item, or null. The first call creates the queue and so
        /// always returns null; only items arriving after it are kept.
        /// </summary>
        public IMidiData ReadMidiData()
        {
            lock (cacheLock)
            {
                if (midiDataCache == null)
                    midiDataCache = new Queue<MidiData>();
                if (midiDataCache.Count != 0)
                    return midiDataCache.Dequeue();
                return null;
            }
        }

        /// <summary>
        /// Uses the same lazy pattern as ReadMidiData, for commands: returns null until a command
        /// arrives after the queue has been created.
        /// </summary>
        public IMidiCommand ReadMidiCommand()
        {
            if (midiCommandCache == null)
                midiCommandCache = new Queue<MidiCommand>();
            if (midiCommandCache.Count != 0)
                return midiCommandCache.Dequeue();
            return null;
        }

        /// <summary>
        /// Unlike the queues, reading does not remove the entry: repeated calls return the same
        /// latest timecode until a newer one arrives for that panel and port. Returns null for a
        /// port that has had no timecode since caching began.
        /// </summary>
        public IMidiTimeInformation ReadTimecode(int panelId, int portId)
        {
            lock (cacheLock)
            {
                if (timecodeCache == null)
                    timecodeCache = new Dictionary<Tuple<int, int>, MidiTimeInformation>();
                MidiTimeInformation timecode;
                // Tuple compares by value, so a freshly built key finds the entry stored under
                // equal ids.
                if (timecodeCache.TryGetValue(new Tuple<int, int>(panelId, portId), out timecode))
                    return timecode;
                return null;
            }
        }

        #endregion
    }
    #endregion
}
