/*
 * Event data carrying the fixture locations that make up a changed fixture order.
 */
using System;
using System.Collections.Generic;

using Weltezo.Acw;

namespace Weltezo.Screens.Touch.Controls.LayoutEditor
{
    public class FixtureOrderChangedEventArgs : EventArgs
    {
        public IEnumerable<AcwFixtureLocation> Locations { get; set; }
    }
}
