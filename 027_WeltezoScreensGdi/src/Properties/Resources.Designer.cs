namespace Weltezo.Screens.Gdi.Properties
{
 [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
 [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
 internal class Resources
 {
  private static global::System.Resources.ResourceManager resourceMan;

  private static global::System.Globalization.CultureInfo resourceCulture;

  internal Resources()
  {
  }

  /// <summary>
  ///   Returns the cached ResourceManager instance used by this class.
  /// </summary>
  [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
  internal static global::System.Resources.ResourceManager ResourceManager {
   get
   {
    if ((resourceMan==null)) {
     global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Weltezo.Screens.Gdi.Properties.Resources", typeof(Resources).Assembly);
     resourceMan = temp;
    }
    return resourceMan;
   }
  }

  /// <summary>
  ///   Overrides the current thread's CurrentUICulture property for all
  ///   resource lookups using this strongly typed resource class.
  /// </summary>
  [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
  internal static global::System.Globalization.CultureInfo Culture {
   get
   {
    return resourceCulture;
   }
   set
   {
    resourceCulture = value;
   }
  }

  /// <summary>
  ///   Looks up a localized resource of type System.Drawing.Bitmap.
  /// </summary>
  internal static System.Drawing.Bitmap ChaseIcon {
   get
   {
    object obj = ResourceManager.GetObject("ChaseIcon", resourceCulture);
    return ((System.Drawing.Bitmap)(obj));
   }
  }

  /// <summary>
  ///   Looks up a localized resource of type System.Drawing.Bitmap.
  /// </summary>
  internal static System.Drawing.Bitmap CueIcon {
   get
   {
    object obj = ResourceManager.GetObject("CueIcon", resourceCulture);
    return ((System.Drawing.Bitmap)(obj));
   }
  }

  /// <summary>
  ///   Looks up a localized resource of type System.Drawing.Bitmap.
  /// </summary>
  internal static System.Drawing.Bitmap CueListIcon {
   get
   {
    object obj = ResourceManager.GetObject("CueListIcon", resourceCulture);
    return ((System.Drawing.Bitmap)(obj));
   }
  }

  /// <summary>
  ///   Looks up a localized resource of type System.Drawing.Bitmap.
  /// </summary>
  internal static System.Drawing.Bitmap FixtureIcon {
   get
   {
    object obj = ResourceManager.GetObject("FixtureIcon", resourceCulture);
    return ((System.Drawing.Bitmap)(obj));
   }
  }

  /// <summary>
  ///   Looks up a localized resource of type System.Drawing.Bitmap.
  /// </summary>
  internal static System.Drawing.Bitmap GroupIcon {
   get
   {
    object obj = ResourceManager.GetObject("GroupIcon", resourceCulture);
    return ((System.Drawing.Bitmap)(obj));
   }
  }

  /// <summary>
  ///   Looks up a localized resource of type System.Drawing.Bitmap.
  /// </summary>
  internal static System.Drawing.Bitmap LcdShutdown {
   get
   {
    object obj = ResourceManager.GetObject("LcdShutdown", resourceCulture);
    return ((System.Drawing.Bitmap)(obj));
   }
  }

  /// <summary>
  ///   Looks up a localized resource of type System.Drawing.Bitmap.
  /// </summary>
  internal static System.Drawing.Bitmap LinkedChaseIcon {
   get
   {
    object obj = ResourceManager.GetObject("LinkedChaseIcon", resourceCulture);
    return ((System.Drawing.Bitmap)(obj));
   }
  }

  /// <summary>
  ///   Looks up a localized resource of type System.Drawing.Bitmap.
  /// </summary>
  internal static System.Drawing.Bitmap LinkedCueIcon {
   get
   {
    object obj = ResourceManager.GetObject("LinkedCueIcon", resourceCulture);
    return ((System.Drawing.Bitmap)(obj));
   }
  }

  /// <summary>
  ///   Looks up a localized resource of type System.Drawing.Bitmap.
  /// </summary>
  internal static System.Drawing.Bitmap LinkedCueListIcon {
   get
   {
    object obj = ResourceManager.GetObject("LinkedCueListIcon", resourceCulture);
    return ((System.Drawing.Bitmap)(obj));
   }
  }

  /// <summary>
  ///   Looks up a localized resource of type System.Drawing.Bitmap.
  /// </summary>
  internal static System.Drawing.Bitmap PaletteIcon {
   get
   {
    object obj = ResourceManager.GetObject("PaletteIcon", resourceCulture);
    return ((System.Drawing.Bitmap)(obj));
   }
  }

  /// <summary>
  ///   Looks up a localized resource of type System.Drawing.Bitmap.
  /// </summary>
  internal static System.Drawing.Bitmap UnfoldChaseIcon {
   get
   {
    object obj = ResourceManager.GetObject("UnfoldChaseIcon", resourceCulture);
    return ((System.Drawing.Bitmap)(obj));
   }
  }

  /// <summary>
  ///   Looks up a localized resource of type System.Drawing.Bitmap.
  /// </summary>
  internal static System.Drawing.Bitmap UnfoldCueListIcon {
   get
   {
    object obj = ResourceManager.GetObject("UnfoldCueListIcon", resourceCulture);
    return ((System.Drawing.Bitmap)(obj));
   }
  }

  /// <summary>
  ///   Looks up a localized resource of type System.Drawing.Bitmap.
  /// </summary>
  internal static System.Drawing.Bitmap WingLcdShutdown {
   get
   {
    object obj = ResourceManager.GetObject("WingLcdShutdown", resourceCulture);
    return ((System.Drawing.Bitmap)(obj));
   }
  }
 }
}
