using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A recorded value together with the source it comes from (recorded, programmer, override...).
    /// </summary>
    [DataContract]
    public class AcwSourcedValue<T> : IExtensibleDataObject
    {
        public AcwSourcedValue()
        {
        }

        public AcwSourcedValue(T value, AcwControlSource source)
        {
            Value = value;
            Source = source;
        }

        [DataMember]
        public T Value { get; set; }

        [DataMember]
        public AcwControlSource Source { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
