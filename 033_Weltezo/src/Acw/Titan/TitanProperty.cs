using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// One property value of a console entity, named by its property id (for example
    /// PlaybackProperties.Legend), as sent to and from the engine.
    /// </summary>
    [DataContract]
    public class TitanProperty<T> : IExtensibleDataObject
    {
        public TitanProperty()
        {
        }

        public TitanProperty(T propertyId, object value)
        {
            PropertyId = propertyId;
            Value = value;
        }

        [DataMember]
        public T PropertyId { get; set; }

        [DataMember]
        public object Value { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
