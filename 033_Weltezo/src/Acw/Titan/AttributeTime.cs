using System;
using System.Linq;
using Weltezo.Menus;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Complex type that holds a single time with an additional type.<br />
    /// The type can be either the time value, Global, Individual, or Off<br />
    /// If the type is the time it holds an AcwTimeSpan value so it can be used with
    /// fading functionality<br />
    /// This has equality checks and inequality checks for time values and types
    /// </summary>
    [DataContract]
    public class AttributeTime : IExtensibleDataObject
    {
        /// <summary>
        /// These initial values apply only to instances built through a constructor. Data contract
        /// deserialization does not run field initializers.
        /// </summary>
        AcwTimeSpan time = AcwTimeSpan.NotUsed;
        AcwPaletteIdPair paletteIds = AcwPaletteIdPair.Empty;

        /// <summary>
        /// Create a new AttributeTime with a time of NotUsed
        /// </summary>
        public AttributeTime()
        {
        }
        /// <summary>
        /// Create a AttributeTime with the specified time
        /// </summary>
        /// <param name="time">The time value to store</param>
        public AttributeTime(float time)
        {
            // The float is read as seconds, so 1.5f becomes a 1.5 second time.
            Time = AcwTimeSpan.FromSeconds(time);
        }

        /// <summary>
        /// Create a AttributeTime with the specified time AcwTimeSpan
        /// type value!
        /// </summary>
        /// <param name="time">The time value to store</param>
        public AttributeTime(AcwTimeSpan time)
        {
            Time = time;
        }
        /// <summary>
        /// Create a AttributeTime with the specified state.<br />
        /// This value will be NotUsed.
        /// It is recommended that only the Individual and Global time states be used
        /// with AttributeTime<br />
        /// The state cannot be made to be 'Value'
        /// </summary>
        /// <param name="state">The time type state to store.  Must not be Value!</param>
        public AttributeTime(AcwTimeUsage state)
        {
            // The time usage state is stored through its conversion to AcwTimeSpan, so Time then
            // carries that state instead of a duration.
            Time = state;
        }

        /// <summary>
        /// Gets or sets the AcwTimeSpan which may have a normal time
        /// or a type which will compare to be equal or different to other
        /// AttributeTime
        /// </summary>
        [DataMember]
        public AcwTimeSpan Time
        {
            get
            {
                return time;
            }
            set
            {
                time = value;
            }
        }

        /// <summary>
        /// The palette IDs this time-value was resolved from
        /// </summary>
        [DataMember]
        public AcwPaletteIdPair PaletteIds
        {
            get
            {
                return paletteIds;
            }
            set
            {
                paletteIds = value;
            }
        }

        /// <summary>
        /// Represents the AttributeTime as a string
        /// </summary>
        /// <returns>The string representation</returns>
        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// Represents the AttributeTime as a string
        /// </summary>
        /// <param name="abbreviate">If true then if the time type is 'Global' the return string is 'Glb'</param>
        /// <returns>The string representation</returns>
        public string ToString(bool abbreviate)
        {
            // Disabled, NotUsed and any unlisted type all display as Global.
            switch (Time.TimeType)
            {
                case AcwTimeUsage.Value:
                    return Time.ToString();
                case AcwTimeUsage.Off:
                    return "Off";
                case AcwTimeUsage.On:
                    return "On";
                case AcwTimeUsage.Individual:
                    return "*";
                case AcwTimeUsage.Disabled:
                case AcwTimeUsage.Global:
                case AcwTimeUsage.NotUsed:
                default:
                    return abbreviate ? "Glb" : "Global";
            }
        }
        /// <summary>
        /// Parse a string to the AttributeTime value
        /// </summary>
        /// <param name="value">String to set this AttributeTime's time to</param>
        /// <returns>The resultant time.  If the value is invalid then the return is Global</returns>
        public static AttributeTime TryParse(string value)
        {
            AttributeTime time = new AttributeTime();
            AcwTimeSpan parsedtime = System.TimeSpan.Zero;


            // When parsing fails, the result is a fresh AttributeTime with a NotUsed time, which
            // ToString shows as "Global". This method never returns null.
            if (AcwTimeSpan.TryParse(value, out parsedtime))
            {
                time = new AttributeTime(parsedtime);
            }

            return time;
        }
      
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract]
    public class AttributeTimeEventArgs : EventArgs
    {
        /// <summary>
        /// A null time is allowed and passed through unchanged.
        /// </summary>
        public AttributeTimeEventArgs(AcwTimeSpan? timeValue)
        {
            Time = timeValue;
        }
        /// <summary>
        /// Return the Time stored within this event argument
        /// </summary>
        [DataMember]
        public AcwTimeSpan? Time { get; set; }
    }
}
