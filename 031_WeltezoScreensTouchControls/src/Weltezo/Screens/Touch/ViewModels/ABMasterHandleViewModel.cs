namespace Weltezo.Screens.Touch.ViewModels
{
    /// <summary>
    /// The view model of an A/B master handle; the skin's templates pick it by type.
    /// </summary>
    public class ABMasterHandleViewModel : HandleViewModel
    {
    }
}
