using System;
using System.Globalization;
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

        /// <summary>The property's name as shown to the user.</summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>The value as a TValue, converted when it was sent as another type.</summary>
        public TValue ExplicitValue<TValue>()
        {
            return Value is TValue value ? value : (TValue)Convert.ChangeType(Value, typeof(TValue), CultureInfo.InvariantCulture);
        }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
