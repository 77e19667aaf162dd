namespace Weltezo.Screens.Touch.ViewModels
{
    /// <summary>
    /// The view model of a master or rate master handle; the skin's templates pick it by type.
    /// </summary>
    public class MasterHandleViewModel : HandleViewModel
    {
    }
}
