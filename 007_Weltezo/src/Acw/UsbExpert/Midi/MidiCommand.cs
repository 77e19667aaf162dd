/*
 * One MIDI channel message: a channel byte, a command and a byte array of parameters, serialisable
 * as a data contract. Data1 and Data2 are indexed views onto that array, and SystemMessage
 * reinterprets the channel byte, so all of them share the same storage. CommandLength gives how
 * many parameter bytes a command uses.
 */
namespace Weltezo.Acw.UsbExpert.Midi
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class MidiCommand : UsbPanelItem, IMidiCommand
    {
        private byte channel;
        private MidiCommands command;
        /// <summary>
        /// Defaults to two bytes so that Data1 and Data2 work on a new instance. The constructor
        /// and the Data setter replace the whole array.
        /// </summary>
        private byte[] data = new byte[2];

        public MidiCommand()
        {
        }

        /// <summary>
        /// Sets the base ids through properties, with the port stored as ItemId; the data array is
        /// stored by reference.
        /// </summary>
        public MidiCommand(int panelId, int portId, byte channel, MidiCommands command, byte[] data)
        {
            PanelId = panelId;
            ItemId = portId;
            Channel = channel;
            Command = command;
            Data = data;
        }


        [DataMember]
        public byte Channel
        {
            get { return this.channel; }
            set { this.channel = value; }
        }

        /// <summary>
        /// Not a data member. It reads and writes the same byte as Channel, so setting one changes
        /// the other.
        /// </summary>
        public MidiSystemMessages SystemMessage
        {
            get { return (MidiSystemMessages)Channel; }
            set { Channel = (byte)value; }
        }

        [DataMember]
        public MidiCommands Command
        {
            get { return this.command; }
            set { this.command = value; }
        }

        [DataMember]
        public byte[] Data
        {
            get { return this.data; }
            set { this.data = value; }
        }

        /// <summary>
        /// Reads give 0 when the array is too short. Writes throw InvalidOperationException instead
        /// of growing the array.
        /// </summary>
        public byte Data1
        {
            get
            {
                if (data.Length < 1)
                    return 0;
                else
                    return data[0];
            }
            set
            {
                if (data.Length < 1)
                    throw new InvalidOperationException("This MIDI command does not contain a data2 value.");
                data[0] = value;
            }
        }

        /// <summary>
        /// Same rule for the second byte: the array needs at least two bytes before it can be
        /// written.
        /// </summary>
        public byte Data2
        {
            get
            {
                if (data.Length < 2)
                    return 0;
                else
                    return data[1];
            }
            set
            {
                if (data.Length < 2)
                    throw new InvalidOperationException("This MIDI command does not contain a data2 value.");
                data[1] = value;
            }
        }

        /// <summary>
        /// Depends only on Command, not on how many bytes Data actually holds.
        /// </summary>
        public int ParameterCount()
        {
            return CommandLength(Command);
        }

        /// <summary>
        /// One parameter byte for PatchChange and ChannelPressure; two for every other command,
        /// including any not listed.
        /// </summary>
        public static int CommandLength(MidiCommands command)
        {
            switch (command)
            {
                case MidiCommands.NoteOff:
                case MidiCommands.NoteOn:
                case MidiCommands.Aftertouch:
                case MidiCommands.Continuous:
                case MidiCommands.PitchBend:
                    {
                        return 2;
                    }
                case MidiCommands.PatchChange:
                case MidiCommands.ChannelPressure:
                    {
                        return 1;
                    }
                default:
                    {
                        return 2;
                    }
            }
        }
    }
}
