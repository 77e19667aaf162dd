using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A recorded cue property together with the source it comes from (recorded, programmer,
    /// override...).
    /// </summary>
    [DataContract]
    public abstract class PlaybackCuePropertyInformationBase : IExtensibleDataObject
    {
        [DataMember]
        public AcwControlSource Source { get; set; }

        /// <summary>
        /// The palette the value is taken from; 0 for none.
        /// </summary>
        [DataMember]
        public int PaletteId { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// A cue time (delay, fade...) and its source.
    /// </summary>
    [DataContract]
    public class PlaybackCueTimePropertyInformation : PlaybackCuePropertyInformationBase
    {
        [DataMember]
        public AcwTimeSpan Value { get; set; }
    }

    /// <summary>
    /// A cue number property (fixture overlap...) and its source.
    /// </summary>
    [DataContract]
    public class PlaybackCueFloatPropertyInformation : PlaybackCuePropertyInformationBase
    {
        [DataMember]
        public float Value { get; set; }
    }
}
