/*
 * Request-reply EDID contract for uploading EDID bytes, downloading internal or external EDID
 * bytes, and listing output information per panel.
 */
using Weltezo.Acw.UsbExpert.Edid;
using System.Collections.Generic;
using System.ServiceModel;

namespace Weltezo.Acw.UsbExpert.Contracts
{
    #region Edid Data Types
    [ServiceContract]
    public interface IEdid
    {
        /// <summary>
        /// An upload failure may reach the client as
        /// FaultException&lt;EdidUploadFailedException&gt;.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(EdidUploadFailedException))]
        void UploadEdid(int panelId, int edidId, byte[] edidData);

        [OperationContract]
        byte[] DownloadInternalEdid(int panelId, int edidId);

        [OperationContract]
        byte[] DownloadExternalEdid(int panelId, int edidId);

        [OperationContract]
        IEnumerable<EDIDOutputInformation> GetOutputInformation(int panelId);
    }
    #endregion
}
