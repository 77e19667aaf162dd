namespace Weltezo.VirtualPanel.Properties
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;
    using System.CodeDom.Compiler;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0"), DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceLoader
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Weltezo.VirtualPanel.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo ResourceCulture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        // Null where the program's resources hold no such image.
        internal static Bitmap GetSplashImage()
        {
            return (Bitmap)ResourceLoader.GetObject("Splash", resourceCulture);
        }

        internal static Bitmap GetToolbarImage()
        {
            return (Bitmap)ResourceLoader.GetObject("Toolbar", resourceCulture);
        }

        internal static Icon GetAppIcon()
        {
            return (Icon)ResourceLoader.GetObject("AppIcon", resourceCulture);
        }
    }
}
