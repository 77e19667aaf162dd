/*
 * Describes pixel mapper events: serializable payloads carrying an id, a lifecycle variant that
 * adds its type, and a snapshot of timings. PixelMapperCallbackFilter is the dispatch step. Given
 * a client, an event id and a payload, it casts the client to INotifyPixelMapperEvents and the
 * payload to the collection type that matches the id, then calls that event's handler.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.PixelMapper
{
    [DataContract]
    public class PixelMapEventData : AcwEventData
    {
        int id;

        [DataMember]
        public int Id
        {
            get { return id; }
            // Setting Id also writes the inherited Key, so the two hold the same value after every
            // assignment through Id.
            set
            {
                Key = value;
                id = value;
            }
        }
    }

    [DataContract]
    public class PixelMapLifecycleEventData : PixelMapEventData
    {
        [DataMember]
        public PixelMapperLifecycleEvents Type { get; set; }
    }

    public class PixelMapperCallbackFilter : ICallbackFilter<PixelMapperEvents>
    {
        #region ICallbackFilter<PixelMapperEvents> Members

        /// <summary>
        /// Returns true only when the client implements INotifyPixelMapperEvents and the id is
        /// Lifecycle or StructureChanged; any other client or id gets false and no handler call.
        /// </summary>
        public bool NotifyClient(IAcwEventNotify<PixelMapperEvents> client, PixelMapperEvents eventId, AcwEventData data)
        {
            INotifyPixelMapperEvents cli = client as INotifyPixelMapperEvents;
            if (cli != null)
            {
                switch (eventId)
                {
                    case PixelMapperEvents.Lifecycle:
                        // The payload must be a collection of the matching element type, or the
                        // explicit cast throws InvalidCastException before the handler runs.
                        cli.OnPixelMapperLiveStateChanged((AcwEventDataCollection<PixelMapLifecycleEventData>)data);
                        return (true);
                    case PixelMapperEvents.StructureChanged:
                        cli.OnPixelMapperStructureChanged((AcwEventDataCollection<PixelMapEventData>)data);
                        return (true);
                }
            }
            return (false);
        }
        #endregion
    }

    /// <summary>
    /// Holds min, mean and max for cycle, work, render and update times at TimeStamp; nothing here
    /// computes them or checks that min ≤ mean ≤ max.
    /// </summary>
    [DataContract]
    public class PixelMapperPerformanceInformation
    {
        [DataMember]
        public TimeSpan TimeStamp { get; set; }
        [DataMember]
        public TimeSpan MinCycleTime { get; set; }
        [DataMember]
        public TimeSpan MeanCycleTime { get; set; }
        [DataMember]
        public TimeSpan MaxCycleTime { get; set; }

        [DataMember]
        public TimeSpan MinWorkTime { get; set; }
        [DataMember]
        public TimeSpan MeanWorkTime { get; set; }
        [DataMember]
        public TimeSpan MaxWorkTime { get; set; }

        [DataMember]
        public TimeSpan MinRenderTime { get; set; }
        [DataMember]
        public TimeSpan MeanRenderTime { get; set; }
        [DataMember]
        public TimeSpan MaxRenderTime { get; set; }

        [DataMember]
        public TimeSpan MinUpdateTime { get; set; }
        [DataMember]
        public TimeSpan MeanUpdateTime { get; set; }
        [DataMember]
        public TimeSpan MaxUpdateTime { get; set; }
    }
}
