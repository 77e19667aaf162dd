/*
 * Lists surface layer control states. As a data contract enum, each member is serialized by name,
 * so renaming one breaks peers but reordering does not.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Ai {
    [DataContractAttribute]
    public enum SurfaceLayerControlStates {
        [EnumMemberAttribute]
        None,
        [EnumMemberAttribute]
        ValueChange,
        [EnumMemberAttribute]
        Continuous,
        [EnumMemberAttribute]
        UseOverlay,
        [EnumMemberAttribute]
        Blocked,
        [EnumMemberAttribute]
        UseContent
    }
}
