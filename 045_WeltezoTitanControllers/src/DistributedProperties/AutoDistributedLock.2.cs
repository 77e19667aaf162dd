using System;
using Weltezo.Acw.Titan.DistributedProperties;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers.DistributedProperties
{
	/// <summary>
	/// Represents a AcwDistributedLockResults object that locks all specified properties and automatically 
	/// releases them again graceful when disposed
	/// </summary>
	public class AutoDistributedLock : IDisposable
	{
		/// <summary>
		/// result of the lock operation
		/// </summary>
		private AcwDistributedLockResults results;

		/// <summary>
		/// controller where properties are locked and unlocked
		/// </summary>
		private DistributedPropertiesController distributedPropertiesController;

		/// <summary>
		/// Initialises a new instance of the <see cref="AutoDistributedLock" /> class. 
		/// </summary>
		/// <param name="results">results of the lock operation</param>
		/// <param name="distributedPropertiesController">distributed properties controller to connect to</param>
		public AutoDistributedLock(AcwDistributedLockResults results, DistributedPropertiesController distributedPropertiesController)
		{
			// Results may be null. The lock then counts as failed, and Dispose never touches the
			// controller.
			this.results = results;
			this.distributedPropertiesController = distributedPropertiesController;
			if (results != null)
			{
				// Succeeded is captured once here. Setting it to false later stops Dispose from
				// unlocking.
				Succeeded = results.Succeeded;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the lock operation was successful
		/// </summary>
		public bool Succeeded { get; set; }

		/// <summary>
		/// Releases the locks graceful
		/// </summary>
		public void Dispose()
		{
			try
			{
				// Only a lock that was actually acquired is released. Releasing a failed lock
				// could free one held by someone else.
				if (this.Succeeded)
				{
					// there is no revert on unlock
					this.distributedPropertiesController.Unlock(this.results.State.SectionId, this.results.State.PropertyId);
				}
			}
			catch (Exception ex)
			{
				// Failures are logged and swallowed so Dispose never throws. An exception from
				// here would hide one already thrown inside a using block.
				ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
			}
		}
	}
}
