namespace Weltezo.General.IconLibrary.WPF.Properties {
    /// <summary>
    ///   A strongly-typed resource class over Resources.resx, for looking up localized strings, etc.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Weltezo.General.IconLibrary.WPF.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up the XML of the stroke that one-colour icons are drawn with.
        /// </summary>
        internal static string colourStroke {
            get {
                return ResourceManager.GetString("colourStroke", resourceCulture);
            }
        }
    }
}
