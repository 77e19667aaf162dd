/*
 * Describes one control fade as a serializable record. It records which playback, cue, timeline
 * and timer the fade belongs to, plus its source, priority, curve, mode and stream. It also holds
 * the source, current and destination values, the position within the fade and a set of flags.
 * CategoryAttribute groups the properties under Playback, Details, Fade, Position and Flags for
 * designers such as a property grid. IExtensibleDataObject keeps members unknown to this class
 * through a DataContractSerializer read and write.
 */
using Weltezo.Acw;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
namespace Weltezo.Acw.Titan
{
    [System.Runtime.Serialization.DataContract]
    public class ControlFadeInformation : System.Runtime.Serialization.IExtensibleDataObject
    {
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Playback")] public int PlaybackId { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Playback")] public AcwPlaybackType PlaybackType { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Playback")] public int CueId { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Playback")] public int TimelineId { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Playback")] public int TimerId { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Details")] public AcwControlSource Source { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Details")] public int Priority { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Details")] public int Curve { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Details")] public AcwCueMode Mode { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Details")] public int ProgrammerId { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Details")] public AcwOutputStream Stream { get; set; }
        /// <summary>
        /// These three ControlValue members are only grouped under Fade; this class enforces no
        /// relation among source, current and destination values.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Fade")] public ControlValue SourceValue { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Fade")] public ControlValue CurrentValue { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Fade")] public ControlValue DestinationValue { get; set; }

        /// <summary>
        /// Shows only the two ids; for example, PlaybackId 3 and CueId 7 give "Playback: 3 Cue: 7".
        /// </summary>
        public override string ToString()
        {
            return String.Format("Playback: {0} Cue: {1}", PlaybackId, CueId);
        }

        /// <summary>
        /// Not a DataMember. DataContractSerializer fills it with members it could not map while
        /// reading and writes them back out, so a round trip through this class keeps them.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Position")] public float PlaybackLevel { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Position")] public float CuePosition { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Position")] public float CuePositionPercentage { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Position")] public float XFadePercentageOverride { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Position")] public float ReleaseXFadeStart { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Position")] public string FadeState { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Position")] public float FadeStart { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Position")] public float FadeEnd { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Flags")] public bool IsReleaseFade { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Flags")] public bool IsSourceRangeSet { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Flags")] public FireFlags FireFlags { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Flags")] public bool IsABFade { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Flags")] public bool IsXFade { get; set; }
        [System.Runtime.Serialization.DataMember]
        [CategoryAttribute("Flags")] public bool IsMode2or3ReleaseFade { get; set; }
    }
}
