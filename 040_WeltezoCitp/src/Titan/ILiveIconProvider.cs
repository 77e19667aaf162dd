using Weltezo.Acw.Graphics;
using System;
using System.Collections.Generic;

namespace Weltezo.Citp.Titan
{
    public interface ILiveIconProvider
    {
        /// <summary>
        /// The client ID of who is the live icon provider for
        /// </summary>
        Guid ClientId { get; }

        /// <summary>
        /// Tags attached to the live icon.
        /// </summary>
        List<string> Tags { get; }

        string LiveIconLabel { get; }
        /// <summary>
        /// Call this method to update the live icon
        /// </summary>
        /// <returns>The updated live icon graphic</returns>
        AcwGraphic UpdateLiveIcon();
    }
}
