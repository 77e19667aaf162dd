/*
 * Checks two process-wide managers: that an exception logged through ExceptionManager reaches
 * ExceptionRecorded handlers with its severity and message, and that LoggingManager keeps entries
 * in write order and throws when the latest entry of an empty log is asked for.
 */
using System;
using System.Diagnostics;
using Weltezo.General.ExceptionHandling;
using Xunit;

namespace Weltezo.Tests
{
    public class ExceptionHandlingTests
    {
        [Fact]
        public void LoggedExceptionReachesExceptionRecorded()
        {
            ExceptionManager.Initialise("tests");
            ExceptionRecordedArgs seen = null;
            var ex = new ObvolinException("boom", new InvalidOperationException("inner"));
            // background work of other tests may log too: keep only this test's exception
            ExceptionManager.Manager.ExceptionRecorded += (s, e) => { if (e.Exception == ex) seen = e; };
            ExceptionManager.LogException(ex, TraceEventType.Warning);
            // If the handler never saw ex, seen is still null and this line fails with a
            // NullReferenceException instead of an assertion message.
            Assert.Same(ex, seen.Exception);
            Assert.Equal(TraceEventType.Warning, seen.SeverityLevel);
            Assert.Equal("boom", seen.Message);
        }

        [Fact]
        public void LoggingManagerKeepsEntriesInOrderAndThrowsWhenEmpty()
        {
            // The log is shared by the whole process, so it is cleared first; entries left by
            // other tests would break both the empty check and the count of 2.
            LoggingManager.Manager.ClearLog();
            Assert.Throws<ArgumentOutOfRangeException>(() => LoggingManager.Manager.LatestLogEntry);
            LoggingManager.WriteLogEntry("first", "Test", LogPriority.Low);
            var second = LoggingManager.WriteLogEntry("second", "Test", LogPriority.High);
            Assert.Same(second, LoggingManager.Manager.LatestLogEntry);
            Assert.Equal("Test", second.Title);
            Assert.Equal((int)LogPriority.High, second.Priority);
            Assert.Equal(2, LoggingManager.Manager.Log.Count);
        }
    }
}
