using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.ViewModels
{
    /// <summary>
    /// The view model of a user's handle (the user lists of the settings and show library screens); the skin's templates pick it by type.
    /// </summary>
    public class UserHandleViewModel : HandleViewModel
    {
        public UserStateInfo UserInfo => Info as UserStateInfo;
    }
}
