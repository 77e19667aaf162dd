using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;

using Weltezo.General.ExceptionHandling;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Property;


namespace Weltezo.Screens.Layout.Wpf
{
  public class SkinableScreenControl : Control, IScreenControl, IDisposable
  {
    private ActionParameterDictionary properties;

    public static readonly DependencyProperty CaptionProperty =
        DependencyProperty.Register("Caption", typeof(string), typeof(SkinableScreenControl),
            new UIPropertyMetadata(string.Empty));
    private MenuCaption menuCaption;
    private EventHandler captionWatcher;
    private ContextExecutor executor;

    private bool isDisposed;

    public SkinableScreenControl()
      : base()
    {
      if (ExceptionManager.Manager is WindowsExceptionManager)
      {
        ((WindowsExceptionManager)ExceptionManager.Manager).Register(this.Dispatcher);
      }
    }

    /// <summary>
    /// Gets or sets the properties for the control
    /// </summary>
    public virtual ActionParameterDictionary Properties
    {
      get
      {
        return this.properties;
      }
      set
      {
        if (this.properties != value)
        {
          if (this.properties != null)
          {
            this.properties.ChildValueChanged -= this.properties_ChildValueChanged;
          }
          this.properties = value;

          if (this.properties != null)
          {
            // Existing parameters are replayed with a null old value so font sizes and similar
            // settings apply at once. This runs before subscribing, so later edits arrive through
            // ChildValueChanged.
            foreach (ActionParameter tmp in this.properties.Values)
            {
              this.OnPropertyChanged(new ActionParameterChangedEventArgs(tmp, null, MenuPropertyAuthorCredentials.Empty));
            }
            this.properties.ChildValueChanged += this.properties_ChildValueChanged;
          }

          this.OnPropertiesChanged();
        }
      }
    }

