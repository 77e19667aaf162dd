/*
 * Declares the callback contract of the generic entity store, with one-way notices that an item
 * was created, deleted or had a property changed, each naming the entity type and item id.
 */
using System.ServiceModel;

namespace Weltezo.Acw.Titan.Entities
{
    public interface IGenericEntityNotifications
    {
        [OperationContract(IsOneWay = true)]
        void OnItemCreated(string type, int itemId);

        [OperationContract(IsOneWay = true)]
        void OnItemDeleted(string type, int itemId);

        /// <summary>
        /// newValue is typed object, so AcwUserNumber is declared as a known type to let the
        /// serializer send user numbers through it.
        /// </summary>
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(AcwUserNumber))]
        void OnItemPropertyChanged(string type, int itemId, string propertyId, object newValue);
    }
}
