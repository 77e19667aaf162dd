/*
 * Describes one event the events service can publish. Its id, name and description are serialized
 * as data contract members. The publish and callback filters are not serialized and stay on the
 * service side. AcwEventsService uses PublishFilter to merge values queued between fires, and
 * CallbackFilter to choose how the subscribed client is notified.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Events
{
    [DataContract]
    public class AcwEventDefinition<TEventId>
    {
        private TEventId id;
        private string name = string.Empty;
        private string description = string.Empty;
        private IPublishFilter publishFilter;
        private ICallbackFilter<TEventId> callbackFilter;

        public AcwEventDefinition( TEventId id, string name, string description )
        {
            Id = id;
            Name = name;
            Description = description;
        }

        [DataMember]
        public TEventId Id
        {
            get { return id; }
            set { id = value; }
        }

        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [DataMember]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public IPublishFilter PublishFilter
        {
            get { return publishFilter; }
            set { publishFilter = value; }
        }

        public ICallbackFilter<TEventId> CallbackFilter
        {
            get { return callbackFilter; }
            set { callbackFilter = value; }
        }
    }
}