    /// <summary>
    /// Gets or sets the caption used by this UI control.
    /// </summary>
    /// <value>A string representing the caption.</value>
    public virtual MenuCaption MenuCaption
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
          this.Caption = value.CaptionText;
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
        if (this.captionWatcher == null)
        {
          this.captionWatcher = this.caption_CaptionChanged;
        }
        return this.captionWatcher;
      }
    }

    /// <summary>
    /// Handles the CaptionChanged event of the Caption control.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void caption_CaptionChanged(object sender, EventArgs e)
    {
      this.Dispatcher.BeginInvoke(new VoidHandler(OnCaptionChanged));
    }

    /// <summary>
    /// Called when [caption changed].
    /// </summary>
    protected virtual void OnCaptionChanged()
    {
      try
      {
        // The queued callback can run after Dispose, so a disposed control ignores it.
        if (!this.IsDisposed)
        {
          if (this.MenuCaption == null)
          {
            throw new NullReferenceException(string.Format("Reference to MenuCaption in SkinableScreenControl is null. " +
                                                           "SkinableScreenControl Type: {0} Parent: {1} Name: {2}",
                                                           this.GetType(), this.Parent, this.Name));
          }

          //Update the UI caption
          this.Caption = this.MenuCaption.CaptionText;
        }
      }
      catch (NullReferenceException err)
      {
        this.Caption = string.Empty;
        ExceptionManager.LogException(err, TraceEventType.Error); 
        // we catch this here so that this exception does not make it back to
        // the measure function on the parent window or other controls
        // it causes the exception handler to be reentract and fail causing
        // an abort of the application/screen service
      }
    }

    /// <summary>
    /// Gets the caption of the control as a string.
    /// </summary>
    public string Caption
    {
      get { return (string)this.GetValue(CaptionProperty); }
      set { this.SetValue(CaptionProperty, value); }
    }

    protected void DispatchForUI(System.Action task)
    {
      // On the UI thread the task runs inline. Otherwise it is only queued, and the caller cannot
      // rely on it having finished.
      if (this.Dispatcher.CheckAccess())
      {
        task();
      }
      else
      {
        this.Dispatcher.BeginInvoke(task);
      }
    }

    private void properties_ChildValueChanged(object sender, ActionParameterChangedEventArgs e)
    {
      // The general hook runs first, then the hook for the specific parameter.
      this.OnPropertiesChanged();
      this.OnPropertyChanged(e);
    }

    /// <summary>
    /// Called when [properties changed].
    /// </summary>
    protected virtual void OnPropertiesChanged() { }

    /// <summary>
    /// Called when an ActionParameter changes.
    /// </summary>
    /// <param name="e">The event.</param>
    protected virtual void OnPropertyChanged(ActionParameterChangedEventArgs e)
    {
      DiscreteSize sizeValue;
      switch (e.PropertyId)
      {
        case "LocalFontSize":
          // The current value is read from Properties, not from the event, so Properties must be
          // set when this runs.
          if (TryConvertToSize(this.Properties[e.PropertyId].Value, out sizeValue))
          {
            this.LocalTextSize = sizeValue;
          }
          break;
        case "DefaultFontSize": //Global Text size
          if (TryConvertToSize(this.Properties[e.PropertyId].Value, out sizeValue))
          {
            this.GlobalTextSize = sizeValue;
          }
          break;
      }
    }

    /// <summary>
    /// Ask or set the font size bias
    /// </summary>
    public DiscreteSize LocalTextSize
    {
      get { return this.localSize; }
      set
      {
        // Font size is recalculated only on a real change.
        if (this.localSize != value)
        {
          this.localSize = value;
          this.SetFontSize();
        }
      }
    }

    /// <summary>
    /// Ask or set the font size bias
    /// </summary>
    public DiscreteSize GlobalTextSize
    {
      get { return this.globalSize; }
      set
      {
        if (this.globalSize != value)
        {
          this.globalSize = value;
          this.SetFontSize();
        }
      }
    }

    /// <summary>
    /// Global means the local size defers to the global one.
    /// </summary>
    private DiscreteSize localSize = DiscreteSize.Global;

    private DiscreteSize globalSize = DiscreteSize.Small;

    /// <summary>
    /// Set up our font size
    /// </summary>
    private void SetFontSize()
    {
      if (this.Dispatcher.CheckAccess())
      {
        // A local size wins unless it is Global. For example, local Global with global Large gives 18,
        // and local Tiny with global Large gives 8.
        this.FontSize = this.ToFontSize((this.localSize != DiscreteSize.Global) ? this.localSize : this.globalSize);
      }
      else
      {
        // Off the UI thread, the method re-queues itself on the dispatcher.
        this.Dispatcher.BeginInvoke(new VoidHandler(this.SetFontSize));
      }
    }

    /// <summary>
    /// Helper for font size converter
    /// </summary>
    private static bool TryConvertToSize(object sizeValue, out DiscreteSize size)
    {
      if (sizeValue is DiscreteSize)
      {
        size = (DiscreteSize)sizeValue;
      }
      else if (sizeValue is string && !String.IsNullOrEmpty((string)sizeValue))
      {
        // A string that names no DiscreteSize makes Enum.Parse throw. Matching is case-sensitive.
        size = (DiscreteSize)Enum.Parse(typeof(DiscreteSize), (string)sizeValue);
      }
      else
      {
        // Null, empty strings and other types return false, and callers then keep the current
        // size.
        size = DiscreteSize.Small;
        return false;
      }
      return true;
    }

    protected virtual double ToFontSize(DiscreteSize size)
    {
      switch (size)
      {
        case DiscreteSize.Huge:
          return 24;
        case DiscreteSize.Large:
          return 18;
        case DiscreteSize.Normal:
          return 14;
        case DiscreteSize.Tiny:
          return 8;
        //Small and default
        default:
          return 11;
      }
    }
    protected bool TryGetPropertyString(string id, out string value)
    {
      ActionParameter prop;
      // The type test is exact, so a boxed int does not satisfy the float or bool getters and the
      // reverse also holds.
      if (this.Properties != null && this.Properties.TryGetValue(id, out prop) && prop.Value is string)
      {
        value = (string)prop.Value;
        return true;
      }
      value = null;
      return false;
    }

    /// <summary>
    /// Unlike the other getters, this one takes ref and leaves the caller's value untouched when
    /// the lookup fails.
    /// </summary>
    protected bool TryGetPropertyFloat(string id, ref float value)
    {
      ActionParameter prop;
      if (this.Properties != null && this.Properties.TryGetValue(id, out prop) && prop.Value is float)
      {
        value = (float)prop.Value;
        return true;
      }
      return false;
    }

    protected bool TryGetPropertyInteger(string id, out int value)
    {
      ActionParameter prop;
      if (this.Properties != null && this.Properties.TryGetValue(id, out prop) && prop.Value is int)
      {
        value = (int)prop.Value;
        return true;
      }
      value = 0;
      return false;
    }

    protected bool TryGetPropertyBoolean(string id, out bool value)
    {
      ActionParameter prop;
      if (this.Properties != null && this.Properties.TryGetValue(id, out prop) && prop.Value is bool)
      {
        value = (bool)prop.Value;
        return true;
      }
      value = false;
      return false;
    }

    /// <summary>
    /// Gets or sets the context executor.
    /// </summary>
    /// <value>The context executor.</value>
    public virtual ContextExecutor ContextExecutor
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

    public bool IsDisposed
    {
      get { return this.isDisposed; }
      protected set { this.isDisposed = value; }
    }

    public virtual void Dispose()
    {
      // This detaches the caption and parameter handlers before marking the control disposed.
      this.MenuCaption = null;
      this.Properties = null;
      this.isDisposed = true;
    }


    string IScreenControl.FontFamily
    {
      get { return this.FontFamily.ToString(); }
      set { this.FontFamily = new FontFamily(value); }
    }

    protected override AutomationPeer OnCreateAutomationPeer()
    {
      // With automation off, no peer is created, so UI automation does not see this control.
      if (CodedUITestHelper.Automatable)
      {
        return new SkinableScreenCtrlAutomationPeer(this);
      }
      else
      {
        return null;
      }
    }

    class SkinableScreenCtrlAutomationPeer : FrameworkElementAutomationPeer
    {
      public SkinableScreenCtrlAutomationPeer(SkinableScreenControl owner)
          : base(owner)
      {

      }

      protected override bool IsControlElementCore()
      {
        return true;
      }

      protected override String GetAutomationIdCore()
      {
        // The automation id is the short type name, so every instance of one type shares it.
        return this.Owner.GetType().Name.ToString();
      }

      protected override String GetNameCore()
      {
        MenuCaption caption = ((SkinableScreenControl)this.Owner).MenuCaption;
        if (caption != null)
        {
          return caption.CaptionText;
        }
        else
        {
          // With no caption, the name falls back to the full type name.
          return this.Owner.GetType().ToString();
        }
      }

      protected override String GetItemTypeCore()
      {
        return this.Owner.GetType().ToString();
      }
    }

    /// <summary>
    /// The OnPropertyChangedHandler delegate.
    /// </summary>
    public delegate void OnPropertyChangedHandler(ActionParameterChangedEventArgs e);
  }
}
