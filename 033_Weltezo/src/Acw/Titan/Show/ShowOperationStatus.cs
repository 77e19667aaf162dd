/*
 * Tracks one show operation through the Ready, Started, Finished and NotRun states and times it
 * with a stopwatch between Start and Finished.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Show
{
    [DataContract]
    public class ShowOperationStatus
    {
        public ShowOperationStatus()
        {
            State = ShowOperationStates.Ready;
        }

        /// <summary>
        /// Not a data member, so only ElapsedTime is serialized and the state is not carried
        /// across.
        /// </summary>
        public ShowOperationStates State
        {
            get;
            protected set;
        }

        [DataMember]
        public TimeSpan ElapsedTime { get; protected set; }

        private System.Diagnostics.Stopwatch timer;

        public void Start()
        {
            State = ShowOperationStates.Started;

            // Start creates a new stopwatch each time, so calling it again restarts the timing
            // from zero.
            timer = new System.Diagnostics.Stopwatch();
            timer.Start();
        }

        public void Finished()
        {
            if (timer == null)
            {
                // Calling Finished before any Start leaves no timer to stop.
                throw new InvalidOperationException();
            }

            State = ShowOperationStates.Finished;
            timer.Stop();
            ElapsedTime = timer.Elapsed;
        }

        /// <summary>
        /// Leaves the timer and ElapsedTime untouched.
        /// </summary>
        public void NotRun()
        {
            State = ShowOperationStates.NotRun;
        }
    }
}
