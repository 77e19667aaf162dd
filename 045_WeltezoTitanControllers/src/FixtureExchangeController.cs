/*
 * Holds the editing state for the fixture exchange in view and relays the menu actions that edit
 * it. SetContextExchange picks an exchange from a FixtureExchangeCache. The mapping, cache, apply,
 * reset and cancel calls then work on that exchange or go to Fixtures.TitanFixtures. A UI picks a
 * mapping through RangeFunctionSelected, which loads its range into the ContextMinRange and
 * ContextMaxRange menu properties; wheel moves and property changes then write values back to the
 * mapping and, through SetRangeValue, to the exchange. ValidSelection records which range value is
 * being edited, and events tell listeners about selection, mode, range and refresh changes.
 */
using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Menu actions below are exposed through MenuActionAttribute and values through MenuProperty
    /// fields; the constructor registers this instance with Provider so both can be reached.
    /// </summary>
    [MenuProvider("Fixtures.Exchange")]
    public class FixtureExchangeController : Controller, ITitanController, IDisposable
    {
        #region delegates
        /// <summary>
        /// Which range value edits target: Minimum and Maximum are the two ends of an
        /// AcwFunctionMapping, Specific is the single DestRange of an
        /// AcwSpecificRangeFunctionMapping, and None means no editable mapping is selected.
        /// </summary>
        public enum RangeSelectionType
        {
            None,
            Minimum,
            Maximum,
            Specific
        }

        /// <summary>
        /// Result of the last apply, exposed through the ApplyMappingStatus menu property:
        /// ApplyMappings sets Success, SetApplyFailedValues sets Error, and ResetApplyStatus leaves
        /// MultiSource in place.
        /// </summary>
        public enum ApplyStatusType
        {
            Success,
            Error,
            MultiSource
        }

        /// <summary>
        /// Signature of the UpdateExchangeMappingWheelValue menu action; index picks the wheel and
        /// value is the step added to that wheel's current range value.
        /// </summary>
        public delegate void UpdateExchangeWheelHandler(int index, float value, double timeDelta);

        public delegate void FunctionSelectHandler(AcwFunctionMappingBase function);

        /// <summary>
        /// The flag is true after ResetMappings and false after ApplyMappings and CancelMappings.
        /// </summary>
        public event EventHandler<EventArgs<bool>> MappingsRefreshed;

        public event EventHandler SelectionCleared;

        public event EventHandler<EventArgs<AcwFunctionMappingBase>> FunctionChanged;

        public event EventHandler<EventArgs<bool>> EditModeChanged;

        public event EventHandler<EventArgs<bool>> RangeEditModeChanged;

        public event EventHandler<EventArgs<bool>> SortModeChanged;

        /// <summary>
        /// Raised with the selected mapping after SetFunctionRange or a range property change
        /// handler writes a new value, unless blockUpdateEvent suppresses it.
        /// </summary>
        public event EventHandler<EventArgs<AcwFunctionMappingBase>> RangeChanged;

        /// <summary>
        /// ApplyMappings raises this with a null list when the service call throws a
        /// FaultException.
        /// </summary>
        public event EventHandler<EventArgs<List<AcwUserMappingBase>>> ApplyMappingsFailed;

        /// <summary>
        /// Raised by reset, by cancel and by a successful apply, each time before
        /// MappingsRefreshed.
        /// </summary>
        public event EventHandler ApplyResetCancelSucceeded;
        #endregion delegates

        #region variables
        private bool disposed;
        /// <summary>
        /// Exchange in view, null until SetContextExchange assigns one; ResetMappings,
        /// ApplyMappings, CancelMappings and the GetContext and GetMappedControl methods do nothing
        /// or return null while it is null.
        /// </summary>
        private FixtureExchange contextExchange;
        /// <summary>
        /// One-shot guard set by RangeFunctionSelected when no function name is selected, and
        /// cleared when a named one is. The two range change handlers read and clear it, at their
        /// end. A handler that returns early leaves it set.
        /// </summary>
        private bool blockUpdateEvent;
        /// <summary>
        /// Local store of exchanges: SetContextExchange looks up through it, UpdateCache adds to it
        /// and ResetMappings overwrites it. Dispose clears it and sets it to null.
        /// </summary>
        private FixtureExchangeCache ExchangeCache;
        private FixtureController fixtures;
        private ITitanSession session;
        #endregion variables

        /// <summary>
        /// Session is taken from the fixture controller, and the cache gets the same controller,
        /// before RegisterInterfaces makes the instance reachable through Provider.
        /// </summary>
        public FixtureExchangeController(FixtureController fixController)
        {
            //Get a ref to our fixture controller
            Fixtures = fixController;
            Session = fixController.Session;
            ExchangeCache = new FixtureExchangeCache();
            ExchangeCache.SetFixtureController(fixController);

            RegisterInterfaces();
        }

        public override void RegisterInterfaces()
        {
            // Publishes this instance under a property name and as the provider of the menu
            // actions and properties declared with attributes below.
            Provider.RegisterProperty("Fixtures.Exchange.Controller", this);
            Provider.RegisterProvider(this);
        }

        /// <summary>
        /// Empty: the menu property values are set directly wherever they change.
        /// </summary>
        protected override void RefreshProperties()
        {
        }

        public override void Dispose(bool disposing)
        {
            // The finally block marks the instance disposed and runs base.Dispose even if clearing
            // the cache throws; a second call skips the clear because disposed is already true.
            try
            {
                if (disposing && !disposed)
                {
                    ExchangeCache.ClearCache();
                    ExchangeCache = null;
                }
            }
            finally
            {
                disposed = true;
                base.Dispose(disposing);
            }
        }

        public override string XmlNodeName
        {
            get { return "FixtureExchangeController"; }
        }

        public FixtureController Fixtures
        {
            get { return fixtures; }
            protected set { fixtures = value; }
        }

        public ITitanSession Session
        {
            get { return session; }
            set { session = value; }
        }

        #region Menu Actions
        /// <summary>
        /// Any non-null selection, of either mapping kind, gets Maximum; SetMinRangeSelection
        /// checks the mapping type instead.
        /// </summary>
        [MenuActionAttribute("SetMaxRangeSelection", typeof(VoidHandler))]
        public void SetMaxRangeSelection()
        {
            if (selectedFunction == null)
            {
                ValidSelection = RangeSelectionType.None;
                return;
            }

            ValidSelection = RangeSelectionType.Maximum;
        }

        [MenuActionAttribute("SetMinRangeSelection", typeof(VoidHandler))]
        public void SetMinRangeSelection()
        {
            // A general mapping selects its minimum; a specific-range mapping has only one value,
            // which is selected as Specific.
            if (selectedFunction is AcwFunctionMapping)
            {
                ValidSelection = RangeSelectionType.Minimum;
            }
            else if (selectedFunction is AcwSpecificRangeFunctionMapping)
            {
                ValidSelection = RangeSelectionType.Specific;
            }
            else
            {
                ValidSelection = RangeSelectionType.None;
            }
        }

        /// <summary>
        /// Only raises SelectionCleared; selectedFunction and the range properties keep their
        /// values.
        /// </summary>
        [MenuActionAttribute("ClearSelection", typeof(VoidHandler))]
        public void ClearSelection()
        {
            if (SelectionCleared != null)
            {
                SelectionCleared(this, new EventArgs());
            }
        }

        [MenuActionAttribute("UpdateExchangeSortMode", typeof(BooleanHandler))]
        public void UpdateExchangeSortMode(bool attributeSort)
        {
            if (SortModeChanged != null)
            {
                SortModeChanged(this, new EventArgs<bool>(attributeSort));
            }
        }

        [MenuActionAttribute("SetRangeEditing", typeof(BooleanHandler))]
        public void SetRangeEditing(bool editing)
        {
            // Drops the current selection first: RangeFunctionSelected with a null mapping empties
            // SelectedFunctionName, sets ValidSelection to None, arms blockUpdateEvent and raises
            // FunctionChanged with null, all before RangeEditModeChanged.
            RangeFunctionSelected(string.Empty, null);
            if (RangeEditModeChanged != null)
            {
                RangeEditModeChanged(this, new EventArgs<bool>(editing));
            }
        }

        [MenuActionAttribute("SetExchangeEditing", typeof(BooleanHandler))]
        public void SetExchangeEditing(bool editing)
        {
            if (EditModeChanged != null)
            {
                EditModeChanged(this, new EventArgs<bool>(editing));
            }
        }

        [MenuActionAttribute("ResetMappings", "Reset Exchange Mapping")]
        public void ResetMappings()
        {
            // Nothing is reset when no context exchange is set.
            if (contextExchange == null)
            {
                return;
            }
            // Takes a fresh session token for the call, and the result replaces the cache contents
            // through OverwriteCache rather than being added as UpdateCache does.
            var result = Fixtures.TitanFixtures.ResetExchangeMapping(Session.CreateToken(), contextExchange.Exchange.NameInformation);
            ExchangeCache.OverwriteCache(result, true);

            // Listeners get ApplyResetCancelSucceeded before MappingsRefreshed, whose flag is true
            // only on this path.
            if (ApplyResetCancelSucceeded != null)
            {
                ApplyResetCancelSucceeded(this, new EventArgs());
            }

            if (MappingsRefreshed != null)
            {
                MappingsRefreshed(this, new EventArgs<bool>(true));
            }
        }

        [MenuActionAttribute("SetFunctionRange", typeof(VoidHandler))]
        public void SetFunctionRange()
        {
            // Copies the context values back into the selected mapping. For a general mapping,
            // ValidSelection Minimum writes DestRangeMin and any other value writes DestRangeMax;
            // with ContextMaxRange 80 and ValidSelection Maximum, DestRangeMax becomes 80. A
            // specific-range mapping always takes ContextMinRange.
            if (selectedFunction is AcwFunctionMapping)
            {
                AcwFunctionMapping fMapping = selectedFunction as AcwFunctionMapping;

                if (ValidSelection == RangeSelectionType.Minimum)
                {
                    fMapping.DestRangeMin = ContextMinRange;
                }
                else
                {
                    fMapping.DestRangeMax = ContextMaxRange;
                }
            }
            else if (selectedFunction is AcwSpecificRangeFunctionMapping)
            {
                AcwSpecificRangeFunctionMapping fMapping = selectedFunction as AcwSpecificRangeFunctionMapping;

                fMapping.DestRange = ContextMinRange;
            }
            else
            {
                // Without an editable mapping the selection is cleared and no RangeChanged is
                // raised.
                ValidSelection = RangeSelectionType.None;
                return;
            }

            if (RangeChanged != null)
            {
                RangeChanged(this, new EventArgs<AcwFunctionMappingBase>(SelectedFunction));
            }
        }

        [MenuActionAttribute("UpdateExchangeMappingWheelValue", typeof(UpdateExchangeWheelHandler))]
        public void UpdateExchangeMappingWheelValue(int wheelIndex, float value, double timeDelta)
        {
            // The menu action always counts as a wheel move, so the value is added to the current
            // range instead of reloading it.
            UpdateExchangeMappingWheelValue(wheelIndex, value, timeDelta, ExchangeMappingWheelUpdateType.WheelMove);
        }

        [MenuActionAttribute("ApplyMappings", "Apply Exchange Mapping Edits")]
        public void ApplyMappings()
        {
            if (contextExchange != null)
            {
                try
                {
                    // The returned exchange replaces the one in the context. ApplyMappingStatus
                    // becomes Success only when the call returns; after a FaultException it keeps
                    // its previous value and listeners hear of it through ApplyMappingsFailed.
                    contextExchange.Exchange = Fixtures.TitanFixtures.SetFixtureExchangeMapping(Session.CreateToken(), contextExchange.NameInformation, null, true);
                    ApplyMappingStatus = ApplyStatusType.Success;

                    if (ApplyResetCancelSucceeded != null)
                    {
                        ApplyResetCancelSucceeded(this, new EventArgs());
                    }
                }
                catch (System.ServiceModel.FaultException)
                {
                    if (ApplyMappingsFailed != null)
                    {
                        ApplyMappingsFailed(this, new EventArgs<List<AcwUserMappingBase>>(null));
                    }
                }

                // Runs after success and failure alike, so the cache is refilled from
                // Fixtures.TitanFixtures and MappingsRefreshed with false fires on both paths.
                UpdateCache();
                if (MappingsRefreshed != null)
                {
                    MappingsRefreshed(this, new EventArgs<bool>(false));
                }
            }
        }

        [MenuActionAttribute("CancelMappings", typeof(VoidHandler))]
        public void CancelMappings()
        {
            if (contextExchange != null)
            {
                // No session token is passed and the cache is not touched; only the context
                // exchange is replaced with the returned one.
                contextExchange.Exchange = Fixtures.TitanFixtures.CancelPendingExchangeMappingEdits(contextExchange.NameInformation);

                if (ApplyResetCancelSucceeded != null)
                {
                    ApplyResetCancelSucceeded(this, new EventArgs());
                }

                if (MappingsRefreshed != null)
                {
                    MappingsRefreshed(this, new EventArgs<bool>(false));
                }
            }
        }

        //called when a function is selected from the UI
        [MenuActionAttribute("RangeFunctionSelected")]
        public void RangeFunctionSelected(string targetFunctionName, AcwFunctionMappingBase function)
        {
            // The mapping is stored first, so anything reacting to the range property setters
            // below sees the new mapping.
            selectedFunction = function;

            if (function is AcwFunctionMapping)
            {
                float min;
                float max;

                AcwFunctionMapping fMapping = function as AcwFunctionMapping;
                SelectedFunctionName = targetFunctionName;

                // Both ends go into the context properties, so a later SetFunctionRange starts
                // from the mapping's own values; Minimum is the default target.
                min = fMapping.DestRangeMin;
                max = fMapping.DestRangeMax;
                this.ContextMinRange = min;
                this.ContextMaxRange = max;

                //set default to min selection
                ValidSelection = RangeSelectionType.Minimum;
            }
            else if (function is AcwSpecificRangeFunctionMapping)
            {
                AcwSpecificRangeFunctionMapping fMapping = function as AcwSpecificRangeFunctionMapping;
                SelectedFunctionName = targetFunctionName;

                // Only ContextMinRange carries the single value; ContextMaxRange keeps whatever it
                // held.
                this.ContextMinRange = fMapping.DestRange;

                ValidSelection = RangeSelectionType.Specific;
            }
            else
            {
                // A null or other mapping type clears the name, which also arms blockUpdateEvent
                // below.
                SelectedFunctionName = string.Empty;

                ValidSelection = RangeSelectionType.None;
            }
            // This runs after the setters above, so it does not hide their RangeChanged events. It
            // suppresses the event from the next change handler that reaches its end. It also
            // applies when a mapping is selected with an empty name. A named selection clears it.
            blockUpdateEvent = SelectedFunctionName == string.Empty;
            // FunctionChanged carries the stored mapping, which is null when called from
            // SetRangeEditing.
            if (FunctionChanged != null)
            {
                FunctionChanged(this, new EventArgs<AcwFunctionMappingBase>(selectedFunction));
            }
        }
        #endregion Menu Actions

        public void UpdateExchangeMappingWheelValue(int wheelIndex, float value, double timeDelta, ExchangeMappingWheelUpdateType updateType)
        {
            // Any update type other than these two is ignored.
            switch (updateType)
            {
                case ExchangeMappingWheelUpdateType.WheelMove:
                    {
                        IncrementExchangeWheelValue(wheelIndex, value);
                        break;
                    }
                case ExchangeMappingWheelUpdateType.SetValue:
                    {
                        SetExchangeWheelValue(wheelIndex);
                        break;
                    }
            }
        }

        /// <summary>
        /// Reloads one context value from the selected mapping without changing the mapping. Wheel
        /// 0 selects the minimum and loads DestRangeMin; every other index selects the maximum and
        /// loads DestRangeMax.
        /// </summary>
        private void SetExchangeWheelValue(int wheelIndex)
        {
            if (selectedFunction is AcwFunctionMapping)
            {
                AcwFunctionMapping fMapping = selectedFunction as AcwFunctionMapping;

                ValidSelection = wheelIndex == 0 ? RangeSelectionType.Minimum : RangeSelectionType.Maximum;

                if (wheelIndex == 0)
                {
                    this.ContextMinRange = fMapping.DestRangeMin;
                }
                else
                {
                    this.ContextMaxRange = fMapping.DestRangeMax;
                }
            }
            else if (selectedFunction is AcwSpecificRangeFunctionMapping)
            {
                AcwSpecificRangeFunctionMapping fMapping = selectedFunction as AcwSpecificRangeFunctionMapping;

                // A specific-range mapping has only one value, on wheel 0. Any other wheel selects
                // None.
                ValidSelection = wheelIndex == 0 ? RangeSelectionType.Specific : RangeSelectionType.None;

                if (wheelIndex == 0)
                {
                    this.ContextMinRange = fMapping.DestRange;
                }
            }
            else
            {
                // No editable mapping: only the selection is cleared.
                ValidSelection = RangeSelectionType.None;
            }
        }

        /// <summary>
        /// Adds the wheel step to the mapping's stored value, clamps the sum to 0 to 100, and
        /// writes it to both the mapping and the matching context property. DestRangeMin 95 with a
        /// step of 10 gives 105, stored as 100; DestRangeMax 3 with a step of -5 gives -2, stored
        /// as 0.
        /// </summary>
        private void IncrementExchangeWheelValue(int wheelIndex, float value)
        {
            if (selectedFunction is AcwFunctionMapping)
            {
                AcwFunctionMapping fMapping = SelectedFunction as AcwFunctionMapping;

                // Only wheels 0 and 1 are handled; any other index changes nothing, not even
                // ValidSelection.
                switch (wheelIndex)
                {
                    case 0:
                        ValidSelection = RangeSelectionType.Minimum;
                        float targetValue = fMapping.DestRangeMin + value;

                        if (targetValue < 0)
                        {
                            targetValue = 0;
                        }
                        else if (targetValue > 100)
                        {
                            targetValue = 100;
                        }

                        fMapping.DestRangeMin = targetValue;
                        ContextMinRange = targetValue;
                        break;

                    case 1:
                        ValidSelection = RangeSelectionType.Maximum;
                        float targetValue2 = fMapping.DestRangeMax + value;

                        if (targetValue2 < 0)
                        {
                            targetValue2 = 0;
                        }
                        else if (targetValue2 > 100)
                        {
                            targetValue2 = 100;
                        }

                        fMapping.DestRangeMax = targetValue2;
                        ContextMaxRange = targetValue2;
                        break;
                }
            }
            else if (selectedFunction is AcwSpecificRangeFunctionMapping)
            {
                // A specific-range mapping is stepped only when its MappingType is one of the two
                // multi-source kinds, and only on wheel 0; otherwise nothing changes.
                if (selectedFunction.MappingType == AcwExchangeMappingType.MultiSourceMappingType || selectedFunction.MappingType == AcwExchangeMappingType.MultiSourceRange)
                {
                    AcwSpecificRangeFunctionMapping fMapping = SelectedFunction as AcwSpecificRangeFunctionMapping;

                    if (wheelIndex == 0)
                    {
                        ValidSelection = RangeSelectionType.Specific;

                        float targetValue = fMapping.DestRange + value;

                        if (targetValue < 0)
                        {
                            targetValue = 0;
                        }
                        else if (targetValue > 100)
                        {
                            targetValue = 100;
                        }

                        fMapping.DestRange = targetValue;
                        this.ContextMinRange = targetValue;
                    }
                }
            }
        }

        #region menu properties

        /// <summary>
        /// Shared value of the range editor: the minimum of a general mapping or the single
        /// DestRange of a specific-range mapping.
        /// </summary>
        [MenuProperty("ContextMinRange")]
        readonly MenuProperty<float> contextMinRange = new MenuProperty<float>(0);

        public float ContextMinRange
        {
            get { return contextMinRange.Value; }
            set
            {
                contextMinRange.SetValue(value, MenuPropertyAuthorCredentials.Owner);
            }
        }

        /// <summary>
        /// Writes the new minimum into the selected mapping and on to the exchange through
        /// SetRangeValue; a specific-range mapping of a multi-source kind gets the value as both
        /// ends, and other specific-range mappings return without writing.
        /// </summary>
        [MenuPropertyChanged("ContextMinRange")]
        //update the range with our new value
        //range may be a specific range so we only update the min value
        private void OnContextMinRangeChanged(object sender, ActionParameterChangedEventArgs e)
        {
            //check what we are altering
            if (selectedFunction is AcwFunctionMapping)
            {
                ValidSelection = RangeSelectionType.Minimum;
            }
            else if (selectedFunction is AcwSpecificRangeFunctionMapping)
            {
                ValidSelection = RangeSelectionType.Specific;
            }
            else
            {
                ValidSelection = RangeSelectionType.None;
            }

            if (selectedFunction is AcwFunctionMapping)
            {
                AcwFunctionMapping fMapping = selectedFunction as AcwFunctionMapping;
                // The property value goes into the mapping first, and SetRangeValue gets it with
                // the unchanged DestRangeMax; ContextMinRange 20 on a mapping with maximum 80
                // sends 20 and 80.
                fMapping.DestRangeMin = this.ContextMinRange;

                //send to the set value to exchange
                SetRangeValue(fMapping.SourceControl, fMapping.DestControl, fMapping.SourceFunction,
                    fMapping.DestFunction, ContextMinRange, fMapping.DestRangeMax);
            }
            else if (selectedFunction is AcwSpecificRangeFunctionMapping)
            {
                if (selectedFunction.MappingType == AcwExchangeMappingType.MultiSourceMappingType || selectedFunction.MappingType == AcwExchangeMappingType.MultiSourceRange)
                {
                    AcwSpecificRangeFunctionMapping fMapping = selectedFunction as AcwSpecificRangeFunctionMapping;
                    fMapping.DestRange = this.ContextMinRange;

                    //send to the set value to exchange
                    SetRangeValue(fMapping.SourceControl, fMapping.DestControl, fMapping.SourceFunction,
                    fMapping.DestFunction, fMapping.DestRange, fMapping.DestRange);
                }
                else
                {
                    return;
                }
            }
            else
            {
                return;
            }

            // With blockUpdateEvent set, as after a selection with an empty name, only the event
            // is skipped; the mapping and the exchange above were still updated.
            if (RangeChanged != null && !blockUpdateEvent)
            {
                RangeChanged(this, new EventArgs<AcwFunctionMappingBase>(SelectedFunction));
            }
            blockUpdateEvent = false;
        }

        [MenuProperty("ContextMaxRange")]
        readonly MenuProperty<float> contextMaxRange = new MenuProperty<float>(0);

        public float ContextMaxRange
        {
            get { return contextMaxRange.Value; }
            set
            {
                contextMaxRange.SetValue(value, MenuPropertyAuthorCredentials.Owner);
            }
        }

        /// <summary>
        /// Sets Maximum before checking the mapping type, so a specific-range mapping also ends
        /// with Maximum here. Its single DestRange takes the new value for both ends, with no
        /// MappingType check as in the minimum handler.
        /// </summary>
        [MenuPropertyChanged("ContextMaxRange")]
        //update the range with our new value
        private void OnContextMaxRangeChanged(object sender, ActionParameterChangedEventArgs e)
        {
            ValidSelection = RangeSelectionType.Maximum;

            if (selectedFunction is AcwFunctionMapping)
            {
                AcwFunctionMapping fMapping = selectedFunction as AcwFunctionMapping;
                // SetRangeValue gets the stored DestRangeMin with the new maximum.
                fMapping.DestRangeMax = this.ContextMaxRange;

                //send to the set value to exchange
                SetRangeValue(fMapping.SourceControl, fMapping.DestControl, fMapping.SourceFunction,
                    fMapping.DestFunction, fMapping.DestRangeMin, fMapping.DestRangeMax);
            }
            else if (selectedFunction is AcwSpecificRangeFunctionMapping)
            {
                AcwSpecificRangeFunctionMapping fMapping = selectedFunction as AcwSpecificRangeFunctionMapping;

                fMapping.DestRange = this.ContextMaxRange;

                //send to the set value to exchange
                SetRangeValue(fMapping.SourceControl, fMapping.DestControl, fMapping.SourceFunction,
                    fMapping.DestFunction, fMapping.DestRange, fMapping.DestRange);
            }
            else
            {
                return;
            }

            if (RangeChanged != null && !blockUpdateEvent)
            {
                RangeChanged(this, new EventArgs<AcwFunctionMappingBase>(SelectedFunction));
            }
            blockUpdateEvent = false;
        }

        /// <summary>
        /// Name passed to RangeFunctionSelected for the selected mapping; empty when no editable
        /// mapping is selected.
        /// </summary>
        [MenuProperty("SelectedFunctionName", false)]
        readonly MenuProperty<string> selectedFunctionNameProperty = new MenuProperty<string>(string.Empty);

        public string SelectedFunctionName
        {
            get { return selectedFunctionNameProperty.Value; }
            set
            {
                selectedFunctionNameProperty.Value = value;
            }
        }

        /// <summary>
        /// Mapping being edited; assigned only by RangeFunctionSelected and read by the range
        /// actions and handlers.
        /// </summary>
        AcwFunctionMappingBase selectedFunction;

        public AcwFunctionMappingBase SelectedFunction
        {
            get { return selectedFunction; }
        }

        /// <summary>
        /// Which range value the UI treats as active; the selection, wheel and range actions
        /// recompute it from the type of selectedFunction.
        /// </summary>
        [MenuProperty("ValidSelection", false)]
        readonly MenuProperty<RangeSelectionType> validSelection = new MenuProperty<RangeSelectionType>(RangeSelectionType.None);
        RangeSelectionType ValidSelection
        {
            get { return validSelection.Value; }
            set
            {
                validSelection.Value = value;
            }
        }

        [MenuProperty("ApplyMappingStatus", false)]
        readonly MenuProperty<ApplyStatusType> applyMappingStatus = new MenuProperty<ApplyStatusType>(ApplyStatusType.Success);

        ApplyStatusType ApplyMappingStatus
        {
            get { return applyMappingStatus.Value; }
            set
            {
                applyMappingStatus.Value = value;
            }
        }

        /// <summary>
        /// Names of the controls from the last failed apply, both set by SetApplyFailedValues.
        /// </summary>
        [MenuProperty("ErrorSourceControl", false)]
        readonly MenuProperty<string> errorSourceControl = new MenuProperty<string>(string.Empty);
        [MenuProperty("ErrorDestinationControl", false)]
        readonly MenuProperty<string> errorDestinationControl = new MenuProperty<string>(string.Empty);
        #endregion menu properties

        #region Public Methods
        public AcwExchangeNameInformation GetContextNameInformation()
        {
            if (contextExchange != null)
            {
                return contextExchange.NameInformation;
            }

            return null;
        }

        /// <summary>
        /// The previous context is replaced by whatever the cache's GetExchange returns for the two
        /// fixture names.
        /// </summary>
        public void SetContextExchange(string sourceName, string destName)
        {
            contextExchange = ExchangeCache.GetExchange(sourceName, destName);
        }

        ///<summary>Gets the context exchange (being viewed by the controller)</summary>
        public AcwFixtureExchangeInformation GetContextExchange()
        {
            if (contextExchange != null)
            {
                return contextExchange.Exchange;
            }

            return null;
        }

        ///<summary>Sets the context exchange (being viewed by the controller)</summary>
        public void SetContextExchange(AcwExchangeNameInformation newExchange)
        {
            contextExchange = ExchangeCache.GetExchange(newExchange);
        }

        ///<summary>Fetches all the current fixture exchanges</summary>
        public void UpdateCache()
        {
            // Adds the exchanges reported by Fixtures.TitanFixtures to the cache rather than
            // replacing it, as ResetMappings does.
            List<AcwFixtureExchangeInformation> newSet = Fixtures.TitanFixtures.GetFixtureExchangesCompleted();
            ExchangeCache.AddToCache(newSet);
        }

        public void ClearCache()
        {
            ExchangeCache.ClearCache();
        }

        ///<summary>Return all the exchanges we know of for the given fixture name</summary>
        public List<AcwFixtureExchangeInformation> GetExchangesFromDestinationFixture(string destName)
        {
            return ExchangeCache.GetExchangesFromDestinationFixture(destName);
        }

        public List<AcwExchangeMappedControlBase> GetMappedControl(int sourceControlId, int destControlId)
        {
            if (contextExchange != null)
            {
                return contextExchange.GetMappedControl(sourceControlId, destControlId);
            }

            return null;
        }

        public List<AcwExchangeMappedControlBase> GetMappedControl(int controlId, bool source)
        {
            if (contextExchange != null)
            {
                return contextExchange.GetMappedControl(controlId, source);
            }

            return null;
        }

        /// <summary>
        /// True only for the three ids listed; every other id returns false.
        /// </summary>
        public bool IsCMY(int id)
        {
            switch (id)
            {
                case 64:
                case 80:
                case 96:
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Same pattern as IsCMY, with its own three ids.
        /// </summary>
        public bool IsRGB(int id)
        {
            switch (id)
            {
                case 240:
                case 256:
                case 272:
                    return true;
            }
            return false;
        }

        public IEnumerable<FixtureControlFunctionInformation> GetAllControlFunctions(int controlId, bool source, int selectedSourceControl )
        {
            return contextExchange.GetAllControlFunctions(controlId, source, selectedSourceControl);
        }

        /// <summary>
        /// ApplyMappings does not set Error itself; this records the two control names and switches
        /// ApplyMappingStatus to Error.
        /// </summary>
        public void SetApplyFailedValues(string sourceControl, string destinationControl)
        {
            errorSourceControl.Value = sourceControl;
            errorDestinationControl.Value = destinationControl;
            ApplyMappingStatus = ApplyStatusType.Error;
        }

        /// <summary>
        /// Turns Error back into Success but leaves MultiSource in place.
        /// </summary>
        public void ResetApplyStatus()
        {
            if (ApplyMappingStatus != ApplyStatusType.MultiSource)
            {
                ApplyMappingStatus = ApplyStatusType.Success;
            }
        }

        /// <summary>
        /// Range edits reach the exchange here; both range property handlers call it, passing the
        /// same value twice for a specific-range mapping.
        /// </summary>
        public void SetRangeValue(int srcControlId, int destControlId, int srcFunctionId, int destFunctionId, float newRangeMin, float newRangeMax)
        {
            contextExchange.SetRange(srcControlId, destControlId, srcFunctionId, destFunctionId, newRangeMin, newRangeMax);
        }

        public void SetControlMapped(int sourceControl, int destControl, bool AddToRGB, bool RGBMapping)
        {
            contextExchange.CreateControlMapping(sourceControl, destControl);
        }

        public void SetFunctionMapped(int sourceControl, int destControl, int sourceFunc, int destFunc)
        {
            contextExchange.SetFunctionMapped(sourceControl, destControl, sourceFunc, destFunc);
        }

        public void SetFunctionMapped(AcwExchangeMultiControlLevelKey sourceValues, int destControlId, int destFuncId)
        {
            contextExchange.SetFunctionMapped(sourceValues, destControlId, destFuncId);
        }

        public void SetMultiSourceFunctionMapped(int sourceControlId, int sourceFunction, int destControlId, int destFunction, Dictionary<int, int> linkedSources, int bestMatchControl)
        {
            contextExchange.SetMultiSourceFunctionMapped(sourceControlId, sourceFunction, destControlId, destFunction, linkedSources, bestMatchControl);
        }

        public void SetControlsUnmapped(IEnumerable<Tuple<int, int>> sourceDestControls)
        {
            contextExchange.SetControlsUnmapped(sourceDestControls);
        }

        public void SetFunctionUnmapped(int srcControl, int destControl, int srcFunction, int destFunction)
        {
            contextExchange.SetFunctionUnmapped(srcControl, destControl, srcFunction, destFunction);
        }

        public void SetRGBFunctionUnmapped(int srcControl, int destControl, int srcFunction, int destFunction, AcwExchangeMultiControlLevelKey sourceValues)
        {
            contextExchange.SetRGBFunctionUnmapped(srcControl, destControl, srcFunction, destFunction, sourceValues);
        }

        public void SetMultiSourceFunctionUnmapped(int srcControl, int destControl, int srcFunction, int destFunction, Dictionary<int, int> linkedFunctions)
        {
            contextExchange.SetMultiSourceFunctionUnmapped(srcControl, destControl, srcFunction, destFunction, linkedFunctions);
        }
        #endregion Public Methods
    }
}
