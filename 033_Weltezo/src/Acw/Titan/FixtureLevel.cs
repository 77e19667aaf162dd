using System.Runtime.Serialization;
using Weltezo.Menus.Maths;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A level change for one fixture, as an absolute level or an adjustment.
    /// </summary>
    [DataContract]
    public class FixtureLevel
    {
        public FixtureLevel(int fixtureId, LevelAdjust level)
        {
            FixtureId = fixtureId;
            Level = level;
        }

        [DataMember]
        public int FixtureId { get; set; }

        [DataMember]
        public LevelAdjust Level { get; set; }

        [DataMember]
        public bool Programmer { get; set; }
    }
}
