using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A video source of an active fixture: the fixture's id and the id its stream is started by.
    /// </summary>
    [DataContract]
    public class ActiveFixtureVideoSource
    {
        [DataMember]
        public string FixtureId { get; set; }

        [DataMember]
        public string SourceId { get; set; }
    }
}
