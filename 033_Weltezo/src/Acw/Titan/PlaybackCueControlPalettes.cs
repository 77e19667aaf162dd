using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The palettes a cue's controls refer to, for one fixture. No client reads its members; they
    /// round-trip through ExtensionData.
    /// </summary>
    [DataContract]
    public class PlaybackCueControlPalettes : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
