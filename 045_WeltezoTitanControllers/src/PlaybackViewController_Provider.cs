/*
 * Registers the controller as a menu provider, publishes it as the "PlaybackView.Controller"
 * property, and declares the "PlaybackView.FilterReplaced" event that UpdateFilter fires.
 */
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    public partial class PlaybackViewController
    {
        #region Public Overrides

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
            Provider.RegisterProperty("PlaybackView.Controller", this);
            Provider.RegisterEvent("PlaybackView.FilterReplaced");
        }

        #endregion



    }
}
