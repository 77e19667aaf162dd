using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Weltezo.Menus;
using Weltezo.Screens.Layout.Stack;
using Weltezo.Screens.Layout;

namespace Weltezo.Screens.Layout.Wpf
{
  public class ScreenView : UserControl, IScreenView, IScreenLayoutView
  {
    private WpfScreenViewHelper helper;
    private MenuCaption menuCaption;
    private double dpiScaleFactor = 1.0d;

    public ScreenView()
    {
      // Initialize creates the helper, so it must run before the LayoutChanged subscription.
      this.Initialize();

      this.helper.LayoutChanged += this.helper_LayoutChanged;
    }

    private void helper_LayoutChanged(object sender, LayoutChangedEventArgs e)
    {
      //Update the control caption
      if (e.Layout != null)
      {
        this.MenuCaption = e.Layout.Caption;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ScreenView"/> class.
    /// </summary>
    /// <param name="monitorIndex">Index of the monitor.</param>
    /// <param name="group">The group.</param>
    /// <param name="index">The index.</param>
    /// <param name="dpiScaleFactor">The DPI scale factor</param>
    public ScreenView(int monitorIndex, string group, int index, double dpiScaleFactor = 1.0d) : this()
    {
      this.ScreenGroup = group;
      this.ScreenIndex = index;
      this.DpiScaleFactor = dpiScaleFactor;
    }

    /// <summary>
    /// Initialize ourselves
    /// </summary>
    private void Initialize()
    {
      this.helper = new WpfScreenViewHelper(this);
      this.helper.Dispatcher = this.Dispatcher;

      // This sets the default scale of 1.0. The DPI constructor replaces it through the
      // DpiScaleFactor setter.
      this.LayoutTransform = new ScaleTransform(this.DpiScaleFactor, this.DpiScaleFactor);
    }

    #region IScreenView Methods

    public void CurrentLayoutChanged(object sender, EventArgs e)
    {
      this.helper.CurrentLayoutChanged(sender, e);
    }

    public ScreenLayoutInfoNode CurrentLayoutInfo
    {
      get { return this.helper.CurrentLayoutInfo; }
    }

    /// <summary>
    /// make the control visible
    /// </summary>
    public void Show()
    {
    }


    /// <summary>
    /// Only the helper is disposed. The view is not removed from Screens here.
    /// </summary>
    public void Dispose()
    {
      this.helper.Dispose();
    }

    #endregion IScreenView Methods

    /// <summary>
    /// Gets or sets the screen group name.
    /// </summary>
    /// <value>The screen group name.</value>
    public string ScreenGroup
    {
      get { return this.helper.ScreenGroup; }
      set { this.helper.ScreenGroup = value; }
    }

    /// <summary>
    /// Gets or sets the screen group index.
    /// </summary>
    /// <value>The screen group index.</value>
    public int ScreenIndex
    {
      get { return this.helper.ScreenIndex; }
      set { this.helper.ScreenIndex = value; }
    }

    /// <summary>
    /// Gets or sets the DPI scale factor.
    /// </summary>
    /// <value>The DPI scale factor.</value>
    public double DpiScaleFactor
    {
      get => this.dpiScaleFactor;
      private set
      {
        this.dpiScaleFactor = value;
        // A LayoutTransform scales the measured size as well, so parents allot the scaled space.
        // For example, a factor of 1.5 lays out a 200-unit view in 300 units.
        this.LayoutTransform = new ScaleTransform(this.dpiScaleFactor, this.dpiScaleFactor);
      }
    }

    /// <summary>
    /// The collection of Control Factories for this view
    /// </summary>
    /// <remarks>
    /// The key of the dictionary is a string
    /// </remarks>
    public Dictionary<string, ScreenControlFactory> ControlFactory
    {
      get { return this.helper.ControlFactory; }
      set { this.helper.ControlFactory = value; }
    }

    /// <summary>
    /// Gets or sets the menu stack.
    /// </summary>
    /// <value>The menu stack.</value>
    public MenuStack MenuStack
    {
      get { return this.helper.MenuStack; }
      set { this.helper.MenuStack = value; }
    }

    /// <summary>
    /// Sets the screen layout.
    /// </summary>
    public void SetScreenLayout()
    {
      this.helper.SetScreenLayout();
    }


    /// <summary>
    /// Gets the menu caption.
    /// </summary>
    /// <value>The menu caption.</value>
    public MenuCaption MenuCaption
    {
      get { return this.menuCaption; }
      set
      {
        // CaptionChanged is raised only when the reference changes, not when the caption's text
        // changes.
        if (value != this.menuCaption)
        {
          this.menuCaption = value;
          this.RaiseCaptionChanged();
        }
      }
    }

    /// <summary>
    /// Occurs when [caption changed].
    /// </summary>
    public event EventHandler CaptionChanged;

    /// <summary>
    /// Triggers the caption changed event.
    /// </summary>
    protected void RaiseCaptionChanged()
    {
      if (this.CaptionChanged != null)
      {
        this.CaptionChanged(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// All registered Views of this type
    /// </summary>
    public static ObservableCollection<ScreenView> Screens
    {
      get { return ScreenView.screens; }
      private set
      {
        if (ScreenView.screens != value)
        {
          ScreenView.screens = value;
        }
      }
    }

    /// <summary>
    /// Registers the view.
    /// </summary>
    /// <param name="view">The view.</param>
    protected static void RegisterView(ScreenView view)
    {
      // The static list holds every registered view until DeRegisterView removes it.
      ScreenView.Screens.Add(view);
    }

    /// <summary>
    /// Deregisters the view.
    /// </summary>
    /// <param name="view">The view.</param>
    protected static void DeRegisterView(ScreenView view)
    {
      ScreenView.Screens.Remove(view);
    }
    //Storage for All Registered Views

    private static ObservableCollection<ScreenView> screens = new ObservableCollection<ScreenView> ();
  }
}
