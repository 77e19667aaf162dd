/*
 * Presents one named MIDI port, an input and an output from Sanford.Multimedia.Midi, as a USB
 * device that is also its own single pipe. The output port is looked up by name when the object is
 * built, and Write turns raw bytes into a SysEx, system-common or channel message for it.
 * StartTransfer opens input on demand, and each received message is passed on as raw bytes through
 * NewData. StopTransfer releases input. Access to both port fields is guarded by locking on the
 * instance, and Dispose ends input before it releases output.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.Concurrent;
using Sanford.Multimedia.Midi;
using Weltezo.WinUSB;
using Weltezo.WinUSB.Framework;

namespace Weltezo.MidiUSB
{
    public class MidiUSBDevice : UsbDevice, IUsbPipe
    {
        /// <summary>
        /// Null until StartTransfer finds an input port with the same name, and set back to null by
        /// StopTransfer; IsInUse reports exactly this state.
        /// </summary>
        InputDevice midiInput = null;
        OutputDevice midiOutput = null;

        /// <summary>
        /// The output port may stay null if no output port has this name; Write then sends nothing,
        /// and the next StartTransfer looks for the port again.
        /// </summary>
        public MidiUSBDevice(string midiDeviceName, int midiIndex)
        {
            MidiIndex = midiIndex;
            MidiDeviceId = midiDeviceName;

            midiOutput = CreateOutputDevice(MidiDeviceId);
        }

        /// <summary>
        /// Scans the output ports in index order and opens the first one whose capability name
        /// equals the given name, so when names are duplicated the lowest index wins; a null or
        /// empty name, or no match, gives null.
        /// </summary>
        OutputDevice CreateOutputDevice(string deviceName)
        {
            if (!string.IsNullOrEmpty(deviceName))
            {
                for (int i = 0; i < OutputDevice.DeviceCount; i++)
                {
                    var midiCaps = OutputDevice.GetDeviceCapabilities(i);
                    if (midiCaps.name == deviceName)
                    {
                        return new OutputDevice(i);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same name search as for output, over the input ports, returning null for a null or empty
        /// name or when nothing matches.
        /// </summary>
        InputDevice CreateInputDevice(string deviceName)
        {
            if (!string.IsNullOrEmpty(deviceName))
            {
                for (int i = 0; i < InputDevice.DeviceCount; i++)
                {
                    var midiCaps = InputDevice.GetDeviceCapabilities(i);
                    if (midiCaps.name == deviceName)
                    {
                        return new InputDevice(i, true, true);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Releases the output port, and the input port through StopTransfer.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            StopTransfer();

            if (midiOutput != null)
            {
                midiOutput.Dispose();
                midiOutput = null;
            }
        }

        #region MidiUSBDevice Properties

        public string MidiDeviceId { get; protected set; }
        public int MidiIndex { get; protected set; }

        #endregion

        /// <summary>
        /// Fixed values, not read from hardware, so every instance reports the same identifiers.
        /// </summary>
        public override ushort VendorId => 0x0AD8;
        public override ushort ProductId => 0x0010;
        public override ushort InterfaceNumber => 0;
        public override string Description => MidiDeviceId;
        public override int RevisionNumber => 0;

        public override IEnumerable<IUsbPipe> Pipes
        {
            // Builds a new one-element array on each read; the device serves as its own only pipe.
            get { return new IUsbPipe[] { this }; }
        }

        public override void Close()
        {
        }

        public override void Open()
        {
        }

        public override bool Reset()
        {
            return true;
        }

        public override bool Suspend()
        {
            return false;
        }

        #region IUsbPipe Members

        /// <summary>
        /// The index assigned by the manager, narrowed to ushort.
        /// </summary>
        public ushort EndpointId => (ushort)MidiIndex;
        public int PipeMaxPacketSize => throw new NotImplementedException();
        public int PipeInterval => throw new NotImplementedException();
        public USBD_PIPE_DIRECTION PipeDirection => USBD_PIPE_DIRECTION.OutOrIn; //any pipe in the midi device can do either.
        public USBD_PIPE_TYPE PipeType => USBD_PIPE_TYPE.UsbdPipeTypeBulk;
        /// <summary>
        /// Both setters discard the value, so these properties always read back 0 and zero time.
        /// </summary>
        public uint BufferSize { get { return 0; } set { } }
        public TimeSpan TransferTimeout { get { return TimeSpan.Zero; } set { } }

        public event NewDataHandler NewData;
        public event EventHandler<PipeStatusEventArgs> PipeStatusChanged;

        protected void RaisePipeStatusChanged(PipeStatusEventArgs e)
        {
            // Copied to a local so that a handler removed on another thread between the null check
            // and the call cannot leave a null delegate to invoke.
            var pipeStatusChanged = PipeStatusChanged;
            if (pipeStatusChanged != null)
            {
                pipeStatusChanged(this, e);
            }
        }

        public void AbortPipe()
        {
        }

        public uint Read(byte[] buffer, uint offset, uint count)
        {
            throw new NotImplementedException();
        }

        public void ResetPipe()
        {
        }

        /// <summary>
        /// The first call opens input, subscribes and starts recording; later calls only restart
        /// recording on the existing port. If no input port matches the name, nothing is opened and
        /// no error is raised. The lock is re-entrant, so the catch can call StopTransfer to
        /// dispose a half-opened input port.
        /// </summary>
        public void StartTransfer()
        {
            lock (this)
            {
                try
                {
                    if (midiInput == null)
                    {
                        midiInput = CreateInputDevice(MidiDeviceId);
                        if (midiInput != null)
                        {
                            midiInput.MessageReceived += MidiInput_MessageReceived;
                            midiInput.StartRecording();
                        }
                    }
                    else
                    {
                        midiInput.StartRecording();
                    }
                    if (midiOutput == null)
                    {
                        midiOutput = CreateOutputDevice(MidiDeviceId);
                    }
                }
                catch (InputDeviceException)
                {
                    StopTransfer();
                }
            }
        }

        private void MidiInput_MessageReceived(IMidiMessage message)
        {
            var midiBytes = message.GetBytes();
            var data = NewData;
            if (data != null)
            {
                // The timestamp is DateTime.UtcNow's tick count as a TimeSpan, an absolute time
                // measured from DateTime's epoch rather than an elapsed interval.
                data(this, UsbStatusCodes.Success, midiBytes, (uint)midiBytes.Length, TimeSpan.FromTicks(DateTime.UtcNow.Ticks));
            }
        }

        public void StopTransfer()
        {
            lock (this)
            {
                if (midiInput != null)
                {
                    // Unsubscribes before disposing so that no late message reaches NewData
                    // through this port.
                    midiInput.MessageReceived -= MidiInput_MessageReceived;
                    midiInput.Dispose();
                    midiInput = null;
                }
            }
        }

        /// <summary>
        /// After the copy, buffer[0] is the status byte. For example, {0x90, 0x3C, 0x64} takes the
        /// default branch as command 0x90 on channel 0 with data 0x3C and 0x64, and {0xC5, 0x10}
        /// becomes command 0xC0 on channel 5 with data 0x10 and 0.
        /// </summary>
        public void Write(byte[] buffer, uint offset, uint count)
        {
            lock (this)
            {
                if (midiOutput != null)
                {
                    // The message is the count bytes from offset.
                    var message = new byte[count];
                    Array.Copy(buffer, offset, message, 0, count);
                    buffer = message;
                    switch (buffer[0])
                    {
                        // A SysEx start or end byte sends the whole copied buffer as one SysEx
                        // message.
                        case 0xF0:
                        case 0xF7:
                            midiOutput.Send(new SysExMessage(buffer));
                            break;
                        case 0xF1:
                        case 0xF2:
                        case 0xF3:
                        case 0xF6:
                            // System-common messages are sent only with one or two data bytes,
                            // that is, counts of 2 or 3; other lengths send nothing.
                            if (count == 2)
                                midiOutput.Send(new SysCommonMessage((SysCommonType)buffer[0], buffer[1]));
                            if (count == 3)
                                midiOutput.Send(new SysCommonMessage((SysCommonType)buffer[0], buffer[1], buffer[2]));
                            break;
                        default:
                            midiOutput.Send(new ChannelMessage((ChannelCommand)(buffer[0] & 0xF0), buffer[0] & 0x0F, buffer[1], count > 2 ? buffer[2] : 0));
                            break;
                    }
                }
            }
        }

        public bool IsBulkPipe() { return true; }
        public bool IsControlPipe() { return false; }
        public bool IsInterruptPipe() { return false; }
        /// <summary>
        /// In use means an input port is currently open.
        /// </summary>
        public bool IsInUse() { lock (this) { return midiInput != null; } }
        public bool IsIsochronousPipe() { return false; }
        /// <summary>
        /// All three direction checks return true, which agrees with the OutOrIn direction reported
        /// above.
        /// </summary>
        public bool IsPipeDirectionIn() { return true; }
        public bool IsPipeDirectionInOut() { return true; }
        public bool IsPipeDirectionOut() { return true; }

        #endregion
    }
}
