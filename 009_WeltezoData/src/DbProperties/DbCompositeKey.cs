/*
 * Holds a copy of the values of a multi-column key as a serialisable list, and ToString joins them
 * with semicolons, so values 3 and "A" give "3;A".
 */
namespace Weltezo.Data.DbProperties
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    [DataContract]
    public class DbCompositeKey
    {
        [DataMember]
        private List<object> keyFieldValue;

        public DbCompositeKey(IEnumerable<object> keyValue)
        {
            keyFieldValue = new List<object>(keyValue);
        }

        public IEnumerable<object> GetKeys() => keyFieldValue;

        public override string ToString()
        {
            return string.Join(";", keyFieldValue);
        }
    }
}
