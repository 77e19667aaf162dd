using System;
using System.Diagnostics;
using System.Linq;

namespace Weltezo.General.ExceptionHandling
{
	/// <summary>
	/// The program's exception manager. Each program's start calls Initialise; the name given
	/// (for example the service's address prefix) tells whose log an entry is.
	/// </summary>
	public static class ExceptionManager
	{
		private static AbstractExceptionManager manager;

		static ExceptionManager()
		{
			// Registered once, so a program that initialises again does not record each unhandled
			// exception twice; it goes to the manager of the moment.
			AppDomain.CurrentDomain.UnhandledException += (sender, e) => LogException(e.ExceptionObject as Exception, TraceEventType.Critical);
		}

		public static AbstractExceptionManager Manager
		{
			get { return manager; }
		}

		public static void Initialise()
		{
			Initialise(null);
		}

		public static void Initialise(string name)
		{
			// On the Android host (its API, Mono.Android, is loaded with the app's activities) the
			// Android manager; the desktop programs get the Windows one.
			manager = AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "Mono.Android")
				? (AbstractExceptionManager)new AndroidExceptionManager()
				: new WindowsExceptionManager(name);
			manager.Initialise();
		}

		public static void LogException(Exception e)
		{
			LogException(e, TraceEventType.Error);
		}

		public static void LogException(Exception e, TraceEventType severityLevel)
		{
			if (manager == null)
			{
				Initialise();
			}
			manager.RecordException(e, severityLevel);
		}
	}
}
