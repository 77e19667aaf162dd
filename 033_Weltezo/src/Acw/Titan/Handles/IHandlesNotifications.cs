/*
 * Declares the callback contract of the handles service, telling clients about claimed, released
 * and moved handles, page index and legend changes, property changes, and handle-world changes,
 * deletion or a full reset.
 */
using Weltezo.Acw.Titan.DistributedProperties;
using Weltezo.Acw.Titan.Handles;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Weltezo.Acw.Titan.Handles
{
    public interface IHandlesNotifications
    {
        /// <summary>
        /// OnHandleClaimed and OnHandleReleased return Task instead of being one-way, so the
        /// service's call waits for the client's reply, unlike the other callbacks here.
        /// </summary>
        [OperationContract]
        Task OnHandleClaimed(AcwHandle handle, string showSection, AcwClientId clientId);

        [OperationContract]
        Task OnHandleReleased(AcwHandle handle, string showSection, AcwClientId clientId, bool deleted);

        /// <summary>
        /// isSwap is true when the move exchanged two handles rather than moving one into a free
        /// location.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnHandlesMoved(AcwHandleLocation source, AcwHandleLocation destination, bool isSwap, string showSection, AcwClientId clientId);

        [OperationContract(IsOneWay = true)]
        void OnHandlesReset();

        [OperationContract(IsOneWay = true)]
        void OnPageIndexChanged(string group, int index, string showSection, AcwClientId clientId, bool shared);

        [OperationContract(IsOneWay = true)]
        void OnPageLegendChanged(string group, int index, string legend, string showSection, AcwClientId clientId);

        [OperationContract(IsOneWay = true)]
        void OnPropertyChanged(AcwHandleLocation location, string propertyId, string newValue, string showSection, AcwClientId clientId);

        [OperationContract(IsOneWay = true)]
        void OnHandleWorldPropertyChanged(string propertyId, string newValue, string showSection);

        [OperationContract(IsOneWay = true)]
        void OnHandleWorldDeleted(string showSection);
    }
}
