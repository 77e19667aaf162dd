/*
 * Declares the event raised when information about a physical element changes, and the argument
 * object it carries. That object holds the element's numeric id and type string, the kind of
 * change as a PhysicalInformationChangeType, and a client id. Each property reads or writes its
 * own backing field with no checks, so handlers see exactly what the raiser set, including null
 * strings.
 */
namespace Weltezo.Acw.Titan.Clients
{
    using System;

public interface IPhysicalInformationStatusEvents
{
    /// <summary>
    /// Event that will be invoked when information about a physical element has changed.
    /// </summary>
    event System.EventHandler<PhysicalInformationUpdatedEventArgs> PhysicalInformationUpdated;
}

public class PhysicalInformationUpdatedEventArgs : System.EventArgs
{
    
    private int elementId;

    private string elementType;

    /// <summary>
    /// Holds the enum's default zero value unless the raiser assigns one.
    /// </summary>
    private PhysicalInformationChangeType changeType;

    private Weltezo.Acw.Titan.AcwClientId clientId;

    public virtual int ElementId
    {
        get
        {
            return this.elementId;
        }
        set
        {
            this.elementId = value;
        }
    }

    public virtual string ElementType
    {
        get
        {
            return this.elementType;
        }
        set
        {
            this.elementType = value;
        }
    }

    public virtual PhysicalInformationChangeType ChangeType
    {
        get
        {
            return this.changeType;
        }
        set
        {
            this.changeType = value;
        }
    }

    public virtual Weltezo.Acw.Titan.AcwClientId ClientId
    {
        get
        {
            return this.clientId;
        }
        set
        {
            this.clientId = value;
        }
    }
}
}
