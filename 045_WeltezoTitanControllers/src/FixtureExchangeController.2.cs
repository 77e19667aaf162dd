/*
 * Lets a menu edit how the controls and functions of one source fixture map onto a destination
 * fixture, including each mapped function's destination range. A FixtureExchangeCache, seeded from
 * the fixture controller, supplies the context exchange that SetContextExchange picks; the mapping
 * calls forward to that exchange, while apply, cancel and reset go through TitanFixtures and
 * report back through events. RangeFunctionSelected chooses the mapping whose range is edited and
 * copies its values into the menu properties. Menu edits, wheel moves and nudges then write new
 * values back into that mapping. ValidSelection records which range end is active, and
 * blockUpdateEvent lets one menu edit pass without raising RangeChanged.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Property;

using EventArgs = System.EventArgs;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("Fixtures.Exchange")]
    public class FixtureExchangeController : Controller, ITitanController, IDisposable
    {
        #region Fields
        // New Ranges
        [MenuProperty("ContextMinRange",false)]
        readonly MenuProperty<float> contextMinRange = new MenuProperty<float>(0);
        /// <summary>
        /// RangeFunctionSelected fills this only for AcwFunctionMapping selections; a
        /// specific-range mapping keeps its single value in ContextMinRange instead.
        /// </summary>
        [MenuProperty("ContextMaxRange",false)]
        readonly MenuProperty<float> contextMaxRange = new MenuProperty<float>(0);

        /// <summary>
        /// Holds the target function name given to RangeFunctionSelected, or empty when the
        /// selection is cleared or unnamed; that empty value is what arms blockUpdateEvent.
        /// </summary>
        [MenuProperty("SelectedFunctionName",false)]
        readonly MenuProperty<string> selectedFunctionNameProperty = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// Tells which end of the range menu edits, wheel 0 and SetFunctionRange act on: Minimum or
        /// Maximum for a min/max mapping, Specific for a single-value mapping, None when nothing
        /// usable is selected.
        /// </summary>
        [MenuProperty("ValidSelection",false)]
        readonly MenuProperty<RangeSelectionType> validSelection = new MenuProperty<RangeSelectionType>(RangeSelectionType.None);

        /// <summary>
        /// Starts at Success; SetApplyFailedValues moves it to Error, and a successful
        /// ApplyMappings or a call to ResetApplyStatus moves it back to Success.
        /// </summary>
        [MenuProperty("ApplyMappingStatus",false)]
        readonly MenuProperty<ApplyStatusType> applyMappingStatus = new MenuProperty<ApplyStatusType>(ApplyStatusType.Success);

        /// <summary>
        /// Filled together with errorDestinationControl by SetApplyFailedValues; ResetApplyStatus
        /// changes only the status, so these names stay until the next failure overwrites them.
        /// </summary>
        [MenuProperty("ErrorSourceControl",false)]
        readonly MenuProperty<string> errorSourceControl = new MenuProperty<string>(string.Empty);

        [MenuProperty("ErrorDestinationControl",false)]
        readonly MenuProperty<string> errorDestinationControl = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// Set in Dispose's finally block, so the cache is released at most once even if Dispose
        /// runs again.
        /// </summary>
        bool disposed;
        /// <summary>
        /// Null until SetContextExchange finds an exchange in the cache; the getters return null
        /// without one, but the forwarding mapping calls and the nudge methods use it directly and
        /// need it set first.
        /// </summary>
        FixtureExchange contextExchange;
        /// <summary>
        /// One-shot flag: while true, the next menu range edit updates the mapping but skips
        /// RangeChanged, and then clears the flag.
        /// </summary>
        bool blockUpdateEvent;
        /// <summary>
        /// Assigned only by RangeFunctionSelected; every range method checks its runtime type to
        /// pick the min/max path or the single-value path.
        /// </summary>
        AcwFunctionMappingBase selectedFunction;
        #endregion

        #region Properties
        /// <summary>
        /// Minimum (or specific) range of the selected function mapping.
        /// </summary>
        public float ContextMinRange
        {
            get
            {
                return this.contextMinRange.Value;
            }
            set
            {
                // The change is tagged with Owner, which OnContextMinRangeChanged rejects, so code
                // that reloads this value from a mapping does not write it back into the exchange.
                this.contextMinRange.SetValue(value, MenuPropertyAuthorCredentials.Owner);
            }
        }

        [MenuPropertyChanged("ContextMinRange", null)]
        void OnContextMinRangeChanged(object sender, ActionParameterChangedEventArgs e)
        {
            // Only changes whose author is Empty get past this check; values set through the
            // ContextMinRange setter carry Owner and stop here.
            if (e.Author != MenuPropertyAuthorCredentials.Empty)
            {
                return;
            }
            // This first pass only sets the selection state; the second pass below writes the
            // value, so a mapping of either known type ends up with both the state and the value
            // changed.
            if(SelectedFunction is AcwFunctionMapping)
            {
                this.ValidSelection = RangeSelectionType.Minimum;
            }
            else if (SelectedFunction is AcwSpecificRangeFunctionMapping)
            {
                this.ValidSelection = RangeSelectionType.Specific;
            }
            else
            {
                this.ValidSelection = RangeSelectionType.None;
                return;
            }
            if (this.SelectedFunction is AcwFunctionMapping)
            {
                AcwFunctionMapping f = this.SelectedFunction as AcwFunctionMapping;
                f.DestRangeMin = ContextMinRange;
                // The new minimum goes to the mapping object and to the context exchange, paired
                // with the mapping's current maximum so only one end moves.
                this.SetRangeValue(f.SourceControl, f.DestControl, f.SourceFunction, f.DestFunction, ContextMinRange, f.DestRangeMax);
            }
            else if (this.SelectedFunction is AcwSpecificRangeFunctionMapping)
            {
                // Other specific-range mapping types return here without changing the value,
                // raising RangeChanged or clearing blockUpdateEvent, although ValidSelection was
                // already set to Specific.
                if (this.SelectedFunction.MappingType == AcwExchangeMappingType.ManualSpecific || this.SelectedFunction.MappingType == AcwExchangeMappingType.MultiSourceSpecific)
                {
                    AcwSpecificRangeFunctionMapping s = this.SelectedFunction as AcwSpecificRangeFunctionMapping;
                    s.DestRange = ContextMinRange;
                    // A specific range has one value, so it is passed as both the minimum and the
                    // maximum.
                    this.SetRangeValue(s.SourceControl, s.DestControl, s.SourceFunction, s.DestFunction, s.DestRange, s.DestRange);
                }
                else
                {
                    return;
                }
            }
            // When blockUpdateEvent is set, the mapping and exchange are still updated, but this
            // edit raises no event.
            if (this.RangeChanged != null && !this.blockUpdateEvent)
            {
                this.RangeChanged(this, new Handles.EventArgs<AcwFunctionMappingBase>(this.SelectedFunction));
            }
            // Clearing here makes the suppression last for exactly one edit that reaches this
            // point.
            this.blockUpdateEvent = false;
        }

        /// <summary>
        /// Maximum range of the selected function mapping.
        /// </summary>
        public float ContextMaxRange
        {
            get
            {
                return this.contextMaxRange.Value;
            }
            set
            {
                this.contextMaxRange.SetValue(value, MenuPropertyAuthorCredentials.Owner);
            }
        }

        [MenuPropertyChanged("ContextMaxRange", null)]
        void OnContextMaxRangeChanged(object sender, ActionParameterChangedEventArgs e)
        {
            // Same author rule as the minimum handler: only Empty-authored changes are applied.
            if (e.Author != MenuPropertyAuthorCredentials.Empty)
            {
                return;
            }
            // Set before the type check, so the state becomes Maximum even when the selection is a
            // specific-range mapping or nothing is selected.
            this.ValidSelection = RangeSelectionType.Maximum;
            if (this.SelectedFunction is AcwFunctionMapping)
            {
                AcwFunctionMapping f = this.SelectedFunction as AcwFunctionMapping;
                f.DestRangeMax = ContextMaxRange;
                // The mapping's own minimum is reused, so only the upper end of the exchange range
                // changes.
                this.SetRangeValue(f.SourceControl, f.DestControl, f.SourceFunction, f.DestFunction, f.DestRangeMin, f.DestRangeMax);
            }
            else if (this.SelectedFunction is AcwSpecificRangeFunctionMapping)
            {
                // Unlike the minimum handler there is no mapping-type check here, so any
                // specific-range mapping takes the maximum value as its single DestRange.
                AcwSpecificRangeFunctionMapping s = this.SelectedFunction as AcwSpecificRangeFunctionMapping;
                s.DestRange = ContextMaxRange;
                this.SetRangeValue(s.SourceControl, s.DestControl, s.SourceFunction, s.DestFunction, s.DestRange, s.DestRange);
            }
            else
            {
                return;
            }
            // Same one-shot suppression as the minimum handler.
            if (this.RangeChanged != null && !this.blockUpdateEvent)
            {
                this.RangeChanged(this, new Handles.EventArgs<AcwFunctionMappingBase>(this.SelectedFunction));
            }
            this.blockUpdateEvent = false;
        }

        /// <summary>
        /// Sets the Value directly, unlike the range properties, which tag their writes with Owner.
        /// </summary>
        public string SelectedFunctionName
        {
            get
            {
                return this.selectedFunctionNameProperty.Value;
            }
            set
            {
                this.selectedFunctionNameProperty.Value = value;
            }
        }

        /// <summary>
        /// Read-only from outside; change it through RangeFunctionSelected so that the menu
        /// properties and ValidSelection stay in step with it.
        /// </summary>
        public AcwFunctionMappingBase SelectedFunction
        {
            get
            {
                return this.selectedFunction;
            }
        }

        RangeSelectionType ValidSelection
        {
            get
            {
                return this.validSelection.Value;
            }
            set
            {
                this.validSelection.Value = value;
            }
        }

        /// <summary>
        /// Read by ResetApplyStatus, which turns only Success or Error into Success and leaves
        /// MultiSource as it is.
        /// </summary>
        ApplyStatusType ApplyMappingStatus
        {
            get
            {
                return this.applyMappingStatus.Value;
            }
            set
            {
                this.applyMappingStatus.Value = value;
            }
        }

        /// <summary>
        /// Cache of the fixture exchanges
        /// </summary>
        FixtureExchangeCache ExchangeCache;

        /// <summary>
        /// Fixture controller
        /// </summary>
        private FixtureController fixtures;

        /// <summary>
        /// Session
        /// </summary>
        private Session.ITitanSession session;
        #endregion
        public enum RangeSelectionType { None, Minimum, Maximum, Specific }
        public enum ApplyStatusType { Success, Error, MultiSource }

        public delegate void FunctionSelectHandler(AcwFunctionMappingBase function);

        #region Constructor
        /// <summary>
        /// Fixtures and Session are set before the cache is built and given the fixture controller,
        /// and registration runs last, so everything reached through the provider already has its
        /// fields assigned.
        /// </summary>
        public FixtureExchangeController(FixtureController fixController)
            : base()
        {
            this.Fixtures = fixController;
            this.Session = fixController.Session;
            ExchangeCache = new FixtureExchangeCache();
            ExchangeCache.SetFixtureController(fixController);
            this.RegisterInterfaces();
        }
        #endregion

        #region Data Set/Get/Access/etc

        /// <summary>
        /// Returns null when no context exchange is set.
        /// </summary>
        public AcwExchangeNameInformation GetContextNameInformation()
        {
            if (contextExchange != null)
            {
                return contextExchange.NameInformation;
            }
            return null;
        }

        /// <summary>
        /// Looks the exchange up by source and destination fixture names; whatever the cache
        /// returns, including null, becomes the new context.
        /// </summary>
        public void SetContextExchange(string sourceName, string destName)
        {
            contextExchange = ExchangeCache.GetExchange(sourceName, destName);
        }

        /// <summary>
        /// Returns the exchange data of the current context, or null when none is set.
        /// </summary>
        public AcwFixtureExchangeInformation GetContextExchange()
        {
            if (contextExchange != null)
            {
                return contextExchange.Exchange;
            }
            return null;
        }

        /// <summary>
        /// Sets the fixture exchange being viewed/edited
        /// </summary>
        /// <param name="newExchange">new fixture exchange being looked at/edited</param>
        public void SetContextExchange(AcwExchangeNameInformation newExchange)
        {
            contextExchange = ExchangeCache.GetExchange(newExchange);
        }

		/// <summary>
        /// Call to update the cache for all current exchanges
        /// </summary>
        public void UpdateCache()
        {
            // Fetches the completed exchanges from the fixture service and adds them to the cache;
            // ApplyMappings calls this after every attempt.
            List<AcwFixtureExchangeInformation> all = this.Fixtures.TitanFixtures.GetFixtureExchangesCompleted();
            ExchangeCache.AddToCache(all);
        }

        /// <summary>
        /// Clear Cache
        /// </summary>
        public void ClearCache()
        {
            ExchangeCache.ClearCache();
        }

        /// <summary>
        /// Returns all source exchanges that are mapped to a given destination fixture name
        /// </summary>
        /// <param name="destName"></param>
        /// <returns></returns>
        public List<AcwFixtureExchangeInformation> GetExchangesFromDestinationFixture(string destName)
        {
            // Answered from the cache alone, so it only sees exchanges that UpdateCache or
            // OverwriteCache have already stored.
            return ExchangeCache.GetExchangesFromDestinationFixture(destName);
        }

        /// <summary>
        /// Returns the Mapped Control given the context exchange selection
        /// </summary>
        /// <param name="sourceControlId"></param>
        /// <param name="destControlId"></param>
        /// <returns></returns>
        public List<AcwExchangeMappedControlBase> GetMappedControl(int sourceControlId, int destControlId)
        {
            // Both GetMappedControl overloads return null when no context exchange is set, not an
            // empty list.
            if (this.contextExchange != null)
            {
                return this.contextExchange.GetMappedControl(sourceControlId, destControlId);
            }
            return null;
        }


        /// <summary>
        /// Call to obtain a mapped control given a context exchange and source or destination control
        /// </summary>
        /// <param name="controlId">source or destination control</param>
        /// <param name="source">control is a source or destination control -> search reverse</param>
        /// <returns></returns>
        public List<AcwExchangeMappedControlBase> GetMappedControl(int controlId, bool source)
        {
            if (this.contextExchange != null)
            {
                // The flag tells the exchange whether controlId is a source control; false
                // searches the destination side.
                return this.contextExchange.GetMappedControl(controlId, source);
            }
            return null;
        }
        #endregion // Data Set/Get/Access/etc

        #region Send notification events
        /// <summary>
        /// Raised with true after ResetMappings and with false after ApplyMappings and
        /// CancelMappings.
        /// </summary>
        public event EventHandler<Handles.EventArgs<bool>> MappingsRefreshed;

        public event EventHandler SelectionCleared;

        public event EventHandler<Handles.EventArgs<AcwFunctionMappingBase>> FunctionChanged;

        public event EventHandler<Handles.EventArgs<bool>> EditModeChanged;

        public event EventHandler<Handles.EventArgs<bool>> RangeEditModeChanged;

        public event EventHandler<Handles.EventArgs<bool>> SortModeChanged;

        public event EventHandler<Handles.EventArgs<AcwFunctionMappingBase>> RangeChanged;

        /// <summary>
        /// ApplyMappings raises this with a null list when the service throws a FaultException.
        /// </summary>
        public event EventHandler<Handles.EventArgs<List<AcwUserMappingBase>>> ApplyMappingsFailed;

        public event EventHandler ApplyResetCancelSucceeded;

        #endregion // Send notification events

        #region Selected Function Ranges

        [MenuAction("SetMaxRangeSelection", typeof(VoidHandler), null)]
        public void SetMaxRangeSelection()
        {
            // Any non-null selection becomes Maximum, including a specific-range mapping; only an
            // empty selection gives None.
            if (this.SelectedFunction == null)
            {
                this.ValidSelection = RangeSelectionType.None;
                return;
            }
            this.ValidSelection = RangeSelectionType.Maximum;
        }

        [MenuAction("SetMinRangeSelection", typeof(VoidHandler), null)]
        public void SetMinRangeSelection()
        {
            // Chooses the state by mapping type: Minimum for a min/max mapping, Specific for a
            // single-value mapping, None otherwise.
            if (this.SelectedFunction is AcwFunctionMapping)
            {
                this.ValidSelection = RangeSelectionType.Minimum;
            }
            else if (this.SelectedFunction is AcwSpecificRangeFunctionMapping)
            {
                this.ValidSelection = RangeSelectionType.Specific;
            }
            else
            {
                this.ValidSelection = RangeSelectionType.None;
            }
        }

        [MenuAction("ClearSelection", typeof(VoidHandler), null)]
        public void ClearSelection()
        {
            if (SelectionCleared != null)
            {
                SelectionCleared(this, new EventArgs());
            }
        }

        [MenuAction("UpdateExchangeSortMode", typeof(BooleanHandler), null)]
        public void UpdateExchangeSortMode(bool attributeSort)
        {
            if (SortModeChanged != null)
            {
                SortModeChanged(this, new Handles.EventArgs<bool>(attributeSort));
            }
        }

        [MenuAction("SetRangeEditing", typeof(BooleanHandler), null)]
        public void SetRangeEditing(bool editing)
        {
            // Clears the selection first, which sets None, arms blockUpdateEvent and raises
            // FunctionChanged with null, all before listeners learn the new edit mode.
            this.RangeFunctionSelected(string.Empty, null);
            if (this.RangeEditModeChanged != null)
            {
                this.RangeEditModeChanged(this, new Handles.EventArgs<bool>(editing));
            }
        }

        [MenuAction("SetExchangeEditing", typeof(BooleanHandler), null)]
        public void SetExchangeEditing(bool editing)
        {
            if (this.EditModeChanged != null)
            {
                this.EditModeChanged(this, new Handles.EventArgs<bool>(editing));
            }
        }

        [MenuAction("ResetMappings", "Reset Exchange Mapping", false)]
        public void ResetMappings()
        {
            // Nothing is reset when no context exchange is set. The result overwrites the cached
            // entry, and MappingsRefreshed is raised with true, unlike the false raised by apply
            // and cancel.
            if (this.contextExchange == null)
            {
                return;
            }
            // The service returns the reset exchange, which overwrites the cached copy instead of
            // a full UpdateCache.
            AcwFixtureExchangeInformation updatedExchange = this.Fixtures.TitanFixtures.ResetExchangeMapping(this.Session.CreateToken(null), this.contextExchange.Exchange.NameInformation);
            this.ExchangeCache.OverwriteCache(updatedExchange, true);
            if (ApplyResetCancelSucceeded != null)
            {
                ApplyResetCancelSucceeded(this, new EventArgs());
            }
            if (MappingsRefreshed != null)
            {
                MappingsRefreshed(this, new Handles.EventArgs<bool>(true));
            }
        }

        [MenuAction("SetFunctionRange", typeof(VoidHandler), null)]
        public void SetFunctionRange()
        {
            // Copies the menu value into the selected mapping object only; the exchange's SetRange
            // is not called here.
            if (this.SelectedFunction is AcwFunctionMapping)
            {
                AcwFunctionMapping f = this.SelectedFunction as AcwFunctionMapping;
                // Any state other than Minimum, including None or Specific, writes the maximum.
                if (ValidSelection == RangeSelectionType.Minimum)
                {
                    f.DestRangeMin = ContextMinRange;
                }
                else
                {
                    f.DestRangeMax = ContextMaxRange;
                }
            }
            else if (this.SelectedFunction is AcwSpecificRangeFunctionMapping)
            {
                AcwSpecificRangeFunctionMapping f = this.SelectedFunction as AcwSpecificRangeFunctionMapping;
                // A specific-range mapping always takes ContextMinRange, whatever ValidSelection
                // says.
                f.DestRange = ContextMinRange;
            }
            else
            {
                this.ValidSelection = RangeSelectionType.None;
                return;
            }
            // Raised even when blockUpdateEvent is set; that flag is read only by the two change
            // handlers.
            if (this.RangeChanged != null)
            {
                this.RangeChanged(this, new Handles.EventArgs<AcwFunctionMappingBase>(this.SelectedFunction));
            }
        }
        #endregion

        [MenuAction("UpdateExchangeMappingWheelValue", typeof(UpdateExchangeWheelHandler), null)]
        public void UpdateExchangeMappingWheelValue(int wheelIndex, float value, double timeDelta)
        {
            // The menu action form always counts as a wheel move and adds value to the current
            // range end.
            this.UpdateExchangeMappingWheelValue(wheelIndex, value, timeDelta, ExchangeMappingWheelUpdateType.WheelMove);
        }

        [MenuAction("ApplyMappings", "Apply Exchange Mapping Edits", false)]
        public void ApplyMappings()
        {
            if (this.contextExchange != null)
            {
                try
                {
                    // The returned exchange replaces the context's data only on success; if the
                    // call throws, Exchange keeps its previous value.
                    contextExchange.Exchange = Fixtures.TitanFixtures.SetFixtureExchangeMapping(this.Session.CreateToken(null), contextExchange.NameInformation, null, true);
                    ApplyMappingStatus = ApplyStatusType.Success;
                    if (ApplyResetCancelSucceeded != null)
                    {
                        ApplyResetCancelSucceeded(this, new EventArgs());
                    }
                }
                catch (FaultException)
                {
                    if (ApplyMappingsFailed != null)
                    {
                        ApplyMappingsFailed(this, new Handles.EventArgs<List<AcwUserMappingBase>>(null));
                    }
                }
                // Runs after both success and fault, so the cache and listeners are refreshed
                // either way.
                this.UpdateCache();
                if (MappingsRefreshed != null)
                {
                    MappingsRefreshed(this, new Handles.EventArgs<bool>(false));
                }
            }
        }

        [MenuAction("CancelMappings", typeof(VoidHandler), null)]
        public void CancelMappings()
        {
            if (this.contextExchange != null)
            {
                // The service's answer replaces the context's exchange; nothing is refreshed in
                // the cache here.
                contextExchange.Exchange = Fixtures.TitanFixtures.CancelPendingExchangeMappingEdits(contextExchange.NameInformation);
                if (ApplyResetCancelSucceeded != null)
                {
                    ApplyResetCancelSucceeded(this, new EventArgs());
                }
                if (MappingsRefreshed != null)
                {
                    MappingsRefreshed(this, new Handles.EventArgs<bool>(false));
                }
            }
        }

        [MenuAction("RangeFunctionSelected", null)]
        public void RangeFunctionSelected(string targetFunctionName, AcwFunctionMappingBase function)
        {
            // Stored before the type checks, so even an unknown mapping type stays selected while
            // the state becomes None.
            this.selectedFunction = function;

            if (function is AcwFunctionMapping)
            {
                AcwFunctionMapping map = function as AcwFunctionMapping;
                this.SelectedFunctionName = targetFunctionName;
                // These setters tag the values with Owner, so the change handlers ignore them and
                // the mapping is not written back while it is being loaded.
                this.ContextMinRange = map.DestRangeMin;
                this.ContextMaxRange = map.DestRangeMax;
                this.ValidSelection = RangeSelectionType.Minimum;
            }
            else if (function is AcwSpecificRangeFunctionMapping)
            {
                AcwSpecificRangeFunctionMapping map = function as AcwSpecificRangeFunctionMapping;
                this.SelectedFunctionName = targetFunctionName;
                // A specific-range mapping loads its single value into ContextMinRange and leaves
                // ContextMaxRange as it was.
                this.ContextMinRange = map.DestRange;
                this.ValidSelection = RangeSelectionType.Specific;
            }
            else
            {
                this.SelectedFunctionName = string.Empty;
                this.ValidSelection = RangeSelectionType.None;
            }
            // An empty name covers both a cleared selection and a mapping passed with an empty
            // name. Either way the next menu range edit raises no RangeChanged. A named selection
            // clears the flag.
            this.blockUpdateEvent = this.SelectedFunctionName == string.Empty;
            // Listeners get the new selection, which is null when the selection was cleared.
            if (this.FunctionChanged != null)
            {
                this.FunctionChanged(this, new Handles.EventArgs<AcwFunctionMappingBase>(selectedFunction));
            }
        }

        /// <summary>
        /// Matches the menu action overload: wheel index, value and time delta.
        /// </summary>
        public delegate void UpdateExchangeWheelHandler(int index, float value, double timeDelta);

        public void UpdateExchangeMappingWheelValue(int wheelIndex, float value, double timeDelta, ExchangeMappingWheelUpdateType updateType)
        {
            // Each update type goes to its own handler; SetValue ignores value, and nudges move to
            // fixed stops. Unknown types do nothing.
            switch (updateType)
            {
                case ExchangeMappingWheelUpdateType.SetValue:
                    this.SetExchangeWheelValue(wheelIndex);
                    break;
                case ExchangeMappingWheelUpdateType.NudgeDown:
                    NudgeExchangeWheelValueDown(wheelIndex);
                    break;
                case ExchangeMappingWheelUpdateType.NudgeUp:
                    NudgeExchangeWheelValueUp(wheelIndex);
                    break;
                case ExchangeMappingWheelUpdateType.WheelMove:
                    IncrementExchangeWheelValue(wheelIndex, value);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// New range handler
        /// </summary>
        /// <param name="wheelIndex"></param>
        void SetExchangeWheelValue(int wheelIndex)
        {
            // Reloads the menu value for the chosen wheel from the mapping; wheel 0 is the minimum
            // and any other index the maximum. Nothing is written to the mapping.
            if (this.SelectedFunction is AcwFunctionMapping)
            {
                AcwFunctionMapping func = this.SelectedFunction as AcwFunctionMapping;
                this.ValidSelection = (wheelIndex == 0) ? RangeSelectionType.Minimum : RangeSelectionType.Maximum;
                if (wheelIndex == 0)
                {
                    this.ContextMinRange = func.DestRangeMin;
                }
                else
                {
                    this.ContextMaxRange = func.DestRangeMax;
                }
            }
            else if (this.SelectedFunction is AcwSpecificRangeFunctionMapping)
            {
                AcwSpecificRangeFunctionMapping func = this.SelectedFunction as AcwSpecificRangeFunctionMapping;
                // A specific-range mapping has one value, so wheel 0 shows it and any other wheel
                // gives None with ContextMinRange set to 0.
                this.ValidSelection = (wheelIndex == 0) ? RangeSelectionType.Specific : RangeSelectionType.None;
                this.ContextMinRange = (wheelIndex == 0) ? func.DestRange : 0;
            }
            else
            {
                this.ValidSelection = RangeSelectionType.None;
            }
        }

        /// <summary>
        /// New range handler
        /// </summary>
        /// <param name="wheelIndex"></param>
        void NudgeExchangeWheelValueUp(int wheelIndex)
        {
            if (this.SelectedFunction == null)
            {
                return;
            }
            // Locate checker
            ControlDefaultValues locateCheck = this.Fixtures.TitanFixtures.GetExchangeControlLocateValues(this.contextExchange.NameInformation, this.SelectedFunction.DestControl);
            // Looks up the locate values for the destination control and stops when there are none
            // or the selected destination function is not the locate function.
            if (locateCheck == null || this.SelectedFunction.DestFunction != locateCheck.Locate.FunctionId)
            {
                // Only the locate function is nudged.
                return;
            }
            if (this.SelectedFunction is AcwFunctionMapping)
            {
                AcwFunctionMapping func = this.SelectedFunction as AcwFunctionMapping;
                switch (wheelIndex)
                {
                    case 0:
                        this.ValidSelection = RangeSelectionType.Minimum;
                        // A value below the locate value jumps to it; one at or above jumps to
                        // 100. For example, with a locate value of 50, a minimum of 20 becomes 50,
                        // and 60 becomes 100.
                        float nudgeUp = 100.0f;
                        if (func.DestRangeMin < locateCheck.Locate.RangeValue.DisplayValue)
                        {
                            nudgeUp = locateCheck.Locate.RangeValue.DisplayValue;
                        }
                        func.DestRangeMin = nudgeUp;
                        this.ContextMinRange = nudgeUp;
                        break;
                    case 1:
                        this.ValidSelection = RangeSelectionType.Maximum;
                        float nudgeUpMaximum = 100.0f;
                        if (func.DestRangeMax < locateCheck.Locate.RangeValue.DisplayValue)
                        {
                            nudgeUpMaximum = locateCheck.Locate.RangeValue.DisplayValue;
                        }
                        func.DestRangeMax = nudgeUpMaximum;
                        this.ContextMaxRange = nudgeUpMaximum;
                        break;
                    // Wheel indexes other than 0 and 1 leave the mapping unchanged.
                    default: return;
                }
            }
            else if (this.SelectedFunction is AcwSpecificRangeFunctionMapping)
            {
                AcwSpecificRangeFunctionMapping func = this.SelectedFunction as AcwSpecificRangeFunctionMapping;
                // A specific-range mapping has only wheel 0; other indexes are ignored without
                // changing the state.
                if (wheelIndex != 0)
                {
                    return;
                }
                this.ValidSelection = RangeSelectionType.Specific;
                float nudgeUp = 100.0f;
                if (func.DestRange < locateCheck.Locate.RangeValue.DisplayValue)
                {
                    nudgeUp = locateCheck.Locate.RangeValue.DisplayValue;
                }
                func.DestRange = nudgeUp;
                this.ContextMinRange = nudgeUp;
            }
        }

        /// <summary>
        /// New range handler
        /// </summary>
        /// <param name="wheelIndex"></param>
        void NudgeExchangeWheelValueDown(int wheelIndex)
        {
            if (this.SelectedFunction == null)
            {
                return;
            }
            // Locate checker
            ControlDefaultValues locateCheck = this.Fixtures.TitanFixtures.GetExchangeControlLocateValues(this.contextExchange.NameInformation, this.SelectedFunction.DestControl);
            if (locateCheck == null || this.SelectedFunction.DestFunction != locateCheck.Locate.FunctionId)
            {
                // Only the locate function is nudged.
                return;
            }
            if (this.SelectedFunction is AcwFunctionMapping)
            {
                AcwFunctionMapping func = this.SelectedFunction as AcwFunctionMapping;
                switch (wheelIndex)
                {
                    case 0:
                        this.ValidSelection = RangeSelectionType.Minimum;
                        // The mirror of nudging up: a value above the locate value drops to it,
                        // and one at or below drops to 0. With a locate value of 50, a minimum of
                        // 60 becomes 50, and 30 becomes 0.
                        float nudgeDown = 0;
                        if (func.DestRangeMin > locateCheck.Locate.RangeValue.DisplayValue)
                        {
                            nudgeDown = locateCheck.Locate.RangeValue.DisplayValue;
                        }
                        func.DestRangeMin = nudgeDown;
                        this.ContextMinRange = nudgeDown;
                        break;
                    case 1:
                        this.ValidSelection = RangeSelectionType.Maximum;
                        float nudgeDownMaximum = 0;
                        if (func.DestRangeMax > locateCheck.Locate.RangeValue.DisplayValue)
                        {
                            nudgeDownMaximum = locateCheck.Locate.RangeValue.DisplayValue;
                        }
                        // As with the nudges up, the mapping and the menu value change, but the
                        // Owner-tagged setter keeps the change handler from calling the exchange's
                        // SetRange.
                        func.DestRangeMax = nudgeDownMaximum;
                        this.ContextMaxRange = nudgeDownMaximum;
                        break;
                    default: return;
                }
            }
            else if (this.SelectedFunction is AcwSpecificRangeFunctionMapping)
            {
                AcwSpecificRangeFunctionMapping func = this.SelectedFunction as AcwSpecificRangeFunctionMapping;
                if (wheelIndex != 0)
                {
                    return;
                }
                this.ValidSelection = RangeSelectionType.Specific;
                float nudgeDown = 0;
                if (func.DestRange > locateCheck.Locate.RangeValue.DisplayValue)
                {
                    nudgeDown = locateCheck.Locate.RangeValue.DisplayValue;
                }
                func.DestRange = nudgeDown;
                this.ContextMinRange = nudgeDown;
            }
        }

        /// <summary>
        /// New range handler
        /// </summary>
        /// <param name="wheelIndex"></param>
        void IncrementExchangeWheelValue(int wheelIndex, float value)
        {
            if (this.selectedFunction is AcwFunctionMapping)
            {
                AcwFunctionMapping func = this.SelectedFunction as AcwFunctionMapping;
                switch (wheelIndex)
                {
                    case 0:
                        this.ValidSelection = RangeSelectionType.Minimum;
                        // The move is added and the result clamped to 0 to 100; for example, a
                        // minimum of 95 moved by 10 gives 105, which is stored as 100, and 3 moved
                        // by -5 gives 0.
                        float incrementMinimum = func.DestRangeMin + value;
                        if (incrementMinimum < 0)
                        {
                            incrementMinimum = 0;
                        }
                        else if (incrementMinimum > 100)
                        {
                            incrementMinimum = 100;
                        }
                        func.DestRangeMin = incrementMinimum;
                        this.ContextMinRange = incrementMinimum;
                        break;
                    case 1:
                        this.ValidSelection = RangeSelectionType.Maximum;
                        float incrementMaximum = func.DestRangeMax + value;
                        if (incrementMaximum < 0)
                        {
                            incrementMaximum = 0;
                        }
                        else if (incrementMaximum > 100)
                        {
                            incrementMaximum = 100;
                        }
                        func.DestRangeMax = incrementMaximum;
                        this.ContextMaxRange = incrementMaximum;
                        break;
                    default: return;
                }
            }
            else if (this.selectedFunction is AcwSpecificRangeFunctionMapping)
            {
                // Other specific-range mapping types ignore wheel moves and leave ValidSelection
                // unchanged, matching the type check in OnContextMinRangeChanged.
                if (this.selectedFunction.MappingType == AcwExchangeMappingType.ManualSpecific || this.selectedFunction.MappingType == AcwExchangeMappingType.MultiSourceSpecific)
                {
                    AcwSpecificRangeFunctionMapping func = this.SelectedFunction as AcwSpecificRangeFunctionMapping;
                    switch (wheelIndex)
                    {
                        case 0:
                            this.ValidSelection = RangeSelectionType.Specific;
                            float incrementMinimum = func.DestRange + value;
                            if (incrementMinimum < 0)
                            {
                                incrementMinimum = 0;
                            }
                            else if (incrementMinimum > 100)
                            {
                                incrementMinimum = 100;
                            }
                            func.DestRange = incrementMinimum;
                            this.ContextMinRange = incrementMinimum;
                            break;
                        default: return;
                    }
                }
            }
        }

        /// <summary>
        /// Update the mapped source function range values
        /// </summary>
        /// <param name="srcControlId"></param>
        /// <param name="destControlId"></param>
        /// <param name="srcFunctionId"></param>
        /// <param name="destFunctionId"></param>
        /// <param name="newRangeMin"></param>
        /// <param name="newRangeMax"></param>
        public void SetRangeValue(int srcControlId, int destControlId, int srcFunctionId, int destFunctionId, float newRangeMin, float newRangeMax)
        {
            // Needs a context exchange; the change handlers pass the same value as minimum and
            // maximum for specific-range mappings.
            this.contextExchange.SetRange(srcControlId, destControlId, srcFunctionId, destFunctionId, newRangeMin, newRangeMax);
        }

        public void SetControlMapped(int sourceControl, int destControl, bool AddToRGB, bool RGBMapping)
        {
            // This and the mapping wrappers below pass straight through to the context exchange,
            // so each needs SetContextExchange to have found one first.
            this.contextExchange.CreateControlMapping(sourceControl, destControl);
        }

        public void SetFunctionMapped(int sourceControl, int destControl, int sourceFunc, int destFunc)
        {
            this.contextExchange.SetFunctionMapped(sourceControl, destControl, sourceFunc, destFunc);
        }

        /// <summary>
        /// Set RGB color
        /// </summary>
        /// <param name="sourceValues"></param>
        /// <param name="destControlId"></param>
        /// <param name="destFuncId"></param>
        public void SetFunctionMapped(AcwExchangeMultiControlLevelKey sourceValues, int destControlId, int destFuncId)
        {
            this.contextExchange.SetFunctionMapped(sourceValues, destControlId, destFuncId);
        }

        public void SetMultiSourceFunctionMapped(int sourceControlId, int sourceFunction, int destControlId, int destFunction, Dictionary<int, int> linkedSources, int bestMatchControl)
        {
            this.contextExchange.SetMultiSourceFunctionMapped(sourceControlId, sourceFunction, destControlId, destFunction, linkedSources, bestMatchControl);
        }

        public void SetControlsUnmapped(IEnumerable<Tuple<int, int>> sourceDestControls)
        {
            this.contextExchange.SetControlsUnmapped(sourceDestControls);
        }

        public void SetFunctionUnmapped(int srcControl, int destControl, int srcFunction, int destFunction)
        {
            this.contextExchange.SetFunctionUnmapped(srcControl, destControl, srcFunction, destFunction);
        }

        /// <summary>
        /// Remove RGB color
        /// </summary>
        /// <param name="srcControl"></param>
        /// <param name="destControl"></param>
        /// <param name="srcFunction"></param>
        /// <param name="destFunction"></param>
        /// <param name="sourceValues"></param>
        public void SetRGBFunctionUnmapped(int srcControl, int destControl, int srcFunction, int destFunction, AcwExchangeMultiControlLevelKey sourceValues)
        {
            this.contextExchange.SetRGBFunctionUnmapped(srcControl, destControl, srcFunction, destFunction, sourceValues);
        }

        public void SetMultiSourceFunctionUnmapped(int srcControl, int destControl, int srcFunction, int destFunction, Dictionary<int, int> linkedFunctions)
        {
            this.contextExchange.SetMultiSourceFunctionUnmapped(srcControl, destControl, srcFunction, destFunction, linkedFunctions);
        }

        /// <summary>
        /// True only for the three listed ids; every other value, including negatives, gives false.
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
        /// True only for the three listed ids and false for all others; no state is read.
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

        public IEnumerable<FixtureControlFunctionInformation> GetAllControlFunctions(int controlId, bool source, int selectedSourceControl)
        {
            // Forwards to the context exchange; selectedSourceControl is passed through unchanged.
            return this.contextExchange.GetAllControlFunctions(controlId, source, selectedSourceControl);
        }

        public void SetApplyFailedValues(string sourceControl, string destinationControl)
        {
            this.errorSourceControl.Value = sourceControl;
            this.errorDestinationControl.Value = destinationControl;
            // Stores the two control names and then sets Error, so a listener on the status finds
            // the names already filled.
            this.ApplyMappingStatus = ApplyStatusType.Error;
        }

        public void ResetApplyStatus()
        {
            // MultiSource is kept; Success and Error both become Success.
            if (this.ApplyMappingStatus != ApplyStatusType.MultiSource)
            {
                this.ApplyMappingStatus = ApplyStatusType.Success;
            }
        }
 
        #region MenuProvider Base Implementation
        public override void RegisterInterfaces()
        {
            // Registers this controller under a fixed property name and then as a provider.
            this.Provider.RegisterProperty("Fixtures.Exchange.Controller", this);
            this.Provider.RegisterProvider(this);
        }

        protected override void RefreshProperties()
        {

        }

        public override void Dispose(bool disposing)
        {
            try
            {
                // The cache is cleared and dropped only on an explicit dispose and only the first
                // time; disposed is set in finally, so later calls skip this block.
                if (disposing && !disposed)
                {
                    // Free any other managed objects here.
                    this.ExchangeCache.ClearCache();
                    this.ExchangeCache = null;

                }
            }
            finally
            {
                this.disposed = true;
                // The base Dispose always runs, even when clearing the cache throws.
                base.Dispose(disposing);
            }
        }

        public override string XmlNodeName
        {
            get
            {
                return "FixtureExchangeController";
            }
        }
        #endregion
        public FixtureController Fixtures
        {
            get
            {
                return this.fixtures;
            }
            // Only the constructor and subclasses set this; every exchange call that reaches
            // TitanFixtures goes through it.
            protected set
            {
                this.fixtures = value;
            }
        }
        /// <summary>
        /// Supplies the tokens for the apply and reset calls; the public setter can replace the
        /// session that the constructor took from the fixture controller.
        /// </summary>
        public Weltezo.Titan.Controllers.Session.ITitanSession Session
        {
            get
            {
                return this.session;
            }
            set
            {
                this.session = value;
            }
        }
    }
}
