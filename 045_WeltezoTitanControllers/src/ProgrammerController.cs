/*
 * Tracks which server programmer (a playback and cue id pair) this console is editing, switches
 * among the normal, blind, presets, key frame and AB programmers, and tells listeners through
 * ProgrammerChanged and the output stream events. After OnSessionConnected creates the service
 * clients, InitialiseShow loads the programmer pairs from the server, records the output stream
 * for each and selects the normal programmer; ClaimProgrammerHandles then watches the current and
 * normal programmer cues. Updates from those cues keep the record masks and the effect multiplier
 * current. Blind and AB transitions call the IProgrammer service first and then move the local
 * current programmer. Rate settings pass both ways: values read from the server are written with
 * Owner credentials, and only edits by other authors are sent back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using Weltezo.Branolia;
using Weltezo.Branolia.Events;
using Weltezo.Branolia.Titan;
using Weltezo.Branolia.Titan.Clients;
using Weltezo.Branolia.Titan.Entities;
using Weltezo.Branolia.Titan.Playbacks.Events;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Interfaces;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Custom;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Playbacks;
using Weltezo.Titan.Controllers.Programmer;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Summary description for ProgrammerController.
	/// </summary>
	[MenuProvider("Programmer")]
    public class ProgrammerController : PlaybackInfoController, ITitanController, IProgrammerProvider
	{
        #region Register neccessary objects for Menus

        /// <summary>
        /// Backing field for ABOutputStream. Reset writes it directly to Live, so no change events
        /// are raised there, while every assignment through the property raises them.
        /// </summary>
        private BranoliaOutputStream abOutputStream;

        /// <summary>
        /// Returned by XmlNodeName to name this controller's node in the xml.
        /// </summary>
        public const string NodeName = "programmerController";

		#endregion Register neccessary objects for Menus

        #region Class variables

		/// <summary>
		/// Makes the handle cleanup in Dispose run only once. It is set in a finally block, so it
		/// becomes true even when that cleanup throws.
		/// </summary>
		private bool disposed = false;

        /// <summary>
        /// Backing field for CurrentProgrammerCueHandle. Assign it only through the property, which
        /// moves the SelfUpdated subscription from the old Info to the new one.
        /// </summary>
        private PlaybackCueHandle currentProgrammerCueHandle = null;
        /// <summary>
        /// Backing field for LiveProgrammerCueHande, which always follows the normal programmer's
        /// cue whichever programmer is current.
        /// </summary>
        private PlaybackCueHandle liveProgrammerCueHandle = null;

        /// <summary>
        /// Maps each programmer pair to the stream the visualiser should show when that pair
        /// becomes current. The ContextProgrammerCollection setter fills it and Reset clears it.
        /// Because it is a dictionary, two equal pairs share one entry and the later assignment
        /// wins.
        /// </summary>
        private readonly Dictionary<BranoliaProgrammerIdPair, BranoliaOutputStream> programmerStreams =
            new Dictionary<BranoliaProgrammerIdPair, BranoliaOutputStream>();

        /// <summary>
        /// The menu-visible current programmer; CurrentProgrammerIds_ValueChanged is marked as its
        /// change handler.
        /// </summary>
        [MenuProperty("CurrentProgrammerIds", true)]
        private readonly MenuProperty<BranoliaProgrammerIdPair> currentProgrammerIds = 
            new MenuProperty<BranoliaProgrammerIdPair>(BranoliaProgrammerIdPair.Empty);

        /// <summary>
        /// Starts as Blind and changes only through the VisualiserStream setter, which raises
        /// VisualiserStreamChangedChanged only when the value really differs.
        /// </summary>
        private BranoliaOutputStream currentVisualiserStream = BranoliaOutputStream.Blind;

        /// <summary>
        /// These five pairs stay Empty until InitialiseShow assigns ContextProgrammerCollection,
        /// and Reset sets them back to Empty.
        /// </summary>
        private BranoliaProgrammerIdPair normalProgrammerIds = BranoliaProgrammerIdPair.Empty;
        private BranoliaProgrammerIdPair blindProgrammerIds = BranoliaProgrammerIdPair.Empty;
        private BranoliaProgrammerIdPair presetsProgrammerIds = BranoliaProgrammerIdPair.Empty;
        private BranoliaProgrammerIdPair keyFrameProgrammerIds = BranoliaProgrammerIdPair.Empty;
        private BranoliaProgrammerIdPair abProgrammerIds = BranoliaProgrammerIdPair.Empty;

        /// <summary>
        /// Recomputed in RaiseABOutputStreamChanged as OutputStream == AbLive. EnterABMode,
        /// ExitABMode, CommitABMode and DiscardABMode all check it before acting.
        /// </summary>
        [MenuProperty("InABMode", false)]
        private readonly MenuProperty<bool> inABMode = new MenuProperty<bool>(false);

        /// <summary>
        /// Attribute groups of the normal programmer's cue, taken from cue info updates or added by
        /// AddGroupToContextMask while the output is Live.
        /// </summary>
        [MenuProperty("ProgrammerMask", false)]
        private readonly MenuProperty<BranoliaRecordMask> programmerMask = new MenuProperty<BranoliaRecordMask>(BranoliaRecordMask.NONE);

        /// <summary>
        /// Groups changed during the current AB session. GetInProgrammerFlags and
        /// AddGroupToContextMask add to it, and it is cleared every time the AB output stream is
        /// republished.
        /// </summary>
        [MenuProperty("ABProgrammerMask", false)]
        private readonly MenuProperty<BranoliaRecordMask> abProgrammerMask = new MenuProperty<BranoliaRecordMask>(BranoliaRecordMask.NONE);

        /// <summary>
        /// Attribute groups of the blind programmer's cue. SetBlind clears it on every call.
        /// </summary>
        [MenuProperty("BlindProgrammerMask", false)]
        private readonly MenuProperty<BranoliaRecordMask> blindProgrammerMask =
            new MenuProperty<BranoliaRecordMask>(BranoliaRecordMask.NONE);

        /// <summary>
        /// -1 means there is no restore point. Only values above zero are deleted on replacement or
        /// loaded by LoadLastRestorePoint.
        /// </summary>
        private int retorePointId = -1;

        /// <summary>
        /// While true, OutputStream reports Blind whatever the AB stream is.
        /// </summary>
        [MenuProperty("BlindActive", false)]
        private readonly MenuProperty<bool> blindActive = new MenuProperty<bool>(false);

        // Used to look up and set master properties
        //
        [MenuProperty("RateSettings.Speed", false)]
        private readonly MenuProperty<float> currentProgrammerSpeedProperty = new MenuProperty<float>(60f);

        // Used to look up and set master properties
        //
        [MenuProperty("RateSettings.EffectMultiplier", false)]
        private readonly MenuProperty<double> currentProgrammerEffectMultiplierProperty = new MenuProperty<double>(1d);

        // Used to look up and set master properties
        //
        [MenuProperty("RateSettings.SpeedMultiplier", false)]
        private readonly MenuProperty<double> currentProgrammerSpeedMultiplierProperty = new MenuProperty<double>(1d);

        // Used to look up and set master properties
        //
        [MenuProperty("RateSettings.SpeedSource", false)]
        private readonly MenuProperty<BranoliaSpeedSource> currentProgrammerSpeedSourceProperty =
            new MenuProperty<BranoliaSpeedSource>(BranoliaSpeedSource.NONE);

        // In programmer properties
        //
        [MenuProperty("RateSettings.SpeedInProgrammer", false)]
        private readonly MenuProperty<bool> speedInProgrammerProperty = new MenuProperty<bool>(false);

        // In programmer properties
        //
        [MenuProperty("RateSettings.EffectMultiplierInProgrammer", false)]
        private readonly MenuProperty<bool> effectMultiplierInProgrammerProperty = new MenuProperty<bool>(false);

        // In programmer properties
        //
        [MenuProperty("RateSettings.SpeedMultiplierInProgrammer", false)]
        private readonly MenuProperty<bool> speedMultiplierInProgrammerProperty = new MenuProperty<bool>(false);

        // In programmer properties
        //
        [MenuProperty("RateSettings.SpeedSourceInProgrammer", false)]
        private readonly MenuProperty<bool> speedSourceInProgrammerProperty = new MenuProperty<bool>(false);

        /// <summary>
        /// Holds one tap buffer per playback id. TapTempo creates each entry on the first tap,
        /// together with the callback that sends the computed BPM.
        /// </summary>
        private TapBufferDictionary<int> tapBuffer = new TapBufferDictionary<int>();
        /// <summary>
        /// Fixture ids found in the presets cue at the last UpdateFixturesinPresetCue, kept so
        /// fixtures that have since left the cue can have their preset level zeroed.
        /// </summary>
        private List<int> fixturesinPresetCue = new List<int>();

		#endregion Class variables
		
		
		#region Constructor/Disposers

		/// <summary>
		/// History must be assigned before its undo and redo events are hooked. Registration with
		/// the Provider and RefreshProperties come last, once the object is wired.
		/// </summary>
		public ProgrammerController(PlaybackController playbackController, PlaybackCueController cueController, HistoryController history)
            : base(playbackController, cueController)
        {
            // Undo and redo do not change the programmer; their handlers only republish
            // ProgrammerChanged so listeners refresh.
            this.History = history;
            this.History.UndoFired += new EventHandler(History_UndoFired);
            this.History.RedoFired += new EventHandler(History_RedoFired);

            this.RegisterInterfaces();
            this.RefreshProperties();
		}

        /// <summary>
        /// Does nothing else: no history hooks, no provider registration and no property refresh.
        /// </summary>
        public ProgrammerController()
        {
        }

        protected HistoryController History { get; set; }
		#endregion Constructor/Disposers
		
        
		#region Properties and menu properties and actions
        /// <summary>
        /// Write-only. It copies the five pairs from the server collection, building the presets
        /// pair from value.Presets, and records each pair's stream. Only after that does it select
        /// the normal programmer, so the change handler finds a stream for it.
        /// </summary>
        private ContextProgrammerCollection ContextProgrammerCollection
        {
            set
            {
                this.NormalProgrammerIds = value.LiveProgrammer;
                this.BlindProgrammerIds = value.BlindProgrammer;
                this.PresetsProgrammerIds = new BranoliaProgrammerIdPair(value.Presets);
                this.KeyFrameProgrammerIds = value.KeyFrameProgrammer;
                this.ABProgrammerIds = value.ABProgrammer;

                // The normal, blind and presets pairs map to Blind, key frame to KeyFrame and AB
                // to AbLive. If AB is still Empty and another pair is Empty too, that shared entry
                // ends as AbLive.
                this.programmerStreams[this.NormalProgrammerIds] = BranoliaOutputStream.Blind;
                this.programmerStreams[this.BlindProgrammerIds] = BranoliaOutputStream.Blind;
                this.programmerStreams[this.PresetsProgrammerIds] = BranoliaOutputStream.Blind;
                this.programmerStreams[this.KeyFrameProgrammerIds] = BranoliaOutputStream.KeyFrame;
                this.programmerStreams[this.ABProgrammerIds] = BranoliaOutputStream.AbLive;

                // Runs last so CurrentProgrammerIds_ValueChanged sees a filled programmerStreams
                // and the new pair values.
                this.CurrentProgrammerIds = this.NormalProgrammerIds;
            }
        }

        /// <summary>
        /// Assigning here triggers CurrentProgrammerIds_ValueChanged but not ProgrammerChanged. The
        /// SetCurrentProgrammer overloads add that event.
        /// </summary>
        public BranoliaProgrammerIdPair CurrentProgrammerIds
        {
            get { return currentProgrammerIds.Value; }
            set { currentProgrammerIds.Value = value; }
        }

        /// <summary>
        /// Looks up the new pair's stream and resolves its cue handle, then refreshes the local
        /// rate settings from the cached programmer info.
        /// </summary>
        [MenuPropertyChanged("CurrentProgrammerIds")]
        private void CurrentProgrammerIds_ValueChanged(object sender, EventArgs e)
        {
            BranoliaOutputStream currentStream;
            // A KeyFrame stream or a pair with no entry leaves VisualiserStream as it was. So
            // selecting the key frame programmer keeps showing the previous stream.
            if (this.programmerStreams.TryGetValue(this.CurrentProgrammerIds, out currentStream) &&
                currentStream != BranoliaOutputStream.KeyFrame)
            {
                this.VisualiserStream = currentStream;
            }

            // Clearing the handle first unhooks the old cue Info. It also makes the next
            // assignment count as a change, so ProgrammerCueInfo_Updated runs at once even if
            // GetHandle returns the same handle.
            CurrentProgrammerCueHandle = null;

            // An Empty pair leaves the handle null, which means no cue updates arrive until a real
            // programmer is selected.
            if(this.CurrentProgrammerIds != BranoliaProgrammerIdPair.Empty)
                CurrentProgrammerCueHandle = this.cueController.GetHandle(this.CurrentProgrammerIds.PlaybackId, this.CurrentProgrammerIds.CueId);

            // Update local copy of rate settings
            //
            this.FillRateSettings();
        }
 
        /// <summary>
        /// Only CurrentProgrammerIds_ValueChanged sets it; unchanged values raise no event.
        /// </summary>
        public BranoliaOutputStream VisualiserStream
        {
            get { return currentVisualiserStream; }
            private set
            {
                if (this.currentVisualiserStream != value)
                {
                    this.currentVisualiserStream = value;
                    RaiseVisualiserStreamChanged();
                }
            }
        }

        /// <summary>
        /// Raised by RaiseVisualiserStreamChanged only on a real change of VisualiserStream.
        /// </summary>
        public event EventHandler VisualiserStreamChangedChanged;
        private void RaiseVisualiserStreamChanged()
        {
            // The delegate is copied to a local before the null check, so a listener detaching
            // between the check and the call cannot cause a null call.
            var eh = VisualiserStreamChangedChanged;
            if (eh != null)
                eh(this, EventArgs.Empty);
        }

        /// <summary>
        /// The setters on these five pairs only store the value. They do not touch
        /// programmerStreams or the current programmer, so the ContextProgrammerCollection setter
        /// is the path that keeps them consistent.
        /// </summary>
        public BranoliaProgrammerIdPair NormalProgrammerIds
        {
            get { return normalProgrammerIds; }
            set { normalProgrammerIds = value; }
        }

        public BranoliaProgrammerIdPair BlindProgrammerIds
        {
            get { return blindProgrammerIds; }
            set { blindProgrammerIds = value; }
        }

        public BranoliaProgrammerIdPair PresetsProgrammerIds
        {
            get { return presetsProgrammerIds; }
            set { presetsProgrammerIds = value; }
        }

        public BranoliaProgrammerIdPair KeyFrameProgrammerIds
        {
            get { return keyFrameProgrammerIds; }
            set { keyFrameProgrammerIds = value; }
        }

        public BranoliaProgrammerIdPair ABProgrammerIds
        {
            get { return abProgrammerIds; }
            set { abProgrammerIds = value; }
        }

        #region Visualiser stream

        /// <summary>
        /// Gets the ouput stream that the Titan console should show.
        /// </summary>
        public BranoliaOutputStream OutputStream
        {
            // Blind takes precedence. For example, BlindActive true with abOutputStream AbLive
            // yields Blind, and false with AbLive yields AbLive.
            get { return this.BlindActive ? BranoliaOutputStream.Blind : this.ABOutputStream; }
        }

        /// <summary>
        /// This event must be raised when the visualiser stream is changed because the blind selection was made or an
        /// AB selection was made and committed.
        /// </summary>
        public event EventHandler<BranoliaOutputStream> OutputStreamChanged;

        /// <summary>
        /// This output stream refers to the current output stream either Live or AB Live.
        /// </summary>
        public BranoliaOutputStream ABOutputStream
        {
            // Raises events on every assignment, even an unchanged one. DiscardABMode relies on
            // this when it reassigns AbLive to republish and clear the AB mask.
            get { return this.abOutputStream; }
            set
            {
                this.abOutputStream = value;
                this.RaiseABOutputStreamChanged();
            }
        }

        /// <summary>
        /// This event must be raised when the ab output stream is chagned.
        /// </summary>
        public event EventHandler<Handles.EventArgs<BranoliaOutputStream>> ABOutputStreamChanged;

        /// <summary>
        /// Publishes the AB stream, then re-derives the AB flag and empties the AB mask.
        /// CommitABMode also calls it directly to republish after a commit.
        /// </summary>
        private void RaiseABOutputStreamChanged()
        {
            var eh = this.ABOutputStreamChanged;
            if (eh != null)
            {
                eh(this, new Handles.EventArgs<BranoliaOutputStream>(this.ABOutputStream));
            }

            // While blind, OutputStream is Blind whatever the AB stream is, so the
            // effective-stream event is held back. SetBlind raises it when blind ends.
            if (!this.BlindActive)
            {
                var ohc = OutputStreamChanged;
                if (ohc != null)
                {
                    ohc(this, this.ABOutputStream);
                }
            }

            // IsInABMode follows OutputStream, not ABOutputStream. Setting AbLive while blind
            // therefore leaves IsInABMode false.
            this.IsInABMode = this.OutputStream == BranoliaOutputStream.AbLive;
            this.ABProgrammerMask = BranoliaRecordMask.NONE;
        }

        #endregion Visualiser stream
        
        /// <summary>
        /// This checks if the levels being passed in are for the blind, live or AB programmer. The 
        /// functions also updates the levels AB mask based in other params.
        /// </summary>
        /// <param name="levels">The levels we need to check.</param>
        /// <param name="group">The group the levels represent.</param>
        /// <param name="updateAbMask">If the method should update the AB mask</param>
        /// <param name="inLiveProgrammer">Out the word if the levels are in the live programmer.</param>
        /// <param name="inAbProgrammer">Out the word if the levels are in the ab programmer.</param>
        /// <param name="inBlindProgrammer">Out the word if the levels are in the blind programmer.</param>
        public void GetInProgrammerFlags(ControlValue[] levels, BranoliaRecordMask group, bool updateAbMask, out bool inLiveProgrammer,
            out bool inAbProgrammer, out bool inBlindProgrammer)
        {
            // Every flag starts false, so any path that exits early, such as a null A value under
            // AbLive, reports nothing in any programmer.
            inLiveProgrammer = false;
            inAbProgrammer = false;
            inBlindProgrammer = false;

            // levels is indexed by FixtureParameterPlaybackType, and each stream reads only the
            // slots it needs.
            var currentOutStream = this.OutputStream;
            switch (currentOutStream)
            {
                case BranoliaOutputStream.Live:
                    var liveLevel = levels[(int)FixtureParameterPlaybackType.Normal];
                    // A level counts as live only if it is present, belongs to the normal
                    // programmer's playback and reports IsInProgrammer.
                    inLiveProgrammer = liveLevel != null && liveLevel.ProgrammerId == this.NormalProgrammerIds.PlaybackId && liveLevel.IsInProgrammer();
                    inAbProgrammer = false;
                    break;
                case BranoliaOutputStream.Blind:
                    var blindLevel = levels[(int)FixtureParameterPlaybackType.Blind];
                    // Blind reads only the Blind slot and checks it against the blind programmer's
                    // playback id.
                    inBlindProgrammer = blindLevel != null && blindLevel.ProgrammerId == this.BlindProgrammerIds.PlaybackId && blindLevel.IsInProgrammer();
                    break;
                case BranoliaOutputStream.AbLive:
                    // In AB, the Normal slot is the current A value and the AB slot is the pending
                    // B value. The AB mask is left untouched when A is null.
                    var currentANabValue = levels[(int)FixtureParameterPlaybackType.Normal];
                    if (currentANabValue != null)
                    {
                        inLiveProgrammer = currentANabValue.ProgrammerId == this.NormalProgrammerIds.PlaybackId && currentANabValue.IsInProgrammer();
                        var newBNabValue = levels[(int)FixtureParameterPlaybackType.AB];
                        if (newBNabValue != null)
                        {
                            // AB membership is judged only when A or B belongs to the AB
                            // programmer's playback; otherwise inAbProgrammer stays false.
                            if (currentANabValue.ProgrammerId == this.ABProgrammerIds.PlaybackId ||
                                     newBNabValue.ProgrammerId == this.ABProgrammerIds.PlaybackId)
                            {
                                // B counts as an AB change only if it is in the programmer and
                                // differs from A in display value or function. For example, A 50
                                // and B 50 with the same function is not an AB change.
                                inAbProgrammer = newBNabValue.IsInProgrammer() &&
                                    (currentANabValue.RangeValue.DisplayValue != newBNabValue.RangeValue.DisplayValue || currentANabValue.FunctionId != newBNabValue.FunctionId); 
                                // A B value that is in the programmer but equal to A is reported
                                // as live, as in the 50 and 50 case.
                                if (!inAbProgrammer && newBNabValue.IsInProgrammer()) inLiveProgrammer = true;
                            }

                            // Adds the group when the level is in AB and removes it otherwise. For
                            // example, a mask of Intensity|Colour checked for Colour with no AB
                            // change becomes Intensity.
                            if (updateAbMask)
                            {
                                if (inAbProgrammer)
                                {
                                    this.ABProgrammerMask |= group;
                                }
                                else if (this.ABProgrammerMask.HasFlag(group))
                                {
                                    this.ABProgrammerMask = this.ABProgrammerMask & ~group;
                                }
                            }
                        }
                        else
                        {
                            // With no B value, nothing is pending in AB and the mask is left as it
                            // is.
                            inAbProgrammer = false;
                        }
                    }
                    break;
                default:
                    // Reached only for stream values not handled above.
                    throw new NotImplementedException("You have to add a valid output stream to the switch");
            }
        }

        /// <summary>
        /// Gets if we are currently in AB Mode.
        /// </summary>
        public bool IsInABMode
        {
            get { return this.inABMode.Value; }
            private set { this.inABMode.Value = value; }
        }

        /// <summary>
        /// This activates AB mode for the current programmer.
        /// </summary>
        public void ActivateABMode()
        {
            // Blind is turned off first, with changes not sent live and a zero fade. This restores
            // the normal programmer before AB starts.
            if (this.BlindActive)
            {
                this.SetBlind(false, false, (BranoliaTimeSpan)TimeSpan.Zero, 0);
            }

            try
            {
                // The stream is switched before the programmer, so IsInABMode is already true when
                // ProgrammerChanged listeners run. The server is told last.
                this.ABOutputStream = BranoliaOutputStream.AbLive;

                this.SetCurrentProgrammer(this.ABProgrammerIds, CopySelectionType.CopyExistingSelection);
                this.TitanProgrammers.EnterABMode(this.NormalProgrammerIds, this.ABProgrammerIds, this.Session.ClientId);
            }
            catch (FaultException ex)
            {
                // Only a FaultException from the service is rolled back: local state returns to
                // Live and the normal programmer with its previous selection, and the message is
                // rethrown as a menu error. Other exceptions propagate with no rollback.
                this.ExitABState(CopySelectionType.RestorePreviousSelection); 
                throw new ObvolinMenuErrorReportException(ex.Message);
            }

        }

        /// <summary>
        /// This commits over the AB Mode.
        /// </summary>
        /// <param name="fadeTime">The fadeTime the over should take.</param>
        /// <param name="exitABMode">if we need to exit AB</param>
        public void CommitABMode(BranoliaTimeSpan fadeTime, bool exitABMode)
        {
            // Does nothing outside AB mode.
            if (this.IsInABMode)
            {
                this.TitanProgrammers.CommitABMode(this.Session.ClientId, this.NormalProgrammerIds, this.ABProgrammerIds, fadeTime, exitABMode);

                // When exiting, ExitABState already republishes through the ABOutputStream setter,
                // so the call below publishes a second time.
                if (exitABMode) this.ExitABState(CopySelectionType.CopyExistingSelection);

                // When staying in AB, this republishes AbLive and clears the AB mask now that its
                // changes are committed.
                this.RaiseABOutputStreamChanged();
            }
        }

        /// <summary>
        /// This methods activates AB Mode of the current programmer.
        /// </summary>
        public void EnterABMode()
        {
            // Guard that makes repeated calls harmless while AB is already active.
            if (!this.IsInABMode)
            {
                this.ActivateABMode();
            }
        }

        /// <summary>
        /// This methods exits AB Mode and restores the normal programmer.
        /// </summary>
        public void ExitABMode()
        {
            // Leaving AB this way discards the AB changes on the server rather than committing
            // them.
            if (this.IsInABMode)
            {
                this.DiscardABMode(exitABMode: true);
            }
        }

        /// <summary>
        /// This exit strategy converts to an "Normal" programmer state.
        /// </summary>
        /// <param name="selectionRestoreType">This paramas defines what is disaplyed as the live selection.</param>
        private void ExitABState(CopySelectionType selectionRestoreType)
        {
            // Live is set before the programmer switch, so IsInABMode is already false when
            // ProgrammerChanged fires.
            this.ABOutputStream = BranoliaOutputStream.Live;
            this.SetCurrentProgrammer(this.NormalProgrammerIds, selectionRestoreType);
        }

        /// <summary>
        /// This methods flips between the AB mode states. If in discards, else activates.
        /// </summary>
        /// <returns>Returns true if AB mode was just entered, else returns false.</returns>
        public bool EnterOrDiscardABMode()
        {
            // Returns the state AB was just put into: false after a discard and exit, true after
            // entering.
            if (this.IsInABMode)
            {
                this.DiscardABMode(exitABMode: true);
                return false;
            }
            else
            {
                this.ActivateABMode();
                return true;
            }
        }

        /// <summary>
        /// This mehtod toggles AB Mode. If not active it activates, else it commits.
        /// </summary>
        public void EnterOrCommitABMode()
        {
            // Commits with no fade and stays in AB mode, so repeated presses keep committing.
            if (this.IsInABMode) this.CommitABMode(BranoliaTimeSpan.Zero, exitABMode: false);
            else this.ActivateABMode();
        }

        /// <summary>
        /// This discards the current AB mode state.
        /// </summary>
        public void DiscardABMode()
        {
            // Discards the pending AB changes but stays in AB mode.
            if (this.IsInABMode)
            {
                this.DiscardABMode(exitABMode: false);
            }
        }

        /// <summary>
        /// This discard the current ab mode.
        /// </summary>
        /// <param name="exitABMode">If we want to exit the AB mode afterwards.</param>
        private void DiscardABMode(bool exitABMode)
        {
            // The server discards first. Then either the console leaves AB merging both
            // selections, or AbLive is reassigned, which republishes the stream and clears the AB
            // mask.
            this.TitanProgrammers.DiscardABMode(this.ABProgrammerIds, this.NormalProgrammerIds, exitABMode, this.Session.ClientId);

            if (exitABMode) this.ExitABState(CopySelectionType.MergeBothSelections);
            else this.ABOutputStream = BranoliaOutputStream.AbLive;
        }

        /// <summary>
        /// Passed straight to the service for this client, without checking IsInABMode.
        /// </summary>
        public void PreloadABState(BranoliaTimeSpan preloadTime)
        {
            TitanProgrammers.PreloadABState(this.Session.ClientId, preloadTime);
        }

        /// <summary>
        /// This is the current programmer mask. 
        /// </summary>
        public BranoliaRecordMask ProgrammerMask
        {
            get { return this.programmerMask.Value; }
            set { this.programmerMask.Value = value; }
        }

        /// <summary>
        /// This is the current ab programmer mask. This mask describes groups that have been changed in this ab mode.
        /// </summary>
        public BranoliaRecordMask ABProgrammerMask
        {
            get { return this.abProgrammerMask.Value; }
            set { this.abProgrammerMask.Value = value; }
        }

        /// <summary>
        /// This is the current blind programmer mask. This mask describes groups that have been changed over blind.
        /// </summary>
        public BranoliaRecordMask BlindProgrammerMask
        {
            get { return this.blindProgrammerMask.Value; }
            set { this.blindProgrammerMask.Value = value; }
        }

        /// <summary>
        /// This adds a group to the current programmer mask. It could also refer to the blind and ab mask sometimes.
        /// If you are in AB the AB mask will be used, else the programmer mask will be used,
        /// </summary>
        /// <param name="groupBit">The group flag to add.</param>
        public void AddGroupToContextMask(BranoliaRecordMask groupBit)
        {
            // The mask follows the effective stream, so blind wins over AB because OutputStream
            // reports Blind whenever BlindActive is set.
            if (this.OutputStream == BranoliaOutputStream.AbLive)
            {
                this.ABProgrammerMask |= groupBit;
            }
            else if (this.OutputStream == BranoliaOutputStream.Blind)
            {
                this.BlindProgrammerMask |= groupBit;
            }
            else
            {
                this.ProgrammerMask |= groupBit;
            }
        }

        /// <summary>
        /// This checks to see if the programmer is valid.
        /// </summary>
        /// <returns>Returns true if it is not empty.</returns>
        public bool IsCurrentProgrammerValid()
        {
            // Empty before InitialiseShow and after Reset.
            return this.CurrentProgrammerIds != BranoliaProgrammerIdPair.Empty;
        }

        /// <summary>
        /// This creates the clear options for the current programmer.
        /// </summary>
        public ClearOptions CreateClearOptionsForCurrentProgrammer()
        {
            // Only the current programmer pair is filled in; other options keep their defaults.
            var clearOptions = new ClearOptions { ProgrammerIds = CurrentProgrammerIds };
            return clearOptions;
        }

        private void History_RedoFired(object sender, EventArgs e)
        {
            // The programmer is not changed. The Redo event repeats the current pair with an Empty
            // previous pair and RestorePreviousSelection so listeners reload their state.
            this.OnProgrammerChanged(ProgrammerChangeEventTypes.Redo, this.CurrentProgrammerIds, BranoliaProgrammerIdPair.Empty, CopySelectionType.RestorePreviousSelection);
        }

        private void History_UndoFired(object sender, EventArgs e)
        {
            // Same as redo, with the Undo change type.
            this.OnProgrammerChanged(ProgrammerChangeEventTypes.Undo, this.CurrentProgrammerIds, BranoliaProgrammerIdPair.Empty, CopySelectionType.RestorePreviousSelection);
        }
        
        /// <summary>
        /// This event is raised when the current programmer is changed.
        /// </summary>
        public event EventHandler<ProgrammerChangedEventArgs> ProgrammerChanged;

        /// <summary>
        /// This raises the ProgrammerChanged event if subscribed to.
        /// </summary>
        protected void OnProgrammerChanged(ProgrammerChangeEventTypes changeType, BranoliaProgrammerIdPair programmer, BranoliaProgrammerIdPair previousProgrammer, CopySelectionType copySelectionType)
        {
            // Copies the delegate before the null check, so a listener detaching between the check
            // and the call cannot cause a null call.
            var eh = ProgrammerChanged;
            if(eh != null)
                eh(this, new ProgrammerChangedEventArgs{ ChangeType = changeType, Programmer = programmer, PreviousProgrammer = previousProgrammer, CopySelectionType =  copySelectionType});
        }

        [MenuAction("TryCue", typeof(VoidHandler), null)]
        public void TryCue()
        {
            // Stays Empty unless a stepped playback is being edited and its cue lookup succeeds.
            BranoliaProgrammerIdPair cuePair = BranoliaProgrammerIdPair.Empty;
            try
            {

                // The as cast yields null for any other handle type, and then the server gets an
                // Empty cue pair.
                SteppedPlaybackHandle playbackHandle = this.Provider.GetPropertyValue("Playbacks.PlaybackEdit.Handle") as SteppedPlaybackHandle;
                if (playbackHandle != null)
                {
                    // Among the cues matching the current step, the one with the highest CueNumber
                    // is used. Last throws on an empty result, and the catch below only logs that.
                    var step = this.Provider.GetPropertyFloat("Playbacks.PlaybackEdit.CurrentStep");
                    var playbackCue = playbackHandle.Info
                        .GetCuesByNumber(0, step).OrderBy(k => k.CueNumber).Last();

                    cuePair = new BranoliaProgrammerIdPair(playbackHandle.PlaybackId, playbackCue.Id);
                }
            }
            catch (Exception e)
            {
                // Errors are logged rather than rethrown, so the finally call still runs.
                ExceptionManager.LogException(e, TraceEventType.Error);
            }
            finally
            {
                // Pass a 'try cue' shortcut to the server.
                //
                this.TitanProgrammers.TryCue(this.CurrentProgrammerIds, cuePair, this.ABOutputStream, Session.ClientId);
            }
        }

        /// <summary>
        /// This pushes the current programmer on the stack and sets the new programmer.
        /// </summary>
        /// <param name="ProgrammerIds">The programmers that must be set.</param>
        public void SetCurrentProgrammer(BranoliaProgrammerIdPair ProgrammerIds, CopySelectionType copySelectionType)
        {
            // Does nothing when the pair is unchanged. Otherwise the menu property change handler
            // runs first, updating the stream, cue handle and rate settings, and only then is
            // ProgrammerChanged raised with the previous pair.
            BranoliaProgrammerIdPair currentProgrammerPair = this.CurrentProgrammerIds;

            if (currentProgrammerPair != ProgrammerIds)
            {
                this.CurrentProgrammerIds = ProgrammerIds;
                this.OnProgrammerChanged(ProgrammerChangeEventTypes.Select, ProgrammerIds, currentProgrammerPair, copySelectionType);
            }
        }

        /// <summary>
        /// Same as the overload above but with a caller-chosen change type; SetBlind uses it with
        /// Blind.
        /// </summary>
        public void SetCurrentProgrammer(ProgrammerChangeEventTypes ChangeEvent, BranoliaProgrammerIdPair ProgrammerIds, CopySelectionType copySelectionType)
        {
            BranoliaProgrammerIdPair currentProgrammerPair = this.CurrentProgrammerIds;

            if (currentProgrammerPair != ProgrammerIds)
            {
                this.CurrentProgrammerIds = ProgrammerIds;
                this.OnProgrammerChanged(ChangeEvent, ProgrammerIds, currentProgrammerPair, copySelectionType);
            }
        }

        /// <summary>
        /// This sets and cleans up the current restore point.
        /// </summary>
        public int CurrentRestorePointId
        {
            // Replacing an id above zero deletes that restore point on the server. For example,
            // going from 7 to 9 deletes 7, assigning 7 again does nothing, and assigning -1
            // deletes 7 and leaves none.
            get { return this.retorePointId; }
            set
            {
                if (this.retorePointId != value)
                {
                    if (this.retorePointId > 0)
                    {
                        this.TitanProgrammers.DeleteRestorePoint(this.retorePointId, Session.ClientId);
                    }

                    this.retorePointId = value;
                }
            }
        }

        /// <summary>
        /// This saves a restore point.
        /// </summary>
        /// <param name="includePaletteReferenceInSnapShot"></param>
        [MenuAction("SaveRestorePoint", typeof(BooleanHandler), null)]
        public void SaveRestorePoint(bool includePaletteReferenceInSnapShot)
        {
            // The server snapshots the current programmer, and the new id replaces, and so
            // deletes, the previous restore point.
            this.CurrentRestorePointId = TitanProgrammers.SaveRestorePoint(CurrentProgrammerIds, includePaletteReferenceInSnapShot, Session.ClientId);
        }

        /// <summary>
        /// This loads the last recording restore point.
        /// </summary>
        [MenuAction("LoadLastRestorePoint", typeof(VoidHandler), null)]
        public void LoadLastRestorePoint()
        {
            // Only an existing restore point is loaded. It is not deleted, so it can be loaded
            // again.
            if (this.CurrentRestorePointId > 0)
            {
                TitanProgrammers.LoadRestorePoint(this.retorePointId, RestoreMode.RestoreSelection, CurrentProgrammerIds, Session.ClientId);
                // The Restore event tells listeners to reload the restored selection.
                this.OnProgrammerChanged(ProgrammerChangeEventTypes.Restore, CurrentProgrammerIds, BranoliaProgrammerIdPair.Empty, CopySelectionType.RestorePreviousSelection);
            }
        }

        /// <summary>
        /// This checks pulls the blind property value from the provider
        /// </summary>
        public bool BlindActive
        {
            get { return this.blindActive.Value; }
            // Written with Owner credentials rather than as a plain Value assignment.
            set { this.blindActive.SetValue(value, MenuPropertyAuthorCredentials.Owner); }
        }
        
        /// <summary>
        /// This methods sets the output to 'BLIND' mode (or not).
        /// </summary>
        /// <param name="setChangesLive"></param>
        /// <param name="fadeTime"></param>
        [MenuAction("SetBlindMode", null), Obsolete("Please use SetBlind instead.")]
        public void SetBlindMode(bool setChangesLive, float fadeTime)
        {
            // The enabled state comes from the current BlindActive value. The float fade is
            // wrapped as a manual BranoliaTimeSpan, and the overlap is 100, which SetBlind divides
            // down to 1.
            SetBlind(enabled: BlindActive,
                     setChangesLive: setChangesLive,
                     fadeTime: new BranoliaTimeSpan(BranoliaTimeUsage.Manual, fadeTime),
                     fixtureOverlap: 100f);
        }

        [MenuAction("SetBlind", null)]
        public void SetBlind(bool enabled, bool setChangesLive, BranoliaTimeSpan fadeTime, float fixtureOverlap)
        {
            // Throws before any server or local change while key frame shapes are being edited.
            if (CurrentProgrammerIds == KeyFrameProgrammerIds)
            {
                throw new ObvolinMenuUpRootReportException("Blind mode cannot be changed while editing key frame shapes.");
            }

            // Three paths: enable blind; leave blind sending the blind changes live; or leave
            // blind dropping them.
            if (enabled)
            {
                // Turns blind on on the server, then makes the blind programmer current with an
                // empty selection.
                this.TitanProgrammers.SetBlindMode(enabled, this.BlindProgrammerIds, Session.ClientId);
                SetCurrentProgrammer(ProgrammerChangeEventTypes.Blind, this.blindProgrammerIds, CopySelectionType.WipeSelection);
            }
            else if (setChangesLive)
            {
                // Commits the blind programmer into the normal one. Fixture overlap is a
                // percentage divided by 100, so 50 is sent as 0.5, and fade is sent in seconds.
                // This path does not call SetBlindMode.
                TitanProgrammers.CommitProgrammer(this.BlindProgrammerIds, this.NormalProgrammerIds,
                                                  fadeTime.TotalSeconds, fixtureOverlap / 100, Session.ClientId);
                SetCurrentProgrammer(ProgrammerChangeEventTypes.Blind, this.NormalProgrammerIds,
                                     CopySelectionType.MergeBothSelections);
            }
            else
            {
                // Turns blind off on the server and returns to the normal programmer with its
                // previous selection.
                this.TitanProgrammers.SetBlindMode(enabled, this.blindProgrammerIds, Session.ClientId);
                SetCurrentProgrammer(ProgrammerChangeEventTypes.Blind, this.normalProgrammerIds,
                                     CopySelectionType.RestorePreviousSelection);
            }

            // The blind mask is cleared on every path.
            this.BlindProgrammerMask = BranoliaRecordMask.NONE;

            // BlindActive changes only after the programmer switch, so ProgrammerChanged listeners
            // still see the old value. The effective stream is then published even if it did not
            // change.
            this.BlindActive = enabled;
            var ch = OutputStreamChanged;
            if (ch != null)
            {
                ch(this, this.OutputStream);
            }
        }

        /// <summary>
        /// Only the current programmer's info feeds the rate settings. If the cast gives null,
        /// FillRateSettings falls back to the cached item.
        /// </summary>
        protected override void FillInSpecificInfo(PlaybackStateInfo playbackInfo, int id)
        {
            if (id == this.CurrentProgrammerIds.PlaybackId)
            {
                this.FillRateSettings(playbackInfo as ProgrammerStateInfo);
            }
        }

        protected override StateInfo CreateInfoItem()
        {
            // Info items are ProgrammerStateInfo, which FillInSpecificInfo and FillRateSettings
            // cast to.
            return new ProgrammerStateInfo();
        }

        /// <summary>
        /// Called from the constructor, to register the interfaces that this controller provides.
        /// </summary>
        public override void RegisterInterfaces()
        {
            // Registers this controller with the Provider.
            Provider.RegisterProvider(this);
        }

        /// <summary>
        /// Gets the node name that represents this controller in the xml.
        /// </summary>
        public override string XmlNodeName
        {
            get { return NodeName; }
        }

        /// <summary>
        /// Called to reset this controller's models.
        /// </summary>
        public override void Reset()
        {
            // The base class is reset first. The AB stream is then written to its field directly,
            // so no stream events fire, and the handles are nulled, which unhooks their cue Info
            // events.
            base.Reset();
            this.abOutputStream = BranoliaOutputStream.Live;
            this.CurrentProgrammerCueHandle = null;
            this.LiveProgrammerCueHande = null;

            this.NormalProgrammerIds = BranoliaProgrammerIdPair.Empty;
            this.BlindProgrammerIds = BranoliaProgrammerIdPair.Empty;
            this.PresetsProgrammerIds = BranoliaProgrammerIdPair.Empty;
            this.KeyFrameProgrammerIds = BranoliaProgrammerIdPair.Empty;
            this.ABProgrammerIds = BranoliaProgrammerIdPair.Empty;
            // Clears the current programmer after the other pairs and before the stream map is
            // emptied; properties are refreshed last.
            this.CurrentProgrammerIds = BranoliaProgrammerIdPair.Empty;
            this.programmerStreams.Clear();

            this.RefreshProperties();
		}

		/// <summary>
        /// Called to Initialise the current show.
        /// </summary>
        public override void InitialiseShow()
        {
            // Order matters. The server's programmer pairs must be loaded, which also selects the
            // normal programmer, before handles are claimed and the Initialise event goes out with
            // a wiped selection.
            base.InitialiseShow();
            this.ContextProgrammerCollection = TitanProgrammers.GetPanelProgrammerPlaybacks(this.Session.ClientId);
            this.ClaimProgrammerHandles();

            this.OnProgrammerChanged(ProgrammerChangeEventTypes.Initialise, CurrentProgrammerIds, BranoliaProgrammerIdPair.Empty,
                                       CopySelectionType.WipeSelection);
        }

        /// <summary>
        /// Called when the script engine disposses all of its resources.
        /// </summary>
        /// <param name="disposing"></param>
        public override void Dispose(bool disposing)
        {
            // Handle cleanup runs only for a real dispose and only once. The finally block marks
            // this disposed and disposes the base class even if the cleanup throws.
            try
            {
                if (disposing && !this.disposed)
                {
                    // Nulling the handles unhooks ProgrammerCueInfo_Updated from their cue Info.
                    this.CurrentProgrammerCueHandle = null;
                    this.LiveProgrammerCueHande = null;
                }
            }
            finally
            {
                this.disposed = true;
                base.Dispose(disposing);
            }
        }
        #endregion
        #region private members
        /// <summary>
        /// Skipped when there is no current programmer. It claims light handles for the current,
        /// blind (flagged true) and key frame programmers, but not for AB or presets.
        /// </summary>
        internal void ClaimProgrammerHandles()
        {
            if (this.CurrentProgrammerIds != BranoliaProgrammerIdPair.Empty)
            {
                ProgrammerHandle normalProgrammerHandle = new ProgrammerHandle(CurrentProgrammerIds, false);
                ProgrammerHandle blindProgrammerHandle = new ProgrammerHandle(BlindProgrammerIds, true);
                ProgrammerHandle keyFrameProgrammerHandle = new ProgrammerHandle(KeyFrameProgrammerIds, false);
                cueController.Handles.ClaimHandleLight(normalProgrammerHandle);
                cueController.Handles.ClaimHandleLight(blindProgrammerHandle);
                cueController.Handles.ClaimHandleLight(keyFrameProgrammerHandle);
                // Nulling before each assignment makes the setters re-subscribe and immediately
                // run ProgrammerCueInfo_Updated, even when GetHandle returns the same handle.
                this.CurrentProgrammerCueHandle = null;
                this.CurrentProgrammerCueHandle = this.cueController.GetHandle(this.CurrentProgrammerIds.PlaybackId, this.CurrentProgrammerIds.CueId);
                this.LiveProgrammerCueHande = null;
                // The live handle always tracks the normal programmer, so ProgrammerMask keeps
                // following the normal cue while blind or AB is current.
                this.LiveProgrammerCueHande = this.cueController.GetHandle(this.NormalProgrammerIds.PlaybackId, this.NormalProgrammerIds.CueId);
            }
        }

        /// <summary>
        /// The programmer grouplist is a cue within the playback controller.
        /// We need to update the context mask when it's info changes.
        /// </summary>
        private PlaybackCueHandle CurrentProgrammerCueHandle
        {
            get
            {
                return currentProgrammerCueHandle;
            }
            // The setter moves the SelfUpdated subscription from the old Info to the new one. It
            // then calls the handler at once with the new Info, even a null one, so the masks
            // reflect the new cue immediately.
            set
            {
                // its changing
                if (this.currentProgrammerCueHandle != value)
                {
                    // remove self from current cue
                    if (this.currentProgrammerCueHandle != null && this.currentProgrammerCueHandle.Info != null)
                        this.currentProgrammerCueHandle.Info.SelfUpdated -= ProgrammerCueInfo_Updated;

                    this.currentProgrammerCueHandle = value;

                    // add self to new cue handle...
                    if (this.currentProgrammerCueHandle != null)
                    {
                        if (this.currentProgrammerCueHandle.Info != null)
                            this.currentProgrammerCueHandle.Info.SelfUpdated += ProgrammerCueInfo_Updated;

                        // Call the event manually to get latest
                        this.ProgrammerCueInfo_Updated(this.currentProgrammerCueHandle.Info, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Handle when programmer cue info has been updated
        /// </summary>
        private void ProgrammerCueInfo_Updated(object sender, EventArgs e)
        {
            // Shared by the current and live handles. The sender is the cue Info, so which mask is
            // updated depends only on its cue id.
            PlaybackCueStateInfo cueInfo = sender as PlaybackCueStateInfo;

            if (cueInfo != null && cueInfo.Cue != null)
            {
                // Update context mask
                if (cueInfo.Id == this.NormalProgrammerIds.CueId)
                {
                    ProgrammerMask = cueInfo.Cue.AttributeGroups;
                }
                else if (cueInfo.Id == this.BlindProgrammerIds.CueId)
                {
                    // Update context mask
                    BlindProgrammerMask = cueInfo.Cue.AttributeGroups;
                }

                // Update current programmer speed multiplier if it's changed
                if (cueInfo.Id == this.CurrentProgrammerIds.CueId)
                {
                    // Written as Owner so EffectMultiplier_ValueChanged does not send the value
                    // back to the server. The info item is then refreshed.
                    this.currentProgrammerEffectMultiplierProperty.SetValue(cueInfo.Cue.SpeedMultiplier, MenuPropertyAuthorCredentials.Owner);

                    this.CreateOrUpdateInfoItemAsync(this.CurrentProgrammerIds.PlaybackId);
                }
            }
            else
            {
                // A null Info or cue clears ProgrammerMask, whichever handle reported it, unless
                // the AB programmer is current.
                if (this.CurrentProgrammerIds != this.ABProgrammerIds)
                {
                    ProgrammerMask = BranoliaRecordMask.NONE;
                }
            }
        }

        public PlaybackCueHandle GetProgrammerCueHandle()
        {
            // A handle whose Info has gone is looked up again; the setter re-subscribes if a
            // different handle comes back. A null handle is returned as null with no lookup.
            if (CurrentProgrammerCueHandle != null && CurrentProgrammerCueHandle.Info == null)
            {
                CurrentProgrammerCueHandle =
                    this.cueController.GetHandle(this.CurrentProgrammerIds.PlaybackId, this.CurrentProgrammerIds.CueId);
            }

            return CurrentProgrammerCueHandle;
        }


        public PlaybackCueFixtureHandle GetProgrammerCueFixtureHandle(int fixtureId)
        {
            // Looks up the fixture's entry in the current programmer's cue.
            return this.cueController.CueFixtureController.GetPlaybackCueFixtureHandle(this.CurrentProgrammerIds.CueId,
                                                                                        fixtureId);
        }

        public PlaybackCueHandle GetProgrammerCueHandle(int playbackId, int cueId)
        {
            // Plain lookup of any playback cue; it does not touch the cached handles.
            return this.cueController.GetHandle(playbackId, cueId);
        }

        /// <summary>
        /// Programmer is visualising from this cue.
        /// </summary>
        private PlaybackCueHandle LiveProgrammerCueHande
        {
            // Write-only mirror of the CurrentProgrammerCueHandle setter: it moves the SelfUpdated
            // subscription and calls the handler at once with the new Info.
            set
            {
                // its changing
                if (this.liveProgrammerCueHandle != value)
                {
                    // remove self from currentlive cue
                    if (this.liveProgrammerCueHandle != null && this.liveProgrammerCueHandle.Info != null)
                        this.liveProgrammerCueHandle.Info.SelfUpdated -= ProgrammerCueInfo_Updated;

                    this.liveProgrammerCueHandle = value;

                    // add self to new cue handle...
                    if (this.liveProgrammerCueHandle != null)
                    {
                        if (this.liveProgrammerCueHandle.Info != null)
                            this.liveProgrammerCueHandle.Info.SelfUpdated += ProgrammerCueInfo_Updated;

                        // Call the event manually to get latest
                        this.ProgrammerCueInfo_Updated(this.liveProgrammerCueHandle.Info, EventArgs.Empty);
                    }
                }
            }
        }


        #endregion private members

        #region Rate settings in programmer

        #region Current programmers speed and speed source


        public float CurrentProgrammerSpeed
        {
            get { return this.currentProgrammerSpeedProperty.Value; }
            // Public setters assign Value directly. Values read from the server go through
            // SetValue with Owner credentials in FillRateSettings.
            set { this.currentProgrammerSpeedProperty.Value = value; }
        }

        // Handles updates to menu master property from elsewhere, ie user typed directly into the text property.
        // We assume that whatever master property everyone else is watching has changed as well.
        //
        [MenuPropertyChanged("RateSettings.Speed", "Set Programmer Speed")]
        protected void Speed_ValueChanged(object sender, EventArgs args)
        {
            // Only edits by authors other than Owner are sent. Values that FillRateSettings wrote
            // as Owner are not sent back to the server.
            ActionParameterChangedEventArgs parameterEvent = args as ActionParameterChangedEventArgs;
            if (parameterEvent != null && parameterEvent.Author != MenuPropertyAuthorCredentials.Owner)
            {
                // This will set the value on the server
                this.CueLibrary.SetPlaybackPropertyValue(Session.CreatePropertyEditToken(CurrentProgrammerIds.PlaybackId, PlaybackProperties.BPM), 
                    this.CurrentProgrammerIds.PlaybackId, new TitanProperty<PlaybackProperties>(PlaybackProperties.BPM, this.CurrentProgrammerSpeed));
            }
        }

        public double CurrentProgrammerEffectMultiplier
        {
            get { return this.currentProgrammerEffectMultiplierProperty.Value; }
            set { this.currentProgrammerEffectMultiplierProperty.Value = value; }
        }

        [MenuPropertyChanged("RateSettings.EffectMultiplier", "Set Programmer Effect Multiplier")]
        protected void EffectMultiplier_ValueChanged(object sender, EventArgs args)
        {
            // The effect multiplier is stored on the current programmer's cue as the
            // SpeedMultiplier cue property, with an edit token keyed by the cue id.
            ActionParameterChangedEventArgs parameterEvent = args as ActionParameterChangedEventArgs;
            if (parameterEvent != null && parameterEvent.Author != MenuPropertyAuthorCredentials.Owner)
            {
                // This will set the value on the server
                this.CueLibrary.SetPlaybackCuePropertyValue(
                    Session.CreatePropertyEditToken(CurrentProgrammerIds.CueId, PlaybackCueProperties.SpeedMultiplier),
                    this.CurrentProgrammerIds.PlaybackId, this.CurrentProgrammerIds.CueId,
                    new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.SpeedMultiplier,
                    this.CurrentProgrammerEffectMultiplier));
            }
        }

        public double CurrentProgrammerSpeedMultiplier
        {
            get { return this.currentProgrammerSpeedMultiplierProperty.Value; }
            set { this.currentProgrammerSpeedMultiplierProperty.Value = value; }
        }

        [MenuPropertyChanged("RateSettings.SpeedMultiplier", "Set Programmer Speed Multiplier")]
        protected void SpeedMultiplier_ValueChanged(object sender, EventArgs args)
        {
            // Unlike the effect multiplier, this is a playback property, keyed by the programmer's
            // playback id.
            ActionParameterChangedEventArgs parameterEvent = args as ActionParameterChangedEventArgs;
            if (parameterEvent != null && parameterEvent.Author != MenuPropertyAuthorCredentials.Owner)
            {
                // This will set the value on the server
                this.CueLibrary.SetPlaybackPropertyValue(Session.CreatePropertyEditToken(CurrentProgrammerIds.PlaybackId, PlaybackProperties.SpeedMultiplier),
                    this.CurrentProgrammerIds.PlaybackId, new TitanProperty<PlaybackProperties>(PlaybackProperties.SpeedMultiplier, this.CurrentProgrammerSpeedMultiplier));
            }
        }

        public BranoliaSpeedSource CurrentProgrammerSpeedSource
        {
            get { return this.currentProgrammerSpeedSourceProperty.Value; }
            set { this.currentProgrammerSpeedSourceProperty.Value = value; }
        }

        // Handles updates to menu master property from elsewhere, ie user typed directly into the text property.
        // We assume that whatever master property everyone else is watching has changed as well.
        //
        [MenuPropertyChanged("RateSettings.SpeedSource", "Set Programmer Speed Source")]
        protected void SpeedSource_ValueChanged(object sender, EventArgs args)
        {
            // The speed source is cast to BranoliaMaster for the server. The master highlight
            // below is updated for every change, including Owner-authored ones.
            ActionParameterChangedEventArgs parameterEvent = args as ActionParameterChangedEventArgs;
            if (parameterEvent != null && parameterEvent.Author != MenuPropertyAuthorCredentials.Owner)
            {
                // This will set the value on the server
                this.CueLibrary.SetPlaybackPropertyValue(Session.CreatePropertyEditToken(CurrentProgrammerIds.PlaybackId, PlaybackProperties.SpeedSource), this.CurrentProgrammerIds.PlaybackId,
                    new TitanProperty<PlaybackProperties>(PlaybackProperties.SpeedSource, (BranoliaMaster)this.CurrentProgrammerSpeedSource));
            }
            // Update playback controller buttons which are currently used as speed sources
            //
            this.playbackController.Masters.UpdateProgrammerSpeedSourceHighlight(CurrentProgrammerSpeedSource);
        }

        [MenuAction("RateSettings.SetSpeedSource", "Set Programmer Speed Source")]
        public bool SetProgrammerSpeedSource(MasterHandle masterHandle)
        {

            // Only masters marked as speed sources are accepted. Assigning the property starts the
            // change handler, which writes the source to the server.
            if (masterHandle.Master.IsSpeedSource)
            {
                this.CurrentProgrammerSpeedSource = (BranoliaSpeedSource)masterHandle.Master;
                return true;
            }
            return false;
        }

        [MenuAction("RateSettings.OffSpeedSource", "Set Programmer Speed Source")]
        public bool OffSpeedSource(MasterHandle masterHandle)
        {

            // The handle is checked only for being a speed source, not for being the current
            // source. The programmer's source is cleared to NONE either way.
            if (masterHandle.Master.IsSpeedSource)
            {
                this.CurrentProgrammerSpeedSource = BranoliaSpeedSource.NONE;

                // This will set the in programmer flags
                var tagRequest = CueLibrary.TagRateSettingsIntoProgrammer(this.CurrentProgrammerIds,
                                   BranoliaProgrammerRateSettings.SPEED_SOURCE);
                this.UpdateInProgrammerRateSettingFlags(tagRequest);

                return true;
            }
            return false;
        }

        #endregion Current programmers speed and speed source

        #region Programmer rate settings properties that are in programmer

        /// <summary>
        /// Used to show if speed value exists in programmer
        /// </summary>
        public bool SpeedInProgrammer
        {
            get { return this.speedInProgrammerProperty.Value; }
            set { this.speedInProgrammerProperty.Value = value; }
        }

        /// <summary>
        /// Used to show if effect multiplier value exists in programmer
        /// </summary>
        public bool EffectMultiplierInProgrammer
        {
            get { return this.effectMultiplierInProgrammerProperty.Value; }
            set { this.effectMultiplierInProgrammerProperty.Value = value; }
        }

        /// <summary>
        /// Used to show if speed multiplier value exists in programmer
        /// </summary>
        public bool SpeedMultiplierInProgrammer
        {
            get { return this.speedMultiplierInProgrammerProperty.Value; }
            set { this.speedMultiplierInProgrammerProperty.Value = value; }
        }

        /// <summary>
        /// Used to show if speed source value exists in programmer
        /// </summary>
        public bool SpeedSourceInProgrammer
        {
            get { return this.speedSourceInProgrammerProperty.Value; }
            set { this.speedSourceInProgrammerProperty.Value = value; }
        }
        #endregion Programmer rate settings properties that are in programmer

        private void UpdateInProgrammerRateSettingFlags(BranoliaProgrammerRateSettings inProgrammer)
        {
            // Each flag tests one bit. For example, SPEED|SPEED_SOURCE sets SpeedInProgrammer and
            // SpeedSourceInProgrammer to true and the other two to false.
            SpeedInProgrammer = ((inProgrammer & BranoliaProgrammerRateSettings.SPEED) != 0);
            EffectMultiplierInProgrammer = ((inProgrammer & BranoliaProgrammerRateSettings.EFFECT_MULTIPLIER) != 0);
            SpeedMultiplierInProgrammer = ((inProgrammer & BranoliaProgrammerRateSettings.SPEED_MULTIPLIER) != 0);
            SpeedSourceInProgrammer = ((inProgrammer & BranoliaProgrammerRateSettings.SPEED_SOURCE) != 0);
        }

        [MenuAction("RateSettings.TapTempo", "Adjust Programmer Speed")]
        public void TapTempo()
        {
            // Get the current time in local time zone and convert that to the time zone of the server
            var currentTime = DateTime.Now;

            // Taps are ignored while there is no current programmer.
            if (!CurrentProgrammerIds.IsEmpty)
            {
                int playbackId = this.CurrentProgrammerIds.PlaybackId;
                // One buffer is created per playback id, seeded with the current speed. Its
                // callback keeps the id it was created with, so later taps reuse it.
                if (!tapBuffer.Contains(playbackId))
                {
                    tapBuffer.Add(playbackId, this.CurrentProgrammerSpeed, (id, bpm, time) => 
                    { 
                        #region avoid round trip issues
                        // The BPM is clamped to 0 through 3600 before sending. For example, 4000
                        // is sent as 3600 and -5 as 0, together with the sync time.
                        if (bpm > 3600) bpm = 3600;  
                        if (bpm < 0) bpm = 0;
                        #endregion 

                        this.CueLibrary.SetPlaybackSpeedAndSync(
                            Session.CreatePropertyEditToken(id, PlaybackProperties.BPM), id, (float)bpm, time);
                    });
                }
                // The timestamp was taken when the method was entered and is converted to server
                // time before being recorded.
                tapBuffer.Tap(playbackId, this.Session.ConvertLocalTimeToServerTime(currentTime));
            }
        }

        /// <summary>
        /// Read 'Programmer' state from da wire
        /// </summary>
        private void FillRateSettings(ProgrammerStateInfo programmerStateInfo = null)
        {
            // Playback ids of zero or below, including an Empty pair, skip the refresh.
            if (this.CurrentProgrammerIds.PlaybackId > 0)
            {
                if (programmerStateInfo == null)
                {
                    StateInfo stateInfo = null;
                    if (TryGetInfoItem(this.CurrentProgrammerIds.PlaybackId, out stateInfo))
                    {
                        programmerStateInfo = stateInfo as ProgrammerStateInfo;
                    }
                }
                
                // Speed, speed multiplier and speed source are written as Owner so the change
                // handlers do not echo them back. The effect multiplier comes from
                // ProgrammerCueInfo_Updated instead.
                if (programmerStateInfo != null && programmerStateInfo.ProgrammerInfo != null)
                {
                    this.currentProgrammerSpeedProperty.SetValue(programmerStateInfo.ProgrammerInfo.Bpm, MenuPropertyAuthorCredentials.Owner);
                    this.currentProgrammerSpeedMultiplierProperty.SetValue(programmerStateInfo.ProgrammerInfo.SpeedMultiplier, MenuPropertyAuthorCredentials.Owner);
                    this.currentProgrammerSpeedSourceProperty.SetValue((BranoliaSpeedSource)programmerStateInfo.ProgrammerInfo.SpeedSource, MenuPropertyAuthorCredentials.Owner);
                    this.UpdateInProgrammerRateSettingFlags(programmerStateInfo.ProgrammerInfo.RateSettingsInProgrammer);
                }
            }
        }
        #endregion Rate settings in programmer

        #region Playback event handling

        /// <summary>
        /// Moves the two playback event handlers from the old client to the new one. Assigning the
        /// same client does nothing.
        /// </summary>
        protected override Session.TitanClientAdaptor<IPlaybackEvents,
            INotifyPlaybackEventsEvents> PlaybackEventsClient
        {
            get { return base.PlaybackEventsClient; }
            set
            {
                if (PlaybackEventsClient != value)
                {
                    if (PlaybackEventsClient != null)
                    {
                        PlaybackEventsClient.CallbackEvents.PlaybackCueChanged -= OnPlaybackCueChanged;
                        PlaybackEventsClient.CallbackEvents.PlaybackChanged -= OnPlaybackChanged;
                    }
                    base.PlaybackEventsClient = value;
                    if (PlaybackEventsClient != null)
                    {
                        PlaybackEventsClient.CallbackEvents.PlaybackCueChanged += OnPlaybackCueChanged;
                        PlaybackEventsClient.CallbackEvents.PlaybackChanged += OnPlaybackChanged;
                    }
                }
            }
        }
        #endregion Playback event handling

        #region Titan client and event handling

        /// <summary>
        /// Null before the session connects and after it disconnects. The methods here call through
        /// it without null checks, so they need a connected session.
        /// </summary>
        public virtual IProgrammer TitanProgrammers
        {
            get { return titanProgrammersClient == null ? null : titanProgrammersClient.Client; }
        }

        private TitanClientAdaptor<IProgrammer, INullInterface> titanProgrammersClient;

        protected override void OnSessionConnected(object sender, EventArgs e)
        {
            // The clients are created before PlaybackEventsClient is assigned; that assignment
            // hooks the change handlers through the override above.
            titanProgrammersClient = Session.GetClient<IProgrammer>();
            titanCueLibraryClient = Session.GetClient<ICueLibrary>();
            PlaybackEventsClient = Session.GetClient<IPlaybackEvents,
                INotifyPlaybackEventsEvents>(
                registerDataClient: c =>
                {
                    // Subscribes to both playback events with an allow-all filter for this client,
                    // and unsubscribes from the same two on unregister.
                    c.Subscribe(PlaybackEvents.PlaybackChanged, SubscriptionType: new BranoliaAllowAllEventFilter(), clientId: Session.ClientId.ClientId, merge: false);
                    c.Subscribe(PlaybackEvents.PlaybackCueChanged, SubscriptionType: new BranoliaAllowAllEventFilter(), clientId: Session.ClientId.ClientId, merge: false);
                },
               unRegisterDataClient: c =>
               {
                   c.UnSubscribe(PlaybackEvents.PlaybackChanged, clientId: Session.ClientId.ClientId);
                   c.UnSubscribe(PlaybackEvents.PlaybackCueChanged, clientId: Session.ClientId.ClientId);
               }
                );
            RefreshProperties();
        }

        protected override void OnSessionDisconnected(object sender, EventArgs e)
        {
            // Setting null through the override unhooks both playback event handlers.
            PlaybackEventsClient = null;
            titanCueLibraryClient = null;
            titanProgrammersClient = null;
        }

        private void OnPlaybackChanged(object sender, PlaybackChangedEventArgs e)
        {
            var evData = e.PlaybackInfo;

            // Only programmer playbacks whose id matches the current programmer refresh its info
            // item. An exception is logged and stops the rest of the batch.
            if (evData != null && evData.Items != null)
            {
                try
                {
                    foreach (var playback in evData.Items)
                    {
                        // Is it a programmer
                        if (playback.PlaybackType == BranoliaPlaybackType.PROGRAMMER)
                        {
                            // Is it this controllers current programmer, update it.
                            if (playback.PlaybackId == this.CurrentProgrammerIds.PlaybackId)
                            {
                                this.CreateOrUpdateInfoItemAsync(playback.PlaybackId);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                }
            }
        }

        private void OnPlaybackCueChanged(object sender, PlaybackCueChangedEventArgs e)
        {
            var evData = e.PlaybackInfo;

            if (evData != null && evData.Items != null)
            {
                try
                {
                    foreach (var playbackCue in evData.Items)
                    {
                        // Only presets programmer changes made by other clients are handled.
                        // UniqueInvoke is keyed by cue id, and an exception stops the rest of the
                        // batch.
                        if (playbackCue.PlaybackId == this.PresetsProgrammerIds.PlaybackId && playbackCue.ClientId != this.Session.ClientId)
                        {
                            this.UniqueInvoke(playbackCue.CueId, () =>
                                {
                                    UpdateFixturesinPresetCue();
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                }
            }
        }

        private void UpdateFixturesinPresetCue()
        {
            lock (fixturesinPresetCue)
            {
                // Sets each fixture's preset level from the presets cue, then zeroes the fixtures
                // that were in the cue before but not now. For example, a previous set of 1,2,3
                // and a new set of 2,4 updates 2 and 4, zeroes 1 and 3 and stores 2,4.
                var fixturesPresetCueIds = CueLibrary.GetPlaybackCue(this.PresetsProgrammerIds.PlaybackId, this.PresetsProgrammerIds.CueId).FixturesInThisCue
                    .Select(loc => loc.Id).ToList();
                var fixturesIdActivatedInCue = new List<int>();
                foreach (var id in fixturesPresetCueIds)
                {
                    var fixtureHandle = cueController.Fixtures.GetFixtureHandle(id);
                    if (fixtureHandle != null)
                    {
                        var fixtureControlInfo = CueLibrary.GetCueControlInformation(this.PresetsProgrammerIds.CueId, id,
                                (int)FixtureParameterPlaybackType.Preset);
                        // Without a live level and range value, the preset level falls back to 0.
                        if (fixtureControlInfo != null && fixtureControlInfo.LiveLevel != null && fixtureControlInfo.LiveLevel.RangeValue != null)
                        {
                            fixtureHandle.Info.FixtureInfo.PresetLevel = fixtureControlInfo.LiveLevel.RangeValue.ScaledValue;
                        }
                        else
                        {
                            fixtureHandle.Info.FixtureInfo.PresetLevel = 0;
                        }
                        fixturesIdActivatedInCue.Add(id);
                        // Listeners are notified of both the info and the fader change, with an
                        // Empty client id.
                        fixtureHandle.Info.OnUpdated();
                        fixtureHandle.Info.OnFaderUpdated(BranoliaClientId.Empty);
                    }
                }

                foreach (var id in fixturesinPresetCue.Except(fixturesIdActivatedInCue).ToList())
                {
                    var fixtureHandle = cueController.Fixtures.GetFixtureHandle(id);
                    if (fixtureHandle != null)
                    {
                        fixtureHandle.Info.FixtureInfo.PresetLevel = 0;
                        fixtureHandle.Info.OnUpdated();
                        fixtureHandle.Info.OnFaderUpdated(BranoliaClientId.Empty);
                    }
                }
                // The stored list holds every id in the cue, including ids that had no fixture
                // handle this time.
                fixturesinPresetCue = fixturesPresetCueIds.ToList();
            }
        }
        #endregion Titan client and event handling

        #region Magic developer tools
        [MenuAction("RefireProgrammer", typeof(Action<BranoliaProgrammerIdPair>), null)]
        public void RefireProgrammer(BranoliaProgrammerIdPair programmer)
        {
            // Passes the given programmer straight to the service, without checking it against the
            // current programmer.
            TitanProgrammers.RefireProgrammer(programmer);
        }
        #endregion Magic developer tools
    }
}
