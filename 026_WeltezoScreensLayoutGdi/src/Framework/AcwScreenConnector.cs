using System;
using Weltezo.Acw.UsbExpert;

namespace Weltezo.Screens.Framework
{
    /// <summary>
    /// One connection to the USB panel service shared by the screens of a screen manager: the hub
    /// that reports panels coming and going, and the screens client that sizes and draws them.
    /// </summary>
    public class AcwScreenConnector
    {
        private Hub acwHub = new Hub();
        private Weltezo.Acw.UsbExpert.Screens acwScreen = new Weltezo.Acw.UsbExpert.Screens();

        /// <summary>
        /// Raised once ConnectToAcw has connected both clients.
        /// </summary>
        public event EventHandler Connected;

        public Hub AcwHub
        {
            get { return acwHub; }
        }

        public Weltezo.Acw.UsbExpert.Screens AcwScreen
        {
            get { return acwScreen; }
        }

        public void ConnectToAcw()
        {
            // The screens client connects first, so a panel the hub reports can be drawn at once.
            acwScreen.Connect();
            acwHub.Connect();
            Connected?.Invoke(this, EventArgs.Empty);
        }

        public void DisconnectFromAcw()
        {
            // Only a connected client is disconnected: a manager disposed before ShowAll never
            // connected.
            if (acwHub.Connected)
            {
                acwHub.Disconnect();
            }
            if (acwScreen.Connected)
            {
                acwScreen.Disconnect();
            }
        }
    }
}
