using Weltezo.Menus;
using System;

namespace Weltezo.Screens.Layout
{
    /// <summary>
    /// Disposable, so whoever creates a control is responsible for disposing it.
    /// </summary>
    public interface IScreenControl : IDisposable
    {
        ActionParameterDictionary Properties { get; set; }

        ContextExecutor ContextExecutor { get; set; }

        MenuCaption MenuCaption { get; set; }

        /// <summary>
        /// Gets or set the family for global ButtonStyle property.
        /// </summary>
        /// <remarks>This is for fast access to 'global.ButtonStyle' for
        /// faster painting.</remarks>
		string FontFamily { get; set; }
	}
}
