using System.Runtime.Serialization;

namespace Weltezo.Titan.PixelMapper.Info.Shapes
{
    /// <summary>
    /// A property a shape holds for one of its fixtures. Sent inside shape information; no client
    /// reads its members, which round-trip through ExtensionData.
    /// </summary>
    [DataContract]
    public class ShapeFixtureProperty : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// A fixture property of a generated shape.
    /// </summary>
    [DataContract]
    public class GeneratedShapeFixtureProperty : ShapeFixtureProperty
    {
    }
}
