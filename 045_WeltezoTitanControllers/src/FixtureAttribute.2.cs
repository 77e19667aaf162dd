using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;

using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Represents a currently selected function of a fixture control.
	/// </summary>
	public class FixtureAttribute : IFixtureAttribute, IAttribute, IDisposable
	{
		/// <summary>
		/// The parent fixture controller the fixture belongs to.
		/// </summary>
		protected FixtureController fixturesController;
		/// <summary>
		/// The parent programmer controller the fixture controls are in.
		/// </summary>
		protected ProgrammerController programmerController;
		
		/// <summary>
		/// Creates a new fixture control from supplied info control.
		/// </summary>
		/// <param name="info">Info control to create fixture control from.</param>
		/// <returns></returns>
		public static FixtureAttribute CreateFromControlInfo(IControlStateInfo info)
		{
			// The attribute group is derived from the control's wheel index.
			return new FixtureAttribute(AttributeGroup.WheelIndexToGroup(info.ControlInfo.Wheel), info);
		}
		/// <summary>
		/// Lock used for controlInfo.
		/// </summary>
		protected object controlInfoLock = new object();

		/// <summary>
		/// Private variable for <see cref="ControlInfo"/> property.
		/// </summary>
		private IControlStateInfo info;

		/// <summary>
		/// Private event for <see cref="SelectedFunctionChanged"/>.
		/// </summary>
		private event EventHandler<EventArgs<bool>> SelectedFunctionChangedEvent;
		/// <summary>
		/// Raised when the selected function changes.
		/// </summary>
		public event EventHandler<EventArgs<bool>> SelectedFunctionChanged
		{
			add { SelectedFunctionChangedEvent += value; }
			remove { SelectedFunctionChangedEvent -= value; }
		}
		/// <summary>
		/// Invokes the <see cref="SelectedFunctionChanged"/>.
		/// </summary>
		/// <param name="user">
		/// <c>True</c> if event was raised by a user interaction,
		/// <c>False</c> otherwise.
		/// </param>
		private void RaiseSelectedFunctionChange(bool user)
		{
			if (this.SelectedFunctionChangedEvent != null)
			{
				// The flag tells listeners whether a user action caused the change or a server
				// synchronization did.
				this.SelectedFunctionChangedEvent(this, new EventArgs<bool>(user));
			}
		}

		/// <summary>
		/// Private variable for <see cref="Group"/> property.
		/// </summary>
		private AttributeBankNames group;
		
		/// <summary>
		/// Private variable for <see cref="ControlId"/> property.
		/// </summary>
		private int id;
		/// <summary>
		/// Internal tagged varialbe for ControlId.
		/// </summary>
		private string attributeId = String.Empty;
		/// <summary>
		/// Private variable for <see cref="Name"/> property.
		/// </summary>
		private string name = String.Empty;
		/// <summary>
		/// Private variable for <see cref="FixtureId"/> property.
		/// </summary>
		private int fixtureId;
		/// <summary>
		/// Private variable for <see cref="Valid"/> property.
		/// </summary>
		private bool valid;
		/// <summary>
		/// Private variable for <see cref="SelectedFunctionIndex"/> property.
		/// </summary>
		private int selectedFunctionIndex;
		/// <summary>
		/// Private variable for <see cref="SelectedFunctionId"/> property.
		/// </summary>
		private int selectedFunctionId;
		/// <summary>
		/// Private variable for <see cref="Functions"/> property.
		/// </summary>
		private List<FixtureFunction> functions = new List<FixtureFunction>();
		/// <summary>
		/// Private variable for <see cref="AllFunctions"/> property.
		/// </summary>
		private Dictionary<Int32, FixtureFunction> allFunctions = new Dictionary<Int32, FixtureFunction>();
		
		/// <summary>
		/// Private variable for <see cref="ValueChanged"/> event.
		/// </summary>
		private event EventHandler ValueChangedEvent;
		/// <summary>
		/// Private variable for <see cref="FilteredFunctionsChanged"/> event.
		/// </summary>
		private event EventHandler FilteredFunctionsChangedEvent;

        /// <summary>
        /// Private variable for <see cref="Fade"/> property.
        /// </summary>
        private AttributeTime fade = new AttributeTime(AcwTimeUsage.NotInUse);
        /// <summary>
        /// Private variable for <see cref="Delay"/> property.
        /// </summary>
        private AttributeTime delay = new AttributeTime(AcwTimeUsage.NotInUse);
        /// <summary>
        /// Private variable for <see cref="LevelOff"/> property.
        /// </summary>
        private bool levelOff;
        /// <summary>
        /// Private variable for <see cref="LevelOn"/> property.
        /// </summary>
        private bool levelOn;
        /// <summary>
        /// Private variable for <see cref="LevelInContextProgrammer"/> property.
        /// </summary>
        private bool levelInThisProgrammer;
        /// <summary>
        /// Private variable for <see cref="LevelInAnyProgrammer"/> property.
        /// </summary>
        private bool levelInAnyProgrammer;
        /// <summary>
        /// Private variable for <see cref="LevelInABProgrammer"/> property.
        /// </summary>
        private bool levelInABProgrammer;
        /// <summary>
        /// Private variable for <see cref="DelayInProgrammer"/> property.
        /// </summary>
        private bool delayInProgrammer;
        /// <summary>
        /// Private variable for <see cref="FadeInProgrammer"/> property.
        /// </summary>
        private bool fadeInProgrammer;
        /// <summary>
        /// Private variable for <see cref="Frozen"/> property.
        /// </summary>
        private bool frozen;
        /// <summary>
        /// Private variable for <see cref="HasLimit"/> property.
        /// </summary>
        private bool hasLimit;
        /// <summary>
        /// Private variable for <see cref="IsEffectBlocked"/> property.
        /// </summary>
        private bool isEffectBlocked;
        /// <summary>
        /// Private variable for <see cref="IsEffectUnblocked"/> property.
        /// </summary>
        private bool isEffectUnblocked;

        /// <summary>
        /// Private variable for <see cref="ProgrammerChanged"/> event.
        /// </summary>
        private event EventHandler ProgrammerChangedEvent;
        /// <summary>
        /// Private variable for <see cref="FadeChanged"/> event.
        /// </summary>
        private event EventHandler<AttributeTimeEventArgs> FadeChangedEvent;
        /// <summary>
        /// Private variable for <see cref="DelayChanged"/> event.
        /// </summary>
        private event EventHandler<AttributeTimeEventArgs> DelayChangedEvent;

        public FixtureAttribute(AttributeBankNames group, IControlStateInfo info)
		{
			Group = group;
			// ControlInfo is assigned before the id and times, so the subscriptions to the info
			// are in place from construction.
			ControlInfo = info;
			ControlId = info.ControlInfo.Id;
			Name = info.ControlInfo.Name;
            // Listeners cannot be attached yet, so the change events raised here reach no one.
            Fade = info.ControlInfo.Times.Fade;
            Delay = info.ControlInfo.Times.Delay;
		}
		/// <summary>
		/// Get or set the parent fixture controller the fixture belongs to.
		/// </summary>
		public FixtureController FixtureController
		{
			get { return fixturesController; }
			set { fixturesController = value; }
		}
		/// <summary>
		/// Get or set the parent programmer controller the fixture controls are in.
		/// </summary>
		public ProgrammerController ProgrammerController
		{
			get { return programmerController; }
			set { programmerController = value; }
		}
		/// <summary>
		/// Associates this instance with a titan control.
		/// </summary>
		public IControlStateInfo ControlInfo
		{
			get { return info; }
			set
			{
				// Assigning the same instance again is skipped, so the handlers are never
				// subscribed twice.
				if (!ReferenceEquals(info, value))
				{
					// Unsubscribing the old info first stops its updates from driving this
					// attribute after the swap.
					if (info != null)
					{
						info.Updated -= info_Updated;
						FixtureControlStateInfo fixtureInfo = info as FixtureControlStateInfo;
						if (fixtureInfo != null)
						{
							fixtureInfo.ControlFunctionsChanged -= OnControlFunctionsChanged;
						}
					}
					info = value;
					if (info != null)
					{
						// Function-list changes are only available when the info is a
						// FixtureControlStateInfo. Other info types only deliver Updated.
						info.Updated += info_Updated;
						FixtureControlStateInfo fixtureInfo = info as FixtureControlStateInfo;
						if (fixtureInfo != null)
						{
							fixtureInfo.ControlFunctionsChanged += OnControlFunctionsChanged;
						}
					}
				}
			}
		}
		/// <summary>
		/// Called when a title engine update is reported and the group and function
		/// ids associated with the control may have changed.
		/// </summary>
		/// <param name="sender">Sender of event.</param>
		/// <param name="visibleFunctions">An updated list of visible function IDs.</param>
		private void OnControlFunctionsChanged(object sender, List<Int32> visibleFunctions)
		{
			FilterFunctions(visibleFunctions);
			// Filtering can move the selected function to a different position, so it is looked up
			// again by id rather than by the old index.
			SelectFunction(SelectedFunctionId, false);
		}
		/// <summary>
		/// Called when the titan server reports an update to the control's state.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">An EventArgs instance that contains the event data.</param>
		private void info_Updated(object sender, EventArgs e)
		{
			// Each server update re-reads the whole control state and raises only the events whose
			// values differ.
			SynchronizeAttributeState();
		}
		/// <summary>
		/// Gets or sets the control group.
		/// </summary>
		/// <value>The control group.</value>
		public AttributeBankNames Group
		{
			get { return group; }
			set { group = value; }
		}
		/// <summary>
		/// Get or set the titan control ID associated with this control.
		/// </summary>
		public Int32 ControlId
		{
			get { return id; }
			set
			{
				id = value;
				// AttributeId is regenerated from every ControlId assignment, so 42 becomes "42".
				// Setting AttributeId directly lasts only until the next ControlId change.
				AttributeId = id.ToString();
			}
		}
		/// <summary>
		/// Gets or sets the tagged ID for the fixture control.
		/// </summary>
		/// <value>The tagged ID for the fixture control.</value>
		public string AttributeId
		{
			get { return attributeId; }
			set { attributeId = value; }
		}
		/// <summary>
		/// Get or set the control name.
		/// </summary>
		public virtual string Name
		{
			get { return name; }
			set {
				// Runs of whitespace collapse to a single space, so "Pan\t\t Fine" becomes "Pan
				// Fine". A null name is stored as an empty string.
				name = value == null ? String.Empty:
				                       Regex.Replace(value, @"\s+", " ");
			}
		}
		/// <summary>
		/// Get or set the ID of the parent fixture this control belongs to.
		/// </summary>
		public Int32 FixtureId
		{
			get { return fixtureId; }
			set { fixtureId = value; }
		}
		/// <summary>
		/// Whether this control is populated with the latest information from a console
		/// server instance.
		/// </summary>
		protected bool Valid
		{
			get { return valid; }
			set { valid = value; }
		}
		/// <summary>
		/// Get or set the index of the selected function in <see cref="Functions"/>.
		/// </summary>
		public int SelectedFunctionIndex
		{
			get
			{
				return selectedFunctionIndex;
			}
			set
			{
				SetSelectedFunctionIndex(value, true);
			}
		}
		/// <summary>
		/// Set the index of the selected function in <see cref="Functions"/>.
		/// </summary>
		/// <param name="value">
		/// The index of the selected function in <see cref="Functions"/>.
		/// </param>
		/// <param name="user">
		/// <c>True</c> if setting occured due to a user interaction, <c>False</c> otherwise.
		/// </param>
		private void SetSelectedFunctionIndex(int value, bool user)
		{
			// An unchanged or out-of-range index is ignored silently, with no range reset and no
			// event. The field starts at 0, so selecting index 0 on a fresh instance raises
			// nothing.
			if (this.selectedFunctionIndex != value && (value < this.Functions.Count) && (value >= 0))
			{
				// A flag to indicate wether we are going to go up or down
				bool goingUp = false;
				
				if(this.selectedFunctionIndex < value)
				{
					goingUp = true;
				}

				// The index must be stored before the range is touched, because SelectedFunction
				// reads the function at this index. Otherwise the old function's display value
				// would be reset.
				this.selectedFunctionIndex = value;
				
				// If we are going up
				// go to the lower value of the range
				if (goingUp)
				{
					this.SelectedFunction.Range.DisplayValue = this.SelectedFunction.Range.StartValue;
				}
				else 
				{
					this.SelectedFunction.Range.DisplayValue = this.SelectedFunction.Range.EndValue;
				}

				RaiseSelectedFunctionChange(user);
			}
		}
		/// <summary>
		/// Get or set the ID of the selected function.
		/// </summary>
		protected int SelectedFunctionId
		{
			get
			{
				return this.selectedFunctionId;
			}
			set
			{
				if (this.selectedFunctionId != value && (Functions.Count > 0 || FixtureController != null))
				{
					this.selectedFunctionId = value;
					// When no functions are visible yet, the list is loaded from the fixture
					// engine. This needs FixtureController to be set.
					if (Functions.Count == 0)
					{
						List<FixtureControlFunctionInformation> functions =
							FixtureController.TitanFixtures.GetFixtureControlFunctions(
								FixtureId, ControlId, true);
						if (functions != null)
						{
							FilterFunctions(functions.Select(info => info.Id).ToList());
						}
					}
					// This runs only when the id actually changed. If the id is not in Functions,
					// the selected index stays where it was.
					SelectFunction(selectedFunctionId, false);
				}
			}
		}
		/// <summary>
		/// Selects the given function and ignores all others.
		/// </summary>
		/// <param name="functionId">Function to select.</param>
		/// <param name="user">
		/// <c>True</c> if selection occured due to a user interaction, <c>False</c> otherwise.
		/// </param>
		protected void SelectFunction(int functionId, bool user)
		{
			int index = 0; 
			// The first function with a matching id wins. Without a match, the selection does not
			// change.
			foreach (FixtureFunction function in Functions)
			{				
				if (function.Id == functionId)
				{
					SetSelectedFunctionIndex(index, user);
					break;
				}

				++index;
			}
		}
		/// <summary>
		/// Gets the currently selected function, which is the one at the
		/// <see cref="SelectedFunctionIndex"/> position in <see cref="Functions"/>.
		/// <para>
		/// A control is guaranteed to have at least one function, unless its value
		/// has not been synchronized with a controller instance.
		/// <c>null</c> will also be returned if the value has not been synchronized
		/// with a controller instance.
		/// </para>
		/// </summary>
		/// <value>
		/// The currently selected function, or <c>null</c> if value has not been
		/// synchronized with a controller instance.
		/// </value>
		public FixtureFunction SelectedFunction
		{
			get
			{
				if (Functions.Count > 0 && SelectedFunctionIndex < Functions.Count)
				{
					// This relies on the selected index being within the bounds of Functions.
					return Functions[SelectedFunctionIndex];
				}
				return null;
			}
		}
		/// <summary>
		/// Gets the currently active function, which is the one at the
		/// <see cref="SelectedFunctionIndex"/> position in <see cref="Functions"/>.
		/// <para>
		/// A control is guaranteed to have at least one function, unless its value
		/// has not been synchronized with a controller instance.
		/// <c>null</c> will also be returned if the value has not been synchronized
		/// with a controller instance.
		/// </para>
		/// </summary>
		/// <value>
		/// The currently selected function, or <c>null</c>
		/// if value has not been synchronized with a controller instance.
		/// </value>
		AttributeFunction IAttribute.SelectedFunction
		{
			get { return SelectedFunction; }
		}
		/// <summary>
		/// Get a list of this control's functions.
		/// </summary>
		public List<FixtureFunction> Functions
		{
			get { return functions; }
		}
		/// <summary>
		/// Get or set all of this control's functions.
		/// </summary>
		protected Dictionary<Int32, FixtureFunction> AllFunctions
		{
			get { return allFunctions; }
			set { allFunctions = value; }
		}

		/// <summary>
		/// Raised when one of our functions values changes.
		/// </summary>
		public event EventHandler ValueChanged
		{
			add { ValueChangedEvent += value; }
			remove { ValueChangedEvent -= value; }
		}
		/// <summary>
		/// Raise our <see cref="ValueChanged"/> event.
		/// </summary>
		protected virtual void RaiseValueChanged()
		{
			if (this.ValueChangedEvent != null)
			{
				this.ValueChangedEvent(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raised when <see cref="Functions"/> is updated.
		/// </summary>
		public event EventHandler FilteredFunctionsChanged
		{
			add { FilteredFunctionsChangedEvent += value; }
			remove { FilteredFunctionsChangedEvent -= value; }
		}
		/// <summary>
		/// Raise our <see cref="FilteredFunctionsChanged"/> event.
		/// </summary>
		protected virtual void RaiseFilteredFunctionsChanged()
		{
			if (this.FilteredFunctionsChangedEvent != null)
			{
				this.FilteredFunctionsChangedEvent(this, EventArgs.Empty);
			}
		}

		#region IFixtureAttribute Members

        /// <summary>
        /// Get the fade time programmed for this control.
        /// </summary>
        public AttributeTime Fade
        {
            get
            {
                return fade;
            }
            set
            {
                // The comparison is by reference, so a new AttributeTime with the same value still
                // raises FadeChanged.
                if (!ReferenceEquals(fade, value))
                {
                    fade = value;
                    RaiseFadeChanged();
                }
            }
        }
        /// <summary>
        /// Get the delay time programmed for this control.
        /// </summary>
        public AttributeTime Delay
        {
            get
            {
                return delay;
            }
            set
            {
                // The comparison is by reference, so a new AttributeTime with the same value still
                // raises DelayChanged.
                if (!ReferenceEquals(delay, value))
                {
                    delay = value;
                    RaiseDelayChanged();
                }
            }
        }

        /// <summary>
        /// Whether this control is off in the programmer.
        /// </summary>
        public bool LevelOff
        {
            get
            {
                return levelOff;
            }
            set
            {
                if (levelOff != value)
                {
                    levelOff = value;
                    RaiseProgrammerChanged();
                }
            }
        }
        /// <summary>
        /// Whether this control is on in the programmer.
        /// </summary>
        public bool LevelOn
        {
            get
            {
                return levelOn;
            }
            set
            {
                if (levelOn != value)
                {
                    levelOn = value;
                    RaiseProgrammerChanged();
                }
            }
        }
		public bool LevelInContextProgrammer
		{
			get { return levelInThisProgrammer; }
			set
			{
                if (levelInThisProgrammer != value)
                {
                    levelInThisProgrammer = value;
                    RaiseProgrammerChanged();
                }
			}
		}
		public bool LevelInAnyProgrammer
		{
			get { return levelInAnyProgrammer; }
			set
			{
				if (levelInAnyProgrammer != value)
				{
					levelInAnyProgrammer = value;
					RaiseProgrammerChanged();
				}
			}
		}
		public bool LevelInABProgrammer
		{
			get { return levelInABProgrammer; }
			set
			{
				if (levelInABProgrammer != value)
				{
					levelInABProgrammer = value;
					RaiseProgrammerChanged();
				}
			}
		}
        /// <summary>
        /// Whether this control has its delay time programmed
        /// to anything.
        /// </summary>
		public bool DelayInProgrammer
		{
			get { return delayInProgrammer; }
			set
			{
				if (delayInProgrammer != value)
				{
					delayInProgrammer = value;
					RaiseProgrammerChanged();
				}
			}
		}
        /// <summary>
        /// Whether this control has its fade time programmed
        /// to anything.
        /// </summary>
        public bool FadeInProgrammer
		{
			get { return fadeInProgrammer; }
			set
			{
				if (fadeInProgrammer != value)
				{
					fadeInProgrammer = value;
					RaiseProgrammerChanged();
				}
			}
		}
		public bool Frozen
		{
			get { return frozen; }
			set
			{
				if (frozen != value)
				{
					frozen = value;
					RaiseProgrammerChanged();
				}
			}
		}
		public bool HasLimit
		{
			get { return hasLimit; }
			set
			{
				if (hasLimit != value)
				{
					hasLimit = value;
					RaiseProgrammerChanged();
				}
			}
		}
        public event EventHandler ProgrammerChanged
        {
            add { ProgrammerChangedEvent += value; }
            remove { ProgrammerChangedEvent -= value; }
        }
        private void RaiseProgrammerChanged()
        {
            if (this.ProgrammerChangedEvent != null)
            {
                this.ProgrammerChangedEvent(this, EventArgs.Empty);
            }
        }

        #endregion

        /// <summary>
		/// Fills this instance with the configuration information and current settings
		/// from the supplied console server instance.
		/// </summary>
        /// <param name="fixtureController">
        /// The fixture controller the fixtures belong to.
        /// </param>
        /// <param name="programmerController">
        /// The programmer controller the fixture controls are in.
        /// </param>
		public void Fill(FixtureController fixtureController, ProgrammerController programmerController)
		{
			// The function set is built only while not Valid, so repeated calls do not add
			// duplicate ValueChanged subscriptions. Synchronization still runs on every call. The
			// controllers are stored only after the TitanFixtures check passes.
			if (Valid == false)
			{
				if (fixtureController.TitanFixtures == null)
				{
					throw new ApplicationException("The reference to the titan engine can not be null!");
				}

				this.FixtureController = fixtureController;
				this.ProgrammerController = programmerController;

				if (ControlInfo != null)
				{
					foreach (FixtureControlFunctionInformation function in ControlInfo.Functions.Values)
					{
						FixtureFunction newFunction = new FixtureFunction();

						newFunction.Id = ControlId;
						// The control state info has functions that don't belong to the functions list
						newFunction.SetValues(function);

						lock (AllFunctions)
						{
							// Functions are keyed by Id and the first one seen is kept. A later
							// function with the same Id is still given its swatch and a
							// ValueChanged subscription, but it cannot be reached through
							// AllFunctions.
							if (AllFunctions.ContainsKey(newFunction.Id) == false)
							{
								AllFunctions.Add(newFunction.Id, newFunction);
							}
						}

						FillSwatch(fixtureController, newFunction);
						// This subscription happens once per function, because the surrounding
						// block runs only while not Valid.
						newFunction.ValueChanged += newFunction_ValueChanged;
					}
				}

				// Valid is set before the final SynchronizeAttributeState call. That call can
				// reach FilterFunctions through SelectedFunctionId, and FilterFunctions then sees
				// Valid and does not re-enter Fill.
				Valid = true;
			}

            SynchronizeAttributeState();
		}
        /// <summary>
        /// The swatch information only comes for source zeroes. Try to get these
        /// if they are not already populated.
        /// </summary>
        /// <param name="fixtureController">
        /// A reference to the current <see cref="FixtureController"/>.
        /// </param>
        /// 
        /// <param name="control">
        /// The <see cref="FixtureFunction"/> instance to populate.
        /// </param>
        public void FillSwatch(FixtureController fixtureController, FixtureFunction control)
        {
            // A swatch is fetched only when none is populated yet and the id is positive. A
            // SwatchId of zero or less is skipped.
            if (control.SwatchInfo == null && control.SwatchId > 0)
            {
                control.SwatchInfo = fixtureController.Swatches.GetInfo(control.SwatchId);
            }
        }

		private void newFunction_ValueChanged(object sender, EventArgs e)
		{
			RaiseValueChanged();
		}
		protected void FilterFunctions(List<Int32> visibleFunctions)
		{
            // Without both controllers, the current Functions list is left as it is and no
            // FilteredFunctionsChanged is raised.
            if (this.FixtureController == null || this.ProgrammerController == null)
            {
                return;
            }
            
            if (Valid == false)
			{
                Fill(this.FixtureController, this.ProgrammerController);
			}

			// The visible list follows the order of visibleFunctions. Ids missing from
			// AllFunctions are dropped. A null list leaves Functions empty, but the event is still
			// raised.
			Functions.Clear();
			
			if (visibleFunctions != null)
			{
				foreach(int functionId in visibleFunctions)
				{
					FixtureFunction function;
					if (AllFunctions.TryGetValue(functionId, out function))
					{
						Functions.Add(function);
					}
				}
			}

			RaiseFilteredFunctionsChanged();
		}

        #region Control State Management

        /// <summary>
        /// Raised when <see cref="Fade"/> changes.
        /// </summary>
        public event EventHandler<AttributeTimeEventArgs> FadeChanged
        {
            add { FadeChangedEvent += value; }
            remove { FadeChangedEvent -= value; }
        }
        protected virtual void RaiseFadeChanged()
        {
            if (FadeChangedEvent != null)
            {
                // A null Fade is passed to listeners as a null time.
                AttributeTimeEventArgs args = new AttributeTimeEventArgs((Fade != null) ? Fade.Time as AcwTimeSpan? : null);
                FadeChangedEvent(this, args);
            }
        }
        /// <summary>
        /// Raised when <see cref="Delay"/> changes.
        /// </summary>
        public event EventHandler<AttributeTimeEventArgs> DelayChanged
        {
            add { DelayChangedEvent += value; }
            remove { DelayChangedEvent -= value; }
        }
        protected virtual void RaiseDelayChanged()
        {
			if (DelayChangedEvent != null)
			{
                // A null Delay is passed to listeners as a null time.
                AttributeTimeEventArgs args = new AttributeTimeEventArgs((Delay != null) ? Delay.Time as AcwTimeSpan? : null);
                DelayChangedEvent(this, args);
			}
        }

        protected void SynchronizeAttributeState()
        {
            FixtureControlInformation control = null;
            // The control reference is read under the same lock Dispose uses to detach
            // ControlInfo. The rest of the work then uses this snapshot outside the lock.
            lock (controlInfoLock)
            {
                if (ControlInfo != null)
                {
                    control = ControlInfo.ControlInfo;
                }
            }
            if (control != null)
            {
                // The function id is applied before the range, so the range is written to the
                // newly selected function.
                this.SelectedFunctionId = control.ProgrammerLevel.FunctionId;
                if (this.SelectedFunction != null)
                {
                    this.SelectedFunction.Range = control.ProgrammerLevel.RangeValue;
                }
                 
                LevelOn = control.ProgrammerLevel.IsOn();
                LevelOff = control.ProgrammerLevel.IsOff();
                Frozen = control.Frozen;
                // Priority counts only above 100, so a value of exactly 100 gives false.
                PlaybackHasPriority = control.PlaybackPriority > 100;
                // A limit counts as set when either bound is zero or more. Only negative values on
                // both bounds mean no limit.
                HasLimit = (control.UpperLimit >= 0f || control.LowerLimit >= 0f);

                
                // Fade is copied only when its source includes InProgrammer. Otherwise the
                // previous Fade value is kept unchanged.
                FadeInProgrammer = (control.Times.FadeSource & AcwTimeSource.InProgrammer) == AcwTimeSource.InProgrammer;
                if (FadeInProgrammer)
                {
                    Fade = control.Times.Fade;
                }

                // Delay follows the same rule as fade: it is copied only when its source includes
                // InProgrammer.
                DelayInProgrammer = (control.Times.DelaySource & AcwTimeSource.InProgrammer) == AcwTimeSource.InProgrammer;
                if (DelayInProgrammer)
                {
                    Delay = control.Times.Delay;
                }

                // With no programmer controller, the context and A/B flags are cleared rather than
                // left at their last values.
                if (this.ProgrammerController != null)
                {
                    bool thisProgrammer;
                    bool abProgrammers;
                    this.ProgrammerController.GetInProgrammerFlags(control.Levels, control.Group, true, out thisProgrammer, out abProgrammers);

                    this.LevelInContextProgrammer = thisProgrammer;
                    this.LevelInABProgrammer = abProgrammers;
                }
                else
                {
                    this.LevelInContextProgrammer = false;
                    this.LevelInABProgrammer = false;
                }

                // This flag comes from the level itself, so it does not depend on
                // ProgrammerController being set.
                LevelInAnyProgrammer = control.ProgrammerLevel.IsInProgrammer();


                IsEffectBlocked   = control.ProgrammerLevel.IsEffectBlocked();
                IsEffectUnblocked = control.ProgrammerLevel.IsEffectUnblocked();
            }
        }

        /// <summary>
        /// Whether this fixture has an effect that is blocking it.
        /// </summary>
        public bool IsEffectBlocked
        {
            get
            {
                return isEffectBlocked;
            }
            set
            {
                if (value != isEffectBlocked)
                {
                    isEffectBlocked = value;
                    RaiseProgrammerChanged();
                }
            }
        }
        /// <summary>
        /// Whether this fixture has an effect that is unblocking it.
        /// </summary>
        public bool IsEffectUnblocked
        {
            get
            {
                return isEffectUnblocked;
            }
            set
            {
                if (value != isEffectUnblocked)
                {
                    isEffectUnblocked = value;
                    RaiseProgrammerChanged();
                }
            }
        }

        /// <summary>
        /// Whether the range for this control has a negative range.
        /// </summary>
        /// <remarks>
        /// This member always returns false in the fixture attribute case.
        /// </remarks>
        public bool HasNegativeRange
        {
            get
            {
                // Fixture attributes never report a negative range.
                return false;
            }
        }
        
        #endregion
        
		#region IDisposable Members

		public void Dispose()
		{
			// Uses the same lock as SynchronizeAttributeState. Clearing ControlInfo also removes
			// both event subscriptions.
			lock (controlInfoLock)
			{
				ControlInfo = null;
			}
		}
        #endregion

        /// <summary>
        /// Private variable for <see cref="PlaybackHasPriority"/> property.
        /// </summary>
        private bool playbackHasPriority;
        /// <summary>
        /// Gets or sets a value indicating whether the fixture control has a playback with priority in.
        /// </summary>
        /// <value>
        /// <c>True</c> if there is a playback in with priority; <c>False</c> otherwise.
        /// </value>
        public bool PlaybackHasPriority
        {
            get
            {
                return playbackHasPriority;
            }
            set
            {
                if (value != playbackHasPriority)
                {
                    playbackHasPriority = value;
                    RaiseProgrammerChanged();
                }
            }
        }
    }
}
