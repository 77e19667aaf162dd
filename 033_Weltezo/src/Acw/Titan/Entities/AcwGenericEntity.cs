using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Entities
{
    /// <summary>
    /// An entity the console stores for a client without knowing its kind: a type name and a bag
    /// of named values.
    /// </summary>
    [DataContract]
    public class AcwGenericEntity : AcwTitanEntityInformation
    {
        [DataMember]
        public IDictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();

        [DataMember]
        public string EntityType { get; set; }
    }
}
