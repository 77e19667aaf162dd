/*
 * Provides the shared behaviour of a touch panel of attribute wheels. A derived control calls
 * OnApplyTemplateBase with a part-name prefix and a wheel kind; that builds five wheels, wires
 * their click and move events to the abstract handlers, and shows only the first
 * AttributeWheelCount of them. The attached IWheelAttributeSource drives UpdateWheelAssignment by
 * index: for every counted index when the source or template changes, or for one reported index,
 * queued on the dispatcher, when the source signals a change. Settings arrive through the
 * Properties dictionary in OnPropertiesChanged, and Dispose detaches the source, the provider and
 * the wheel handlers.
 */
using Weltezo.General.ExceptionHandling;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using Weltezo.Menus;
using Weltezo.Menus.Providers;

namespace Weltezo.Screens.Touch.Controls
{
  /// <summary>
  /// Derived classes supply the per-wheel assignment and input handling; this base owns the wheel
  /// list, the source subscription and the action provider, and releases all three in Dispose.
  /// </summary>
  public abstract class AttributeWheelViewBase : SkinableScreenControl, IDisposable
  {
    #region Data Members

    /// <summary>
    /// Changed only through AttributeSource, so the WheelAssignmentChanged subscription always
    /// follows the current value.
    /// </summary>
    private IWheelAttributeSource attributeSource;
    private MenuManager menuManager;

    #endregion

    #region DepedencyProperties
    /// <summary>
    /// Defaults are AreThereMoreWheelsAvailable false, Wide false and ShowNudge true; each can be
    /// overwritten from its matching key in OnPropertiesChanged.
    /// </summary>
    public static readonly DependencyProperty AreThereMoreWheelsAvailableProperty = DependencyProperty.Register("AreThereMoreWheelsAvailable", typeof(bool), typeof(AttributeWheelViewBase), new PropertyMetadata(false));
    public static readonly DependencyProperty WideProperty = DependencyProperty.Register("Wide", typeof(bool), typeof(AttributeWheelViewBase), new UIPropertyMetadata(false));
    public static readonly DependencyProperty ShowNudgeProperty = DependencyProperty.Register("ShowNudge", typeof(bool), typeof(AttributeWheelViewBase), new UIPropertyMetadata(true));

    #endregion

    #region Protected Data Members

    /// <summary>
    /// Replaced only through Provider, whose setter disposes the previous instance.
    /// </summary>
    protected ActionProvider actionProvider = new ActionProvider();

    /// <summary>
    /// Rebuilt on each template application; after a complete OnApplyTemplateBase it holds five
    /// wheels, hidden ones included.
    /// </summary>
    protected List<AttributeWheelBase> attributeWheels = new List<AttributeWheelBase>();
    /// <summary>
    /// Number of wheels shown and updated, default 3. OnApplyTemplateBase collapses wheels at or
    /// past this index, and UpdateAllWheelAssignment walks indexes 0 to this value minus 1.
    /// </summary>
    protected int attributeWheelCount = 3;

    #endregion

    #region Protected Abstract Methods
    /// <summary>
    /// Called during a full refresh for each index from 0 to AttributeWheelCount - 1, or with the
    /// single index a source change reports.
    /// </summary>
    protected abstract void UpdateWheelAssignment(int wheelIndex);
    protected abstract void AttributeWheelView_IncreaseClick(AttributeWheelBase sender);
    protected abstract void AttributeWheelView_AtClick(AttributeWheelBase sender);
    protected abstract void AttributeWheelView_DecreaseClick(AttributeWheelBase sender);
    protected abstract void AttributeWheelView_WheelIncrement(AttributeWheelBase sender, float value, double timeStamp);

    #endregion

    public AttributeWheelViewBase()
    {
      // Catches Click events bubbling up from any button inside the control, whatever the skin, so
      // button_Click can pick out the title bar by its name.
      AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(button_Click));
      // Needs actionProvider, which the field initializer has already created before the
      // constructor body runs.
      RegisterInterfaces();
      Name = "WheelView";
    }

    protected ActionProvider Provider
    {
      get { return actionProvider; }
      // Disposing the old provider before the swap means assigning null, as Dispose does, releases
      // it.
      set
      {
        if (actionProvider != null)
          actionProvider.Dispose();
        actionProvider = value;
      }
    }

    #region SkinableControl Methods

    private void RegisterInterfaces()
    {
      Provider.TryRegisterEvent("Expert.AttributeWheels.TitleBarTouched");
    }

    #endregion

    #region Accessor Methods
    public bool AreThereMoreWheelsAvailable
    {
      get { return (bool)GetValue(AreThereMoreWheelsAvailableProperty); }
      set { SetValue(AreThereMoreWheelsAvailableProperty, value); }
    }

