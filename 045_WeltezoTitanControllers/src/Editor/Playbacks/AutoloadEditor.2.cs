using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Globalization;

using Weltezo.Menus;

using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Editor;

using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Core.Logging;


namespace Weltezo.Titan.Controllers.Editor.Playbacks
{
    /// <summary>
    /// This registers the editor's actions and properties under the "Playbacks.Editor.Autoload"
    /// menu path.
    /// </summary>
    [MenuProvider("Playbacks.Editor.Autoload")]
    public class AutoloadEditor : CueEditorItem
    {
        /// <summary>
        /// These delegate shapes match the parameter lists of the menu actions below.
        /// </summary>
        public delegate void SteppedPlaybackTargetHandleHandler(Handle sourcePlayback, float sourcePlaybackCueNumber, Handle targetPlayback);
        public delegate void SteppedPlaybackTargetHandleAutoloadHandler(Handle targetPlayback, AutoloadInformation.AutoloadAction action, float targetCueNumber);
        public delegate List<MenuItem> SteppedPlaybackRelatedMenuItemsListHandler(Handle handle, float cueNumber);

        /// <summary>
        /// This flag is true while selection or target fields are being rewritten. NotRefreshing
        /// exposes it so the menus can test it.
        /// </summary>
        private bool refreshingAutoloads;
        [MenuProperty("Target.Handle", false)]
        private readonly MenuProperty<PlaybackHandle> targetHandle = new MenuProperty<PlaybackHandle>(null);
        [MenuProperty("Target.Name", false)]
        private readonly MenuProperty<string> targetName = new MenuProperty<string>(string.Empty);
        [MenuProperty("Target.Type", false)]
        private readonly MenuProperty<AutoloadInformation.AutoloadAction> autoloadTargetType = new MenuProperty<AutoloadInformation.AutoloadAction>(AutoloadInformation.AutoloadAction.Disabled);
        [MenuProperty("Target.CueNumber", false)]
        private readonly MenuProperty<float> targetCueNumbner = new MenuProperty<float>(1);

        public AutoloadEditor(FixtureController fixtures, PlaybackController playbacks, CueFixtureSelectionEditor selection, PlaybackCueSelectionEditor cueSelection)
            : base(fixtures, playbacks, selection)
        {
            // The cue selection must be set before registering, because the registered actions
            // read it.
            CueSelectionEditor = cueSelection;

            RegisterInterfaces();
        }

        protected PlaybackCueSelectionEditor CueSelectionEditor { get; set; }

        protected PlaybackCueHandle ContextCueHandle
        {
            // This is null when no cue is in context. Every caller checks for null before using
            // it.
            get { return CueSelectionEditor.CueSelection.ContextHandle; }
        }

        #region Implementation of RegisterInterfaces

        /// <summary>
        ///   Handles the registration of the controller with the menu system.
        /// </summary>
        public override void RegisterInterfaces()
        {
            // Registration goes through the MenuProvider attribute name on this class.
            Provider.RegisterProvider(this);
        }

        /// <summary>
        /// Handles the refresh of all the properties in the editor.
        /// </summary>
        protected override void RefreshProperties()
        {
        }

        #endregion

        #region Autoload operations

        /// <summary>
        /// Gets or sets the handle of the currently selected target for the autoload
        /// </summary>
        /// <value>The handle of the autoload target.</value>
        public PlaybackHandle AutoloadTargetHandle { get { return targetHandle.Value; } set { targetHandle.Value = value; } }
        /// <summary>
        /// Gets or sets the name of the currently selected target for the autoload
        /// </summary>
        /// <value>The name of the autoload target.</value>
        public string AutoloadTargetName { get { return targetName.Value; } set { targetName.Value = value; } }
        /// <summary>
        /// Gets or sets the type of the currently selected target for the autoload
        /// </summary>
        /// <value>The type of the autoload target.</value>
        public AutoloadInformation.AutoloadAction AutoloadTargetType { get { return autoloadTargetType.Value; } set { autoloadTargetType.Value = value; } }

