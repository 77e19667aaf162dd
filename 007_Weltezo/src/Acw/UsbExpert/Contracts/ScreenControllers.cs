/*
 * Defines the UPS contracts: a request-reply query that returns battery information for a panel, a
 * request-reply BatteryStatusTest that takes a status, and a one-way BatteryStatusChanged
 * callback.
 */
using System.ServiceModel;
using Weltezo.Acw.UsbExpert.Ups;

namespace Weltezo.Acw.UsbExpert.Contracts
{
    #region IUps Interface and Events

    [ServiceContract]
    public interface IUps
    {
        [OperationContract]
        UpsBatteryInformation BatteryInformation(UsbPanelItem panelId);

        [OperationContract]
        void BatteryStatusTest(UpsBatteryInformation status);
    }

    [ServiceContract]
    public interface IUpsEvents
    {
        [OperationContract(IsOneWay = true)]
        void BatteryStatusChanged(UpsBatteryInformation status);
    }

    #endregion
}
