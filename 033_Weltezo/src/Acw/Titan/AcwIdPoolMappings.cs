using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The show's id pool mapping. No client reads its members; they round-trip through
    /// ExtensionData.
    /// </summary>
    [DataContract]
    public class AcwIdPoolMappings : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
