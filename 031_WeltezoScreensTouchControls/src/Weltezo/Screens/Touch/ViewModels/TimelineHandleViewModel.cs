namespace Weltezo.Screens.Touch.ViewModels
{
    /// <summary>
    /// The view model of a timeline handle; the skin's templates pick it by type.
    /// </summary>
    public class TimelineHandleViewModel : HandleViewModel
    {
    }
}
