using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Streaming
{
    /// <summary>
    /// Tells the show's clients that a client has streamed a file: which client, what it did and to
    /// which kind of file.
    /// </summary>
    [DataContract]
    public class StreamingEventData
    {
        [DataMember]
        public AcwClientId ClientId { get; set; }

        [DataMember]
        public AcwStreamingAction FileAction { get; set; }

        [DataMember]
        public AcwStreamingFileType FileType { get; set; }
    }
}
