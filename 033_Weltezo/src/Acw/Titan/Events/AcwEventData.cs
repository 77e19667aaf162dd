using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Events
{
    /// <summary>
    /// A packet of data sent to an AcwEventNotify class when a
    /// property is changed. A dictionary of these is passed
    /// </summary>
    [DataContract]
    public class AcwEventData
    {
        // property id
        private IComparable key = 0;
        private float value = 0f;

        /// <summary>
        /// Key starts as boxed Int32 0. An instance whose key is never built therefore passes
        /// FixtureEventFilter when fixture 0 is subscribed.
        /// </summary>
        public AcwEventData()
        {

        }

        public AcwEventData(IComparable key, float value)
        {
            this.Key = key;
            this.Value = value;
        }

        [DataMember]
        public IComparable Key
        { 
            get { return this.key; } 
            set { this.key = value; } 
        }

        /// <summary>
        /// A single scalar. FixtureControlData fills it from its first level.
        /// </summary>
        [DataMember]
        public float Value 
        { 
            get { return this.value; } 
            set { this.value = value; } 
        }
    }
}
