/*
 * Base class for event payloads. Each carries a float value that is serialized and a key that is
 * not serialized. After deserialization, Key calls the subclass's BuildKey on its first read and
 * keeps the result. ExtensionData keeps unknown contract members across round trips.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Events
{
    [DataContract]
    public abstract class AcwEventData : IExtensibleDataObject
    {
        private object key;
        private float value;

        public abstract object BuildKey();

        protected AcwEventData()
        {
        }

        public AcwEventData( object key, float value )
        {
            Key = key;
            Value = value;
        }

        [IgnoreDataMember]
        public object Key
        {
            get
            {
                if ( key == null )
                {
                    key = BuildKey();
                }

                return key;
            }
            protected set { key = value; }
        }

        [DataMember]
        public float Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
