/*
 * Serializable streamed file kinds; None is 0, Capture is 1.
 */
namespace Weltezo.Acw.Titan.Streaming
{
    using System.Runtime.Serialization;

    [DataContract]
    public enum AcwStreamingFileType
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        Capture = 1
    }
}