    public bool Wide
    {
      get { return (bool)GetValue(WideProperty); }
      set { SetValue(WideProperty, value); }
    }

    public bool ShowNudge
    {
      get { return (bool)GetValue(ShowNudgeProperty); }
      set { SetValue(ShowNudgeProperty, value); }
    }

    /// <summary>
    /// Setting this does not re-layout existing wheels; the count is used by the next full refresh
    /// and the next template application.
    /// </summary>
    public int AttributeWheelCount
    {
      get { return attributeWheelCount; }
      set { attributeWheelCount = value; }
    }

    public IWheelAttributeSource AttributeSource
    {
      get { return attributeSource; }
      set
      {
        // The old source is unsubscribed before the new one is subscribed, so only one source
        // feeds this control; both steps skip null. Any real change, including to null, triggers a
        // full refresh.
        if (attributeSource != value)
        {
          if (attributeSource != null)
            attributeSource.WheelAssignmentChanged -= new EventHandler<EventArgs<int>>(AttributeSource_WheelAssignmentChanged);

          attributeSource = value;

          if (attributeSource != null)
            attributeSource.WheelAssignmentChanged += new EventHandler<EventArgs<int>>(AttributeSource_WheelAssignmentChanged);

          UpdateAllWheelAssignment();
        }
      }
    }

