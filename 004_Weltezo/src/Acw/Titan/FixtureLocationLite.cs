/*
 * Keeps just the Id and XPosition of an AcwFixtureLocation in a small serializable record. The
 * constructor reads both values from the source, which must not be null.
 */
namespace Weltezo.Acw.Titan
{
    [System.Runtime.Serialization.DataContract]
    public class FixtureLocationLite
    {
        public FixtureLocationLite(AcwFixtureLocation source)
        {
            FixtureId = source.Id;
            XPosition = source.XPosition;
        }

        [System.Runtime.Serialization.DataMember]
        public int FixtureId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public float XPosition { get; set; }
    }
}
