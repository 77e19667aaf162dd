using System;
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.Acw.Titan.PhysicalInformation.Events;
using Weltezo.Acw.Titan.Playbacks.Events;

namespace Weltezo.Acw.Titan.Events
{
    /// <summary>
    /// Open generic contract; WCF needs a closed type such as IAcwEventNotify&lt;FixtureEvents&gt;
    /// to build it.
    /// </summary>
    [ServiceContract]
    public interface IAcwEventNotify<TEventId>
    {
        [OperationContract(IsOneWay = true)]
        void OnEvent(TEventId id, AcwEventData eventData);
    }

    /// <summary>
    /// TEventId must implement IComparable, which every enum does. Subscribe serializes the filter,
    /// so AcwAllowAllEventFilter, PlaybackEventFilter and FixtureEventFilter are listed as known
    /// types there.
    /// </summary>
    [ServiceContract]
    public interface IAcwEvents<TEventId, TFilter>
        where TFilter : IAcwEventFilter
        where TEventId : IComparable
    {
        /// <summary>
        /// The getter and setter are each an operation, so reading and writing the frequency are
        /// two remote calls.
        /// </summary>
        int EventFrequency { [OperationContract] get; [OperationContract] set; }

        /// <summary>
        /// lists all available events
        /// </summary>
        List<AcwEventDefinition<TEventId>> AvailableEvents { [OperationContract] get; }

        /// <summary>
        /// subscribes an event using the selected notification object.
        /// the default notification object is "this" context.
        /// </summary>
        [OperationContract, FaultContract(typeof(AcwEventNotFoundException)), ServiceKnownType(typeof(AcwAllowAllEventFilter)), ServiceKnownType(typeof(PlaybackEventFilter)), ServiceKnownType(typeof(FixtureEventFilter))]
        void Subscribe(TEventId eventId, TFilter filter);

        /// <summary>
        /// unsubscribes an event using the selected notification object.
        /// the default notification object is "this" context.
        /// </summary>
        [OperationContract, FaultContract(typeof(AcwEventNotFoundException))]
        void UnSubscribe(TEventId eventId);

        /// <summary>
        /// unsubscribes all events using the selected notification object.
        /// the default notification object is "this" context.
        /// </summary>
        [OperationContract]
        void UnSubscribeAll();
    }
}
