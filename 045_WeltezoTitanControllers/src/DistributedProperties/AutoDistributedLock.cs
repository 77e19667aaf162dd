/*
 * Releases a distributed property lock when disposed, if the lock attempt succeeded, so locked
 * work can sit in a using block. Unlock uses the section and property ids from the lock results.
 * Null results leave Succeeded false, so nothing is unlocked.
 */
using System;
using System.Diagnostics;
using Weltezo.Acw.Titan.DistributedProperties;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers.DistributedProperties
{
	public class AutoDistributedLock : IDisposable
	{
		private AcwDistributedLockResults results;
		private DistributedPropertiesController distributedPropertiesController;

		public AutoDistributedLock(AcwDistributedLockResults results, DistributedPropertiesController distributedPropertiesController)
		{
			this.results = results;
			this.distributedPropertiesController = distributedPropertiesController;
			if (results != null) Succeeded = results.Succeeded;
		}

		public bool Succeeded { get; set; }

		public void Dispose()
		{
			try
			{
				// Exceptions from Unlock are logged rather than rethrown out of Dispose.
				if (Succeeded) distributedPropertiesController.Unlock(results.State.SectionId, results.State.PropertyId);
			}
			catch (Exception ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}
	}
}
