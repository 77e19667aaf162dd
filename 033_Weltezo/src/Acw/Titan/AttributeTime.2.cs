using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Represents a time value for an attribute with an optional palette ID
    /// </summary>
    [DataContract]
    public class AttributeTime : IExtensibleDataObject
    {
        /// <summary>
        /// Private Backing Store 
        /// </summary>
        private AcwTimeSpan time = AcwTimeSpan.NotUsed;

        /// <summary>
        /// With these defaults, a parameterless instance reads as an unused time with no palettes.
        /// </summary>
        private AcwPaletteIdPair paletteIds = AcwPaletteIdPair.Empty;

        #region Construction

        public AttributeTime()
        {
        }

        /// <summary>
        /// The float is taken as seconds.
        /// </summary>
        public AttributeTime(float time)
        {
            Time = AcwTimeSpan.FromSeconds(time);
        }

        public AttributeTime(AcwTimeSpan time)
        {
            Time = time;
        }

        public AttributeTime(AcwTimeUsage state)
        {
           // The usage state is turned into a time through AcwTimeSpan's explicit conversion.
           Time = (AcwTimeSpan)state;
        }
        #endregion

        /// <summary>
        /// Gets or sets the time value
        /// </summary>
        [DataMember]
        public AcwTimeSpan Time
        {
            get { return time; }
            set { time = value; }
        }

        /// <summary>
        /// Gets and sets the Palette Ids
        /// </summary>
        [DataMember]
        public AcwPaletteIdPair PaletteIds
        {
            get { return paletteIds; }
            set
            {
                paletteIds = value;
            }
        }

        #region Conversion Routines

        /// <summary>
        /// Conversion routine to get a textual representation of the time
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// variant of ToString that supports returning "abbreviated" text. 
        /// </summary>
        /// <param name="abbreviate">indicates if "abbreviated" text should be returned</param>
        /// <returns></returns>
        public string ToString(bool abbreviate)
        {
            // Only Value prints the actual time. Off, On and Individual print fixed text. Any
            // other state, NotUsed included, prints as Global, or "Glb" when abbreviated.
            switch (Time.TimeType)
            {
            case AcwTimeUsage.Value : return Time.ToString();
            case AcwTimeUsage.Off : return "Off";
            case AcwTimeUsage.On : return "On";
            case AcwTimeUsage.Individual : return "*";
            }
            return abbreviate ? "Glb" : "Global";
        }

        /// <summary>
        /// Attempts to turn the string value into an AttributeTime instance
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Returns the attribute time, or if it fails a default instance</returns>
        public static AttributeTime TryParse(string value)
        {
            // The result is never null. If parsing fails, the default instance with an unused time
            // comes back.
            var answer = new AttributeTime();

            var val = (AcwTimeSpan)TimeSpan.Zero;
            if (AcwTimeSpan.TryParse(value, out val))
                answer = new AttributeTime(val);
            
            return answer;
        }

        #endregion

        /// <summary>
        /// Default implementation of ExtensionData, used by WCF to support versioning
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
