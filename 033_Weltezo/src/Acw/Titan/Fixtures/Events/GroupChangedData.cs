/*
 * Event data naming a changed group, keyed by the group id as an int; the protected setter keeps
 * Key in step with GroupId.
 */
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    [DataContract]
    public class GroupChangedData : AcwEventData
    {
        public GroupChangedData(int groupId)
        {
            this.GroupId = groupId;
            Key = BuildKey();
        }

        public override object BuildKey()
        {
            return GroupId;
        }

        [DataMember]
        public int GroupId { get; protected set; }

    }
}
