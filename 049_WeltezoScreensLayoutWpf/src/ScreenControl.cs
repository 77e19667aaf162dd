using System;
using System.Windows;
using System.Windows.Controls;

using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;


namespace Weltezo.Screens.Layout.Wpf
{
  /// <summary>
  /// ScreenControl Class - User interface control.
  /// </summary>
  /// <remarks>
  /// <p>This class inherits from UserControl and encapsultes a user interface control that is operated
  /// by a Menus.Action.</p>
  /// <p>MenuClasses.Action has semantic knowledge about execution and parameters. ScreenControl is concerned
  /// handling Boolean or Parameterised actions.</p>
  /// </remarks>
  [TemplatePart(Name = "PART_captionText", Type = typeof(TextBlock))]
  public class ScreenControl : UserControl, IScreenControl, IDisposable
  {
    // Properties
    private ActionParameterDictionary properties;
    private ContextExecutor executor;
    private MenuCaption menuCaption;
    private EventHandler captionWatcher;

    private bool isDisposed;

    /// <summary>
    /// ScreenControl Constructor
    /// </summary>
    public ScreenControl()
    {
      // The dispatcher is registered only when the active manager is the Windows one; otherwise it
      // is skipped.
      if (ExceptionManager.Manager is WindowsExceptionManager)
      {
        ((WindowsExceptionManager)ExceptionManager.Manager).Register(this.Dispatcher);
      }
    }

    #region Public properties

    // Properties
    public static readonly DependencyProperty CaptionProperty =
      DependencyProperty.Register("Caption", typeof(string), typeof(ScreenControl), new UIPropertyMetadata(string.Empty));

    /// <summary>
    /// Gets or sets the properties for the control
    /// </summary>
    public ActionParameterDictionary Properties
    {
      get
      {
        return this.properties;
      }
      set
      {
        if (this.properties != value)
        {
          // The old dictionary is unhooked before the new one is hooked, so a replaced dictionary
          // no longer drives this control. OnPropertiesChanged also fires when the value is set to
          // null.
          if (this.properties != null)
          {
            this.properties.ChildValueChanged -= this.properties_ChildValueChanged;
          }
          this.properties = value;

          if (this.properties != null)
          {
            this.properties.ChildValueChanged += this.properties_ChildValueChanged;
          }
          this.OnPropertiesChanged();
        }
      }
    }

    /// <summary>
    /// Propertys the changed handler.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
    private void properties_ChildValueChanged(object sender, EventArgs e)
    {
      this.OnPropertiesChanged();
    }

    /// <summary>
    /// Called when [properties changed].
    /// </summary>
    protected virtual void OnPropertiesChanged() { }

    /// <summary>
    /// Gets or sets the context executor.
    /// </summary>
    /// <value>The context executor.</value>
    public ContextExecutor ContextExecutor
    {
      get
      {
        return this.executor;
      }
      set
      {
        this.executor = value;
      }
    }

    /// <summary>
    /// Gets or sets the caption used by this UI control.
    /// </summary>
    /// <value>A string representing the caption.</value>
    public MenuCaption MenuCaption
    {
      get
      {
        return this.menuCaption;
      }
      set
      {
        //Decouple from the old watcher
        if (this.menuCaption != null)
        {
          this.menuCaption.CaptionChanged -= this.CaptionWatcher;
        }
        this.menuCaption = value;
        //Attach to the new watcher
        if (this.menuCaption != null)
        {
          // The caption text is copied at once on assignment. Setting null only detaches, so the
          // last text stays on screen.
          this.Caption = this.menuCaption.CaptionText;
          this.menuCaption.CaptionChanged += this.CaptionWatcher;
        }
      }
    }

    /// <summary>
    /// Gets the caption watching event handler.
    /// </summary>
    private EventHandler CaptionWatcher
    {
      get
      {
        // One delegate instance is used for both subscribing and unsubscribing.
        if (this.captionWatcher == null)
        {
          this.captionWatcher = caption_CaptionChanged;
        }
        return this.captionWatcher;
      }
    }



    /// <summary>
    /// Handles the CaptionChanged event of the Caption control.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    void caption_CaptionChanged(object sender, EventArgs e)
    {
      // CaptionChanged may be raised off the UI thread, and the Caption dependency property must
      // be set on the dispatcher thread, so the update is queued there.
      this.Dispatcher.BeginInvoke(new VoidHandler(OnCaptionChanged));
    }

    /// <summary>
    /// Called when [caption changed].
    /// </summary>
    protected virtual void OnCaptionChanged()
    {
      //Update the UI caption
      this.Caption = this.MenuCaption.CaptionText;
    }

    /// <summary>
    /// Gets the caption of the control as a string.
    /// </summary>
    public string Caption
    {
      get { return (string)this.GetValue(CaptionProperty); }
      set { this.SetValue(CaptionProperty, value); }
    }

    #endregion Public properties Methods

    #region IDisposable Members

    public bool IsDisposed
    {
      get { return this.isDisposed; }
    }

    public virtual void Dispose()
    {
      // Clearing both properties detaches the event handlers, so the caption and the parameter
      // dictionary stop calling into this control.
      this.MenuCaption = null;
      this.Properties = null;
      this.isDisposed = true;
    }

    #endregion

    /// <summary>
    /// Gets or sets the font family.
    /// </summary>
    /// <value>The font family name.</value>
    string IScreenControl.FontFamily
    {
      // The interface exposes the font as a family name string. Setting it builds a new FontFamily
      // from that name.
      get { return this.FontFamily.ToString(); }
      set { this.FontFamily = new System.Windows.Media.FontFamily(value); }
    }
  }

}
