using System.Runtime.Serialization;
using Weltezo.Acw.Ai;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A media engine node: a processing node that also says which media features it supports.
    /// </summary>
    [DataContract]
    public class AcwTitanNetMediaEngineInformation : AcwDfeNodeInformation
    {
        public AcwTitanNetMediaEngineInformation()
        {
        }

        public AcwTitanNetMediaEngineInformation(AcwTitanNetDeviceInformation source)
            : base(source)
        {
        }

        [DataMember]
        public MediaServerSupportedFeatureMap FeatureMap { get; set; }
    }
}
