/*
 * COM-visible panel command contract for moving faders and for calibrating them with a
 * CalibrationMode; both calls are request-reply and wait for the service.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace Weltezo.Acw.UsbExpert.Contracts
{
    #region IPanels Interface

    [ServiceContract]
    [Guid("3B391081-FB6B-47EE-862C-E9B5D6B4B58C")]
    [ComVisible(true)]
    public interface IPanels
    {
        [OperationContract]
        void MoveFader(List<FaderValue> faderLevels);

        [OperationContract]
        void CalibrateFader(CalibrationMode mode, List<FaderValue> faderLevels);
    }

    #endregion
}
