/*
 * One-way LED contract in which each call carries a list, so many LEDs are set in one message
 * without waiting for the service. Level and on/off share LedValue; foreground, background and
 * lowlight colours share LedColour.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Weltezo.Acw.UsbExpert.Contracts
{
    #region ILeds Interface and Events

    [ServiceContract]
    public interface ILeds
    {
        [OperationContract(IsOneWay = true)]
        void LedLevel(List<LedValue> values);

        [OperationContract(IsOneWay = true)]
        void LedOnOff(List<LedValue> values);

        [OperationContract(IsOneWay = true)]
        void LedColour(List<LedColour> values);

        [OperationContract(IsOneWay = true)]
        void BarGraphLevel(List<BarGraphLevel> values);

        [OperationContract(IsOneWay = true)]
        void LedBackgroundColour(List<LedColour> values);

        [OperationContract(IsOneWay = true)]
        void LedLowlightColour(List<LedColour> values);
    }

    #endregion
}
