using System;

namespace Weltezo.General.ExceptionHandling
{
	/// <summary>
	/// The stages of the program's life that are written to the log.
	/// </summary>
	public enum ApplicationLifecycleEvents
	{
		LifecycleStarting,
		LifecycleEnd,
		TitanSessionActive,
		ApplicationRequestingLoadShow,
		ShowNew,
		ShowLoad,
		ShowSectionSave
	}

	/// <summary>
	/// A log entry (not an error) that marks a stage of the program's life; it is recorded through
	/// the exception manager like an exception.
	/// </summary>
	[Serializable]
	public class ObvolinLifecycleLogEntry : ObvolinException
	{
		public ObvolinLifecycleLogEntry(ApplicationLifecycleEvents lifecycleEvent, string message) : base(message)
		{
		}
	}
}
