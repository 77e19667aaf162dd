using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A video source of an active fixture: the fixture and the id its stream is started by.
    /// </summary>
    [DataContract]
    public class ActiveFixtureVideoSource
    {
        [DataMember]
        public int FixtureId { get; set; }

        [DataMember]
        public string SourceId { get; set; }
    }
}
