/*
 * Shows the range settings of a fixture exchange mapping on a row of touch wheels and passes wheel
 * input back to a FixtureExchangeController. Template application builds one wheel per column of
 * the wheelLayout grid, labels the first two according to the kind of mapping in contextFunction,
 * and collapses columns from WheelCount onward. The controller's FunctionChanged event relabels
 * the wheels and then refreshes their values, while RangeChanged only refreshes values; both
 * updates run on the UI thread. Wheel presses and turns become a wheel index and an update type
 * for the controller's UpdateExchangeMappingWheelValue, and wheels without a label send nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using Weltezo.General.ExceptionHandling;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using System.ComponentModel;
using Weltezo.Personality;

namespace Weltezo.Screens.Touch.Controls
{
  [LayoutControl("ExchangeMappingWheelView")]
  public class ExchangeMappingWheelView : SkinableScreenControl, INotifyPropertyChanged
  {
    public const string ControlId = "ExchangeMappingWheelView";

    #region Dependency Properties

    public static readonly DependencyProperty WideProperty =
      DependencyProperty.Register("Wide", typeof(bool),
      typeof(ExchangeMappingWheelView), new UIPropertyMetadata(false));

    /// <summary>
    /// Plain CLR property, default 3, read only in OnApplyTemplate; a later change has no effect on
    /// layout until the template is applied again.
    /// </summary>
    public int WheelCount { get; set; } = 3;

    #endregion

    #region Constants

    /// <summary>
    /// Wheel parts use this prefix plus a 1-based index, such as PART_ExchangeMappingWheel_1 for
    /// the first column.
    /// </summary>
    private static readonly string exchangeMappingWheelReferenceNameBase = "PART_ExchangeMappingWheel_";

    #endregion

    #region Member Data

    /// <summary>
    /// One entry per grid column once OnApplyTemplate has run; empty before that, which makes
    /// UpdateFunction and UpdateRange return early.
    /// </summary>
    private List<ExchangeMappingWheel> exchangeWheels = new List<ExchangeMappingWheel>();
    private FixtureExchangeController exchangeController;
    /// <summary>
    /// Last mapping received; its concrete type decides how the wheels are labelled and filled.
    /// </summary>
    private AcwFunctionMappingBase contextFunction = new AcwFunctionMappingBase();

    private MenuManager menuMgr;
    #endregion

    #region Constructor

    /// <summary>
    /// Makes WPF look up the default style keyed by this type rather than the base control's type.
    /// </summary>
    static ExchangeMappingWheelView()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ExchangeMappingWheelView),
      new FrameworkPropertyMetadata(typeof(ExchangeMappingWheelView)));
    }

    public ExchangeMappingWheelView()
    {
      RegisterInterfaces();
    }

    private void RegisterInterfaces()
    {
    }
    #endregion

    #region Properties

    public bool Wide
    {
      get { return (bool)GetValue(WideProperty); }
      set { SetValue(WideProperty, value); }
    }

    public FixtureExchangeController ExchangeController
    {
      get { return exchangeController; }
      set
      {
        // Swaps subscriptions so only the current controller's RangeChanged and FunctionChanged
        // reach this view; null detaches without attaching anything.
        if (exchangeController != value)
        {
          if (exchangeController != null)
          {
            exchangeController.RangeChanged -= new EventHandler<EventArgs<AcwFunctionMappingBase>>(OnRangeChanged);
            exchangeController.FunctionChanged -= new EventHandler<EventArgs<AcwFunctionMappingBase>>(OnFunctionChanged);

          }

          exchangeController = value;

          if (exchangeController != null)
          {
            exchangeController.RangeChanged += new EventHandler<EventArgs<AcwFunctionMappingBase>>(OnRangeChanged);
            exchangeController.FunctionChanged += new EventHandler<EventArgs<AcwFunctionMappingBase>>(OnFunctionChanged);

          }

        }
      }
    }

    public MenuManager MenuMgr
    {
      get { return menuMgr; }
      set { menuMgr = value; }
    }
    #endregion

    #region Event Handlers

    private void OnRangeChanged(object sender, EventArgs<AcwFunctionMappingBase> e)
    {
      if (!Dispatcher.CheckAccess())
      {
        // Marshals to the UI thread because UpdateRange writes wheel properties; on the UI thread
        // it updates at once.
        Dispatcher.BeginInvoke(new AcwExchangeFunctionHandler(UpdateRange), e.Data);
      }
      else
      {
        UpdateRange(e.Data);
      }
    }

    private void OnFunctionChanged(object sender, EventArgs<AcwFunctionMappingBase> e)
    {
      // With no controller set, the update is queued even on the UI thread, so it runs after work
      // already waiting on the dispatcher; UpdateRange reads ExchangeController for full mappings.
      if (!Dispatcher.CheckAccess() || ExchangeController == null)
      {
        Dispatcher.BeginInvoke(new AcwExchangeFunctionHandler(UpdateFunction), e.Data);
      }
      else
      {
        UpdateFunction(e.Data);
      }
    }
    /// <summary>
    /// Signature used to queue UpdateRange and UpdateFunction on the dispatcher with the mapping as
    /// the argument.
    /// </summary>
    public delegate void AcwExchangeFunctionHandler(AcwFunctionMappingBase func);

    private void UpdateFunction(AcwFunctionMappingBase func)
    {
      // Stored before the empty-list check, so a change that arrives before the template exists
      // still decides the labels OnApplyTemplate gives the wheels.
      contextFunction = func;
      
      if (exchangeWheels.Count == 0)
          return;
      // A full mapping uses wheels 0 and 1 for minimum and maximum. A specific-range mapping uses
      // only wheel 0 and blanks wheel 1's label and value, so input on wheel 1 is ignored. Other
      // mapping types keep the current labels. Needs at least two wheels.
      if (contextFunction is AcwFunctionMapping)
      {
        exchangeWheels[0].ExchangeFunctionName = "Min Range";
        exchangeWheels[1].ExchangeFunctionName = "Max Range";
      }
      else if (contextFunction is AcwSpecificRangeFunctionMapping)
      {
        exchangeWheels[0].ExchangeFunctionName = "Range";
        exchangeWheels[1].ExchangeFunctionName = string.Empty;
        exchangeWheels[1].ExchangeFunctionValue = string.Empty;
      }
      UpdateRange(func);
    }

    private void UpdateRange(AcwFunctionMappingBase func)
    {
      if (exchangeWheels.Count == 0)
        return;
      // Unlike UpdateFunction, nothing is stored when the list is empty.
      contextFunction = func;

      if (contextFunction is AcwFunctionMapping)
      {
        ExchangeMappingWheel minWheel = this.exchangeWheels[0];
        ExchangeMappingWheel maxWheel = this.exchangeWheels[1];

        if (contextFunction is AcwFunctionMapping)
        {
          AcwFunctionMapping mapping = contextFunction as AcwFunctionMapping;
          // An empty selected function name on the controller blanks both values; otherwise each
          // shows as a percentage, so DestRangeMin 25 and DestRangeMax 80 give "25%" and "80%".
          if (ExchangeController.SelectedFunctionName == string.Empty)
          {
            minWheel.ExchangeFunctionValue = string.Empty;
            maxWheel.ExchangeFunctionValue = string.Empty;
          }
          else
          {
            minWheel.ExchangeFunctionValue = mapping.DestRangeMin.ToString() + "%";
            maxWheel.ExchangeFunctionValue = mapping.DestRangeMax.ToString() + "%";
          }
        }
      }
      else if (contextFunction is AcwSpecificRangeFunctionMapping)
      {
        ExchangeMappingWheel rangeWheel = this.exchangeWheels[0];
        if (contextFunction is AcwSpecificRangeFunctionMapping)
        {
          // Only SpecificRangeMappingType and Relative mapping types show a range. Every other type blanks wheel
          // 0.
          if (contextFunction.MappingType == AcwExchangeMappingType.SpecificRangeMappingType || contextFunction.MappingType == AcwExchangeMappingType.Relative)
          {
            AcwSpecificRangeFunctionMapping mapping = contextFunction as AcwSpecificRangeFunctionMapping;
            // An empty DestName blanks the value; otherwise DestRange 40 shows as "40%".
            if (mapping.DestName == string.Empty)
            {
              rangeWheel.ExchangeFunctionValue = string.Empty;
            }
            else
            {
              rangeWheel.ExchangeFunctionValue = mapping.DestRange.ToString() + "%";

            }
          }
          else
          {
            rangeWheel.ExchangeFunctionValue = string.Empty;
          }
        }
      }

    }
    #endregion

    #region Wheel Event Handlers

    private void exchangeMappingWheel_IncreaseClick(AttributeWheelBase sender)
    {
      // Presses send value and time stamp 0; only the update type tells the controller what to do.
      this.UpdateExchangeMappingWheelValue(sender, 0, 0, ExchangeMappingWheelUpdateType.NudgeUp);
    }

    private void exchangeMappingWheel_DecreaseClick(AttributeWheelBase sender)
    {
      this.UpdateExchangeMappingWheelValue(sender, 0, 0, ExchangeMappingWheelUpdateType.NudgeDown);
    }

    private void exchangeMappingWheel_AtClick(AttributeWheelBase sender)
    {
      this.UpdateExchangeMappingWheelValue(sender, 0, 0, ExchangeMappingWheelUpdateType.SetValue);
    }

    private void exchangeMappingWheel_WheelIncrement(AttributeWheelBase sender, float value, double timeStamp)
    {
      // The incoming wheel value is not forwarded: each increment event sends a fixed step of 10
      // with the event's time stamp.
      this.UpdateExchangeMappingWheelValue(sender, 10, timeStamp, ExchangeMappingWheelUpdateType.WheelMove);
    }

    private void exchangeMappingWheel_DecreaseWheel(AttributeWheelBase sender, double timeStamp)
    {
      // Same path as the increment handler, with a fixed step of -10.
      this.UpdateExchangeMappingWheelValue(sender, -10, timeStamp, ExchangeMappingWheelUpdateType.WheelMove);
    }

    private void UpdateExchangeMappingWheelValue(AttributeWheelBase sender, float value, double timeStamp, ExchangeMappingWheelUpdateType updateType)
    {

      // The controller identifies wheels by position, so the sender must be an
      // ExchangeMappingWheel held in exchangeWheels; otherwise the cast throws, or IndexOf returns
      // -1 and the indexer throws.
      int index = this.exchangeWheels.IndexOf((ExchangeMappingWheel)sender);
      // Wheels with an empty label, such as wheel 1 under a specific-range mapping, forward no
      // input.
      if (this.exchangeWheels[index].ExchangeFunctionName != string.Empty)
      {
        this.exchangeController.UpdateExchangeMappingWheelValue(index, value, timeStamp, updateType);
      }
    }

    #endregion

    #region Public Methods
    #region AcwSkinableScreenControl Methods
    public override void OnApplyTemplate()
    {
      try
      {
        base.OnApplyTemplate();

        Grid gridFunctionLayout = this.GetTemplateChild("wheelLayout") as Grid;
        exchangeWheels = new List<ExchangeMappingWheel>();
        // The grid's column count, not WheelCount, sets how many wheels are built: four columns
        // with WheelCount 3 build four wheels and hide the fourth.
        for (int i = 0; i < (gridFunctionLayout.ColumnDefinitions.Count); i++)
        {
          string childName = exchangeMappingWheelReferenceNameBase + (i + 1).ToString();
          ExchangeMappingWheel newWheel = this.GetTemplateChild(childName) as ExchangeMappingWheel;
          // A missing part is replaced by a new wheel that is wired up but not placed in the
          // visual tree.
          if (newWheel == null)
          {
            newWheel = new ExchangeMappingWheel();
          }

          newWheel.IncreaseClick += new AttributeWheelBase.WheelClickHandler(exchangeMappingWheel_IncreaseClick);
          newWheel.DecreaseClick += new AttributeWheelBase.WheelClickHandler(exchangeMappingWheel_DecreaseClick);
          newWheel.AtClick += new AttributeWheelBase.WheelClickHandler(exchangeMappingWheel_AtClick);
          newWheel.WheelIncrement += new AttributeWheelBase.WheelMoveHandler(exchangeMappingWheel_WheelIncrement);
          // Labels come from the mapping last stored by UpdateFunction or UpdateRange.
          if (contextFunction is AcwSpecificRangeFunctionMapping)
          {
            if (i == 0)
            {
              newWheel.ExchangeFunctionName = "Range";
            }
          }
          else if (contextFunction is AcwFunctionMapping)
          {
            if (i == 0)
            {
              newWheel.ExchangeFunctionName = "Min Range";
            }
            else if (i == 1)
            {
              newWheel.ExchangeFunctionName = "Max Range";
            }

          }
          newWheel.Visibility = (i >= WheelCount) ? Visibility.Collapsed : Visibility.Visible;
          gridFunctionLayout.ColumnDefinitions[i].Width = (i >= WheelCount) ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
          exchangeWheels.Add(newWheel);

        }
        // Guards the event data passed below, since UpdateFunction and UpdateRange store whatever
        // mapping they receive, null included.
        if (contextFunction == null)
        {
          contextFunction = new AcwFunctionMappingBase();
        }
        // Calls the range handler directly so the new wheels show values for the current mapping.
        OnRangeChanged(ExchangeController, new EventArgs<AcwFunctionMappingBase>(contextFunction));
      }
      catch (Exception ex)
      {
        // Any failure, including a missing wheelLayout grid, is logged and not rethrown.
        ExceptionManager.LogException(ex, TraceEventType.Error);
      }
    }
    #endregion

    #region AcwSkinableScreenControls Methods
    /// <summary>
    /// override property changed functions
    /// </summary>
    protected override void OnPropertiesChanged()
    {
      // Off the UI thread the call is queued before anything runs, so base.OnPropertiesChanged
      // runs only once, on the UI thread.
      if (Dispatcher.CheckAccess())
      {
        base.OnPropertiesChanged();

        if (Properties != null)
        {
          if (Properties.ContainsKey("ExchangeController"))
          {
            // A value of another type becomes null and detaches the current controller.
            ExchangeController = Properties["ExchangeController"].Value as FixtureExchangeController;
          }

          if (Properties.ContainsKey("MenuMgr"))
          {
            MenuMgr = Properties["MenuMgr"].Value as MenuManager;
          }

          ActionParameter param;
          if (Properties.TryGetValue("Wide", out param))
          {
            // Wide needs a boxed bool and WheelCount a boxed int; WheelCount affects layout only
            // at the next template application.
            Wide = (bool)param.Value;
          }

          if (Properties.TryGetValue("WheelCount", out param))
          {
            WheelCount = (int)param.Value;
          }

        }
      }
      else
      {
        Dispatcher.BeginInvoke(new VoidHandler(this.OnPropertiesChanged));
      }
    }

    #endregion

    public override void Dispose()
    {
      // Handlers are removed with delegates built from the same methods, which match those added
      // in OnApplyTemplate.
      if (exchangeWheels != null)
      {
        foreach (ExchangeMappingWheel wheel in this.exchangeWheels)
        {
          wheel.IncreaseClick -= new AttributeWheelBase.WheelClickHandler(this.exchangeMappingWheel_IncreaseClick);
          wheel.DecreaseClick -= new AttributeWheelBase.WheelClickHandler(this.exchangeMappingWheel_DecreaseClick);
          wheel.AtClick -= new AttributeWheelBase.WheelClickHandler(this.exchangeMappingWheel_AtClick);
          wheel.WheelIncrement -= new AttributeWheelBase.WheelMoveHandler(this.exchangeMappingWheel_WheelIncrement);
        }
        exchangeWheels.Clear();
        // Assigning null unsubscribes from the controller's events; this step runs only inside the
        // list check.
        ExchangeController = null;
      }
      base.Dispose();
    }

    #endregion

    #region INotifyPropertyChanged Implementation

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged for the named property when any handler is attached.
    /// </summary>
    protected void RaisePropertyChanged(string propertyName)
    {
      if (this.PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion
  }

}
