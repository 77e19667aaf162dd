/*
 * Declares the shape event kinds and two one-way callbacks, one for shape changes and one for
 * shape fixture changes.
 */
using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Shapes.Events
{
    public enum ShapeEvents
    {
        ShapeChanged = 1,
        ShapeFixtureChanged = 2
    }

    public interface INotifyShapeEvents : IAcwEventNotify<ShapeEvents>
    {
        /// <summary>
        /// The known types register the change-type enums, property and tagged-property types and
        /// event keys that the batches can carry.
        /// </summary>
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(ShapeChangedData)), ServiceKnownType(typeof(AcwShapeChangeType)), ServiceKnownType(typeof(ShapeProperties)), ServiceKnownType(typeof(ShapeChangedEventKey))]
        void OnShapeChanged(AcwEventDataCollection<ShapeChangedData> shapeStates);

        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(ShapeFixtureData)), ServiceKnownType(typeof(AcwShapeFixtureChangeType)), ServiceKnownType(typeof(AcwShapeTaggedProperty)), ServiceKnownType(typeof(ShapeFixtureChangedEventKey))]
        void OnShapeFixtureChanged(AcwEventDataCollection<ShapeFixtureData> shapeParameters);
    }
}
