using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A group as the media engine caches it: its fixtures' locations and the surface effect it runs.
    /// </summary>
    [DataContract]
    public class GroupMediaInformation
    {
        [DataMember]
        public int GroupId { get; set; }

        [DataMember]
        public IEnumerable<AcwFixtureLocation> Locations { get; set; }

        [DataMember]
        public SurfaceEffectState ActiveSurfaceEffect { get; set; }
    }
}
