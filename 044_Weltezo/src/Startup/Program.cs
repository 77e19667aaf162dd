/*
 * Starts the program only when no other process holds the mutex named after the entry assembly's
 * product name. If that mutex is not obtained within 10 ms, Main returns and this instance ends
 * without showing a window.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;
using Weltezo.General.ExceptionHandling;
using Weltezo.VirtualPanel;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo( "Weltezo.Tests" )]

namespace Startup
{
	internal static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			var ProductMutex = new System.Threading.Mutex( true, FileVersionInfo.GetVersionInfo( Assembly.GetEntryAssembly().Location ).ProductName );

			if( ProductMutex.WaitOne( 10, false ) )
			{
				try
				{

					ExceptionManager.Initialise();

					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault( false );
					Application.Run( new MainForm() );
				}
				finally
				{
					// Released only after the main window's message loop has ended.
					ProductMutex.ReleaseMutex();
				}
			}
		}

	}
}
