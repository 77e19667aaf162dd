namespace Weltezo.Screens.Touch.ViewModels
{
    /// <summary>
    /// The view model of a pixel-map key frame handle; the skin's templates pick it by type.
    /// </summary>
    public class KeyFrameHandleViewModel : HandleViewModel
    {
    }
}
