/*
 * Pairs a fixture's location with the largest X position, with a copy constructor and a braced
 * text form.
 */
using System.Runtime.Serialization;
using Weltezo.Acw.Titan.Shapes.Events;

namespace Weltezo.Acw.Titan
{
    public class ShapeFixturePositionInfo : IExtensibleDataObject
    {
        public ShapeFixturePositionInfo()
        {
        }

        public ShapeFixturePositionInfo( float location, float maxXPosition )
        {
            Location = location;
            MaxXPosition = maxXPosition;
        }

        public ShapeFixturePositionInfo( ShapeFixturePositionInfo source )
        {
            Location = source.Location;
            MaxXPosition = source.MaxXPosition;
        }

        [DataMember]
        public float Location { get; set; }

        [DataMember]
        public float MaxXPosition { get; set; }

        public override string ToString()
        {
            // The doubled braces are literal, so Location 2.5 and MaxXPosition 10 print as "{2.5,
            // 10}", using the current culture's number format.
            return string.Format( "{{{0}, {1}}}", Location, MaxXPosition );
        }

        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }
}
