/*
 * Data contracts for a batch of SQL commands, each with row values and filter values; the generic
 * subclass adds a typed Result next to the same Commands list.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Dfe.Database
{
    [DataContract]
    public class AcwTransactionData
    {
        [DataMember]
        public List<AcwCommandData> Commands {
            get; set;
        }
    }

    [DataContract]
    public class AcwTransactionData<T> : AcwTransactionData
    {
        [DataMember]
        public T Result {
            get; set;
        }
    }

    [DataContract]
    public class AcwCommandData
    {
        [DataMember]
        public string SqlCommand {
            get; set;
        }
        
        /// <summary>
        /// Values and WhereValues hold rows as lists of object, so each element's runtime type must
        /// be one the data-contract serializer can already handle.
        /// </summary>
        [DataMember]
        public List<List<object>> Values {
            get; set;
        }
        
        [DataMember]
        public List<List<object>> WhereValues {
            get; set;
        }
    }
}
