using System.Diagnostics;
using System.Runtime.Serialization;
using System;

namespace Weltezo.Acw.Titan.Show
{
  /// <summary>
  /// Contains information about a Show operation step
  /// </summary>
  [DataContract(Name = "ShowOperationStatus", Namespace = NamespaceVariables.Namespace)]
  public class ShowOperationStatus
  {
    /// <summary>
    /// Only ElapsedTime is a DataMember. State and the timer stay with the instance that ran the
    /// step.
    /// </summary>
    private Stopwatch timer;

    /// <summary>
    /// Default constructor.
    /// </summary>
    public ShowOperationStatus()
    {
      // The state stays Ready until Start or NotRun is called.
      this.State = ShowOperationStates.Ready;
    }

    /// <summary>
    /// Gets the status of the operation step.
    /// </summary>
    public ShowOperationStates State { get; protected set; }

    /// <summary>
    /// Gets the elapsed time of the operation step.
    /// </summary>
    [DataMember(Name = "ElapsedTime")]
    public TimeSpan ElapsedTime { get; protected set; }

    /// <summary>
    /// Starts this instance.
    /// </summary>
    public void Start()
    {
        this.State = ShowOperationStates.Started;
        // A new Stopwatch on each Start means a restarted step is timed from zero.
        this.timer = new Stopwatch();
        this.timer.Start();
    }

    /// <summary>
    /// Finisheds this instance.
    /// </summary>
    public void Finished()
    {
      // Calling Finished before Start throws, because there is no timer to read.
      if (this.timer == null)
      {
        throw new InvalidOperationException();
      }

      this.State = ShowOperationStates.Finished;
      this.timer.Stop();
      // ElapsedTime is set only here; it stays zero while the step is running.
      this.ElapsedTime = this.timer.Elapsed;
    }

    /// <summary>
    /// Not runs this instance.
    /// </summary>
    public void NotRun()
    {
      // NotRun leaves the timer and ElapsedTime untouched.
      this.State = ShowOperationStates.NotRun;
    }
  }

}
