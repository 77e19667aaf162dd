using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Events
{
    /// <summary>
    /// The definition of an Event. Holds a Name that identifies the
    /// event type (in the Entity class etc). Also holds the filter
    /// that are used to prevent all the callbacks from executing.
    /// </summary>
    /// <typeparam name="TEventId"></typeparam>
    [DataContract]
    public class AcwEventDefinition<TEventId>
    {
        private TEventId id;
        private IPublishFilter publishFilter;
        private ICallbackFilter<TEventId> callbackFilter;
        private string name = String.Empty;
        private string description = String.Empty;

        /// <summary>
        /// The constructor sets no filters. PublishFilter and CallbackFilter must be assigned
        /// afterwards.
        /// </summary>
        public AcwEventDefinition( TEventId id,string name, string description )
        {
            this.Id = id;
            this.Name = name;
            this.Description = description;
        }

        [DataMember]
        public TEventId Id { get { return this.id; } set { this.id = value; } }

        [DataMember]
        public string Name { get { return this.name; } set { this.name = value; } }

        [DataMember]
        public string Description { get { return this.description; } set { this.description = value; } }

        /// <summary>
        /// The filters are not data members, so they are not serialized. A deserialized definition
        /// carries only Id, Name and Description, and both filters are null.
        /// </summary>
        public IPublishFilter PublishFilter { get { return this.publishFilter; } set { this.publishFilter = value; } }

        public ICallbackFilter<TEventId> CallbackFilter { get { return this.callbackFilter; } set { this.callbackFilter = value; } }

    }
}
