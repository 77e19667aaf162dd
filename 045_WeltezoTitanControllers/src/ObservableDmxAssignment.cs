namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// The DMX address a patch or RDM editor is working on, held in a menu property: a new
    /// instance is set for each change, so the property's change event carries it to the views.
    /// </summary>
    public class ObservableDmxAssignment : Weltezo.Acw.DmxAssignment
    {
        public ObservableDmxAssignment(int absoluteAddress)
            : base(absoluteAddress)
        {
        }
    }
}
