/*
 * Holds a wheel's value and timestamp for one panel item; both constructors only pass through to
 * PanelItemValue and add no fields.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert {
    /// <summary>
    /// The state of a wheel.
    /// </summary>
    [DataContract]
    public class WheelValue : PanelItemValue {
        public WheelValue() {}

        public WheelValue( int panelId, int itemId, int value, TimeSpan timeStamp )
            : base( panelId, itemId, value, timeStamp ) {}
    }
}
