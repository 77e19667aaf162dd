using System.Runtime.Serialization;
using Weltezo.Acw.Graphics;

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

        /// <summary>The name of the property (its Id).</summary>
        public string PropertyName { get => Id; set => Id = value; }

        /// <summary>The graphic a graphic-valued property refers to.</summary>
        [DataMember]
        public AcwGraphicId GraphicReference { get; set; }
    }
}
