/*
 * Level reading of one item on a panel. Its signing token adds Level to the fields that
 * UsbPanelItem signs, so a signature also covers the value.
 */
using System.Linq;
using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert
{
    [DataContract]
    public class PanelItemLevel :UsbPanelItem
    {
        public PanelItemLevel()
        {
        }

        public PanelItemLevel(int panelId, int itemId, float level)
            : base(panelId, itemId)
        {
            Level = level ;
        }

        public PanelItemLevel(PanelItemLevel source)
            : base(source)
        {
            Level = source.Level;
        }


        /// <summary>
        /// Gets/sets the level.
        /// </summary>
        [DataMember]
        public float Level { get; set; }
        
        protected override byte[] Token
        {
            get
            {
                // BinaryWriter writes little-endian: 4 bytes each for PanelId, ItemId and Level,
                // then 8 for the ticks, 20 bytes in all. Changing the order or the fields changes
                // the token, and signatures made with the old layout then fail Verify.
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms);
                bw.Write(this.PanelId);
                bw.Write(this.ItemId);
                bw.Write(this.Level);
                bw.Write(this.TimeStamp.Ticks);
                return ms.ToArray();
            }
        }
	}
}
