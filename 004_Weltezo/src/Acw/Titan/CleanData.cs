/*
 * Holds three small serializable payloads. One pairs two cue ids with a list of fixture ids, one
 * pairs a sequence of cue ids with a boolean, and one pairs an id with an output stream. Only
 * IdToStream has a constructor; the other two are filled through their setters.
 */
using Weltezo.Acw;
using System.Collections.Generic;
namespace Weltezo.Acw.Titan
{
    [System.Runtime.Serialization.DataContract]
    public class CueIdCueIdFixtureArrayData
    {
        [System.Runtime.Serialization.DataMember]
        public int FirstCueId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int SecondCueId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public List<int> Fixtures { get; set; }
    }

    [System.Runtime.Serialization.DataContract]
    public class CueIdsBoolData
    {
        [System.Runtime.Serialization.DataMember]
        public IEnumerable<int> CueIds { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool Flag { get; set; }
    }

    [System.Runtime.Serialization.DataContract]
    public class IdToStream
    {
        public IdToStream(int id, AcwOutputStream stream)
        {
            Id = id;
            Stream = stream;
        }
        [System.Runtime.Serialization.DataMember]
        public int Id { get; set; }
        [System.Runtime.Serialization.DataMember]
        public AcwOutputStream Stream { get; set; }
    }
}
