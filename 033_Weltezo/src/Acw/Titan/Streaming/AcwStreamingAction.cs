/*
 * Streaming actions, serialized as data contract members with fixed values 0 to 2.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Streaming
{
    [DataContract]
    public enum AcwStreamingAction
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        FileReceived = 1,
        [EnumMember]
        New = 2
    }
}
