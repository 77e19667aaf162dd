/*
 * Mirrors one fixture control as an attribute: it listens to an IControlStateInfo and copies the
 * control's programmer level, times and state flags into properties that raise change events. Fill
 * must run with both controllers before the attribute does anything useful; its first call builds
 * AllFunctions from the control's functions and marks the attribute valid. Each Updated event from
 * the info calls SynchronizeAttributeState, which selects the function named by the programmer
 * level, copies its range and sets the flags through SetAttributeProperties. FilterFunctions
 * rebuilds the visible Functions list from AllFunctions, and after each rebuild the selection is
 * found again by function id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers
{
	public class FixtureAttribute : IFixtureAttribute, IAttribute, IDisposable
	{
		protected FixtureController fixturesController;
		protected ProgrammerController programmerController;
		/// <summary>
		/// Guards only the read and the replacement of the info reference, so that
		/// SynchronizeAttributeState and Dispose do not interleave on it.
		/// </summary>
		protected object controlInfoLock = new object();

		public static FixtureAttribute CreateFromControlInfo(IControlStateInfo info)
		{
			// The bank comes from the wheel number, so wheels 2 and 3 both give Position.
			return new FixtureAttribute(AttributeGroup.WheelIndexToGroup(info.ControlInfo.Wheel), info);
		}

		public FixtureAttribute(AttributeBankNames group, IControlStateInfo info)
		{
			this.Group = group;
			// ControlInfo is assigned first, which hooks the info's events. Neither info nor
			// info.ControlInfo may be null, because their members are read right after. No handler
			// can be attached yet, so the Fade and Delay setters raise nothing here.
			this.ControlInfo = info;
			this.ControlId = info.ControlInfo.Id;
			this.Name = info.ControlInfo.Name;
			this.Fade = info.ControlInfo.Times.Fade;
			this.Delay = info.ControlInfo.Times.Delay;
		}

		#region Control Info & Legend Lookup

		public FixtureController FixtureController
		{
			get { return fixturesController; }
			set
			{
				this.fixturesController = value;
			}
		}

		public ProgrammerController ProgrammerController
		{
			get { return programmerController; }
			set
			{
				this.programmerController = value;
			}
		}
		
		#endregion

		#region Control Info Event Forwarding

		public IControlStateInfo ControlInfo
		{
			get { return info; }
			set
			{
				// The reference check keeps the same info from being subscribed twice. The old
				// info's handlers are removed before the new one's are added, and assigning null
				// only detaches.
				if (!ReferenceEquals(info, value))
				{
					if (info != null)
					{
						info.Updated -= info_Updated;
						var fci = info as FixtureControlStateInfo;
						if (fci != null)
						{
							fci.ControlFunctionsChanged -= OnControlFunctionsChanged;
						}
					}
					info = value;
					if (info != null)
					{
						info.Updated += info_Updated;
						var fci = info as FixtureControlStateInfo;
						if (fci != null)
						{
							fci.ControlFunctionsChanged += OnControlFunctionsChanged;
						}
					}
				}
			}
		}

		public Dictionary<int, AcwFixtureControlFunctionLookupValue> FunctionLegendLookup
		{
			get {
				// Null whenever there is no info, so callers must check before using it.
				if (ControlInfo == null || ControlInfo.ControlInfo == null)
					return null;
				return ControlInfo.ControlInfo.FunctionLegendLookup;
			}
		}

		public IEnumerable<FixtureFunction> GetLegendLookupFunctions()
		{
			IEnumerable<FixtureFunction> s = null;
			// With a lookup, only keys also present in AllFunctions are used, sorted by function
			// id. Without one, the filtered Functions list is used. The query is deferred, so it
			// reads the collections when it is enumerated, not when this method returns.
			if (FunctionLegendLookup != null)
			{
				s = FunctionLegendLookup.Keys
					.Where(k => this.AllFunctions.ContainsKey(k))
					.Select(k => this.AllFunctions[k])
					.OrderBy(f => f.Id);
			}
			else
			{
				s = this.Functions.OrderBy(f => f.Id);
			}
			return s;
		}

		private void OnControlFunctionsChanged(object sender, List<int> visibleFunctions)
		{
			// The list is rebuilt first. The stored function id is then looked up again, because
			// the old index may now point at a different function or past the end.
			FilterFunctions(visibleFunctions);
			SelectFunction(SelectedFunctionId, false);
		}

		private void info_Updated(object sender, EventArgs e)
		{
			SynchronizeAttributeState();
		}
		
		#endregion
		
		#region Selected Function Changed

		public event EventHandler<EventArgs<bool>> SelectedFunctionChanged;
		private void RaiseSelectedFunctionChange(bool user)
		{
			if (SelectedFunctionChanged != null)
				SelectedFunctionChanged(this, new EventArgs<bool>(user));
		}

		#endregion

		#region Attribute Properties

		public AttributeBankNames Group { get; set; }

		public int ControlId
		{
			get { return id; }
			set { id = value; }
		}

		string IAttribute.AttributeId
		{
			get { return this.ControlId.ToString(); }
		}

		public virtual string Name
		{
			get { return this.name; }
			set { this.name = value == null ? String.Empty : value.RemoveWhitespace(); }
		}

		public int FixtureId
		{
			get { return fixtureId; }
			set { fixtureId = value; }
		}

		protected bool Valid
		{
			get { return valid; }
			set { valid = value; }
		}

		public int SelectedFunctionIndex
		{
			get { return selectedFunctionIndex; }
			set { SetSelectedFunctionIndex(value, true); }
		}

		private void SetSelectedFunctionIndex(int value, bool user)
		{
			// A value equal to the current index, negative, or at or beyond Functions.Count is
			// ignored and raises no event. Moving up sets the new function's display value to its
			// StartValue, and moving down sets it to its EndValue. For example, going from index 1
			// to 2 shows the start of function 2, and going from 2 to 1 shows the end of function
			// 1.
			if (selectedFunctionIndex != value && value < Functions.Count && value >= 0)
			{
				bool fireEvent = false;
				if (selectedFunctionIndex < value)
				{
					fireEvent = true;
				}
				selectedFunctionIndex = value;
				if (fireEvent)
				{
					this.SelectedFunction.Range.DisplayValue = this.SelectedFunction.Range.StartValue;
				}
				else
				{
					this.SelectedFunction.Range.DisplayValue = this.SelectedFunction.Range.EndValue;
				}
				// The flag tells handlers whether the change came from the public setter (true) or
				// from a sync (false).
				RaiseSelectedFunctionChange(user);
			}
		}

		protected int SelectedFunctionId
		{
			get { return selectedFunctionId; }
			set
			{
				// An update that comes between the attribute's creation and its controllers being set
				// is taken by the sync that follows them (Fill, or the next update).
				if (selectedFunctionId != value && FixtureController != null)
				{
					selectedFunctionId = value;
					// With no filtered functions yet, the full list for this control is fetched
					// first so that the id can be found.
					if (this.Functions.Count == 0)
					{
						var fixInfo = FixtureController.TitanFixtures.GetFixtureControlFunctions(FixtureId, ControlId, true);
						if (fixInfo != null)
						{
							FilterFunctions(fixInfo.Select(info => info.Id).ToList());
						}
					}
					// If the id is not in the filtered list, the index stays where it was.
					SelectFunction(selectedFunctionId, false);
				}
			}
		}

		protected void SelectFunction(int functionId, bool user)
		{
			// The first match wins, and no match changes nothing.
			for (int i = 0; i < Functions.Count; i++)
			{
				if (Functions[i].Id == functionId)
				{
					this.SetSelectedFunctionIndex(i, user);
					return;
				}
			}
		}

		public FixtureFunction SelectedFunction
		{
			// Null when Functions is empty or the index is past its end. That can happen after
			// FilterFunctions shrinks the list, because the index is not reset there.
			get { return this.Functions.ElementAtOrDefault(this.SelectedFunctionIndex); }
		}

		AttributeFunction IAttribute.SelectedFunction
		{
			get { return this.SelectedFunction; }
		}

		public List<FixtureFunction> Functions
		{
			get { return functions; }
		}

		protected Dictionary<int, FixtureFunction> AllFunctions
		{
			get { return allFunctions; }
			set { allFunctions = value; }
		}

		#endregion

		public event EventHandler ValueChanged;
		protected virtual void RaiseValueChanged()
		{
			if (ValueChanged != null)
				ValueChanged(this, EventArgs.Empty);
		}

		public event EventHandler FilteredFunctionsChanged;
		protected virtual void RaiseFilteredFunctionsChanged()
		{
			if (FilteredFunctionsChanged != null)
				FilteredFunctionsChanged(this, EventArgs.Empty);
		}

		#region Attribute Timing Properties

		private AttributeTime fade = new AttributeTime(AcwTimeUsage.All);
		private AttributeTime delay = new AttributeTime(AcwTimeUsage.All);
		
		public AttributeTime Fade
		{
			get
			{
				return this.fade;
			} 
			set
			{
				if(!ReferenceEquals(this.fade,value))
				{
					this.fade = value;
					RaiseFadeChanged();
				}
			}
		}
		
		public AttributeTime Delay
		{
			get
			{
				return this.delay;
			} 
			set
			{
				if(!ReferenceEquals(this.delay,value))
				{
					this.delay = value;
					RaiseDelayChanged();
				}
			}
		}

		#endregion

		#region State Flag Properties (sensors, state, selector)

		public bool LevelOff
		{
			get { return levelOff; }
			set
			{
				if(levelOff != value)
				{
					levelOff = value;
					RaiseProgrammerChanged();
				}
			}
		}

		public bool LevelOn
		{
			get { return levelOn; }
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
		
		public bool LevelInBlindProgrammer
		{
			get { return levelInBlindProgrammer; }
			set
			{
				if (levelInBlindProgrammer != value)
				{
					levelInBlindProgrammer = value;
					RaiseProgrammerChanged();
				}
			}
		}
		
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
				if(frozen != value)
				{
					frozen = value;
					RaiseProgrammerChanged();
				}
			}
		}

		public bool XFade
		{
			get { return xFade; }
			set
			{
				if(xFade != value)
				{
					xFade = value;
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

		public event EventHandler ProgrammerChanged;
		private void RaiseProgrammerChanged()
		{
			if (ProgrammerChanged != null)
				ProgrammerChanged(this, EventArgs.Empty);
		}
		
		#endregion 
		
		#region Value Updates

		public void Fill(FixtureController fixtureController, ProgrammerController programmerController)
		{
			// Only the first call builds functions. Later calls keep the controllers already set
			// and only resynchronise, and the TitanFixtures check applies on the first call only.
			if (!Valid)
			{
				if (fixtureController.TitanFixtures == null)
					throw new ApplicationException("The reference to the titan engine can not be null!");

				this.FixtureController = fixtureController;
				this.ProgrammerController = programmerController;

				if (ControlInfo != null)
				{
					foreach (var fxfi in ControlInfo.Functions.Values)
					{
						FixtureFunction newFunction = new FixtureFunction();
						newFunction.Id = this.ControlId;

						newFunction.SetValues(fxfi);
						lock (this.AllFunctions)
						{
							// A function whose id is already present is not added again, so the
							// first one stored is kept.
							if (!this.AllFunctions.ContainsKey(newFunction.Id))
							{
								this.AllFunctions.Add(newFunction.Id, newFunction);
							}
						}

						// Load the swatch info
						FillSwatch(fixtureController, newFunction, initialiseOnly: true);

						// to make sure we get informed about changes on value level as well
						newFunction.ValueChanged += newFunction_ValueChanged;
					}
				}

				Valid = true;
			}

			// Runs on every call, so Fill also serves as a full refresh.
			SynchronizeAttributeState();
		}

		public void FillSwatch(FixtureController fixtureController, FixtureFunction control, bool initialiseOnly)
		{
			// If we are only initialising, then only initialise swatch info if it has not been set already.
			if (!initialiseOnly || control.SwatchInfo == null)
			{
				// Cases: when initialising with no swatch yet and SwatchId 5, swatch 5 is looked
				// up. When initialising and SwatchInfo is already set, nothing happens. A refresh
				// (initialiseOnly false) with SwatchId above 0 always reloads. A refresh with
				// SwatchId 0 or below falls through and clears SwatchInfo.
				if (control.SwatchId > 0)
				{
					control.SwatchInfo = fixtureController.Swatches.GetInfo(control.SwatchId);
					return;
				}
			}
			
			if(!initialiseOnly)
			{
			    control.SwatchInfo = null;
			}
		}

		void newFunction_ValueChanged(object sender, EventArgs e)
		{
			RaiseValueChanged();
		}
		
		#endregion
		
		#region Function Lists
		protected void FilterFunctions(List<int> visibleFunctions)
		{
			// Sanity check for when we are being set as null on destroy.
			if (this.FixtureController == null || this.ProgrammerController == null)
				return;
			if (!Valid)
			{
				// Builds AllFunctions on first use. Fill then syncs, which can call back into this
				// method through SetAttributeProperties or the SelectedFunctionId setter; whatever
				// that nested call builds is replaced by the Clear below.
				Fill(this.FixtureController, this.ProgrammerController);
			}
			
			// Clear runs before the lock is taken. A null list leaves Functions empty. Ids not
			// found in AllFunctions are skipped, and the rest keep the order of visibleFunctions.
			// The event is raised even when the list comes out the same.
			Functions.Clear();
				
			if(visibleFunctions != null)
			{
				lock (this.Functions)
				{
					foreach (int cf in visibleFunctions)
					{
						FixtureFunction cpf;
						if (AllFunctions.TryGetValue(cf, out cpf))
						{
							this.Functions.Add(cpf);
						}
					}
				}
			}
			
			RaiseFilteredFunctionsChanged();
		}
		
		#endregion
		
		#region Control Info Field propagation events

		public event EventHandler<AttributeTimeEventArgs> FadeChanged;
		protected virtual void RaiseFadeChanged()
		{
			if (FadeChanged != null)
			{
				// Handlers get the new Time, or null when Fade was set to null.
				var args = new AttributeTimeEventArgs(this.Fade != null ? (AcwTimeSpan?)this.Fade.Time : null);
				FadeChanged(this, args);
			}
		}

		public event EventHandler<AttributeTimeEventArgs> DelayChanged;
		protected virtual void RaiseDelayChanged()
		{
			if (DelayChanged != null)
			{
				var args = new AttributeTimeEventArgs(this.Delay != null ? (AcwTimeSpan?)this.Delay.Time : null);
				DelayChanged(this, args);
			}
		}

		protected void SynchronizeAttributeState()
		{
			FixtureControlInformation info = null;
			
			// Only the info read is locked, so a concurrent Dispose leads to either the old info
			// or null. Everything after the read runs unlocked.
			lock (controlInfoLock)
			{
				if (ControlInfo != null)
					info = ControlInfo.ControlInfo;
			}

			if (info != null)
			{
				// The function id is set first, so SelectedFunction already points at the level's
				// function when its range is copied in.
				SelectedFunctionId = info.ProgrammerLevel.FunctionId;
				if (SelectedFunction != null)
				{
					SelectedFunction.Range = info.ProgrammerLevel.RangeValue;
				}
				Frozen = info.Frozen;
				// Strictly greater: a priority of 100 gives false and 101 gives true.
				PlaybackHasPriority = (info.PlaybackPriority > 100);
				// A limit of 0.0 counts, so the result is false only when both limits are
				// negative.
				HasLimit = info.UpperLimit >= 0.0f || info.LowerLimit >= 0.0f;
				XFade = info.ProgrammerLevel.IsXFade();
				SetAttributeProperties(info);
			}
		}
		
		public void SetAttributeProperties(FixtureControlInformation info)
		{
			// Get the flags
			LevelOff = info.ProgrammerLevel.IsOff();
			LevelOn = info.ProgrammerLevel.IsOn();
			// Each time counts as coming from the programmer only when the SourceProgrammer bit is
			// set. Otherwise Fade and Delay keep whatever values they held before.
			FadeInProgrammer = ((info.Times.FadeSource & AcwControlSource.SourceProgrammer) == AcwControlSource.SourceProgrammer);
			DelayInProgrammer = ((info.Times.DelaySource & AcwControlSource.SourceProgrammer) == AcwControlSource.SourceProgrammer);
			if(FadeInProgrammer)
				Fade = info.Times.Fade;
			if(DelayInProgrammer)
				Delay = info.Times.Delay;
			if (ProgrammerController != null)
			{
				bool contextProgLevel;
				bool abProgLevel;
				bool blindProgLevel;
				ProgrammerController.GetInProgrammerFlags(info.Levels, info.Group, false, out contextProgLevel, out abProgLevel);
				// In blind the context programmer is the blind one.
				blindProgLevel = contextProgLevel && ProgrammerController.BlindActive;
				this.LevelInContextProgrammer = contextProgLevel;
				this.LevelInABProgrammer = abProgLevel;
				this.LevelInBlindProgrammer = blindProgLevel;
			}
			else
			{
				// Without a programmer controller the three programmer flags are cleared.
				// LevelInAnyProgrammer still comes from the level itself.
				this.LevelInContextProgrammer = false;
				this.LevelInABProgrammer = false;
				this.LevelInBlindProgrammer = false;
			}
			LevelInAnyProgrammer = info.ProgrammerLevel.IsInProgrammer();
			IsEffectBlocked = info.ProgrammerLevel.IsEffectBlocked();
			IsEffectUnblocked = info.ProgrammerLevel.IsEffectUnblocked();

			// Needs both the lookup and a fixture controller. A function gets the override only
			// when its lookup entry has a legend or a non-zero swatch id; otherwise it returns to
			// default legending. FillSwatch with initialiseOnly false then reloads or clears its
			// swatch.
			if(info.FunctionLegendLookup != null && this.FixtureController != null)
			{
				foreach (var f in AllFunctions.Values)
				{
					AcwFixtureControlFunctionLookupValue v;
					if (info.FunctionLegendLookup.TryGetValue(f.Id, out v) && (!String.IsNullOrEmpty(v.Legend) || v.SwatchId != 0))
					{
						f.OverrideDefaultLegnding(v);
					}
					else
					{
						f.RevertToDefaultLegending();
					}
					FillSwatch(this.FixtureController, f, false);
				}
				// Makes every function in AllFunctions visible, in the dictionary's enumeration
				// order, and selects the stored id again. Every sync that carries a lookup
				// replaces any earlier filtered list this way.
				OnControlFunctionsChanged(null, AllFunctions.Keys.ToList());
			}
		}

		#region IsEffectBlocked
		public bool IsEffectBlocked
		{
			get { return isEffectBlocked; }
			set
			{
				if(value != this.isEffectBlocked)
				{
					isEffectBlocked = value;
					RaiseProgrammerChanged();
				}
			}
		}
		#endregion

		#region IsEffectUnblocked
		public bool IsEffectUnblocked
		{
			get { return isEffectUnblocked; }
			set
			{
				if(value != this.isEffectUnblocked)
				{
					isEffectUnblocked = value;
					RaiseProgrammerChanged();
				}
			}
		}
		#endregion

		public bool HasNegativeRange
		{
			get
			{
				// Constant: this attribute type reports no negative range.
				return false;
			}
		}

		public void Dispose()
		{
			lock (controlInfoLock)
			{
				// Setting ControlInfo to null detaches the Updated and ControlFunctionsChanged
				// handlers. The lock keeps this from interleaving with the read in
				// SynchronizeAttributeState.
				ControlInfo = null;
			}
		}
		#endregion

		private string name = String.Empty;
		private List<FixtureFunction> functions = new List<FixtureFunction>();
		private Dictionary<int, FixtureFunction> allFunctions = new Dictionary<int, FixtureFunction>();
		private int id = 0;
		private int fixtureId = 0;
		private IControlStateInfo info;
		/// <summary>
		/// Set by the first Fill. FilterFunctions checks it so it can fill lazily.
		/// </summary>
		private bool valid = false;
		private int selectedFunctionIndex = 0;
		/// <summary>
		/// Both the index and the id start at 0. A first sync whose level has function id 0
		/// therefore passes no change check in the SelectedFunctionId setter, and it neither
		/// filters nor selects.
		/// </summary>
		private int selectedFunctionId = 0;
		private bool levelOff = false;
		private bool levelOn = false;
		private bool levelInThisProgrammer = false;
		private bool levelInAnyProgrammer = false;
		private bool levelInABProgrammer = false;
		private bool levelInBlindProgrammer = false;
		private bool delayInProgrammer = false;
		private bool fadeInProgrammer = false;
		private bool frozen = false;
		private bool xFade = false;
		private bool hasLimit = false;
		private bool isEffectBlocked = false;
		private bool isEffectUnblocked = false;

		/// <summary>
		/// Set by SynchronizeAttributeState. Like the other flags, it raises ProgrammerChanged only
		/// when the value actually changes.
		/// </summary>
		public bool PlaybackHasPriority
		{
			get { return playbackHasPriority; }
			set
			{
				if (value != this.playbackHasPriority)
				{
					playbackHasPriority = value;
					RaiseProgrammerChanged();
				}
			}
		}

		private bool playbackHasPriority;
	}
}
