/*
 * Pairs a MidiTime with the panel and port it came from. The time is exposed both as the
 * serialised Time property and, read-only, as IMidiTime.
 */
namespace Weltezo.Acw.UsbExpert.Midi
{
    using System.Runtime.Serialization;

    [DataContract]
    public class MidiTimeInformation : UsbPanelItem, IMidiTimeInformation 
    {
        public MidiTimeInformation()
        {
        }

        public MidiTimeInformation(int panelId,int portId,MidiTime time)
            :base(panelId,portId)
        {
            Time = time;
        }


        [DataMember]
        public MidiTime Time { get; set; }

        public IMidiTime Timecode
        {
            get { return Time; }
        }

        /// <summary>
        /// Returns {empty} when no time is set, otherwise timecode text such as 01:02:03:04.
        /// </summary>
        public override string ToString()
        {
            if (Time == null)
                return "{empty}";
            return Time.ToString();
        }
    }

}
