using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.DistributedProperties
{
    /// <summary>
    /// A named value the console shares between its clients; the value travels as text.
    /// </summary>
    [DataContract]
    public class AcwDistributedProperty
    {
        public AcwDistributedProperty()
        {
        }

        public AcwDistributedProperty(string id, string propertyValue)
        {
            Id = id;
            PropertyValue = propertyValue;
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string PropertyValue { get; set; }
    }
}
