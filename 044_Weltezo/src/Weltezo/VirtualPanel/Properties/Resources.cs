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
                return null;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo ResourceCulture
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        internal static Bitmap GetSplashImage()
        {
            return null;
        }

        internal static Bitmap GetToolbarImage()
        {
            return null;
        }

        internal static Icon GetAppIcon()
        {
            return null;
        }
    }
}
