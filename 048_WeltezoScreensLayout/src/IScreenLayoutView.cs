using Weltezo.Menus;
using System;

namespace Weltezo.Screens.Layout
{
    /// <summary>
    /// A common viewer interface to the userlayout, so it can be designed in the visualiser.
    /// </summary>
    public interface IScreenLayoutView
    {
        /// <summary>
        /// Reloads all the visuals
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CurrentLayoutChanged(Object sender, EventArgs e);

        /// <summary>
        /// Gets the current layout info for Showfile backups and media visualiser
        /// </summary>
        ScreenLayoutInfoNode CurrentLayoutInfo { get; }

    }
}
