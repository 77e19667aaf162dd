using System.Runtime.Serialization;

namespace Weltezo.Menus.Property
{
    /// <summary>
    /// A value set on a property that is added to the property's current value rather than
    /// replacing it (a wheel turned by some amount, for example).
    /// </summary>
    [DataContract]
    public class PropertyDelta
    {
        public PropertyDelta(object delta)
        {
            Delta = delta;
        }

        [DataMember]
        public object Delta { get; set; }
    }
}
