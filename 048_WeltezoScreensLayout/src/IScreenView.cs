using Weltezo.Menus;
using System.Collections.Generic;

namespace Weltezo.Screens.Layout
{
    /// <summary>
    /// Each view has a group name and an index within it. MenuStack is the stack whose windows it
    /// shows.
    /// </summary>
    public interface IScreenView
    {
        /// <summary>
        /// Gets the name of the group this screenview belongs to.
        /// </summary>
        string ScreenGroup { get; }

        /// <summary>
        /// Gets the index of the screen.
        /// </summary>
        int ScreenIndex { get; }

        /// <summary>
        /// Gets or sets the ControlFactory, allowing the graphics to be view to choose a different theme
        /// </summary>
        Dictionary<string, ScreenControlFactory> ControlFactory { get; set; }

        /// <summary>
        /// Which menu stack the screen display
        /// </summary>
        MenuStack MenuStack { get; set; }

        void Show();
        /// <summary>
        /// Dispose is declared here rather than inherited from IDisposable, so a using statement
        /// cannot take an IScreenView directly.
        /// </summary>
        void Dispose();

    }
}
