/*
 * Lists the load and display states of a swatch. It is marked as a data contract so the values can
 * cross a service boundary.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw
{
    [DataContract]
    public enum AcwSwatchState
    {
        [EnumMember]
        NoSwatch = 0,

        [EnumMember]
        Ready,

        [EnumMember]
        ToBeLoaded,

        [EnumMember]
        Loading,

        [EnumMember]
        Failed,

        [EnumMember]
        Inactive,
        Image,
        Normal
    }
}
