using System;
using System.Diagnostics;
using System.ServiceModel;

namespace Weltezo.General.ExceptionHandling
{
	/// <summary>
	/// Logs exceptions through the ExceptionManager, and wraps service code so that its faults reach the client.
	/// </summary>
	public static class ExceptionHelper
	{
		public static void LogError(Exception ex)
		{
			ExceptionManager.LogException(ex, TraceEventType.Error);
		}

		public static void LogWarning(Exception ex)
		{
			ExceptionManager.LogException(ex, TraceEventType.Warning);
		}

		public static void LogException(this Exception ex)
		{
			LogError(ex);
		}

		/// <summary>
		/// Returns the value, or throws ArgumentNullException naming the parameter when it is null.
		/// </summary>
		public static T ThrowIfNull<T>(this T value, string parameterName) where T : class
		{
			if (value == null)
				throw new ArgumentNullException(parameterName);
			return value;
		}

		static readonly System.Collections.Generic.HashSet<string> loggedOnce = new System.Collections.Generic.HashSet<string>();

		/// <summary>
		/// Logs an exception the first time its type and message are seen, so repeated failures do not flood the log.
		/// </summary>
		public static void LogOnce(this Exception ex, TraceEventType severity)
		{
			lock (loggedOnce)
			{
				if (!loggedOnce.Add(ex.GetType().FullName + ex.Message))
					return;
			}
			ExceptionManager.LogException(ex, severity);
		}

		/// <summary>
		/// Runs the code; an exception is logged and, with throwFault, passed on as a fault (faults pass unchanged).
		/// </summary>
		public static void WrapFaults(Action code, bool throwFault)
		{
			WrapFaults<object>(() => { code(); return null; }, throwFault);
		}

		public static T WrapFaults<T>(Func<T> code, bool throwFault)
		{
			try
			{
				return code();
			}
			catch (FaultException)
			{
				throw;
			}
			catch (Exception ex)
			{
				LogError(ex);
				if (throwFault)
					throw new FaultException(ex.Message);
				return default(T);
			}
		}
	}
}
