/*
 * A serialisable DMX frame: start address, end address and raw slot bytes, added to the panel,
 * port and timestamp passed to UsbPanelItem.
 */
namespace Weltezo.Acw.UsbExpert.Dmx
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class DmxData : UsbPanelItem,IDmxData
    {
        private int startAddress;
        private int endAddress;
        private byte[] data;

        public DmxData()
        {
        }

        public DmxData(int panelId, int portId,TimeSpan timeStamp)
            : base(panelId, portId, timeStamp)
        {
        }

        /// <summary>
        /// Stores the array reference as given. No constructor here sets EndAddress, so it stays
        /// zero until assigned separately.
        /// </summary>
        public DmxData(int panelId, int portId, int startAddress, byte[] data, TimeSpan timeStamp)
            : base(panelId, portId, timeStamp)
        {
            StartAddress = startAddress;
            Data = data;
        }

        [DataMember]
        public int StartAddress
        {
            get { return this.startAddress; }
            set { this.startAddress = value; }
        }

        [DataMember]
        public int EndAddress
        {
            get { return this.endAddress; }
            set { this.endAddress = value; }
        }

        [DataMember]
        public byte[] Data
        {
            get { return this.data; }
            set { this.data = value; }
        }
    }
}
