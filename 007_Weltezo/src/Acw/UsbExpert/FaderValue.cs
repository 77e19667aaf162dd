/*
 * Holds a fader reading built on PanelItemVector and adds a Speed. Speed is serialized as a data
 * member but is left out of the text form.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert
{
    [DataContract]
    public class FaderValue : PanelItemVector
    {
        private int speed;

        public FaderValue()
        {
        }

        public FaderValue(FaderValue source)
            : base(source)
        {
            speed = source.speed;
        }

        /// <summary>
        /// Speed is not set here, so it stays 0 until the property is assigned.
        /// </summary>
        public FaderValue(int panelId, int itemId, int value)
            : base(panelId, itemId, value)
        {
        }


        [DataMember]
        public int Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        /// <summary>
        /// Only the base text is returned, so Speed never shows up in it.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }
    }
}
