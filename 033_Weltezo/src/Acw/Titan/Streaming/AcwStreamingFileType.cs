/*
 * Streamed file types for data contracts; None is 0, Capture is 1.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Streaming
{
    [DataContract]
    public enum AcwStreamingFileType
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Capture = 1
    }
}
