/*
 * Serialisable MIDI payload of raw bytes, tagged with the panel and port ids from UsbPanelItem;
 * the array is stored as given.
 */
namespace Weltezo.Acw.UsbExpert.Midi
{
    using System.Runtime.Serialization;

    [DataContract]
    public class MidiData : UsbPanelItem,IMidiData
    {
        private byte[] data;

        public MidiData()
        {
        }

        public MidiData(int panelId, int portId, byte[] data)
            : base(panelId,portId)
        {
            Data = data;
        }

        [DataMember]
        public byte[] Data
        {
            get { return data; }
            set { data = value; }
        }
    }
}
