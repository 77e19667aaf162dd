using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert {
    /// <summary>
    /// A panel item with a value change that can be bi-directional.
    /// </summary>
    [DataContract]
    public class PanelItemVector : PanelItemValue {
        /// <summary>
        /// Minus one marks a start level not yet set; IsNegative compares against it, so an unset
        /// start reads as not negative for any value of zero or more.
        /// </summary>
        private int startLevel = -1;
        private TimeSpan startTimeStamp = TimeSpan.Zero;

        /// <summary>
        /// Creates a new PanelItemVector. This constructor should be used for deserialization.
        /// </summary>
        public PanelItemVector() {}

        /// <summary>
        /// Creates a new PanelItemVector. 
        /// </summary>
        /// <param name="panelId">This identifies the panel that the item is a member of.</param>
        /// <param name="itemId">This identifies the item on a panel specified by <paramref name="panelId"/>.</param>
        /// <param name="value">This is the value to give the item.</param>
        public PanelItemVector( int panelId, int itemId, int value ) : base( panelId, itemId, value ) {}

        /// <summary>
        /// Creates a new PanelItemVector object by copying from the source object.
        /// </summary>
        public PanelItemVector( PanelItemVector source ) : base( source ) {
            // Both start fields are copied so a copy keeps the same direction test as its source.
            StartLevel = source.StartLevel;
            StartTimeStamp = source.StartTimeStamp;
        }

        /// <summary>
        /// Indicates the level at the start of performing a direction change.
        /// </summary>
        [DataMember]
        public int StartLevel {
            get { return startLevel; }
            set { startLevel = value; }
        }

        /// <summary>
        /// This delays the serialization of the timespan
        /// Allows it to deserialize it if it is a later version.
        /// </summary>
        [Obsolete]
        [DataMember( Name = "StartTimeStamp" )]
        protected double StartTimeStampDeprecated {
            // Kept under the old member name so readers of the older contract still get the
            // timestamp, sent as whole seconds as a double.
            get { return startTimeStamp.TotalSeconds; }

            // NaN from a peer is mapped to zero, because TimeSpan.FromSeconds throws on NaN and
            // would fail the whole deserialization.
            set { startTimeStamp = TimeSpan.FromSeconds( double.IsNaN( value ) ? 0.0 : value ); }
        }


        /// <summary>
        /// This only works for CLR interface users as we cannot marshall a TimeSpan object between COM and CLR.
        /// Returns the timestamp at the start of performing a direction change.
        /// </summary>
        [DataMember( Name = "StartTimeStampV2" )]
        public TimeSpan StartTimeStamp {
            // Shares one field with StartTimeStampDeprecated, so whichever member is deserialized
            // last wins; both carry the same time.
            get { return startTimeStamp; }
            set { startTimeStamp = value; }
        }

        /// <summary>
        /// If the start level of the fader is bigger than the current level,
        /// the direction is assumed to be negative.
        /// This will then return the apropriate false or true response
        /// This is used to determine direction once determined from the WCF MovingFader function.
        /// </summary>
        /// <returns>returns true if the start level is higher than the end level</returns>
        public bool IsNegative() {
            // Example: StartLevel 80 and Value 50 gives true; equal levels count as positive.
            return StartLevel > Value;
        }

        /// <summary>
        /// Checks to see if the starting level is smaller than the value of the panel item.
        /// </summary>
        /// <param name="level">Value in percentage as a floating point [0F to 1F]</param>
        /// <returns>returns true if the checked input is smaller, or big enough to tip the direction</returns>
        public bool IsDirectionChange( float level ) {
            // The comparison flips with direction: when moving down, a level above Value counts as
            // a change, and when moving up, a level below it does.
            if ( IsNegative() ) {
                // Value is an int and level a float, so the two are compared on the same scale
                // only if the caller passes level in Value's units.
                return Value < level;
            }
            return Value > level;
        }
    }
}
