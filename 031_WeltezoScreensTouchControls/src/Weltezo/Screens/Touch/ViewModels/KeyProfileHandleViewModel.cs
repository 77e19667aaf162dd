using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Screens.Touch.ViewModels
{
    /// <summary>
    /// The view model of a key profile's handle (the show library's profile import list); the skin's templates pick it by type.
    /// </summary>
    public class KeyProfileHandleViewModel : HandleViewModel
    {
        public KeyProfileHandle ProfileHandle => Handle as KeyProfileHandle;
    }
}
