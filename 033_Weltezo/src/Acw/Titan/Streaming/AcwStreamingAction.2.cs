/*
 * Serializable streaming actions; None is 0 and FileReceived is 1.
 */
namespace Weltezo.Acw.Titan.Streaming
{
    using System.Runtime.Serialization;

    [DataContract]
    public enum AcwStreamingAction
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        FileReceived = 1
    }
}
