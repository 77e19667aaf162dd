/*
 * Callback contract that reports key presses and fader, wheel and roller movement to clients in
 * batches. Every callback except MovingFader is one-way.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace Weltezo.Acw.UsbExpert.Contracts
{
    #region IPanelsEvents Interface

    [ServiceContract]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPanelsEvents
    {
        // Keys
        [OperationContract(IsOneWay = true)]
        void KeyPress(List<KeyValue> values);

        // Faders
        [OperationContract(IsOneWay = true)]
        void FaderMoved(List<FaderValue> values);

        // Wheels
        [OperationContract(IsOneWay = true)]
        void WheelMoved(List<WheelValue> values);

        [OperationContract(IsOneWay = true)]
        void WheelVelocity(List<WheelVelocityValue> values);

        // Rollers (only on key panels)
        [OperationContract(IsOneWay = true)]
        void RollerMoved(List<RollerValue> values);

        /// <summary>
        /// Not one-way: the service waits for the client's handler to return, so a slow handler
        /// holds up that call.
        /// </summary>
        [OperationContract]
        void MovingFader(List<FaderValue> faderLevels);
    } 
    #endregion
}
