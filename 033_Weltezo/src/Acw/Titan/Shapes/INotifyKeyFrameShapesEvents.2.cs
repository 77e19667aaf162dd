/*
 * Declares the one-way callback for key-frame shape changes, keyed by KeyFrameShapeEvents. It
 * reuses AcwShapeChangeType from the shape events namespace and registers
 * AcwKeyFrameShapeProperty, so change kinds and changed-property flags can travel in the payload.
 */
namespace Weltezo.Acw.Titan.Shapes
{
    using System.ServiceModel;
    using Weltezo.Acw.Events;
    using Weltezo.Acw.Titan.Shapes.Events;

    public interface INotifyKeyFrameShapesEvents : IAcwEventNotify<KeyFrameShapeEvents>
    {
        [ServiceKnownType(typeof(KeyFrameShapeChangedEventKey))]
        [ServiceKnownType(typeof(KeyFrameShapeChangedData))]
        [ServiceKnownType(typeof(AcwKeyFrameShapeProperty))]
        [ServiceKnownType(typeof(AcwShapeChangeType))]
        [OperationContract(IsOneWay = true)]
        void OnKeyFrameShapeStateChanged(AcwEventDataCollection<KeyFrameShapeChangedData> keyFrameInfo);
    }
}
