using System;
using System.Collections.Generic;

namespace Weltezo.Screens.Layout
{
    /// <summary>
    /// A standard interface for panels that have areas, allows the external layout 
    /// designer to deal with menus
    /// </summary>
    public interface IScreenPanel
    {
        /// <summary>
        /// Gets the map of IDs to a GUID for user areas
        /// </summary>
        Dictionary<int, Guid> AreaIds { get; }
    }
}