        /// <summary>
        /// Gets or sets the cue number for the autoload target.
        /// </summary>
        /// <value>The autoload target cue number.</value>
        public float AutoloadTargetCueNumber { get { return targetCueNumbner.Value; } set { targetCueNumbner.Value = value; } }

        #endregion

        #region Implementation of Menu System Properties, Actions and Handlers

        #region Property change handlers

        /// <summary>
        /// Updates the autoload target name when the handle is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        [MenuPropertyChanged("Target.Handle", null)]
        private void AutoloadTargetHandle_ValueChanged(object sender, EventArgs e)
        {
            var target = AutoloadTargetHandle;
            // A null handle clears the name to an empty string rather than leaving the old name
            // showing.
            AutoloadTargetName = target == null ? "" : target.Description;
        }

        #endregion
        #region Menu Action Handlers

        #region Editor Actions

        /// <summary>
        /// Gets or sets a value indicating whether [refreshing autoloads].
        /// </summary>
        /// <value><c>true</c> if [refreshing autoloads]; otherwise, <c>false</c>.</value>
        protected bool RefreshingAutoloads { get { return refreshingAutoloads; } set { refreshingAutoloads = value; } }

        /// <summary>
        /// A test handler that returns true if refreshing autoloads is currently not running
        /// </summary>
        /// <returns></returns>
        [MenuAction("NotRefreshing", typeof (TestHandler))]
        public bool NotRefreshingAutoloads()
        {
            return !RefreshingAutoloads;
        }