    private void AttributeSource_WheelAssignmentChanged(object sender, EventArgs<int> e)
    {
      // Queues the update on the control's dispatcher at Background priority, whatever thread
      // raised the event, passing the reported index as the only argument; the handler returns
      // before the wheel changes.
      Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new IntHandler(UpdateWheelAssignment), e.Data);
    }

    protected void UpdateAllWheelAssignment()
    {
      // Loops over AttributeWheelCount, not the list size: with the default 3 it calls
      // UpdateWheelAssignment for 0, 1 and 2 even while the list is still empty before a template
      // is applied.
      if (attributeWheels != null)
      {
        for (int i = 0; i < AttributeWheelCount; i++)
        {
          UpdateWheelAssignment(i);
        }
      }
    }

    public MenuManager MenuManager
    {
      get { return menuManager; }
      set { menuManager = value; }
    }

    #endregion

    #region AcwSkinableScreenControl Methods
    protected override void OnPropertiesChanged()
    {
      base.OnPropertiesChanged();

      if (Properties != null)
      {
        // Off the UI thread the whole method is queued to run again on the dispatcher, because the
        // dependency properties below must be set there; base.OnPropertiesChanged then runs once
        // here and again in the queued call.
        if (Dispatcher.CheckAccess())
        {
          if (Properties.ContainsKey("WheelAttributeSource"))
          {
            // A value that is not an IWheelAttributeSource becomes null through the as-cast, which
            // detaches the current source.
            AttributeSource = Properties["WheelAttributeSource"].Value as IWheelAttributeSource;
          }

          if (Properties.ContainsKey("MenuManager"))
          {
            MenuManager = Properties["MenuManager"].Value as MenuManager;
          }

          if (Properties.ContainsKey("MoreAttributesToShow"))
          {
            // These casts need a boxed bool, or a boxed int for AttributeWheelCount, and throw
            // InvalidCastException otherwise.
            AreThereMoreWheelsAvailable = (bool)Properties["MoreAttributesToShow"].Value;
          }

          if (Properties.ContainsKey("Wide"))
          {
            Wide = (bool)Properties["Wide"].Value;
          }

          // Read after AttributeSource is assigned above, so a refresh triggered by a new source
          // uses the count held before this call.
          if (Properties.ContainsKey("AttributeWheelCount"))
          {
            AttributeWheelCount = (int)Properties["AttributeWheelCount"].Value;
          }

          bool showNudge;
          if (TryGetPropertyBoolean("ShowNudge", out showNudge))
          {
            ShowNudge = showNudge;
          }

          string controlName;
          if (TryGetPropertyString("Name", out controlName))
          {
            this.Name = controlName;
          }

        }
        else
        {
          Dispatcher.BeginInvoke(new VoidHandler(this.OnPropertiesChanged));
        }
      }

    }
    #endregion

    #region Protected Methods
    protected void OnApplyTemplateBase(string attributeWheelReferenceNameBase, string wheelType)
    {
      try
      {

        base.OnApplyTemplate();

        attributeWheels = new List<AttributeWheelBase>();
        // Expects a template grid named wheelLayout with at least five column definitions, one per
        // wheel; if either is missing, the exception is caught below and the list keeps only the
        // wheels added before the failure.
        Grid gridAttributeWheelLayout = this.GetTemplateChild("wheelLayout") as Grid;
        for (int i = 0; i < 5; i++)
        {
          // Part names are 1-based: a prefix P yields P1 through P5.
          string childName = attributeWheelReferenceNameBase + (i + 1).ToString();
          AttributeWheelBase newWheel = null;
          // A part missing from the template, or of another wheel class, is replaced by a new
          // wheel of the requested kind that is not placed in the visual tree; an unknown kind
          // throws and is logged below.
          switch (wheelType)
          {
            case "ValueWheel":
              newWheel = this.GetTemplateChild(childName) as AttributeWheel;
              if (newWheel == null)
              {
                newWheel = new AttributeWheel();
              }
              break;
            case "TimesWheel":
              newWheel = this.GetTemplateChild(childName) as TimesAttributeWheel;
              if (newWheel == null)
              {
                newWheel = new TimesAttributeWheel();
              }
              break;

            case "VisualiserWheel":
              newWheel = this.GetTemplateChild(childName) as VisualiserAttributeWheel;
              if (newWheel == null)
              {
                newWheel = new VisualiserAttributeWheel();
              }
              break;

            default:
              throw new NotImplementedException("Ther is not a wheel Type with that name");
          }
          newWheel.IncreaseClick += new AttributeWheelBase.WheelClickHandler(this.AttributeWheelView_IncreaseClick);
          newWheel.AtClick += new AttributeWheelBase.WheelClickHandler(this.AttributeWheelView_AtClick);
          newWheel.DecreaseClick += new AttributeWheelBase.WheelClickHandler(this.AttributeWheelView_DecreaseClick);
          newWheel.WheelIncrement += new AttributeWheelBase.WheelMoveHandler(this.AttributeWheelView_WheelIncrement);
          newWheel.WheelStepNext += new AttributeWheelBase.WheelMoveHandler(AttributeWheelView_WheelStepNext);
          newWheel.WheelStepPrevious += new AttributeWheelBase.WheelMoveHandler(AttributeWheelView_WheelStepPrevious);
          // With AttributeWheelCount 3, wheels 0 to 2 are visible and share the width as equal
          // star columns, while columns 3 and 4 get zero width and their wheels collapse.
          newWheel.Visibility = (i >= AttributeWheelCount) ? Visibility.Collapsed : Visibility.Visible;
          gridAttributeWheelLayout.ColumnDefinitions[i].Width = (i >= AttributeWheelCount) ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
          attributeWheels.Add(newWheel);
        }

        // Fills the newly built wheels from the current source.
        UpdateAllWheelAssignment();
      }
      catch (Exception ex)
      {
        // Errors are logged and not rethrown.
        ExceptionManager.LogException(ex, TraceEventType.Error);
      }
    }

    /// <summary>
    /// Empty by default; derived classes override it to react to step moves, which every wheel
    /// built here is wired to.
    /// </summary>
    protected virtual void AttributeWheelView_WheelStepNext(AttributeWheelBase sender, float value, double timeStamp)
    {
    }

    protected virtual void AttributeWheelView_WheelStepPrevious(AttributeWheelBase sender, float value, double timeStamp)
    {
    }


    #endregion

    /// <summary>
    /// detect attribute title bar click
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void button_Click(object sender, RoutedEventArgs e)
        {
            // Make sure the original source was a Button control
            // This will make it work regardless of the Style (or skin) being
            // applied.
            if (e.OriginalSource is Button && ((Button)(e.OriginalSource)).Name == "AttributeTitleBar")
            {
                ContextExecutor.FireEvent("Expert.AttributeWheels.TitleBarTouched");
            }
        }

    public override void Dispose()
    {
      // Assigning null to AttributeSource and Provider runs their setters, which unsubscribe from
      // the source and dispose the provider.
      base.Dispose();
      AttributeSource = null;
      Provider = null;
      // Each handler added in OnApplyTemplateBase is removed before the wheel is disposed; a
      // delegate built from the same method and target matches the one added.
      foreach (AttributeWheelBase wheel in attributeWheels)
      {
        wheel.IncreaseClick -= new AttributeWheelBase.WheelClickHandler(AttributeWheelView_IncreaseClick);
        wheel.AtClick -= new AttributeWheelBase.WheelClickHandler(AttributeWheelView_AtClick);
        wheel.DecreaseClick -= new AttributeWheelBase.WheelClickHandler(AttributeWheelView_DecreaseClick);
        wheel.WheelIncrement -= new AttributeWheelBase.WheelMoveHandler(AttributeWheelView_WheelIncrement);
        wheel.WheelStepNext -= new AttributeWheelBase.WheelMoveHandler(AttributeWheelView_WheelStepNext);
        wheel.WheelStepPrevious -= new AttributeWheelBase.WheelMoveHandler(AttributeWheelView_WheelStepPrevious);
        wheel.Dispose();
      }
    }

  }
}
