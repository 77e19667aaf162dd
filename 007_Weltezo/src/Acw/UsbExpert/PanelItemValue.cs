/*
 * Stores one integer reading for an item on a panel, on top of the panel id, item id and time
 * stamp kept by UsbPanelItem. The constructors take the parts directly, with or without a time
 * stamp, or copy another instance.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert
{
    [DataContract]
    public class PanelItemValue : UsbPanelItem, IPanelItemValue
    {
        public PanelItemValue()
        {
        }

        public PanelItemValue(int panelId, int itemId, int value)
            : base(panelId, itemId)
        {
            Value = value;
        }

        public PanelItemValue(int panelId, int itemId, int value, TimeSpan timeStamp)
            : base(panelId, itemId, timeStamp)
        {
            Value = value;
        }

        public PanelItemValue(PanelItemValue source)
            : base(source)
        {
            Value = source.Value;
        }

        [DataMember]
        public int Value { get; set; }

        /// <summary>
        /// Packs the panel id, item id, value and time stamp in seconds into bytes in that fixed
        /// order, so changing the order changes the token.
        /// </summary>
        protected override byte[] Token
        {
            get
            {
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);

                writer.Write(PanelId);
                writer.Write(ItemId);
                writer.Write(Value);
                writer.Write(TimeStamp.TotalSeconds);

                // ToArray returns only the bytes that were written, not any spare buffer capacity.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The text form shows only Value, without the ids or the time.
        /// </summary>
        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
