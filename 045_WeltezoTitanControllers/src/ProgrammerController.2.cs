using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using System.ServiceModel;
using Weltezo.Acw.Titan;
using Weltezo.Acw;
using Weltezo.General.Utilities;
using System.Diagnostics;
using Weltezo.General.ExceptionHandling;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Playbacks;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Programmer;
using Weltezo.Titan.Controllers.Custom;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// ProgrammerController provides the high level menu control for all programmer actions and manages the client programmer
    /// To know the exact status of any aspect of the programmer this controller must be your main point of call.
    /// For Programmer Views that need derived data and intelligent property setting you should look at the ProgrammerView menu
    /// which sits on top of the Model Only menus provided from this controller see comments in the class file.
    /// </summary>
    [MenuProvider("Programmer")]
	public partial class ProgrammerController : PlaybackInfoController, IProgrammerProvider
	{
        /// <summary>
        /// The Xml Room node name
        /// </summary>
        public const string NodeName = "programmerController";

        /// <summary>
        /// The output stream used when processing fader and programmer playbacks
        /// </summary>
        private AcwOutputStream abOutputStream;

        /// <summary>
        /// Whether this controller has been disposed
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The cue handle of the current programmer
        /// </summary>
        private PlaybackCueHandle currentProgrammerCueHandle;

        /// <summary>
        /// The cue handle of the live programmer
        /// </summary>
        private PlaybackCueHandle liveProgrammerCueHandle;

        /// <summary>
        /// The client used to talk to the programmers on the server
        /// </summary>
        private TitanClientAdaptor<IProgrammer, INullInterface> titanProgrammersClient;

        /// <summary>
        /// Gets the history provider.
        /// </summary>
        /// <value>The history.</value>
        protected HistoryController History { get; set; }

        /// <summary>
        /// Reverse lookup of programmer Id's to output streams
        /// </summary>
        private Dictionary<AcwProgrammerIdPair, AcwOutputStream> programmerStreams = new Dictionary<AcwProgrammerIdPair, AcwOutputStream>();
        /// <summary>
        /// This is the current selected programmer, it exposed as a property so that we can do actions when data bindings 
        /// are updated and to expose the current selected programmer through the class provider mechanism.
        /// </summary>
        [MenuProperty("CurrentProgrammerIds", true)]
        private readonly MenuProperty<AcwProgrammerIdPair> currentProgrammerIds = new MenuProperty<AcwProgrammerIdPair>(AcwProgrammerIdPair.Empty);
        /// <summary>
        /// The output stream shown by the visualiser
        /// </summary>
        private AcwOutputStream currentVisualiserStream = AcwOutputStream.Blind;

        /// <summary>
        /// The normal programmer ids
        /// </summary>
        private AcwProgrammerIdPair normalProgrammerIds = AcwProgrammerIdPair.Empty;
        /// <summary>
        /// The blind programmer ids
        /// </summary>
        private AcwProgrammerIdPair blindProgrammerIds = AcwProgrammerIdPair.Empty;
        /// <summary>
        /// The preset programmer ids
        /// </summary>
        private AcwProgrammerIdPair presetsProgrammerIds = AcwProgrammerIdPair.Empty;
        /// <summary>
        /// The key frame programmer ids
        /// </summary>
        private AcwProgrammerIdPair keyFrameProgrammerIds = AcwProgrammerIdPair.Empty;
        /// <summary>
        /// The AB programmer ids
        /// </summary>
        private AcwProgrammerIdPair abProgrammerIds = AcwProgrammerIdPair.Empty;

        /// <summary>
        /// The inABMode is not currently exposed through the menu system but we cache the value
        /// caching the value as Titan might not be enabled so we cannot always ask the server
        /// </summary>
        [MenuProperty("InABMode", false)]
        private readonly MenuProperty<bool> inABMode = new MenuProperty<bool>(false);
        /// <summary>
        /// The record mask of the current programmer
        /// </summary>
        [MenuProperty("ProgrammerMask", false)]
        private readonly MenuProperty<AcwRecordMask> programmerMask = new MenuProperty<AcwRecordMask>(AcwRecordMask.None);
        /// <summary>
        /// Gets the constructed mask for the current attributes in the AB programmer
        /// </summary>
        /// <value>The programmer mask.</value>
        [MenuProperty("ABProgrammerMask", false)]
        private readonly MenuProperty<AcwRecordMask> abProgrammerMask = new MenuProperty<AcwRecordMask>(AcwRecordMask.None);

        /// <summary>
        /// The retore point id
        /// </summary>
        private int retorePointId = -1;

        /// <summary>
        /// Cached if the programmer is in blind mode
        /// </summary>
        [MenuProperty("BlindActive", false)]
        private readonly MenuProperty<bool> blindActive = new MenuProperty<bool>(false);
        /// <summary>
        /// Provides the speed of the current programmer
        /// </summary>
        [MenuProperty("RateSettings.Speed", false)]
        private readonly MenuProperty<float> currentProgrammerSpeedProperty = new MenuProperty<float>(60);

        /// <summary>
        /// The current programmer effect multiplier
        /// </summary>
        [MenuProperty("RateSettings.EffectMultiplier", false)]
        private readonly MenuProperty<double> currentProgrammerEffectMultiplierProperty = new MenuProperty<double>(1.0);

        /// <summary>
        /// The current programmer speed multiplier
        /// </summary>
        [MenuProperty("RateSettings.SpeedMultiplier", false)]
        private readonly MenuProperty<double> currentProgrammerSpeedMultiplierProperty = new MenuProperty<double>(1.0);
        
        /// <summary>
        /// The current programmer speed source
        /// </summary>
        [MenuProperty("RateSettings.SpeedSource", false)]
        private readonly MenuProperty<AcwSpeedSource> currentProgrammerSpeedSourceProperty = new MenuProperty<AcwSpeedSource>(AcwSpeedSource.Unassigned);

        /// <summary>
        /// Is the speed setting stored in the programmer
        /// </summary>
        [MenuProperty("RateSettings.SpeedInProgrammer", false)]
        private readonly MenuProperty<bool> speedInProgrammerProperty = new MenuProperty<bool>(false);

        /// <summary>
        /// Is the effect multiplier setting stored in the programmer
        /// </summary>
        [MenuProperty("RateSettings.EffectMultiplierInProgrammer", false)]
        private readonly MenuProperty<bool> effectMultiplierInProgrammerProperty = new MenuProperty<bool>(false);

        /// <summary>
        /// Is the speed multiplier setting stored in the programmer
        /// </summary>
        [MenuProperty("RateSettings.SpeedMultiplierInProgrammer", false)]
        private readonly MenuProperty<bool> speedMultiplierInProgrammerProperty = new MenuProperty<bool>(false);

        /// <summary>
        /// Is the speed source setting stored in the programmer
        /// </summary>
        [MenuProperty("RateSettings.SpeedSourceInProgrammer", false)]
        private readonly MenuProperty<bool> speedSourceInProgrammerProperty = new MenuProperty<bool>(false);

        /// <summary>
        /// The tap dictionary holding live tap buffers for BPM calculations
        /// </summary>
        private TapBufferDictionary<int> tapBuffer = new TapBufferDictionary<int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgrammerController"/> class.
        /// </summary>
        /// <param name="playbackController">The playback controller.</param>
        /// <param name="cueController">The cue controller.</param>
        /// <param name="history">The history controller.</param>
        public ProgrammerController(PlaybackController playbackController, PlaybackCueController cueController, HistoryController history)
            : base(playbackController, cueController)
        {
            // The history handlers are attached here and nowhere else, so the parameterless
            // constructor leaves undo and redo unhandled.
            History = history;
            History.UndoFired += History_UndoFired;
            History.RedoFired += History_RedoFired;
            RegisterInterfaces();
            RefreshProperties();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgrammerController"/> class.
        /// </summary>
        public ProgrammerController()
        {
        }

        /// <summary>
        /// Sets the panel programmers and maps each of them to its output stream
        /// </summary>
        private ContextProgrammerCollection ContextProgrammerCollection
        {
            set
            {
                // Presets arrive as a playback and are wrapped in an id pair. The other
                // programmers already arrive as pairs.
                NormalProgrammerIds = value.LiveProgrammer;
                BlindProgrammerIds = value.BlindProgrammer;
                PresetsProgrammerIds = new AcwProgrammerIdPair(value.Presets);
                KeyFrameProgrammerIds = value.KeyFrameProgrammer;
                ABProgrammerIds = value.ABProgrammer;

                // Live, blind and presets all map to the Blind stream, key frame to KeyFrame, and
                // AB to AB. Because the dictionary is keyed by id pair, two programmers with
                // equal ids share the last entry written.
                programmerStreams[NormalProgrammerIds] = AcwOutputStream.Blind;
                programmerStreams[BlindProgrammerIds] = AcwOutputStream.Blind;
                programmerStreams[PresetsProgrammerIds] = AcwOutputStream.Blind;
                programmerStreams[KeyFrameProgrammerIds] = AcwOutputStream.KeyFrame;
                programmerStreams[ABProgrammerIds] = AcwOutputStream.AB;

                // Assigned last, because the change handler reads the stream map filled above.
                CurrentProgrammerIds = NormalProgrammerIds;
            }
        }

        /// <summary>
        /// Gets or sets the ids of the programmer currently selected.
        /// </summary>
        public AcwProgrammerIdPair CurrentProgrammerIds
        {
            get { return currentProgrammerIds.Value; }
            set { currentProgrammerIds.Value = value; }
        }

        /// <summary>
        /// Handles a change of the current programmer, updating the visualiser stream, the cue handle and the rate settings
        /// </summary>
        [MenuPropertyChanged("CurrentProgrammerIds", null)]
        private void CurrentProgrammerIds_ValueChanged(object sender, EventArgs e)
        {
            AcwOutputStream stream;
            // A programmer missing from the map, or one mapped to KeyFrame, leaves the visualiser
            // on its previous stream.
            if (programmerStreams.TryGetValue(CurrentProgrammerIds, out stream) && stream != AcwOutputStream.KeyFrame)
            {
                VisualiserStream = stream;
            }

            // Cleared first, so an empty selection leaves no handle and unhooks the old cue info.
            CurrentProgrammerCueHandle = null;
            if (CurrentProgrammerIds != AcwProgrammerIdPair.Empty)
            {
                CurrentProgrammerCueHandle = cueController.GetHandle(CurrentProgrammerIds.PlaybackId, CurrentProgrammerIds.CueId);
            }

            // Passing null makes FillRateSettings look up the new programmer's stored info item.
            FillRateSettings(null);
        }

        /// <summary>
        /// Gets or sets the output stream to which the engine is directing programmer 
        /// changes at this moment in time.
        /// </summary>
        public AcwOutputStream VisualiserStream
        {
            get { return currentVisualiserStream; }
            private set
            {
                // The event is raised only on a real change of stream.
                if (currentVisualiserStream != value)
                {
                    currentVisualiserStream = value;
                    RaiseVisualiserStreamChanged();
                }
            }
        }
        /// <summary>
        /// Occurs when the visualiser output stream has changed.
        /// </summary>
        public event EventHandler VisualiserStreamChangedChanged;
        /// <summary>
        /// Raises the visualiser stream changed event.
        /// </summary>
        private void RaiseVisualiserStreamChanged()
        {
            var e = VisualiserStreamChangedChanged;
            if (e != null)
            {
                e(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the programmer ids of the current normal programmer.
        /// </summary>
        public AcwProgrammerIdPair NormalProgrammerIds
        {
            get { return normalProgrammerIds; }
            set { normalProgrammerIds = value; }
        }
        /// <summary>
        /// Gets or sets the programmer ids of the current blind programmer.
        /// </summary>
        public AcwProgrammerIdPair BlindProgrammerIds
        {
            get { return blindProgrammerIds; }
            set { blindProgrammerIds = value; }
        }
        /// <summary>
        /// Gets or sets the programmer ids of the current presets programmer.
        /// </summary>
        public AcwProgrammerIdPair PresetsProgrammerIds
        {
            get { return presetsProgrammerIds; }
            set { presetsProgrammerIds = value; }
        }
		/// <summary>
		/// Gets or sets the programmer ids of the current key frame programmer.
		/// </summary>
		public AcwProgrammerIdPair KeyFrameProgrammerIds
		{
			get { return keyFrameProgrammerIds; }
			set { keyFrameProgrammerIds = value; }
		}
        /// <summary>
        /// Gets or sets the programmer ids of the current AB programmer.
        /// </summary>
        public AcwProgrammerIdPair ABProgrammerIds
        {
            get { return abProgrammerIds; }
            set { abProgrammerIds = value; }
        }

        /// <summary>
        /// Gets the output stream, derived from the active blind flag and the AB output stream
        /// </summary>
        public AcwOutputStream OutputStream
        {
            get
            {
                // Blind overrides the AB stream. While blind is active this returns Blind whatever
                // ABOutputStream holds.
                return BlindActive ? AcwOutputStream.Blind : ABOutputStream;
            }
        }

        /// <summary>
        /// Gets or sets the output stream used by when processing both fader and programmer playbacks
        /// and resolving fixture control state. This stream will most likely be new streams in the AB fade process.
        /// </summary>
        public AcwOutputStream ABOutputStream
        {
            get { return abOutputStream; }
            set
            {
                // Unlike VisualiserStream, this raises the change event even when the value is the
                // same.
                abOutputStream = value;
                RaiseABOutputStreamChanged();
            }
        }
		/// <summary>
		/// Occurs when the active AB stream has changed. Can happen during AB entry if the playbacks have
		/// both been lifted or in a transition from AB mode to blind mode.
		/// </summary>
        public event EventHandler<Handles.EventArgs<AcwOutputStream>> ABOutputStreamChanged;
        /// <summary>
        /// Occurs when the visible output stream (OutputStream) changes: blind was switched, or the AB stream changed while
        /// blind is off.
        /// </summary>
        public event EventHandler<AcwOutputStream> OutputStreamChanged;
        /// <summary>
        /// Raises the AB output stream changed event.
        /// </summary>
        private void RaiseABOutputStreamChanged()
        {
            var e = ABOutputStreamChanged;
            if (e != null)
            {
                e(this, new Handles.EventArgs<AcwOutputStream>(ABOutputStream));
            }
            if(!BlindActive)
            {
                OutputStreamChanged?.Invoke(this, ABOutputStream);
            }
            // AB mode is derived from OutputStream, not from the field, so it reads false while
            // blind is active even if the AB stream is AB.
            IsInABMode = OutputStream == AcwOutputStream.AB;
            // The AB mask is cleared on every raise, which includes each commit.
            ABProgrammerMask = 0;
        }

        /// <summary>
        /// Gets the InProgrammerFlags the indicates which programmer a fixture is in.
        /// </summary>
        /// <param name="levels"></param>
        /// <param name="group"></param>
        /// <param name="updateAbMask"></param>
        /// <param name="inLiveProgrammer"></param>
        /// <param name="inAbProgrammer"></param>
        public void GetInProgrammerFlags(ControlValue[] levels, AcwRecordMask group, bool updateAbMask, out bool inLiveProgrammer, out bool inAbProgrammer)
        {
            // Both flags start false, so a null level or an unmatched programmer reports the
            // fixture as in neither programmer.
            inLiveProgrammer = false;
            inAbProgrammer = false;

            switch (OutputStream)
            {
                case AcwOutputStream.Live:
                    {
                        // Levels are indexed by the integer value of the stream, so the array must
                        // reach every stream index read in this switch.
                        var normalValue = levels[(int)AcwOutputStream.Live];
                        inLiveProgrammer = normalValue != null &&
                                           normalValue.ProgrammerId == NormalProgrammerIds.PlaybackId &&
                                           normalValue.IsInProgrammer();

                        inAbProgrammer = false;
                    }
                    break;
            // Note this doesnt actually check that the stream is empty, which may give wrong result for a blind command where values are repeated
                case AcwOutputStream.Blind:
                    {
                        var blindValue = levels[(int)AcwOutputStream.Blind];
                        inLiveProgrammer = blindValue != null &&
                                           blindValue.ProgrammerId == BlindProgrammerIds.PlaybackId &&
                                           blindValue.IsInProgrammer();
                        inAbProgrammer = false;
                    }
                    break;
                case AcwOutputStream.AB:
                    {
                        var normalValue = levels[(int)AcwOutputStream.Live];

                        if (normalValue != null)
                        {
                            inLiveProgrammer = normalValue.ProgrammerId == NormalProgrammerIds.PlaybackId &&
                                               normalValue.IsInProgrammer();

                            var abValue = levels[(int)AcwOutputStream.AB];

                            if (abValue != null)
                            {
                                // The AB comparison applies only when either level belongs to the
                                // AB programmer.
                                if (normalValue.ProgrammerId == ABProgrammerIds.PlaybackId ||
                                    abValue.ProgrammerId == ABProgrammerIds.PlaybackId)
                                {
                                    // A fixture counts as in the AB programmer only if its AB
                                    // level differs from the live one in display value or in
                                    // function. For example, both at 50 with the same function
                                    // counts as unchanged.
                                    inAbProgrammer = abValue.IsInProgrammer() &&
                                                     (normalValue.RangeValue.DisplayValue !=
                                                      abValue.RangeValue.DisplayValue ||
                                                      normalValue.FunctionId != abValue.FunctionId);
                                    // An AB value that matches the live value is reported as being
                                    // in the live programmer instead.
                                    if (!inAbProgrammer && abValue.IsInProgrammer())
                                    {
                                        inLiveProgrammer = true;
                                    }
                                }
                                // The group bit tracks the latest result, so the AB mask follows
                                // the last call made for each group.
                                if (updateAbMask)
                                {
                                    if (inAbProgrammer)
                                    {
                                        ABProgrammerMask |= group;
                                    }
                                    else if (ABProgrammerMask.HasFlag(group))
                                    {
                                        ABProgrammerMask &= ~group;
                                    }
                                }
                            }
                            else
                            {
                                inAbProgrammer = false;
                            }
                        }
                    }
                    break;
                default:
                    // Streams not listed, such as KeyFrame, throw.
                    throw new NotImplementedException("You have to add a valid output stream to the switch");
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether this instance is in AB mode.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is in AB mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsInABMode
        {
			get { return inABMode.Value; }
            private set { inABMode.Value = value; }
        }

        /// <summary>
        /// Call this method to enter into the AB mode of the system
        /// This method will trigger the client to send a request with its current live programmer, the ABProgrammer details
        /// and the output stream of the programmer to the Titan Server. this server will then request its link to the DMX playback
        /// recorder to seed the AB Programmer with the current state of all control levels.
        /// At the end of the activate ab mode, the seeed is complete and the client has informed the engine that it has moved to this mode.
        /// The User interface can re-bind to show this mode. N.B. the server will only actually process this request if something
        /// needs to be done, such as seeding the AB programmer or changing the follow playback programmer.
        /// </summary>
        public void ActivateABMode()
        {
            // Blind has to be switched off first. While it is on, OutputStream reads Blind and
            // IsInABMode could never become true.
            if(BlindActive)
            {
                BlindActive = false;
                SetBlindMode(false, 0);
            }
            //// Transition to the ABMode appending changes equals AB
            try
            {
                // The local stream and programmer switch before the server call, so a fault can be
                // rolled back with ExitABState.
                ABOutputStream = AcwOutputStream.AB;
                SetCurrentProgrammer(ABProgrammerIds, CopySelectionType.CopyExistingSelection);
                TitanProgrammers.EnterABMode(NormalProgrammerIds, ABProgrammerIds, Session.ClientId);
                var e = ABModeStateChange;
                if (e != null)
                {
                    var sender = this;
                    EventArgs args = EventArgs.Empty;
                    e(sender, args);
                }
            }
            catch (FaultException ex)
            {
                // On a server fault the client goes back to the normal programmer with its earlier
                // selection, then reports the server message to the menu.
                ExitABState(CopySelectionType.RestorePreviousSelection);
                throw new ObvolinMenuErrorReportException(ex.Message);
            }
        }

        /// <summary>
        /// Commits to the current state shown in the ABProgrammer. Once committed, the ABProgrammer
        /// is cleared and reset, becoming ready for the next recording,
        /// </summary>
        /// <param name="fadeTime">How long should any AB transition between programmers take.</param>
        /// <param name="exitABMode">Should we also exit AB mode at the end of this processing. = False when wanting to continue in AB style.</param>
        public void CommitABMode(AcwTimeSpan fadeTime, bool exitABMode)
        {
            // Does nothing unless AB mode is active.
            if (IsInABMode)
            {
                // The server commits first. When staying in AB mode, EnterABMode is sent again to
                // start a fresh AB pass.
                TitanProgrammers.CommitABMode(Session.ClientId, NormalProgrammerIds, ABProgrammerIds, fadeTime, exitABMode);

                if (exitABMode)
                {
                    ExitABState(CopySelectionType.CopyExistingSelection);
                }
                else
                {
                    TitanProgrammers.EnterABMode(NormalProgrammerIds, ABProgrammerIds, Session.ClientId);
                }
                // Raised in both branches, so the AB mask is cleared after every commit.
                RaiseABOutputStreamChanged();
            }
        }

	    /// <summary>
	    /// Enters AB mode only if it is not already active. A second call does nothing.
	    /// </summary>
	    public void EnterABMode()
	    {
	        if (!IsInABMode)
	        {
	            ActivateABMode();
	        }
	    }

	    /// <summary>
	    /// Leaves AB mode by discarding the AB changes. Does nothing when not in AB mode.
	    /// </summary>
	    public void ExitABMode()
	    {
	        if (IsInABMode)
	        {
	            DiscardABMode();
	        }
	    }

	    /// <summary>
	    /// Client-side exit only: returns to the Live stream and the normal programmer, then raises
	    /// ABModeStateChange. It sends nothing to the server.
	    /// </summary>
	    private void ExitABState(CopySelectionType selectionRestoreType)
        {
            // Setting Live makes OutputStream stop reporting AB, which drops IsInABMode to
            // false.
            ABOutputStream = AcwOutputStream.Live;
            SetCurrentProgrammer(NormalProgrammerIds, selectionRestoreType);
            var e = ABModeStateChange;
            if (e != null)
            {
                var sender = this;
                EventArgs args = EventArgs.Empty;
                e(sender, args);
            }
        }

        /// <summary>
        /// If were in AB mode, discard the AB state (entering AB mode again), otherwise enters AB mode.
        /// </summary>
        public bool EnterOrDiscardABMode()
        {
			// Returns true when AB mode was entered and false when it was discarded.
			if (IsInABMode)
			{
				DiscardABMode();
				return false;
			}
			else
			{
				ActivateABMode();
				return true;
			}
        }

        /// <summary>
        ///  If we are in AB mode, commits the AB state, otherwise enters AB mode.
        /// </summary>
        public void EnterOrCommitABMode()
        {
			if (IsInABMode)
			{
				// Commits with zero fade and stays in AB mode.
				CommitABMode(AcwTimeSpan.Zero, false);
			}
			else
			{
            ActivateABMode();
            }
        }

        /// <summary>
        /// Discards the AB mode, resetting the ABProgrammer to empty.
        /// </summary>
        public void DiscardABMode()
        {
            // The server discards first. Returning to the normal programmer then merges both
            // programmers' selections.
            TitanProgrammers.DiscardABMode(ABProgrammerIds, NormalProgrammerIds, true, Session.ClientId);
            ExitABState(CopySelectionType.MergeBothSelections);
		}

		/// <summary>
		/// Preloads the AB output stream for subsequent fades.
		/// </summary>
		public void PreloadABState(AcwTimeSpan preloadTime)
		{
			TitanProgrammers.PreloadABState(Session.ClientId, preloadTime);
        }

        /// <summary>
        /// Occurs whenever the AB mode state has changed
        /// </summary>
        public event EventHandler ABModeStateChange;

        /// <summary>
        ///  Gets or sets the programmer context mask all new control will get stamped with this mask
        /// </summary>
		public AcwRecordMask ProgrammerMask
		{
            get { return programmerMask.Value; }
            set { programmerMask.Value = value; }
		}

        /// <summary>
        /// Gets or sets the AB programmer context mask all new control will get stamped with this mask
        /// </summary>
        public AcwRecordMask ABProgrammerMask
        {
            get { return abProgrammerMask.Value; }
            set { abProgrammerMask.Value = value; }
        }

        /// <summary>
        /// Adds the group bit to the mask of whichever programmer currently receives changes.
        /// </summary>
        public void AddGroupToContextMask(AcwRecordMask groupBit)
        {
            // Compares OutputStream, so while blind is active the bit goes to ProgrammerMask.
            if (OutputStream == AcwOutputStream.AB)
            {
                ABProgrammerMask |= groupBit;
            }
            else
            {
                ProgrammerMask |= groupBit;
            }
        }

        /// <summary>
        /// Gets whether or not the current programmer is a valid programmer
        /// </summary>
        /// <returns></returns>
        public bool IsCurrentProgrammerValid()
        {
            // The empty pair stands for no selection, which is the value after Reset.
            return CurrentProgrammerIds != AcwProgrammerIdPair.Empty;
        }

        /// <summary>
        /// Creates the clear options for current programmer.
        /// </summary>
        /// <returns></returns>
		public ClearOptions CreateClearOptionsForCurrentProgrammer()
		{
			return new ClearOptions
			{
				ProgrammerIds = CurrentProgrammerIds
			};
        }

        /// <summary>
        /// Handles the RedoFired event of the History control.Should force a programmer change
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void History_RedoFired(object sender, EventArgs e)
        {
            // Redo keeps the current programmer and re-announces it with an empty previous
            // programmer, so listeners reload it.
            OnProgrammerChanged(ProgrammerChangeEventTypes.Redo, CurrentProgrammerIds, AcwProgrammerIdPair.Empty, CopySelectionType.RestorePreviousSelection);
        }
        /// <summary>
        /// Handles the UndoFired event of the History control.Should force a programmer change
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void History_UndoFired(object sender, EventArgs e)
        {
            // Undo keeps the current programmer and re-announces it with an empty previous
            // programmer, so listeners reload it.
            OnProgrammerChanged(ProgrammerChangeEventTypes.Undo, CurrentProgrammerIds, AcwProgrammerIdPair.Empty, CopySelectionType.RestorePreviousSelection);
        }

        /// <summary>
        /// Occurs when programmer is changed.
        /// </summary>
        public event EventHandler<ProgrammerChangedEventArgs> ProgrammerChanged;
        /// <summary>
        /// Raises the programmer changed event.
        /// </summary>
        /// <param name="changeType">The type of change.</param>
        /// <param name="programmer">The programmer.</param>
        /// <param name="previousProgrammer">The previous programmer.</param>
        /// <param name="copySelectionType">Type of the copy selection.</param>
        protected void OnProgrammerChanged(ProgrammerChangeEventTypes changeType, AcwProgrammerIdPair programmer,
                                           AcwProgrammerIdPair previousProgrammer, CopySelectionType copySelectionType)
        {
            // Raised synchronously on the calling thread.
            var e = ProgrammerChanged;
            if (e != null)
            {
                e(this, new ProgrammerChangedEventArgs
                            {
                                ChangeType = changeType, Programmer = programmer, PreviousProgrammer = previousProgrammer, CopySelectionType = copySelectionType
                            });
            }
        }
        #region Current Programmer Control

        /// <summary>
        /// Tries the cue at the current step of the edited playback in the current programmer. With
        /// no edited playback, TryCue is sent with an empty target.
        /// </summary>
        [MenuAction("TryCue", typeof(VoidHandler))]
        public void TryCue()
        {
            var cueTo = AcwProgrammerIdPair.Empty;
            try
            {
                // Any failure while finding the cue is logged as a warning. The finally block
                // still sends TryCue, with whatever target was set.
                var handle = Provider.GetPropertyValue("Playbacks.PlaybackEdit.Handle") as SteppedPlaybackHandle;
                if (handle != null)
                {
                    var step = Provider.GetPropertyFloat("Playbacks.PlaybackEdit.CurrentStep");
                    var cues = handle.Info.GetCuesByNumber(0,step);
                    // Picks the highest-numbered cue at the step. An empty result throws here and
                    // leaves the target empty.
                    var cue = cues.OrderBy(k => k.CueNumber).Last();
                    cueTo = new AcwProgrammerIdPair(handle.PlaybackId, cue.Id);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
			}
			finally
			{
				TitanProgrammers.TryCue(CurrentProgrammerIds, cueTo, ABOutputStream, Session.ClientId);
			}
		}

        /// <summary>
        /// Function to set which programmer we are working in.
        /// It causes an update of the editor freeze, and the type of X-fade when going in and out of AB mode.
        /// This is the main method called to select a different programmer, as most likely would be called by the menu
        /// or other mechanism such as Update to Follow Cue. It Sets the CurrentProgrammer of the Session Controller to this
        /// for Client facing Types such as the DMX events and Selections.
        /// </summary>
        /// <param name="ProgrammerIds"></param>
        /// <param name="copySelectionType"></param>
        public void SetCurrentProgrammer(AcwProgrammerIdPair ProgrammerIds, CopySelectionType copySelectionType)
        {
            //Store the old programmer so as to be able to report this in a property change event
            var oldProgrammer = CurrentProgrammerIds;

			// No event is raised when the programmer is unchanged.
			if (oldProgrammer != ProgrammerIds)
			{
				// Setting the property runs the change handler, which updates the stream, cue
				// handle and rate settings before listeners hear of the change.
				CurrentProgrammerIds = ProgrammerIds;
				OnProgrammerChanged(ProgrammerChangeEventTypes.Select, ProgrammerIds, oldProgrammer, copySelectionType);
			}
        }

        /// <summary>
        /// Function to set which programmer we are working in.
        /// </summary>
        /// <param name="ChangeEvent"></param>
        /// <param name="ProgrammerIds"></param>
        /// <param name="copySelectionType"></param>
        public void SetCurrentProgrammer(ProgrammerChangeEventTypes ChangeEvent, AcwProgrammerIdPair ProgrammerIds, CopySelectionType copySelectionType)
        {
            //Store the old programmer so as to be able to report this in a property change event
            var oldProgrammer = CurrentProgrammerIds;

			// No event is raised when the programmer is unchanged.
			if (oldProgrammer != ProgrammerIds)
			{
				CurrentProgrammerIds = ProgrammerIds;
				OnProgrammerChanged(ChangeEvent, ProgrammerIds, oldProgrammer, copySelectionType);
			}
        }

        /// <summary>
        /// Stores the current active restore point.
        /// </summary>
        public int CurrentRestorePointId
        {
            get { return retorePointId; }
            set
            {
                // You can only have one restore point at a time, so delete any existing ones
                if (retorePointId != value)
                {
                    // Only positive ids are real restore points. The starting -1 is never sent for
                    // deletion.
                    if (retorePointId > 0)
                    {
                        TitanProgrammers.DeleteRestorePoint(retorePointId, Session.ClientId);
                    }

                    // The old point is deleted before the new id is stored. Assigning the current
                    // id again keeps the point.
                    retorePointId = value;
                }
            }
        }

        /// <summary>
        /// Saves the current state of the programmer to a restore point.
        /// </summary>
        [MenuAction("SaveRestorePoint", typeof(BooleanHandler))]
        public void SaveRestorePoint(bool includePaletteReferenceInSnapShot)
        {
            // Saving replaces any earlier point, which the setter deletes on the server.
            CurrentRestorePointId = TitanProgrammers.SaveRestorePoint(CurrentProgrammerIds, includePaletteReferenceInSnapShot, Session.ClientId);
        }

        /// <summary>
        /// Loads the last restore point.
        /// </summary>
        [MenuAction("LoadLastRestorePoint", typeof(VoidHandler))]
        public void LoadLastRestorePoint()
        {
            // Nothing is loaded until a point has been saved with a positive id.
            if (CurrentRestorePointId > 0)
            {
                TitanProgrammers.LoadRestorePoint(retorePointId, RestoreMode.Full, CurrentProgrammerIds, Session.ClientId);
                // Announced as a restore, so listeners reload the programmer contents.
                OnProgrammerChanged(ProgrammerChangeEventTypes.Restore, CurrentProgrammerIds, AcwProgrammerIdPair.Empty, CopySelectionType.RestorePreviousSelection);
            }
        }
        #endregion

        #region Blind Mode Methods

        /// <summary>
        /// Is the blind programmer currently active.
        /// </summary>
        public bool BlindActive
        {
			get { return blindActive.Value; }
			set { blindActive.Value = value; }
		}

        public delegate void SetBlindModeHandler(bool setChangesLive,float fadeTime);

        /// <summary>
        /// Applies the blind mode of the programmer according to the blind active flag
        /// </summary>
        /// <param name="setChangesLive">if set to <c>true</c> [set changes live].</param>
        /// <param name="fadeTime">The fade time used when committing the changes live.</param>
        [MenuAction("SetBlindMode", typeof(SetBlindModeHandler))]
        public void SetBlindMode(bool setChangesLive,float fadeTime)
		{
            // BlindActive must be set before this call. This method applies the flag but never
            // changes it.
            if (BlindActive)//Set the blindMode on
            {
                TitanProgrammers.SetBlindMode(BlindActive, BlindProgrammerIds, Session.ClientId);
                SetCurrentProgrammer(ProgrammerChangeEventTypes.Blind, blindProgrammerIds, CopySelectionType.WipeSelection);
            }
            else// Turn the blind mode off and set the current programmer to the live programmer
            {
                if (setChangesLive)//They are passed over explicitly to change the live
                {
                    // The overlap property is a percentage and is turned into a fraction, so 25
                    // becomes 0.25.
                    var crossfadeSplit = Provider.GetPropertyFloat("Palette.NextOverlap") / 100.0f;
                    // The blind contents are committed into the live programmer over fadeTime, and
                    // the selections are merged.
                    TitanProgrammers.CommitProgrammer(BlindProgrammerIds, NormalProgrammerIds, fadeTime, crossfadeSplit, Session.ClientId);
                    SetCurrentProgrammer(ProgrammerChangeEventTypes.Blind, NormalProgrammerIds, CopySelectionType.MergeBothSelections);
                }
                else  //This is a temporarty preview going back to live
                {
                    // Leaving blind without committing keeps the blind contents and restores the
                    // earlier live selection.
                    TitanProgrammers.SetBlindMode(BlindActive, blindProgrammerIds, Session.ClientId);
                    SetCurrentProgrammer(ProgrammerChangeEventTypes.Blind, NormalProgrammerIds, CopySelectionType.RestorePreviousSelection);
                }
            }
            OutputStreamChanged?.Invoke(this, OutputStream);
		}
		#endregion

        #region Show Lifetime

        /// <summary>
        /// Gets the Xml node name of this controller
        /// </summary>
        public override string XmlNodeName
        {
            get { return NodeName; }
        }

        /// <summary>
        /// Resets the controller, clearing all programmer ids and handles
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // Written to the field directly, so no stream event is raised and IsInABMode is not
            // recalculated here.
            abOutputStream = AcwOutputStream.Live;
            CurrentProgrammerCueHandle = null;
            LiveProgrammerCueHande = null;
            NormalProgrammerIds = AcwProgrammerIdPair.Empty;
            BlindProgrammerIds = AcwProgrammerIdPair.Empty;
            PresetsProgrammerIds = AcwProgrammerIdPair.Empty;
            KeyFrameProgrammerIds = AcwProgrammerIdPair.Empty;
            ABProgrammerIds = AcwProgrammerIdPair.Empty;
            // Cleared after the id fields, so the change handler finds the stream map still
            // filled, then removes the current cue handle.
            CurrentProgrammerIds = AcwProgrammerIdPair.Empty;
            // The map is rebuilt when InitialiseShow assigns the context collection.
            programmerStreams.Clear();
            RefreshProperties();
        }

        /// <summary>
        /// Initialises the show, fetching the panel programmers from the server and claiming their handles
        /// </summary>
        public override void InitialiseShow()
        {
            base.InitialiseShow();
            // Assigning the collection sets every programmer id and stream mapping and selects the
            // live programmer. The handles below depend on that.
            ContextProgrammerCollection = TitanProgrammers.GetPanelProgrammerPlaybacks(Session.ClientId);
            ClaimProgrammerHandles();
            // Announced with an empty previous programmer and a wiped selection.
            OnProgrammerChanged(ProgrammerChangeEventTypes.Initialise, CurrentProgrammerIds, AcwProgrammerIdPair.Empty, CopySelectionType.WipeSelection);
        }

        /// <summary>
        /// Releases the programmer cue handles
        /// </summary>
        /// <param name="disposing"><c>true</c> to release managed resources.</param>
        public override void Dispose(bool disposing)
        {
            try
            {
                // Handles are released only once. The disposed flag and the base dispose run even
                // if releasing throws.
                if (disposing && !disposed)
                {
                    CurrentProgrammerCueHandle = null;
                    LiveProgrammerCueHande = null;
                }
            }
            finally
            {
                disposed = true;
                base.Dispose(disposing);
            }
        }

        #endregion

        #region Programmer Handles

        /// <summary>
        /// Claims the handles of the current, blind and key frame programmers
        /// </summary>
        internal void ClaimProgrammerHandles()
        {
            // Nothing is claimed until a programmer has been selected.
            if (CurrentProgrammerIds != AcwProgrammerIdPair.Empty)
            {
                var currentHandle = new ProgrammerHandle(CurrentProgrammerIds, false);
                var blindHandle = new ProgrammerHandle(BlindProgrammerIds, true);
                var keyFrameHandle = new ProgrammerHandle(KeyFrameProgrammerIds, false);

                cueController.Handles.ClaimHandleLight(currentHandle);
                cueController.Handles.ClaimHandleLight(blindHandle);
                cueController.Handles.ClaimHandleLight(keyFrameHandle);

                // Nulling first forces the setter to re-attach and re-run the update, even when
                // GetHandle returns the handle already held.
                CurrentProgrammerCueHandle = null;
                CurrentProgrammerCueHandle = cueController.GetHandle(CurrentProgrammerIds.PlaybackId, CurrentProgrammerIds.CueId);
                LiveProgrammerCueHande = null;
                LiveProgrammerCueHande = cueController.GetHandle(NormalProgrammerIds.PlaybackId, NormalProgrammerIds.CueId);
            }
        }

        /// <summary>
        /// Gets or sets the cue handle of the current programmer
        /// </summary>
        private PlaybackCueHandle CurrentProgrammerCueHandle
        {
            get { return currentProgrammerCueHandle; }
            set
            {
                // Assigning the same handle again is ignored, so SelfUpdated is never attached
                // twice.
                if (!ReferenceEquals(currentProgrammerCueHandle, value))
                {
                    if (currentProgrammerCueHandle != null && currentProgrammerCueHandle.Info != null)
                    {
                        currentProgrammerCueHandle.Info.SelfUpdated -= ProgrammerCueInfo_Updated;
                    }

                    currentProgrammerCueHandle = value;

                    if (currentProgrammerCueHandle != null)
                    {
                        if (currentProgrammerCueHandle.Info != null)
                        {
                            currentProgrammerCueHandle.Info.SelfUpdated += ProgrammerCueInfo_Updated;
                        }
                        // Runs at once, so the mask and multiplier reflect the new cue without
                        // waiting for an update. A null Info takes the no-cue branch.
                        ProgrammerCueInfo_Updated(currentProgrammerCueHandle.Info, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Handles an update of a programmer cue, refreshing the programmer mask and the effect multiplier
        /// </summary>
        private void ProgrammerCueInfo_Updated(object sender, EventArgs e)
        {
            // Both the current and the live cue handles send to this handler, and the cue id
            // decides which properties change.
            var cueInfo = sender as PlaybackCueStateInfo;
            if (cueInfo != null && cueInfo.Cue != null)
            {
                if (cueInfo.Id == NormalProgrammerIds.CueId || cueInfo.Id == BlindProgrammerIds.CueId)
                {
                    // The programmer mask follows the live or blind programmer cue.
                    ProgrammerMask = cueInfo.Cue.AttributeGroups;
                }

                if (cueInfo.Id == CurrentProgrammerIds.CueId)
                {
                    // Owner credentials stop the change handler from writing the value back to the
                    // server.
                    currentProgrammerEffectMultiplierProperty.SetValue(cueInfo.Cue.SpeedMultiplier, MenuPropertyAuthorCredentials.Owner);
                    CreateOrUpdateInfoItemAsync(CurrentProgrammerIds.PlaybackId);
                }
            }
            else if (CurrentProgrammerIds != ABProgrammerIds)
            {
                // With no cue info the mask is cleared, except while the AB programmer is current.
                ProgrammerMask = 0;
            }
        }

        /// <summary>
        /// Gets the cue handle of the current programmer
        /// </summary>
        public PlaybackCueHandle GetProgrammerCueHandle()
        {
            // Fetches the handle again when it is missing or has no info yet.
            if (CurrentProgrammerCueHandle == null || CurrentProgrammerCueHandle.Info == null)
            {
                CurrentProgrammerCueHandle = cueController.GetHandle(CurrentProgrammerIds.PlaybackId, CurrentProgrammerIds.CueId);
            }
            return CurrentProgrammerCueHandle;
        }

        /// <summary>
        /// Gets the cue fixture handle of a fixture in the current programmer
        /// </summary>
        public PlaybackCueFixtureHandle GetProgrammerCueFixtureHandle(int fixtureId)
        {
            return cueController.CueFixtureController.GetPlaybackCueFixtureHandle(CurrentProgrammerIds.CueId, fixtureId);
        }

        /// <summary>
        /// Gets the cue handle of a programmer
        /// </summary>
        public PlaybackCueHandle GetProgrammerCueHandle(int playbackId, int cueId)
        {
            return cueController.GetHandle(playbackId, cueId);
        }

        /// <summary>
        /// Sets the cue handle of the live programmer
        /// </summary>
        private PlaybackCueHandle LiveProgrammerCueHande
        {
            set
            {
                if (!ReferenceEquals(liveProgrammerCueHandle, value))
                {
                    if (liveProgrammerCueHandle != null && liveProgrammerCueHandle.Info != null)
                    {
                        liveProgrammerCueHandle.Info.SelfUpdated -= ProgrammerCueInfo_Updated;
                    }

                    liveProgrammerCueHandle = value;

                    if (liveProgrammerCueHandle != null)
                    {
                        if (liveProgrammerCueHandle.Info != null)
                        {
                            liveProgrammerCueHandle.Info.SelfUpdated += ProgrammerCueInfo_Updated;
                        }
                        ProgrammerCueInfo_Updated(liveProgrammerCueHandle.Info, EventArgs.Empty);
                    }
                }
            }
        }

        #endregion

		#region Programmer Rate Settings
		/// <summary>
		/// Speed of the current programmer. The starting value is 60 until the server reports one.
		/// </summary>
		public float CurrentProgrammerSpeed
		{
            get { return currentProgrammerSpeedProperty.Value; }
            set { currentProgrammerSpeedProperty.Value = value; }
        }
        [MenuPropertyChanged("RateSettings.Speed", "Set Programmer Speed")]
        protected void Speed_ValueChanged(object sender, EventArgs args)
        {
            var myArgs = args as ActionParameterChangedEventArgs;
            // Only edits from other authors go to the server. Owner writes come from
            // FillRateSettings and would otherwise be sent straight back.
            if (myArgs != null && myArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                CueLibrary.SetPlaybackPropertyValue(Session.CreatePropertyEditToken(CurrentProgrammerIds.PlaybackId,"BPM",null), CurrentProgrammerIds.PlaybackId, new TitanProperty<PlaybackProperties>(PlaybackProperties.BPM, CurrentProgrammerSpeed));
            }
        }

        public double CurrentProgrammerEffectMultiplier
        {
            get { return currentProgrammerEffectMultiplierProperty.Value; }
            set { currentProgrammerEffectMultiplierProperty.Value = value; }
        }
        [MenuPropertyChanged("RateSettings.EffectMultiplier", "Set Programmer Effect Multiplier")]
        protected void EffectMultiplier_ValueChanged(object sender, EventArgs args)
        {
            var myArgs = args as ActionParameterChangedEventArgs;
            // Only edits from other authors go to the server. This one is written to the
            // programmer's cue, not to the playback.
            if (myArgs != null && myArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                CueLibrary.SetPlaybackCuePropertyValue(Session.CreatePropertyEditToken(CurrentProgrammerIds.CueId,"SpeedMultiplier",null), CurrentProgrammerIds.PlaybackId, CurrentProgrammerIds.CueId, new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.SpeedMultiplier, CurrentProgrammerEffectMultiplier));
            }
        }

        public double CurrentProgrammerSpeedMultiplier
        {
            get { return currentProgrammerSpeedMultiplierProperty.Value; }
            set { currentProgrammerSpeedMultiplierProperty.Value = value; }
        }
        [MenuPropertyChanged("RateSettings.SpeedMultiplier", "Set Programmer Speed Multiplier")]
        protected void SpeedMultiplier_ValueChanged(object sender, EventArgs args)
        {
            var myArgs = args as ActionParameterChangedEventArgs;
            // Only edits from other authors go to the server.
            if (myArgs != null && myArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                CueLibrary.SetPlaybackPropertyValue(Session.CreatePropertyEditToken(CurrentProgrammerIds.PlaybackId,"SpeedMultiplier",null), CurrentProgrammerIds.PlaybackId, new TitanProperty<PlaybackProperties>(PlaybackProperties.SpeedMultiplier, CurrentProgrammerSpeedMultiplier));
            }
        }

        public AcwSpeedSource CurrentProgrammerSpeedSource
        {
            get { return currentProgrammerSpeedSourceProperty.Value; }
            set { currentProgrammerSpeedSourceProperty.Value = value; }
        }
        [MenuPropertyChanged("RateSettings.SpeedSource", "Set Programmer Speed Source")]
        protected void SpeedSource_ValueChanged(object sender, EventArgs args)
        {
            var myArgs = args as ActionParameterChangedEventArgs;
            // Only edits from other authors go to the server.
            if (myArgs != null && myArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                CueLibrary.SetPlaybackPropertyValue(Session.CreatePropertyEditToken(CurrentProgrammerIds.PlaybackId,"SpeedSource",null), CurrentProgrammerIds.PlaybackId, new TitanProperty<PlaybackProperties>(PlaybackProperties.SpeedSource, (AcwMaster)CurrentProgrammerSpeedSource));
            }
            // The master highlight is updated on every change, including values that came from the
            // server.
            playbackController.Masters.UpdateProgrammerSpeedSourceHighlight(CurrentProgrammerSpeedSource);
        }

        /// <summary>
        /// Sets the programmer speed source to the master indcated by the master handle
        /// </summary>
        /// <param name="masterHandle"></param>
        [MenuAction("RateSettings.SetSpeedSource", "Set Programmer Speed Source")]
        public bool SetProgrammerSpeedSource(MasterHandle masterHandle)
        {
            // only do something if it is a speed source
            if (masterHandle.Master.IsSpeedSource)
            {
                // Assigning the property runs SpeedSource_ValueChanged, which sends the new source
                // to the server.
                CurrentProgrammerSpeedSource = (AcwSpeedSource)masterHandle.Master;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the programmer speed source to off
        /// </summary>
        /// <param name="masterHandle"></param>
        [MenuAction("RateSettings.OffSpeedSource", "Set Programmer Speed Source")]
        public bool OffSpeedSource(MasterHandle masterHandle)
        {
            // Masters that are not speed sources are ignored, and false is returned.
            if (masterHandle.Master.IsSpeedSource)
            {
                CurrentProgrammerSpeedSource = AcwSpeedSource.Unassigned;
                // Turning the source off also tags the speed source into the programmer. The
                // returned flags refresh the in-programmer properties.
                var result = CueLibrary.TagRateSettingsIntoProgrammer(CurrentProgrammerIds,AcwProgrammerRateSettings.SpeedSource);
                UpdateInProgrammerRateSettingFlags(result);
                return true;
            }
            return false;
        }

        public bool SpeedInProgrammer
        {
            get { return speedInProgrammerProperty.Value; }
            set { speedInProgrammerProperty.Value = value; }
        }

        public bool EffectMultiplierInProgrammer
        {
            get { return effectMultiplierInProgrammerProperty.Value; }
            set { effectMultiplierInProgrammerProperty.Value = value; }
        }

        public bool SpeedMultiplierInProgrammer
        {
            get { return speedMultiplierInProgrammerProperty.Value; }
            set { speedMultiplierInProgrammerProperty.Value = value; }
        }

        public bool SpeedSourceInProgrammer
        {
            get { return speedSourceInProgrammerProperty.Value; }
            set { speedSourceInProgrammerProperty.Value = value; }
        }

        /// <summary>
        /// Each flag is true when its bit is set in the value from the server.
        /// </summary>
        private void UpdateInProgrammerRateSettingFlags(AcwProgrammerRateSettings inProgrammer)
        {
            SpeedInProgrammer = (inProgrammer & AcwProgrammerRateSettings.Speed) != 0;
            EffectMultiplierInProgrammer = (inProgrammer & AcwProgrammerRateSettings.EffectMultiplier) != 0;
            SpeedMultiplierInProgrammer = (inProgrammer & AcwProgrammerRateSettings.SpeedMultiplier) != 0;
            SpeedSourceInProgrammer = (inProgrammer & AcwProgrammerRateSettings.SpeedSource) != 0;
        }

        /// <summary>
        /// Records a tap for the current programmer's playback. The tap buffer works out the BPM
        /// and sends it through the callback.
        /// </summary>
        [MenuAction("RateSettings.TapTempo", "Adjust Programmer Speed")]
        public void TapTempo()
        {
            // Taps are ignored while no programmer is selected.
            if (!CurrentProgrammerIds.IsEmpty)
            {
                var now = DateTime.Now;
                int id = CurrentProgrammerIds.PlaybackId;
                // One buffer per playback. It is created on the first tap with the current speed
                // as its start value, and later taps reuse it.
                if (!tapBuffer.Contains(id))
                {
                    tapBuffer.Add(
                        id,
                        CurrentProgrammerSpeed, 
                        (int cueId, double bpm, DateTime time) =>
                                                {
                                                    // The computed BPM is clamped to 0-3600 before it is
                                                    // sent, so 4000 becomes 3600 and -5 becomes 0.
                                                    if (bpm > 3600) bpm = 3600;
                                                    if (bpm < 0) bpm = 0;

                                                    // The id passed back is the key the buffer was added
                                                    // under, which is the playback id.
                                                    CueLibrary.SetPlaybackSpeedAndSync(Session.CreatePropertyEditToken(cueId,"BPM",null), cueId, (float)bpm, time,false);
                                                });
                }
                // The tap time is converted to server time, so the sync point matches the server
                // clock.
                tapBuffer.Tap(id,Session.ConvertLocalTimeToServerTime(now));
            }
        }

        /// <summary>
        /// Copies the current programmer's speed, multiplier, source and in-programmer flags from
        /// its info item into the menu properties.
        /// </summary>
        private void FillRateSettings(ProgrammerStateInfo programmerStateInfo)
        {

            // A playback id of zero or below means no programmer is selected, so nothing is
            // filled.
            if (CurrentProgrammerIds.PlaybackId > 0)
            {
                StateInfo info;

                if (programmerStateInfo == null)
                {
                    if (TryGetInfoItem(CurrentProgrammerIds.PlaybackId, out info))
                    {
                        programmerStateInfo = info as ProgrammerStateInfo;
                    }
                }

                // Without programmer info the properties keep their previous values.
                if (programmerStateInfo != null && programmerStateInfo.ProgrammerInfo != null)
                {
                    // Set as Owner, so the change handlers do not send these values back to the
                    // server.
                    currentProgrammerSpeedProperty.SetValue(programmerStateInfo.ProgrammerInfo.Bpm, MenuPropertyAuthorCredentials.Owner);
                    currentProgrammerSpeedMultiplierProperty.SetValue(programmerStateInfo.ProgrammerInfo.SpeedMultiplier, MenuPropertyAuthorCredentials.Owner);
                    currentProgrammerSpeedSourceProperty.SetValue((AcwSpeedSource)programmerStateInfo.ProgrammerInfo.SpeedSource, MenuPropertyAuthorCredentials.Owner);
                    UpdateInProgrammerRateSettingFlags(programmerStateInfo.ProgrammerInfo.RateSettingsInProgrammer);
                }
            }
        }
        #endregion

    }
}
