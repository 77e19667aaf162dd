/*
 * Declares the two one-way callbacks for shape and shape-fixture changes, whose names match the
 * ShapeEvents members. Each registers its key, data, change-type enum and property type as known
 * types, so the serializer can resolve them inside the event collection.
 */
namespace Weltezo.Acw.Titan.Shapes.Events
{
    using System.ServiceModel;
    using Weltezo.Acw.Events;

    public interface INotifyShapeEvents : IAcwEventNotify<ShapeEvents>
    {
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(ShapeChangedEventKey))]
        [ServiceKnownType(typeof(ShapeChangedData))]
        [ServiceKnownType(typeof(AcwShapeChangeType))]
        [ServiceKnownType(typeof (ShapeProperties))]
        void OnShapeChanged(AcwEventDataCollection<ShapeChangedData> shapeStates);

        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(ShapeFixtureData))]
        [ServiceKnownType(typeof(ShapeFixtureChangedEventKey))]
        [ServiceKnownType(typeof(AcwShapeFixtureChangeType))]
        [ServiceKnownType(typeof(AcwShapeTaggedProperty))]
        void OnShapeFixtureChanged(AcwEventDataCollection<ShapeFixtureData> shapeParameters);
    }
}
