using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The levels a control goes to for power on, locate, lowlight, highlight and clear.
    /// </summary>
    [DataContract]
    public class ControlDefaultValues : IExtensibleDataObject
    {
        [DataMember]
        public int ControlId { get; set; }

        [DataMember]
        public ControlValue PowerOn { get; set; }

        [DataMember]
        public ControlValue Locate { get; set; }

        [DataMember]
        public ControlValue Lowlight { get; set; }

        [DataMember]
        public ControlValue Hilight { get; set; }

        [DataMember]
        public ControlValue Clear { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
