/*
 * Defines a session view control that takes its default look from a theme style keyed by its own
 * type and supplies a new SessionBrowserViewModel as its view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Touch.Controls.Session;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("currentSessionControl")]
    public class CurrentSessionView : SessionBrowserBase
    {
        static CurrentSessionView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CurrentSessionView), new FrameworkPropertyMetadata(typeof(CurrentSessionView)));
        }

        protected override void CreateViewModel()
        {
            this.ViewModel = new SessionBrowserViewModel();
        }
    }
}
