using System;
using System.Linq;
using Weltezo.Menus.Macros;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Menus;
using System.Xml;
using System.Globalization;
using Weltezo.Menus.Language;

namespace Weltezo.Titan.Controllers
{
  /// <summary>
  /// A macro element used for user macros.
  /// </summary>
  public class UserMacro
  {
    #region Public events

    /// <summary>
    /// Raised when the <see cref="P:ActiveBinding"/> property value changes.
    /// </summary>
    public event EventHandler ActiveChanged;

    #endregion

    #region Protected methods


    /// <summary>
    /// Raises the <see cref="E:ActiveChanged"/> event.
    /// </summary>
    protected void RaiseActiveChanged()
    {
      // Without a subscriber the event field is null, so invoking it directly would throw.
      if (this.ActiveChanged != null)
      {
        this.ActiveChanged(this, EventArgs.Empty);
      }
    }
    #endregion
    #region Public constructors



    /// <summary>
    /// Initializes a new instance of the <see cref="UserMacro"/> class.
    /// </summary>
    /// <param name="parent">The parent macro to wrap.</param>
    /// <param name="infoItem">The supplemental state info.</param>
    public UserMacro(Macro parent, MacroStateInfo infoItem)
    {
      item = parent;
      info = infoItem;
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Gets macro represented by this instance.
    /// </summary>
    public Macro Item
    {
      get
      {
        return item;
      }
    }

    /// <summary>
    /// Gets the Id of the macro.
    /// </summary>
    public string MacroId
    {
      get { return this.Item.Id; }
    }

    /// <summary>
    /// Gets the name of the macro.
    /// </summary>
    public string MacroName
    {
      get { return this.Item.Name; }
    }

    /// <summary>
    /// Gets or sets the type of parameter that is currently assigned to be responsible for
    /// the <see cref="P:IsActive"/> setting of this macro.
    /// </summary>
    /// <value>The type of the active binding.</value>
    /// <remarks>
    /// The property will be <see langword="null"/> if the status of this macro cannot be determined.
    /// </remarks>
    public ActionParameter ActiveBinding
    {
      get
      {
        return this.activeBinding;
      }
      set
      {
        // Reassigning the same instance does nothing, so no handler is added twice and no spurious
        // ActiveChanged is raised.
        if (this.activeBinding != value)
        {
          if (this.activeBinding != null)
          {
            // Detach from the old parameter before replacing it, or its later value changes would
            // keep raising ActiveChanged here and keep this instance reachable from it.
            this.activeBinding.ValueChanged -= new EventHandler(this.active_ValueChanged);
          }
          this.activeBinding = value;

          if (this.activeBinding != null)
          {
            this.activeBinding.ValueChanged += new EventHandler(this.active_ValueChanged);
          }

          // A new binding changes the state being reported even when no parameter value changed,
          // so listeners are told here as well.
          this.RaiseActiveChanged();
        }
      }
    }

    /// <summary>
    /// Handles the <see cref="E:ValueChanged"/> event of the <see cref="T:ActionParameter"/> class.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
    private void active_ValueChanged(object sender, EventArgs e)
    {
      this.RaiseActiveChanged();
    }

    /// <summary>
    /// Gets the info.
    /// </summary>
    public MacroStateInfo Info
    {
      get { return this.info; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is macro library.
    /// </summary>
    /// <value><c>true</c> if this instance is macro library; otherwise, <c>false</c>.</value>
    public bool IsMacroLibrary
    {
      // A macro built without state info counts as a library macro; there is no separate flag.
      get { return this.Info == null; }
    }
    # endregion

    # region Static methods

    /// <summary>
    /// Loads the old XML.
    /// </summary>
    /// <param name="xml">The XML.</param>
    /// <param name="loadMacro">if set to <c>true</c> [load macro].</param>
    /// <param name="userNumber">The user number.</param>
    /// <param name="iconId">The icon id.</param>
    /// <param name="macro">The macro.</param>
    public static void LoadOldXml(XmlNode xml, bool loadMacro, out int userNumber, out int iconId, out Macro macro)
    {
      userNumber = 0;
      XmlNode userNumberNode = xml.SelectSingleNode("@userNumber");
      if (userNumberNode != null)
      {
        // A missing or unparsable userNumber leaves 0, because TryParse writes 0 on failure;
        // NumberStyles.Any with the invariant culture also accepts forms like " 12" or "1,200".
        Int32.TryParse(userNumberNode.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out userNumber);
      }

      iconId = 0;
      XmlNode iconNode = xml.SelectSingleNode("@icon");
      if (iconNode != null)
      {
        // This parse uses the current culture and integer style only, so an icon value another
        // culture writes differently gives 0 instead of a number.
        Int32.TryParse(iconNode.Value, out iconId);
      }

      // A Macro is returned even when loadMacro is false, so callers get an empty instance, never
      // null.
      macro = new Macro();
      if (loadMacro)
      {
        macro.LoadXml(xml, new MenuLanguage());
      }
    }
    # endregion
    #region Private fields

    /// <summary>
    /// The wrapped macro.
    /// </summary>
    private readonly Macro item;

    /// <summary>
    /// The active binding.
    /// </summary>
    private ActionParameter activeBinding;
    #region private info field

    /// <summary>
    /// Supplimental info field
    /// </summary>
    private Weltezo.Titan.Controllers.Info.MacroStateInfo info;
    #endregion
    
    #endregion
  }
}
