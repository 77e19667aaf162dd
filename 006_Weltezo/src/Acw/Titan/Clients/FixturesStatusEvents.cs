namespace Weltezo.Acw.Titan.Clients
{
    using System;
using Weltezo.Acw;

/// <summary>
/// The three macro events use plain EventHandler and carry no payload, so a handler cannot tell
/// from the arguments which macro raised it.
/// </summary>
public interface IFixturesStatusEvents
{
    /// <summary>
	/// This event occurs when a macro has started being executed.
	/// </summary>
    event System.EventHandler MacroStarted;
	
	/// <summary>
	/// This event occurs when the macro has finished executing.
	/// </summary>
    event System.EventHandler MacroFinished;
	
	/// <summary>
	/// This event occurs when the macro has encountered a problem executing.
	/// </summary>
    event System.EventHandler MacroError;
	
	/// <summary>
	/// This is an event that will be invoked when the system has detected problems with a fixture, and is attempting to run the fixture self macro to fix the problem
	/// </summary> 
    event System.EventHandler<FixtureContaminationEventArgs> FixtureContamination;
}

/// <summary>
/// NFixtureId is the only payload; it defaults to 0 when the sender leaves it unset.
/// </summary>
public class FixtureContaminationEventArgs : System.EventArgs
{
    
    /// <summary>
    ///the fixture currently being contaminated
    /// </summary>
    private int nFixtureId;
    
    /// <summary>
    ///the fixture currently being contaminated
    /// </summary>
    public virtual int NFixtureId
    {
        get
        {
            return this.nFixtureId;
        }
        set
        {
            this.nFixtureId = value;
        }
    }
}
}
