/*
 * Event data that names the RDM device an event refers to by its AcwUId.
 */
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.RDM
{
    [DataContract]
    public class RdmEventData : AcwEventData
    {
        AcwUId id;

        [DataMember]
        public AcwUId Id 
        { 
            get
            {
                return id;
            }
            set
            {
                // Setting Id also sets the inherited Key, so both always hold the same UID when
                // assigned through this property.
                Key = value;
                id = value;
            }
        }
    }
}
