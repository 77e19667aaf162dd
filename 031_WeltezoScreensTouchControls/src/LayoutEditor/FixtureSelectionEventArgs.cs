/*
 * Routed event data listing a group of fixture handles, with a Preview flag alongside. Both are
 * plain settable properties.
 */
using System.Collections.Generic;

using System.Windows;

using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Screens.Touch.Controls.LayoutEditor
{
    public class FixtureSelectionEventArgs : RoutedEventArgs
    {
        public FixtureSelectionEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {

        }

        public IEnumerable<FixtureHandle> Fixtures { get; set; }

        public bool Preview { get; set; }
    }
}
