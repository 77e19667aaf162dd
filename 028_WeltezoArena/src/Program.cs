using System;
using System.Windows;
using System.Windows.Threading;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Arena
{
    /// <summary>
    /// The Arena console's start: the panel manager runs on the WPF dispatcher of this thread
    /// until the application shuts down (its screen that exits on close is closed).
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            ExceptionManager.Initialise();

            PanelManager panel = new PanelManager();
            // Panel callbacks are queued on this thread's dispatcher.
            panel.UIThreadInvokeDelegate = Dispatcher.CurrentDispatcher.BeginInvoke;

            // A failed start has been logged as critical. Start's skin manager made the WPF
            // Application, whose Run runs the dispatcher until Shutdown.
            if (panel.Start())
            {
                Application.Current.Run();
            }

            panel.Stop();
        }
    }
}
