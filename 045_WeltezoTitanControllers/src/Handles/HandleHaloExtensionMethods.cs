using Weltezo.Branolia;

namespace Weltezo.Titan.Controllers.Handles {
    /// <summary>
    /// Extension methods ro resolve <see cref="HandleHaloView"/> into a color.
    /// </summary>
    public static class HandleHaloExtensionMethods {
        /// <summary>
        /// Extension method to resolve a <see cref="HandleHaloView"/> to a what it really means, custom colour or system colour.
        /// </summary>
        /// <param name="haloView">The haloView to translate</param>
        /// <param name="customHalo">The custom colour given on the handle</param>
        /// <param name="systemHalo">The system colour from Titan</param>
        /// <returns>The colour to use</returns>
        public static BranoliaColour GetDisplayHalo ( this HandleHaloView haloView, BranoliaColour customHalo, BranoliaColour systemHalo ) {
            // A colour counts only when it is non-null and fully opaque; A must be exactly 1.0, so
            // e.g. A 0.99 is treated as unset.
            switch ( haloView ) {
                case HandleHaloView.Auto:
                    // Auto - Just means try custom first and then try system before going empty
                    if ( customHalo != null && customHalo.A == 1.0f ) {
                        return customHalo;
                    }
                    else if ( systemHalo != null && systemHalo.A == 1.0f ) {
                        return systemHalo;
                    }
                    else {
                        return BranoliaColour.Empty;
                    }

                case HandleHaloView.Custom:
                    // Custom - Must have a custom halo set
                    if ( customHalo != null && customHalo.A == 1.0f ) {
                        return customHalo;
                    }
                    else {
                        // Custom never falls back to the system colour.
                        return BranoliaColour.Empty;
                    }

                case HandleHaloView.System:
                    // System - Must have a system halo set
                    if ( systemHalo != null && systemHalo.A == 1.0f ) {
                        return systemHalo;
                    }
                    else {
                        return BranoliaColour.Empty;
                    }

                case HandleHaloView.None:
                // None and any value not listed above give BranoliaColour.Empty.
                default:
                        // None
                        return BranoliaColour.Empty;
            }
        }
    }
}
