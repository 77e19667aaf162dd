/*
 * Screen command contract in which drawing, layer visibility, brightness, contrast, strobe, lamp
 * settings and property exchange are one-way and return at once. Only TouchOperation is
 * request-reply.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Weltezo.Acw.UsbExpert.Contracts
{
    #region IScreens Interface

    [ServiceContract]
    public interface IScreens
    {
        [OperationContract(IsOneWay = true)]
        void DrawScreen(ScreenImage image);

        [OperationContract(IsOneWay = true)]
        void LayerVisibility(PanelItemValue visibility);

        [OperationContract(IsOneWay = true)]
        void Brightness(PanelItemLevel level);

        [OperationContract(IsOneWay = true)]
        void Contrast(PanelItemLevel level);

        [OperationContract(IsOneWay = true)]
        void Strobe(ScreenStrobe level);

        [OperationContract(IsOneWay = true)]
        void LampIntensity(PanelItemLevel level);

        [OperationContract(IsOneWay = true)]
        void LampColour(LedColour level);

        /// <summary>
        /// RequestProperties and NewProperties both sit on this command contract, so properties
        /// pass from client to service here rather than through a callback.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RequestProperties(UsbPanelItem panelId);

        [OperationContract(IsOneWay = true)]
        void NewProperties(List<ScreenProperties> properties);

        [OperationContract]
        void TouchOperation(List<TouchValue> touchOperations);
    }

    #endregion
}
