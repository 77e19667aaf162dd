/*
 * Declares key-frame shape event types: a flags enum of changed properties, an event-kind enum and
 * a one-way callback delivering KeyFrameShapeChangedData batches, which reuses AcwShapeChangeType
 * from the Events namespace.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Shapes
{
    [Flags]
    [DataContract]
    public enum AcwKeyFrameShapeProperty
    {
        /// <summary>
        /// As flags, None is 0 and Name is bit 0x0001; a later property needs its own bit.
        /// </summary>
        [EnumMember]
        None = 0x0000,
        [EnumMember]
        Name = 0x0001
    }

    [DataContract]
    public enum KeyFrameShapeEvents
    {
        [EnumMember]
        ShapeChanged = 1
    }

    public interface INotifyKeyFrameShapesEvents : IAcwEventNotify<KeyFrameShapeEvents>
    {
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(KeyFrameShapeChangedEventKey)), ServiceKnownType(typeof(Events.AcwShapeChangeType)), ServiceKnownType(typeof(AcwKeyFrameShapeProperty)), ServiceKnownType(typeof(KeyFrameShapeChangedData))]
        void OnKeyFrameShapeStateChanged(AcwEventDataCollection<KeyFrameShapeChangedData> keyFrameInfo);
    }
}
