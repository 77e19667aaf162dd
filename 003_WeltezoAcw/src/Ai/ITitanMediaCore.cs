/*
 * Declares a session-bound WCF service contract for a media core: set options, start with a
 * callback object, stop, start discovery and push updates as plain ints.
 */
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace Weltezo.Acw.Ai
{
	[ServiceContract(SessionMode = SessionMode.Required)]
    [Guid("DE537D7A-52B9-4355-8B60-972C04E22E63")]
    public interface ITitanMediaCore
    {
        [OperationContract]
        void SetAcwOptions(int port, string prefix, string deviceId);

        /// <summary>
        /// The callback travels as an ordinary argument, not through a duplex callback contract.
        /// </summary>
        [OperationContract]
        void Start(ITitanMediaCoreEvents callback);

        [OperationContract]
        void Stop();

        [OperationContract]
        void StartDiscovery();

        [OperationContract]
        void CallbackUpdate(int updateType, int surfaceId, int surfaceIndex, int layerIndex, int bankIndex, int mediaIndex);
    }
}