        /// <summary>
        /// Sets the playback selection to that found in the currently selected cue autoload, for editing purposes.
        /// </summary>
        [MenuAction("SetPlaybackSelection")]
        public void SetPlaybackSelectionToAutoload()
        {
            // The flag is reset in finally so that an exception cannot leave menus stuck seeing a
            // refresh in progress.
            RefreshingAutoloads = true;
            try
            {
                if (ContextCueHandle != null)
                {
                    //get the cue info
                    var cueInfo = Playbacks.CueController.GetCueInfo(ContextCueHandle.TitanId, GetInfoOptions.ForceSyncUpdateOnStale);
                    if (cueInfo != null)
                    {
                        //get the ACW backing info
                        var backingCueInfo = cueInfo.Cue;
                        if (backingCueInfo != null)
                        {
                            // The selection is cleared first, so after this it holds only the
                            // autoload targets. If the cue has none, it ends up empty.
                            Playbacks.ClearSelection();
                            foreach (var playback in backingCueInfo.Autoloads.Keys)
                            {
                                var handle = Playbacks.GetPlaybackHandle(playback);
                                // Playbacks that cannot be resolved to a handle are skipped
                                // silently.
                                if (handle != null)
                                {
                                    Playbacks.PlaybackSelection.Add(handle);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                RefreshingAutoloads = false;
            }
        }

        /// <summary>
        /// Clears the autoload playback selection.
        /// </summary>
        [MenuAction("ClearSelection")]
        public void AutoloadClearSelection()
        {
            // The flag is reset in finally so an exception cannot leave it set.
            RefreshingAutoloads = true;
            try
            {
                Playbacks.ClearSelection();
            }
            finally
            {
                RefreshingAutoloads = false;
            }
        }

        /// <summary>
        /// Adds the specified playback ID to the selected cues' autoloads.
        /// </summary>
        /// <param name="targetPlayback">The playback ID.</param>
        [MenuAction("Add", "Add AutoLoad")]
        public void AddPlaybackAutoload(Handle targetPlayback)
        {
            var playback = (targetPlayback as PlaybackHandle);
            // A single token groups all the per-cue changes below.
            AcwTransactionToken op = Session.CreateScriptToken();

            // The autoload is applied to every selected cue, not only the context cue.
            foreach (var cueHandle in CueSelectionEditor.CueSelection)
            {
                TitanCueLibrary.SetPlaybackAutoload(op, cueHandle.PlaybackId, cueHandle.CueId, new AutoloadInformation(playback.PlaybackId));
            }

            // Setting StartNew ends the current selection run after the edit.
            CueSelectionEditor.CueSelection.StartNew = true;
        }

        /// <summary>
        /// Removes the specified playback ID from the selected cues' autoloads.
        /// </summary>
        /// <param name="targetPlayback">The target playback ID.</param>
        [MenuAction("Remove", "Remove AutoLoad")]
        public void RemovePlaybackAutoload(Handle targetPlayback)
        {
            var playback = (targetPlayback as PlaybackHandle);
            // A single token groups all the per-cue removals below.
            AcwTransactionToken op = Session.CreateScriptToken();

            foreach (var cueHandle in CueSelectionEditor.CueSelection)
            {
                TitanCueLibrary.RemoveAutoload(op, cueHandle.PlaybackId, cueHandle.CueId, playback.PlaybackId);
            }

            CueSelectionEditor.CueSelection.StartNew = true;
        }

        /// <summary>
        /// Menu item list for autoloads in the selected cue
        /// </summary>
        /// <returns></returns>
        [MenuAction("AutoloadMenuItemList", typeof(MenuItemsHandler))]
        public List<MenuItem> AutoloadMenuItemList()
        {
            List<MenuItem> retVal = new List<MenuItem>();
            if (ContextCueHandle != null)
            {
                //get the cue info
                var cueInfo = Playbacks.CueController.GetCueInfo(ContextCueHandle.TitanId, GetInfoOptions.ForceSyncUpdateOnStale);
                if (cueInfo != null)
                {
                    //get the ACW backing info
                    var backingCueInfo = cueInfo.Cue;
                    if (backingCueInfo != null)
                    {
                        var keys = new List<int>(backingCueInfo.Autoloads.Keys);
                        // Keys are sorted so that the menu order stays stable.
                        keys.Sort();

                        foreach (var play in keys)
                        {
                            AutoloadInformation loadData = backingCueInfo.Autoloads[play];
                            string entry = loadData.Action.ToString();
                            entry += "\n";
                            // The entry is looked up by TargetPlaybackId, not by the dictionary
                            // key.
                            var handle = Playbacks.GetPlaybackHandle(loadData.TargetPlaybackId);
                            if (handle != null)
                            {
                                entry += handle.Description;
                            }
                            else
                            {
                                // "Unknown!" is shown for a target that no longer resolves, and
                                // the row is still listed.
                                entry += "Unknown!";
                            }
                            // Only a NextCue autoload shows a third line with its target cue
                            // number.
                            if (loadData.Action == AutoloadInformation.AutoloadAction.NextCue)
                            {
                                entry += "\n";
                                entry += "Cue ";
                                entry += GetAutoloadTargetCueNumber(loadData).ToString(CultureInfo.InvariantCulture);
                            }

                            // The menu item ID is the target playback ID as a string.
                            // SetAutoloadEditHandle parses it back.
                            retVal.Add(new MenuItem(loadData.TargetPlaybackId.ToString(), entry, entry));
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Gets auto-load target cue number
        /// </summary>
        /// <param name="load">The load.</param>
        /// <returns></returns>
        private float GetAutoloadTargetCueNumber(AutoloadInformation load)
        {
            // The default is cue 1 when there is no goto cue, or when the goto cue cannot be
            // found.
            var targetCueNumber = 1.0f;
            if (load.GotoCueId > 0)
            {
                PlaybackCueInformation pcinfo = TitanCueLibrary.GetPlaybackCue(load.TargetPlaybackId, load.GotoCueId);

                if (pcinfo != null)
                {
                    targetCueNumber = pcinfo.CueNumber;
                }
            }
            return targetCueNumber;
        }

        /// <summary>
        /// Sets the autoload edit handle to the handle of the passed Id, or an unknown playback handle if the playback DNE
        /// </summary>
        /// <param name="targetId">The target id.</param>
        [MenuAction("SetAutoloadEditHandle", typeof(StringHandler))]
        public void SetAutoloadEditHandle(String targetId)
        {
            int id;
            // Text that is not numeric leaves the edit handle unchanged.
            if (int.TryParse(targetId, out id))
            {
                PlaybackHandle target = Playbacks.GetPlaybackHandle(id);
                if (target != null)
                {
                    AutoloadTargetHandle = target;
                }
                else
                {
                    // A missing playback still gets a placeholder handle, so the autoload stays
                    // editable.
                    AutoloadTargetHandle = new UnknownPlaybackHandle(id);
                }
            }
        }

        /// <summary>
        /// Sets the type of the autoload target, pulling the to and reference cue from the playback
        /// </summary>
        /// <param name="targetPlayback">The target handle.</param>
        [MenuAction("SetTargetType", typeof(ItemHandleHandler))]
        public void SetTargetTypeAndNumber(Handle targetPlayback)
        {
            // The flag is reset in finally so an exception cannot leave it set.
            RefreshingAutoloads = true;

            try
            {
                var playback = (targetPlayback as PlaybackHandle);
                if (ContextCueHandle != null && playback != null)
                {
                    var cueInfo = Playbacks.CueController.GetCueInfo(ContextCueHandle.TitanId, GetInfoOptions.ForceSyncUpdateOnStale);
                    if (cueInfo != null)
                    {
                        var backingCueInfo = cueInfo.Cue;
                        if (backingCueInfo != null)
                        {
                            AutoloadInformation info;
                            // If the cue has no autoload for this playback, the type and cue
                            // number keep their previous values.
                            if (backingCueInfo.Autoloads.TryGetValue(playback.PlaybackId, out info))
                            {
                                AutoloadTargetType = info.Action;
                                AutoloadTargetCueNumber = GetAutoloadTargetCueNumber(info);
                            }
                        }
                    }
                }
            }
            finally
            {
                RefreshingAutoloads = false;
            }
        }

        /// <summary>
        /// Sets the properties of the autoload
        /// </summary>
        /// <param name="targetPlayback">The target playback handle.</param>
        /// <param name="action">The autoload action type.</param>
        /// <param name="targetCueNumber">The target cue number.</param>
        [MenuAction("SetPlaybackAutoload", "Amend Playback Autoload Properties")]
        public void SetPlaybackAutoload(Handle targetPlayback, AutoloadInformation.AutoloadAction action, float targetCueNumber)
        {
            var playback = (targetPlayback as PlaybackHandle);
            // A single token groups all the per-cue changes below.
            AcwTransactionToken op = Session.CreateScriptToken(); 
            foreach (var cueHandle in CueSelectionEditor.CueSelection)
            {
                // A fresh AutoloadInformation is built for each cue so that no cues share an
                // instance.
                var info = new AutoloadInformation();
                info.TargetPlaybackId = playback.PlaybackId;
                info.Action = action;
                if (action == AutoloadInformation.AutoloadAction.NextCue)
                {
                    // Only a stepped playback has a cue number map. For any other playback,
                    // GotoCueId keeps its default.
                    var stepped = (playback.Info as SteppedPlaybackStateInfo);
                    if (stepped != null)
                    {
                        var cueNumMap = stepped.CueNumberMap;
                        PlaybackCueInformation pcInfo;
                        // A cue number that is not in the map leaves GotoCueId at its default.
                        if (cueNumMap.TryGetValue(targetCueNumber, out pcInfo))
                        {
                            info.GotoCueId = pcInfo.Id;
                        }
                    }
                }
                TitanCueLibrary.SetPlaybackAutoload(op, cueHandle.PlaybackId, cueHandle.CueId, info);
            }

            CueSelectionEditor.CueSelection.StartNew = true;
        }

        [MenuAction("IncrementTargetCueNumber", typeof(BooleanHandler))]
        public void AutoloadIncrementTargetCueNumber(bool reverse)
        {
            // This steps to the adjacent cue number on the target. The reverse parameter chooses
            // the direction.
            var cueNumber = PlaybackController.FindNextCueNumber(AutoloadTargetHandle as SteppedPlaybackHandle, AutoloadTargetCueNumber, reverse);
            AutoloadTargetCueNumber = cueNumber;     
        }
        #endregion
        #endregion

        #endregion

        #region Implementation of Titan API integration

        protected virtual ICueLibrary TitanCueLibrary
        {
            get
            {
                // The cue library is taken from Playbacks; derived classes can supply another one
                // through this virtual property.
                return Playbacks.TitanCueLibrary;
            }
        } 

        #endregion
    }
}
