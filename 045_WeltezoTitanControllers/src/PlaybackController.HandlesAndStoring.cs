/*
 * Keeps the controller's handles, edit selection and recording paths in step with the Titan cue
 * library. The constructor gives every menu and distributed property its default, and
 * RegisterInterfaces publishes the controller and its events. Handle lookups run under the handle
 * controller's SyncRoot lock; when a known playback has no handle yet, an "Unassigned" handle is
 * created, its library info is refreshed and the handle is claimed. Storing asks the library for a
 * playback or cue built from the current programmers, claims a slot handle for it and then
 * consumes the pending legend. Updates either merge the programmers into an existing cue or
 * replace it.
 */
#region Using Directives
using Acn;
using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Playbacks;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Personality;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text;
using System.ServiceModel;
using Wintellect.PowerCollections;
#endregion Using Directives
namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// The Cue/Chase Controller class.
    /// </summary>
    public partial class PlaybackController : DistributedController, IHandleFunctionProvider, ITitanController, IDisposable
    {
        #region Constructor/Initialisation

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaybackController"/> class.
        /// </summary>
        protected PlaybackController()
        {
            // Each field below gets its default here, before RegisterInterfaces or any menu action
            // can read it.
            stateLock = new object();
            // The mask identifiers are fixed string keys, set once at construction.
            releaseMaskId = "Release";
            tempReleaseMaskId = "TempRelease";
            globalReleaseMaskId = "GlobalRelease";
            updateMaskId = "Update";
            recordMaskId = "Record";
            stopFXMaskId = "MaskFX";
            pendingLegend = new MenuProperty<string>(string.Empty);
            playbackRecordType = new MenuProperty<RecordType>(RecordType.PlaybackChase);
            // Distributed properties carry a DisplayName, while menu properties only hold a value.
            clearRecordMask = new DistributedProperty<bool>(true) { DisplayName = "Clear Record Mask" };
            editHandle = new MenuProperty<Handle>((Handle)null);
            editHandles = new MenuProperty<IEnumerable<Handle>>((IEnumerable<Handle>)null);
            sourceQuickBuildPlaybacks = new List<int>();
            masterReleaseTime = new DistributedProperty<AcwTimeSpan>(AcwTimeSpan.FromSeconds(2f))
            {
                DisplayName = "Master Release Time",
                CoerseOldCallback = (val, version) => version < new Version("1.0.0.0") && val is float ? (object)AcwTimeSpan.FromSeconds((float)val) : val,
                CoerceCallback = time => time.HasValue ? time : AcwTimeSpan.Zero
            };
            releaseToHome = new DistributedProperty<bool>(true) { DisplayName = "Release To Home" };
            releasePriority = new DistributedProperty<AcwDefaultPlaybackPriorities>(AcwDefaultPlaybackPriorities.MediumPriority) { DisplayName = "Release Priority" };
            swopAllShapes = new DistributedProperty<bool>(true) { DisplayName = "Swop Shapes" };
            selectedPlaybackName = new MenuProperty<string>(string.Empty);
            timeEditCueNumber = new MenuProperty<float>(1f);
            timeEditCueNumberIsValid = new MenuProperty<bool>(true);
            // The default column layout is a semicolon-separated list: Cue, Legend and FadeIn.
            timeEditCueListViewColumns = new MenuProperty<string>("Cue;Legend;FadeIn");
            playbackEditHandle = new MenuProperty<PlaybackHandle>((PlaybackHandle)null);
            playbackEditPlaybackName = new MenuProperty<string>(string.Empty);
            playbackEditStepCount = new MenuProperty<int>(0);
            playbackEditCurrentStep = new MenuProperty<float>(0f);
            playbackEditRecordAction = new MenuProperty<RecordStepActions>(RecordStepActions.Append);
            playbackEditInsertBeforeStep = new MenuProperty<float>(0f);
            recordAutoloads = new MenuProperty<bool>(false);
            recordMode = new DistributedProperty<RecordCueMode>(RecordCueMode.RecordCueModeFixture);
            lastStandardRecordMode = new MenuProperty<RecordCueMode>(RecordCueMode.RecordCueModeFixture);
            trackingMode = new MenuProperty<AcwTrackingType>(default(AcwTrackingType));
            updateMode = new MenuProperty<AcwUpdateMode>(default(AcwUpdateMode));
            updateOnlyProperty = new MenuProperty<bool>(false);
            copyTrackedValues = new DistributedProperty<bool>(true) { DisplayName = "Copy Tracked Values" };
            // CurveCache is keyed by an int and paired with its own lock object, curveCacheLock.
            CurveCache = new Dictionary<int, CurveInformation>();
            curveCacheLock = new object();
            // The macro queue gets a separate lock, macroQueueLock, so queue access does not
            // contend with the curve cache or stateLock.
            macroQueue = new List<PlaybackCueMacroLinkEventData>();
            macroQueueLock = new object();
            updateAvailable = new MenuProperty<bool>(false);
            // The tap buffer is keyed by an int.
            tapBuffer = new TapBufferDictionary<int>();
        }

        /// <summary>
        /// Registers the properties (value and events) this controller responds to.
        /// </summary>
        public override void RegisterInterfaces()
        {
            // Registers the controller itself as a property value so other components can fetch it
            // by the name "Playbacks.Controller".
            Provider.RegisterProperty("Playbacks.Controller", this); // Controller "subscription service" and access
            // Registers this instance as a provider, which it can be because it implements
            // IHandleFunctionProvider.
            Provider.RegisterProvider(this);

            // Each event name must be registered here before the provider can raise it or clients
            // can subscribe to it.
            Provider.RegisterEvent("Playbacks.Select.Empty");
            Provider.RegisterEvent("Playbacks.Select.All");
            Provider.RegisterEvent("Playbacks.Select.Cue");
            Provider.RegisterEvent("Playbacks.Select.Chase");
            Provider.RegisterEvent("Playbacks.Select.CueList");
            Provider.RegisterEvent("Playbacks.Select.Group");
            Provider.RegisterEvent("Playbacks.Select.UnfoldedChaseCue");
            Provider.RegisterEvent("Playbacks.Select.UnfoldedCueListCue");
            Provider.RegisterEvent("Playbacks.PlaybackActivated");
            Provider.RegisterEvent("Playbacks.PlaybackDeactivated");
            Provider.RegisterEvent("Playbacks.TimesEdit.PlaybackChanged");
            Provider.RegisterEvent("Playbacks.Selection.ItemAdded");
            Provider.RegisterEvent("Playbacks.Selection.ItemRemoved");
            Provider.RegisterEvent("Playbacks.Selection.Changed");
            Provider.RegisterEvent("Playbacks.PlaybackOptions.RefreshMenu");
        }

        /// <summary>
        /// Palettes controller.
        /// </summary>
        /// <value>The palettes controller.</value>
        public PaletteController Palettes
        {
            get
            {
                return paletteController;
            }
            set
            {
                // Assigning the same instance again does nothing. A real change is also pushed to
                // cueController, so both controllers keep using the same palettes.
                if(paletteController != value)
                {
                    paletteController = value;
                    cueController.Palettes = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the editor controller.
        /// </summary>
        /// <value>The editor controller.</value>
        public PlaybackEditorController EditorController
        {
            get
            {
                return editorController;
            }
            set
            {
                editorController = value;
            }
        }

        /// <summary>
        /// Synchronises the handles with titan's cue/chase library.
        /// </summary>
        /// <param name="handleType">Type of the handle.</param>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
            if(TitanCueLibrary != null)
            {
                // A null handleType means "all types". Any type other than PlaybackHandle skips
                // the playback loop and only claims the programmer handles.
                if(handleType == null || handleType == typeof(PlaybackHandle))
                {
                    // Each library playback gets an asynchronous create-or-update keyed by its id
                    // and type, so the loop does not wait for the info items to be built.
                    foreach(PlaybackInformation i in TitanCueLibrary.Playbacks)
                    {
                        CreateOrUpdateInfoAsync(i.Id, i.Type);
                    }
                }
            }

            // Claim the programmer play back IDs in the library
            Programmers.ClaimProgrammerHandles();
        }
        #endregion Constructor/Initialisation

        #region Menu Functions
        #region User Settings
        /// <summary>
        /// Queries whether to always merge or always replace. Returns whether to always merge cues/.
        /// </summary>
        [MenuAction("AlwaysMergeMode", typeof(TestHandler))]
        public bool UserSettingAlwaysMerge()
        {
            // The property value is unboxed straight to MergeReplaceSettings. Every setting other
            // than AlwaysMerge, including prompting, yields false.
            MergeReplaceSettings mergeReplaceSetting = (MergeReplaceSettings)Provider.GetPropertyValue("UserSettings.PromptForReplace");
            return mergeReplaceSetting == MergeReplaceSettings.AlwaysMerge;
        }
        #endregion User Settings

        #region Recording
        /// <summary>
        /// Gets or sets the pending legend.
        /// </summary>
        /// <value>The legend.</value>
        public string PendingLegend
        {
            get
            {
                return pendingLegend.Value;
            }
            set
            {
                pendingLegend.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the recording playback.
        /// </summary>
        /// <value>The type of the playback record.</value>
        public RecordType PlaybackRecordType
        {
            get
            {
                return playbackRecordType.Value;
            }
            set
            {
                playbackRecordType.Value = value;
            }
        }

        /// <summary>
        /// Sets the type of the playback.
        /// </summary>
        [MenuAction("SetRecordType", typeof(StringHandler))]
        public void SetRecordType(string recordType)
        {
            // Enum.IsDefined with a string matches exact, case-sensitive member names. Unknown
            // names and numeric strings such as "1" are ignored, so the record type stays as it
            // was.
            if (Enum.IsDefined(typeof(RecordType), recordType))
            {
                PlaybackRecordType = (RecordType)Enum.Parse(typeof(RecordType), recordType);
            }
        }

        /// <summary>
        /// Gets or sets whether the record mask is cleared.
        /// </summary>
        public bool ClearRecordMask
        {
            get
            {
                return clearRecordMask.Value;
            }
            set
            {
                clearRecordMask.Value = value;
            }
        }
        #endregion Recording

        #region Handles
        /// <summary>
        /// Gets the handle of a playback, claiming an unassigned handle when none exists yet.
        /// </summary>
        /// <param name="playbackId">The playback id.</param>
        /// <param name="includeSequenceControl">Whether sequence control handles may be returned.</param>
        /// <param name="async">Whether the playback information is updated asynchronously.</param>
        /// <returns>The handle, or null when the playback is unknown.</returns>
        [MenuAction("GetPlaybackHandle")]
        public PlaybackHandle GetPlaybackHandle(int playbackId, bool includeSequenceControl = true, bool async = true)
        {
            // The whole lookup, plus the creation and claim of an unassigned handle, happens under
            // SyncRoot. This keeps another thread from claiming a second handle for the same
            // playback between the map check and the claim.
            lock(handleController.SyncRoot)
            {
                PlaybackHandle handle;
                Func<PlaybackHandle, bool> filter = null;
                // Without a filter any handle matches. With includeSequenceControl false, handles
                // in the "SequenceControl" group are skipped, so an unassigned handle may be
                // created even though a sequence control handle exists.
                if(!includeSequenceControl)
                {
                    filter = h => h.Group != "SequenceControl";
                }

                if(TitanIdToHandleMap.TryGetValue(playbackId, out handle, filter))
                {
                    return handle;
                }

                // A playback id the library does not know reports None, and no handle is created
                // for it.
                switch(TitanCueLibrary.TryGetPlaybackType(playbackId))
                {
                    case AcwPlaybackType.None:
                        return null;
                    case AcwPlaybackType.Cue:
                        // The new handle sits in the "Unassigned" group at page 0, index 0, and
                        // its Memories info item is refreshed, either in the background or before
                        // returning depending on async.
                        handle = new MemoryHandle("Unassigned", 0, 0, playbackId);
                        if(async)
                        {
                            Memories.CreateOrUpdateInfoItemAsync(playbackId);
                        }
                        else
                        {
                            Memories.CreateOrUpdateInfoItem(playbackId);
                        }
                        break;
                    case AcwPlaybackType.Chase:
                        // Chases follow the same pattern as cues, using ChaseHandle and the Chases
                        // info items.
                        handle = new ChaseHandle("Unassigned", 0, 0, playbackId);
                        if(async)
                        {
                            Chases.CreateOrUpdateInfoItemAsync(playbackId);
                        }
                        else
                        {
                            Chases.CreateOrUpdateInfoItem(playbackId);
                        }
                        break;
                    case AcwPlaybackType.CueList:
                        // Cue lists follow the same pattern, using CueListHandle and the CueLists
                        // info items.
                        handle = new CueListHandle("Unassigned", 0, 0, playbackId);
                        if(async)
                        {
                            CueLists.CreateOrUpdateInfoItemAsync(playbackId);
                        }
                        else
                        {
                            CueLists.CreateOrUpdateInfoItem(playbackId);
                        }
                        break;
                    // Any library type not handled above returns null, without creating or
                    // claiming a handle.
                    default:
                        return null;
                }

                // The freshly built handle is claimed through the handle controller before being
                // returned, still inside the lock.
                handleController.ClaimUnassignedHandle(handle);
                return handle;
            }
        }

        /// <summary>
        /// Gets all handles of a playback.
        /// </summary>
        /// <param name="playbackId">The playback id.</param>
        public IReadOnlyList<PlaybackHandle> GetAllPlaybackHandles(int playbackId)
        {
            // The lock keeps the list consistent with concurrent claims and moves made under the
            // same SyncRoot.
            lock(handleController.SyncRoot)
            {
                return TitanIdToHandleMap.GetAllHandles(playbackId);
            }
        }

        /// <summary>
        /// Claims a handle, moving an existing handle of the same playback to the reference position.
        /// </summary>
        private PlaybackHandle ClaimHandle(AcwTransactionToken token, PlaybackHandle referenceHandle)
        {
            // If the playback already owns a handle, that handle is moved to the reference's
            // group, page and index, and it is returned instead of the reference. Callers must
            // therefore use the return value. For example, claiming slot 5 for a playback already
            // on slot 2 moves the slot-2 handle to slot 5.
            lock(handleController.SyncRoot)
            {
                PlaybackHandle existingHandle;
                if(TitanIdToHandleMap.TryGetValue(referenceHandle.PlaybackId, out existingHandle, null))
                {
                    handleController.MoveHandle(token, existingHandle, referenceHandle.Group, referenceHandle.Page, referenceHandle.Index, true);
                    return existingHandle;
                }

                // Only when the playback has no handle at all is the reference handle itself
                // claimed.
                handleController.ClaimHandle(token, referenceHandle);
                return referenceHandle;
            }
        }

        /// <summary>
        /// Gets the assigned handle of a playback.
        /// </summary>
        /// <param name="playbackId">The playback id.</param>
        /// <returns>The handle, or null when none is assigned.</returns>
        public PlaybackHandle GetAssigedPlaybackHandle(int playbackId)
        {
            PlaybackHandle handle;
            // Unlike GetPlaybackHandle, this lookup takes no filter and never creates or claims an
            // unassigned handle, so an unknown or unassigned playback gives null.
            if(TitanIdToHandleMap.TryGetValue(playbackId, out handle, null))
            {
                return handle;
            }
            return null;
        }

        /// <summary>
        /// Gets all playback handles.
        /// </summary>
        public IEnumerable<PlaybackHandle> GetAllPlaybackHandles()
        {
            return TitanIdToHandleMap.AllHandles;
        }

        /// <summary>
        /// Gets all playback handles as plain handles.
        /// </summary>
        public IEnumerable<Handle> GetAllPlaybackHandlesAsHandles()
        {
            // PowerCollections' Convert maps each element with an identity lambda, which only
            // upcasts PlaybackHandle to Handle.
            return Algorithms.Convert<PlaybackHandle, Handle>(GetAllPlaybackHandles(), handle => handle);
        }

        /// <summary>
        /// Gets the handles of all live playbacks.
        /// </summary>
        public List<PlaybackHandle> GetAllLivePlaybackHandles()
        {
            // A null cache means stale, so it is rebuilt on the first read after
            // InvalidateLivePlaybackCache. If that rebuild throws, the field stays null and
            // callers get null back.
            if(livePlaybacks == null)
            {
                LivePlaybackCacheUpdate();
            }
            return livePlaybacks;
        }

        private void InvalidateLivePlaybackCache()
        {
            // Clearing to null defers the rebuild until the next GetAllLivePlaybackHandles call.
            livePlaybacks = null;
        }

        private void LivePlaybackCacheUpdate()
        {
            try
            {
                // Each live id goes through GetPlaybackHandle with default arguments. A live
                // playback without a handle therefore gets an unassigned handle claimed for it,
                // and an id the library does not know becomes a null entry in the list.
                livePlaybacks = LivePlayback.LivePlaybacks.Select(i => GetPlaybackHandle(i)).ToList();
            }
            catch(Exception ex)
            {
                // Exceptions are logged and swallowed, so a failed rebuild leaves the previous
                // cache value in place.
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Highlights all playback handles.
        /// </summary>
        [MenuAction("HighlightPlaybackHandles", typeof(VoidHandler))]
        public void HighlightPlaybackHandles()
        {
            foreach(PlaybackHandle handle in GetAllPlaybackHandles())
            {
                handleController.HighlightHandle(handle);
            }
        }

        /// <summary>
        /// Returns only the playback handles from the given handles.
        /// </summary>
        [MenuAction("FilterByPlaybackHandle")]
        public IEnumerable<Handle> FilterByPlaybackHandle(IEnumerable<Handle> handles)
        {
            // OfType drops nulls as well as non-playback handles. The result is lazy and re-reads
            // the input on each enumeration.
            return handles.OfType<PlaybackHandle>();
        }

        /// <summary>
        /// Determines whether the handle is a cue handle.
        /// </summary>
        [MenuAction("IsCueHandle", typeof(HandleTestHandler))]
        public bool IsCueHandle(Handle handle)
        {
            // Like the two tests below, this is a plain type check, so a null handle gives false.
            return handle is MemoryHandle;
        }

        /// <summary>
        /// Determines whether the handle is a stepped playback handle.
        /// </summary>
        [MenuAction("IsSteppedPlaybackHandle", typeof(HandleTestHandler))]
        public bool IsSteppedPlaybackHandle(Handle handle)
        {
            return handle is SteppedPlaybackHandle;
        }

        /// <summary>
        /// Determines whether the handle is a playback of unknown type.
        /// </summary>
        [MenuAction("IsUnknownPlaybackHandle", typeof(HandleTestHandler))]
        public bool IsUnknownPlaybackHandle(Handle handle)
        {
            return handle is UnknownPlaybackHandle;
        }

        /// <summary>
        /// Sets the playback edit handle.
        /// </summary>
        [MenuAction("Select.EditHandle")]
        public void SetPlaybackEditHandle(Handle handle)
        {
            // Going through the EditHandle setter keeps EditHandles in step with the single edit
            // handle.
            EditHandle = handle;
        }

        /// <summary>
        /// Gets or sets the edit handle.
        /// </summary>
        public Handle EditHandle
        {
            get
            {
                return editHandle.Value;
            }
            set
            {
                // Both properties are written with Owner credentials. editHandles becomes a
                // one-element sequence, or null when the handle is null. The change handlers below
                // skip owner-authored changes, so this write does not bounce back.
                editHandle.SetValue(value, MenuPropertyAuthorCredentials.Owner);
                editHandles.SetValue(value == null ? null : value.ToEnumerable(), MenuPropertyAuthorCredentials.Owner);
            }
        }

        [MenuPropertyChanged("EditHandle")]
        protected void EditHandle_ValueChanged(object sender, EventArgs args)
        {
            // Change notifications that are not ActionParameterChangedEventArgs are ignored.
            ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
            if(changedArgs != null)
            {
                // The old handle's highlight is cleared on every change, including owner-authored
                // ones.
                handleController.ClearHighlight(changedArgs.OldValue as Handle);
                // Only a change made by someone other than the owner, such as a menu, is mirrored
                // into editHandles. The mirror is written as Owner, so EditHandles_ValueChanged
                // will not feed it back.
                if(changedArgs.Author.AuthorType != MenuPropertyAuthorTypes.Owner)
                {
                    Handle handle = changedArgs.NewValue as Handle;
                    editHandles.SetValue(handle == null ? null : handle.ToEnumerable(), MenuPropertyAuthorCredentials.Owner);
                }
            }
        }

        /// <summary>
        /// Gets or sets the edit handles.
        /// </summary>
        public IEnumerable<Handle> EditHandles
        {
            get
            {
                return editHandles.Value;
            }
            set
            {
                editHandles.Value = value;
            }
        }

        [MenuPropertyChanged("EditHandles")]
        protected void EditHandles_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
            if(changedArgs != null)
            {
                // The handle controller's context info follows every change to the edit handle
                // set, whoever made it.
                handleController.SetContextInfo(changedArgs.NewValue as IEnumerable<Handle>);
                if(changedArgs.Author.AuthorType != MenuPropertyAuthorTypes.Owner)
                {
                    // For a non-owner change, EditHandle becomes the first PlaybackHandle in the
                    // new set, or null when the set is null or has none. The write uses Owner
                    // credentials, which ends the mirror between the two handlers.
                    PlaybackHandle playbackHandle = null;
                    if(changedArgs.NewValue != null)
                    {
                        playbackHandle = (PlaybackHandle)((IEnumerable<Handle>)changedArgs.NewValue).FirstOrDefault(h => h is PlaybackHandle);
                        SetEditHandlesPlaybackEditCurrentStep(changedArgs.NewValue as IEnumerable<Handle>);
                    }
                    editHandle.SetValue(playbackHandle, MenuPropertyAuthorCredentials.Owner);
                }
            }
        }

        private void SetEditHandlesPlaybackEditCurrentStep(IEnumerable<Handle> editHandles)
        {
            // Only cue handles whose Info is loaded add a cue number. Cue numbers are kept in
            // input order, so the last one wins: handles for cues 3 and 1.5, in that order, set
            // the current step to 1.5.
            List<float> cueNumbers = editHandles
                .Where(handle => handle is PlaybackCueHandle && ((PlaybackCueHandle)handle).Info != null)
                .Select(handle => ((PlaybackCueHandle)handle).Info.Cue.CueNumber)
                .ToList();
            // When no handle yields a cue number, PlaybackEditCurrentStep keeps its old value.
            if(cueNumbers.Count > 0)
            {
                PlaybackEditCurrentStep = cueNumbers.LastOrDefault();
            }
        }

        /// <summary>
        /// Determines whether the edit handles are empty or contain a cue handle without a cue.
        /// </summary>
        [MenuAction("EditHandles.ContainsDummy", typeof(TestHandler))]
        public bool EditHandlesContainsDummy()
        {
            // A null or empty edit set counts as a dummy, so the test returns true.
            if(EditHandles == null || !EditHandles.Any())
            {
                return true;
            }
            // A cue handle with CueId 0 is a placeholder step with no recorded cue behind it.
            return EditHandles.Where(handle => handle is PlaybackCueHandle).Any(handle => ((PlaybackCueHandle)handle).CueId == 0);
        }

        /// <summary>
        /// Gets the selected playback cue handles as a command string.
        /// </summary>
        [MenuAction("GetPlaybackCueHandlesAsCommand", typeof(Func<IEnumerable<Handle>, string>))]
        public string GetPlaybackCueHandlesAsCommand(IEnumerable<Handle> handles)
        {
            // SelectNotNull keeps only the PlaybackCueHandle entries, so other handle types are
            // ignored when building the command.
            List<PlaybackCueHandle> cueHandles = handles.SelectNotNull(handle => handle as PlaybackCueHandle).ToList();
            if(cueHandles != null && cueHandles.Count > 0)
            {
                if(cueHandles.Count == 1)
                {
                    PlaybackCueHandle cueHandle = cueHandles.FirstOrDefault();
                    // A single placeholder, with no info and CueId 0, is turned into the next free
                    // step number. When its playback is not the one being edited, the playback's
                    // user number is added and the PlaybackAppended flag is set. For example, next
                    // step 4 on user number 12 gives "4 PLAYBACK 12".
                    if(cueHandle.Info == null && cueHandle.CueId == 0)
                    {
                        PlaybackHandle playbackHandle = GetPlaybackHandle(cueHandle.PlaybackId);
                        if(playbackHandle != null)
                        {
                            float nextStep = GetNextStepHint(playbackHandle);
                            if(playbackHandle != PlaybackEditHandle)
                            {
                                Provider.SetProperty("Expert.SteppedPlayback.RecordUpdateStep.Base.PlaybackAppended", true);
                                return nextStep.ToString() + " PLAYBACK " + playbackHandle.Info.PlaybackInfo.UserNumber.ToString();
                            }
                            return nextStep.ToString();
                        }
                    }
                    else if(cueHandle.Info != null)
                    {
                        return cueHandles.FirstOrDefault().Info.Cue.CueNumber.ToString();
                    }
                }
                else
                {
                    // With several handles, each must have Info, because they are sorted by cue
                    // number. The range runs from the lowest to the highest cue, so cues 5, 2 and
                    // 7 give "2 THRO 7". The playback is taken from the lowest cue's handle.
                    cueHandles = cueHandles.OrderBy(cueHandle => cueHandle.Info.Cue.CueNumber).ToList();
                    float firstCueNumber = cueHandles.FirstOrDefault().Info.Cue.CueNumber;
                    float lastCueNumber = cueHandles.LastOrDefault().Info.Cue.CueNumber;
                    PlaybackHandle playbackHandle = GetPlaybackHandle(cueHandles.FirstOrDefault().PlaybackId);
                    if(playbackHandle != null)
                    {
                        GetNextStepHint(playbackHandle);
                        // As in the single-handle case, " PLAYBACK n" and the PlaybackAppended
                        // flag are added only when the playback differs from PlaybackEditHandle.
                        if(playbackHandle != PlaybackEditHandle)
                        {
                            Provider.SetProperty("Expert.SteppedPlayback.RecordUpdateStep.Base.PlaybackAppended", true);
                            return firstCueNumber.ToString() + " THRO " + lastCueNumber.ToString() + " PLAYBACK " + playbackHandle.Info.PlaybackInfo.UserNumber.ToString();
                        }
                        return firstCueNumber.ToString() + " THRO " + lastCueNumber.ToString();
                    }
                }
            }
            // This empty string is returned for an empty selection, for a playback that cannot be
            // resolved, and for a single handle without info and a non-zero CueId.
            return string.Empty;
        }
        #endregion Handles

        #region Storing
        /// <summary>
        /// Records a cue on the given handle.
        /// </summary>
        [MenuAction("StoreCue", "Record Cue", TestVisible = true)]
        public void StoreCue(string group, int index, bool updateOnly)
        {
            // Each call opens its own script token. The group name is resolved through the handle
            // controller, and the handle reference carries only the group and the index.
            StorePlaybackCue(Session.CreateScriptToken(null, false), new HandleReference(handleController.Group(group), index), updateOnly);
        }

        private AcwRecordMask GetIncludeAllMaskForRecordMode()
        {
            // The include-all mask applies only in the Fixture and Stage record modes. In every
            // other mode the default mask is passed instead.
            if(RecordMode != RecordCueMode.RecordCueModeFixture && RecordMode != RecordCueMode.RecordCueModeStage)
            {
                return default(AcwRecordMask);
            }
            return recordMask.AcwAttributeMask;
        }

        /// <summary>
        /// Merges into the playback cue when the handles match, otherwise records on the test handle.
        /// </summary>
        [MenuAction("MergePlaybackCueIfMatched", "Merge Playback Cue")]
        public void MergePlaybackCueIfMatched(Handle handle, Handle testHandle, bool updateOnly)
        {
            // This token is used only on the store path. The merge path opens its own token inside
            // UpdatePlaybackCues.
            AcwTransactionToken token = Session.CreateScriptToken(null, false);
            // A merge happens only when handle is non-null and equal to testHandle. Otherwise the
            // cue is recorded at testHandle's slot, which replaces an existing playback there or
            // creates a new cue.
            if(handle != null && HandleComparer.HandlesAreEqual(handle, testHandle))
            {
                MergePlaybackCue(handle, updateOnly);
                return;
            }
            StorePlaybackCue(token, testHandle, updateOnly);
        }

        /// <summary>
        /// Starts a quick build cue on the given handle.
        /// </summary>
        [MenuAction("QuickBuild", "Start Quick Build")]
        public void StartQuickBuildCue(Handle handle)
        {
            AcwTransactionToken token = Session.CreateScriptToken(null, false);
            // Clearing the source list here means any earlier quick build's sources are dropped
            // before the new one starts.
            sourceQuickBuildPlaybacks.Clear();
            // Quick build starts from an empty cue playback rather than from the programmer
            // contents.
            int playbackId = TitanCueLibrary.StoreEmptyPlayback(token, AcwPlaybackType.Cue, Session.ClientId);
            ClaimHandle(token, new MemoryHandle(handleController.Group(handle.Group), handle.Index, playbackId));
            // The handle is read back from the slot after the claim. If the slot holds no
            // PlaybackHandle, PlaybackEditHandle becomes null.
            PlaybackHandle playbackHandle = handleController.GetHandle(handle.Group, handle.Index) as PlaybackHandle;
            PlaybackEditHandle = playbackHandle;
            // The new playback id is kept as quickBuildCueId.
            quickBuildCueId = playbackId;
        }

        /// <summary>
        /// Records the programmer as a cue on the handle's slot: a free slot gets a new cue playback,
        /// a slot that holds a playback has its cue replaced. Returns the playback id.
        /// </summary>
        public int StorePlaybackCue(AcwTransactionToken token, Handle handle, bool updateOnly)
        {
            // Any PlaybackHandle on the slot, whatever its playback type, takes the replace path
            // with replace set to true, which works through UpdatePlaybackCue. Only a slot with no
            // playback handle gets a new cue playback.
            PlaybackHandle existingHandle = handleController.GetHandle(handle.Group, handle.Index) as PlaybackHandle;
            if(existingHandle != null)
            {
                UpdatePlaybackCue(token, existingHandle, true, updateOnly);
                return existingHandle.PlaybackId;
            }
            int playbackId = StorePlayback(token, AcwPlaybackType.Cue);
            ClaimHandle(token, new MemoryHandle(handleController.Group(handle.Group), handle.Index, playbackId));
            return playbackId;
        }

        /// <summary>
        /// Records the programmer as a new chase on the slot. Returns the playback id.
        /// </summary>
        public int StoreChase(AcwTransactionToken token, string group, int index)
        {
            // A new chase playback is always created, whatever already occupies the slot.
            // ClaimHandle then decides what lands on the slot.
            int playbackId = StorePlayback(token, AcwPlaybackType.Chase);
            ClaimHandle(token, new ChaseHandle(handleController.Group(group), index, playbackId));
            return playbackId;
        }

        /// <summary>
        /// Records the programmer as a new cue list on the slot. Returns the playback id.
        /// </summary>
        public int StoreCueList(AcwTransactionToken token, string group, int index)
        {
            // Cue lists are stored the same way as chases, and also ignore what already occupies
            // the slot.
            int playbackId = StorePlayback(token, AcwPlaybackType.CueList);
            ClaimHandle(token, new CueListHandle(handleController.Group(group), index, playbackId));
            return playbackId;
        }

        /// <summary>
        /// Stores a playback of the given type from the current programmer and names it with the pending legend.
        /// </summary>
        private int StorePlayback(AcwTransactionToken token, AcwPlaybackType playbackType)
        {
            // RecordMode is cast to AcwRecordMode, so the two enums must share numeric values.
            // Only the include-all mask comes from the record mode; the other two masks are left
            // at their defaults.
            int playbackId = TitanCueLibrary.StorePlayback(token, Programmers.CurrentProgrammerIds, playbackType, (AcwRecordMode)RecordMode,
                GetIncludeAllMaskForRecordMode(), default(AcwRecordMask), default(AcwRecordMask), false, Session.ClientId);
            // The pending legend is used once. It names this playback and is then cleared, so the
            // next store does not reuse it.
            if(!string.IsNullOrEmpty(PendingLegend))
            {
                TitanCueLibrary.RenamePlayback(token, playbackId, PendingLegend);
                PendingLegend = string.Empty;
            }
            return playbackId;
        }

        /// <summary>
        /// Merges the programmer into the handle's cue.
        /// </summary>
        public void MergePlaybackCue(Handle handle, bool updateOnly)
        {
            // Merging is an update with replace false on a one-element sequence.
            UpdatePlaybackCues(handle.ToEnumerable(), false, updateOnly);
        }

        /// <summary>
        /// Updates the cue of each handle from the programmer: replace overwrites the cue, otherwise the programmer is merged in.
        /// </summary>
        public void UpdatePlaybackCues(IEnumerable<Handle> handles, bool replace, bool updateOnly)
        {
            // A null sequence does nothing. Otherwise every handle in the batch shares one script
            // token.
            if(handles == null)
            {
                return;
            }
            AcwTransactionToken token = Session.CreateScriptToken(null, false);
            foreach(Handle handle in handles)
            {
                UpdatePlaybackCue(token, handle, replace, updateOnly);
            }
        }

        private void UpdatePlaybackCue(AcwTransactionToken token, Handle handle, bool replace, bool updateOnly)
        {
            int playbackId;
            int cueId;
            // A cue handle already names both the playback and the cue to update.
            if(handle is PlaybackCueHandle)
            {
                playbackId = ((PlaybackCueHandle)handle).PlaybackId;
                cueId = ((PlaybackCueHandle)handle).CueId;
            }
            else if(handle is PlaybackHandle)
            {
                // A cue playback is updated through its (only) cue.
                var info = GetPlaybackInfo((PlaybackHandle)handle);
                // A playback handle is updated through its first cue. A handle with no info or no
                // cues is skipped without an error.
                if(info == null || info.Cues == null || info.Cues.Count == 0)
                {
                    return;
                }
                playbackId = ((PlaybackHandle)handle).PlaybackId;
                cueId = info.Cues[0].Id;
            }
            else
            {
                // Any other handle type is ignored.
                return;
            }
            // The same library call serves both merge and replace, with the replace and updateOnly
            // flags passed straight through along with the current update and tracking modes.
            TitanCueLibrary.UpdatePlaybackCue(token, Programmers.CurrentProgrammerIds, playbackId, cueId, (AcwRecordMode)RecordMode, UpdateMode,
                TrackingMode, GetIncludeAllMaskForRecordMode(), replace, updateOnly, Session.ClientId);
        }

        /// <summary>
        /// This wrapper and the cue list one below both forward unchanged to
        /// InsertSteppedPlaybackStep, so chases and cue lists insert steps the same way.
        /// </summary>
        private void AppendOrInsertChaseStep(AcwTransactionToken token, ChaseHandle handle, float cueNumber)
        {
            InsertSteppedPlaybackStep(token, handle, cueNumber);
        }

        private void AppendOrInsertCueListStep(AcwTransactionToken token, CueListHandle handle, float cueNumber)
        {
            InsertSteppedPlaybackStep(token, handle, cueNumber);
        }

        /// <summary>
        /// Records the programmer as a new step with the given number; the pending legend names the step.
        /// </summary>
        private void InsertSteppedPlaybackStep(AcwTransactionToken token, SteppedPlaybackHandle handle, float cueNumber)
        {
            // The library inserts a step numbered cueNumber from the current programmers and
            // returns the new cue's id, which the later steps use.
            int cueId = TitanCueLibrary.InsertPlaybackCue(token, Programmers.CurrentProgrammerIds, handle.PlaybackId, cueNumber, (AcwRecordMode)RecordMode,
                GetIncludeAllMaskForRecordMode(), Session.ClientId);
            // Here the pending legend names the new step, not the playback, and is then cleared.
            if(!string.IsNullOrEmpty(PendingLegend))
            {
                UpdatePlaybackCueProperty(token, handle.PlaybackId, cueId, new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.Legend, PendingLegend));
                PendingLegend = string.Empty;
            }
            // The stepped-playback menu properties are refreshed with the new cue id.
            RecordSteppedPlaybackUpdateMenuProperties(handle, cueId);
        }

        /// <summary>
        /// Both update wrappers forward unchanged to UpdateSteppedPlaybackStep.
        /// </summary>
        private void UpdateChaseStep(AcwTransactionToken token, ChaseHandle handle, float cueNumber, bool replace, bool updateOnly)
        {
            UpdateSteppedPlaybackStep(token, handle, cueNumber, replace, updateOnly);
        }

        private void UpdateCueListCue(AcwTransactionToken token, CueListHandle handle, float cueNumber, bool replace, bool updateOnly)
        {
            UpdateSteppedPlaybackStep(token, handle, cueNumber, replace, updateOnly);
        }

        /// <summary>
        /// Overwrites (replace) or merges the programmer into the step with the given number.
        /// </summary>
        private void UpdateSteppedPlaybackStep(AcwTransactionToken token, SteppedPlaybackHandle handle, float cueNumber, bool replace, bool updateOnly)
        {
            PlaybackCueInformation cueInfo;
            // A step number with no matching cue raises a menu error report instead of creating a
            // step, so only existing steps can be updated.
            if(!TryGetSteppedPlaybackCue(handle, cueNumber, out cueInfo))
            {
                throw new ObvolinMenuErrorReportException($"Can't update step as Cue {cueNumber} does not exist.");
            }
            // The cue is identified by the id found from its number, and otherwise the call
            // matches UpdatePlaybackCue.
            TitanCueLibrary.UpdatePlaybackCue(token, Programmers.CurrentProgrammerIds, handle.PlaybackId, cueInfo.Id, (AcwRecordMode)RecordMode, UpdateMode,
                TrackingMode, GetIncludeAllMaskForRecordMode(), replace, updateOnly, Session.ClientId);
            // After the update, the menu properties are refreshed for the updated step.
            RecordSteppedPlaybackUpdateMenuProperties(handle, cueInfo.Id);
        }
        #endregion Storing
        #endregion Menu Functions
    }
}
