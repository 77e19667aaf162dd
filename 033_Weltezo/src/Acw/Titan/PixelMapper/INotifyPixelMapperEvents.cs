/*
 * Declares the pixel-mapper event kinds and the one-way WCF callbacks that deliver them, each call
 * carrying a batch of event data in an AcwEventDataCollection.
 */
using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.PixelMapper
{
    public enum PixelMapperEvents
    {
        Lifecycle,
        StructureChanged,
        EffectChanged,
        PixelMapperLiveStateChanged
    }

    public enum PixelMapperLifecycleEvents
    {
        Create,
        PropertyEdit,
        Delete,
        Copy,
        Fire,
        Stop,
        StructureChange,
        ProgrammerChange,
        Activated,
        PixelMapperLifecycleLiveEffect,
        PixelMapperLifecycleNotLive,
        PixelMapperLifecyclePostRender,
        PixelMapperLifecyclePreLoadEffect,
        PixelMapperLifecycleUpdateEffect,
    }

    public interface INotifyPixelMapperEvents : IAcwEventNotify<PixelMapperEvents>
    {
        /// <summary>
        /// One-way, so the sender returns without waiting for a reply or a fault; the known types
        /// let PixelMapEventData and PixelMapLifecycleEventData items be deserialized.
        /// </summary>
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(PixelMapEventData)), ServiceKnownType(typeof(PixelMapLifecycleEventData))]
        void OnPixelMapperLiveStateChanged(AcwEventDataCollection<PixelMapLifecycleEventData> effectInfo);

        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(PixelMapEventData))]
        void OnPixelMapperStructureChanged(AcwEventDataCollection<PixelMapEventData> effectInfo);
    }
}
