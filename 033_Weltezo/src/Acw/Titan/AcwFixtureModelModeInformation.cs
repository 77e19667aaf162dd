using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// One mode of a fixture model: its ids, names and the features the console reads from it.
    /// </summary>
    [DataContract]
    public class AcwFixtureModelModeInformation : IExtensibleDataObject
    {
        [DataMember]
        public AcwModelIdPair Id { get; set; }

        [DataMember]
        public string Manufacturer { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public string Mode { get; set; }

        [DataMember]
        public string ShortName { get; set; }

        [DataMember]
        public int ChannelCount { get; set; }

        [DataMember]
        public AtlaBaseKey AtlaBase { get; set; }

        [DataMember]
        public bool IsDimmer { get; set; }

        [DataMember]
        public bool HasPan { get; set; }

        [DataMember]
        public bool HasTilt { get; set; }

        /// <summary>A dimmer channel waits to be patched onto the fixture.</summary>
        [DataMember]
        public bool HasPendingDimmer { get; set; }

        /// <summary>The fixture's name in the visualiser's library.</summary>
        [DataMember]
        public string VisualiserReference { get; set; }

        [DataMember]
        public List<MacroInformation> Macros { get; set; }

        /// <summary>"Manufacturer Model Mode", the text a fixture's type is shown by.</summary>
        public static string GetFixtureModelModeString(AcwFixtureModelModeInformation info)
        {
            return string.Format("{0} {1} {2}", info.Manufacturer, info.Model, info.Mode);
        }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
