/*
 * Starts the Log Collector Windows Forms app and runs MainForm on an STA thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace Log_Collector
{
  internal static class Program
  {
    [STAThread]
    private static void Main()
    {
      Application.EnableVisualStyles();
      // Must run before any window is created.
      Application.SetCompatibleTextRenderingDefault(false);
      Application.Run(new MainForm());
    }
  }
}
