/*
 * Lists the kinds of change a media engine event can report. As a data contract enum, it is
 * serialized by member name.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Media.Events
{
    [DataContractAttribute]
    public enum AcwMediaEngineChangeType
    {
        /// <summary>
        /// None is the zero value, so a field that is never assigned reads as None.
        /// </summary>
        [EnumMemberAttribute]
        None,
        [EnumMemberAttribute]
        MediaChanged,
        [EnumMemberAttribute]
        MediaBankChanged,
        [EnumMemberAttribute]
        LayerEffectsChanged,
        [EnumMemberAttribute]
        SurfaceAdded,
        [EnumMemberAttribute]
        SurfaceDeleted,
        [EnumMemberAttribute]
        SurfaceChanged,
        [EnumMemberAttribute]
        SurfaceLayerAdded,
        [EnumMemberAttribute]
        SurfaceLayerDeleted,
        [EnumMemberAttribute]
        SurfaceLayerChanged,
        [EnumMemberAttribute]
        ProjectChanged,
        [EnumMemberAttribute]
        ProjectSaving
    }
}
