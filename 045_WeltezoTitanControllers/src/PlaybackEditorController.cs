using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Custom;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Editor.Playbacks;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Provides a editor controller for the playback system.
    /// </summary>
    [MenuProvider("Playbacks.Editor", DefaultHandle = "playbackHandle")]
    public class PlaybackEditorController : EditorBase
    {
        private PlaybackStateInfo selectedPlaybackInformation;

        /// <summary>
        /// Gets or sets the playback controller this manager uses to gain information on playbacks.
        /// </summary>
        protected PlaybackController Playbacks { get; set; }
        [MenuProperty("SelectedPlayback")]
        readonly MenuProperty<PlaybackHandle> selectedPlayback = new MenuProperty<PlaybackHandle>(null);

        [MenuProperty("SelectedPlaybacks")]
        readonly MenuProperty<List<Handle>> selectedPlaybacks = new MenuProperty<List<Handle>>(null);

        [MenuProperty("SelectedPlaybackName")]
        readonly MenuProperty<string> selectedPlaybackNameProperty = new MenuProperty<string>(string.Empty);

        [MenuProperty("ContextCue")]
        readonly MenuProperty<PlaybackCueHandle> contextCue = new MenuProperty<PlaybackCueHandle>(null);

        [MenuProperty("ContextCueNumber")]
        readonly MenuProperty<float> contextCueNumber = new MenuProperty<float>(0);
      
        [MenuProperty("CueToView")]
        readonly MenuProperty<PlaybackCueHandle> cueToView = new MenuProperty<PlaybackCueHandle>(null);

        [MenuProperty("CueSelectionEditor")]
        readonly MenuProperty<PlaybackCueSelectionEditor> cueSelectionEditor = new MenuProperty<PlaybackCueSelectionEditor>(null);

        [MenuProperty("CueEditor")]
        readonly MenuProperty<CueEditor> cueEditor = new MenuProperty<CueEditor>(null);

        [MenuProperty("FixtureEditor")]
        readonly MenuProperty<PlaybackFixtureEditor> fixtureEditor = new MenuProperty<PlaybackFixtureEditor>(null);

        [MenuProperty("TimesEditor")]
        readonly MenuProperty<PlaybackTimesEditor> timesEditor = new MenuProperty<PlaybackTimesEditor>(null);

        [MenuProperty("FixtureOrderEditor")]
        readonly MenuProperty<PlaybackFixtureOrderEditor> fixureOrderEditor = new MenuProperty<PlaybackFixtureOrderEditor>(null);

        [MenuProperty("AutoloadEditor")]
        readonly MenuProperty<AutoloadEditor> autoloadEditor = new MenuProperty<AutoloadEditor>(null);

        [MenuProperty("MacroEditor")]
        readonly MenuProperty<PlaybackMacroEditor> macroEditor = new MenuProperty<PlaybackMacroEditor>(null);

        /// <summary>
        /// Gets or sets the fixture selection being represented by this editor
        /// </summary>
        public CueFixtureSelectionEditor CueFixtureSelection { get; protected set; }

        public PlaybackEditorController(HandleController handles,
                                       PlaybackController playbacks,
                                       FixtureController fixtures,
                                       SettingsController settings,
                                       MaskController maskController,
                                       FixtureSelectionController selectionManager,
                                       UserMacroController macros,
                                       TitanEngineController Titan)
            : base(fixtures, settings, maskController, selectionManager, null)
        {
            Playbacks = playbacks;

            // Create the editors involved
            CueSelectionEditor = new PlaybackCueSelectionEditor("Playbacks.Editor.CueSelection", fixtures, playbacks.CueController, SelectionManager.History);
            // CueSelectionEditor and CueFixtureSelection are created first because every editor
            // built below takes one or both of them.
            CueFixtureSelection = new CueFixtureSelectionEditor("Playbacks.Editor.Selection", handles, fixtures, playbacks, SelectionManager.History);
            
            // The selection is registered under "CueFixtures" so the selection manager can reach
            // it by that name.
            SelectionManager.RegisterSelection("CueFixtures", CueFixtureSelection);

            // make a cue editor
            CueEditor = new CueEditor("Playbacks.Editor.CueEditor", fixtures, playbacks, CueFixtureSelection);

            FixtureEditor = new PlaybackFixtureEditor("Playbacks.Editor.Fixtures", fixtures, playbacks, CueFixtureSelection);

            TimesEditor = new PlaybackTimesEditor(fixtures, playbacks, CueFixtureSelection, CueSelectionEditor, maskController, SelectionManager.History);

            FixtureOrderEditor = new PlaybackFixtureOrderEditor(handles, fixtures, playbacks, CueFixtureSelection, CueSelectionEditor, selectionManager);

            AutoloadEditor = new AutoloadEditor(fixtures, playbacks, CueFixtureSelection, CueSelectionEditor);

            MacroEditor = new PlaybackMacroEditor(fixtures, playbacks, macros, CueFixtureSelection, CueSelectionEditor);

            
            //
            // Register them in some order
            //
            EditorItems.Add(CueSelectionEditor);
            // DoSelectionChanged walks EditorItems in this order, so this list sets the order in
            // which the playback editors hear of a selection change.
            EditorItems.Add(CueFixtureSelection);
            EditorItems.Add(CueEditor);
            EditorItems.Add(FixtureEditor);
            EditorItems.Add(TimesEditor);
            EditorItems.Add(FixtureOrderEditor);
            EditorItems.Add(AutoloadEditor);
            EditorItems.Add(MacroEditor);

            RegisterInterfaces();
            RefreshProperties();

            // Hook our local notification
            CueSelectionEditor.CueSelection.ContextHandleChanged += CueSelection_ContextCueChanged;
        }

        public override void RegisterInterfaces()
        {
            // The property name matches the MenuProvider name on this class.
            Provider.RegisterProperty("Playbacks.Editor", this);
            Provider.RegisterProvider(this);
        }

        protected override void RefreshProperties()
        {
        }

        [MenuAction("SetSelectedPlaybackToProgrammer", typeof(VoidHandler))]
        public void SetSelectedPlaybackToProgrammer()
        {
            // The programmer's playback handle replaces the whole selection as a one-item list.
            SelectedPlaybacks = new List<Handle>() {Playbacks.GetPlaybackHandle(Playbacks.Programmers.CurrentProgrammerIds.PlaybackId, true, true)};
        }

        /// <summary>
        /// Gets or sets the playback currently selected on this editor
        /// </summary>
        protected PlaybackHandle SelectedPlayback
        {
            get => selectedPlayback.Value;
            set => selectedPlayback.Value = value;
        }

        [MenuPropertyChanged("SelectedPlayback")]
        void SelectedPlayback_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            // Only changes made by a non-controller author push the selection down to the editors.
            if (args.Author.AuthorType != MenuPropertyAuthorTypes.Controller)
            {
                DoSelectionChanged(false);
            }
        }

        /// <summary>
        /// Gets or sets the playbacks assigned to this editor
        /// </summary>
        public List<Handle> SelectedPlaybacks
        {
            get => selectedPlaybacks.Value;
            set
            {
                // Handles that are HandleReference are dropped, and the filtered copy is stored in
                // place of the caller's list. A null value throws in the foreach.
                List<Handle> whiners = new List<Handle>();
                foreach (Handle a in value)
                {
                    if (!(a is HandleReference))
                        whiners.Add(a);
                }

                selectedPlaybacks.Value = whiners;
            }
        }

        [MenuAction("SetSelectedPlaybacks")]
        public void SetSelectedPlaybacks(IEnumerable<Handle> handles)
        {
            // Only PlaybackHandle items are kept. ToList<Handle> produces the List<Handle> the
            // setter expects.
            SelectedPlaybacks = handles.OfType<PlaybackHandle>().ToList<Handle>();
        }

        [MenuPropertyChanged("SelectedPlaybacks")]
        void SelectedPlaybacks_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            // Push the playbacks down
            if (args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                DoSelectionChanged(true);
            }
        }

        private void DoSelectionChanged(bool multiSelect)
        {
            // Before any editor hears of the new playbacks, the cue selection and CueToView are
            // cleared so no cue from the previous selection survives.
            if (CueSelectionEditor.CueSelection != null)
                CueSelectionEditor.CueSelection.Clear();

            CueToView = null;

            List<Handle> useList = null;
            if (multiSelect)
            {
                // In multi-select, the last handle becomes the single SelectedPlayback. An empty
                // list makes it null through LastOrDefault.
                useList = SelectedPlaybacks;
                ((ActionParameter)selectedPlayback).SetValue(useList.LastOrDefault(), MenuPropertyAuthorCredentials.Owner, false);
            }
            else
            {
                useList = new List<Handle>() { SelectedPlayback };
                // Writing with Owner credentials means SelectedPlaybacks_ValueChanged skips its
                // DoSelectionChanged call, so a single-playback change is not handled a second
                // time as a multi-select.
                selectedPlaybacks.SetValue(useList, MenuPropertyAuthorCredentials.Owner);
            }

            // The last entry of useList is the handle SelectedPlayback now holds, so
            // SelectedPlayback is non-null inside this branch.
            if (useList.LastOrDefault() is PlaybackHandle)
            {
                SelectedPlaybackName = SelectedPlayback.Description;
                SelectedPlaybackInformation = SelectedPlayback.Info;
            }
            else
            {
                SelectedPlaybackInformation = null;
                SelectedPlaybackName = string.Empty;
            }

            // tell all the editors
            foreach (EditorItem editorItem in EditorItems)
            {
                if (editorItem is IPlaybackSelectionClient)
                {
                    ((IPlaybackSelectionClient)editorItem).SetSelectedPlaybacks(useList.OfType<PlaybackHandle>().ToList());
                }
            }
        }

        /// <summary>
        /// The update handler reads SelectedPlayback.Description, not the sender, so it assumes
        /// SelectedPlayback still matches this info.
        /// </summary>
        protected PlaybackStateInfo SelectedPlaybackInformation
        {
            get
            {
                return selectedPlaybackInformation;
            }
            set
            {
                // The old info is unhooked before the new one is hooked. This keeps exactly one
                // subscription live, so updates from a deselected playback stop renaming this one.
                if (selectedPlaybackInformation != value)
                {
                    if (selectedPlaybackInformation != null)
                    {
                        // Unhook
                        selectedPlaybackInformation.PlaybackInformationUpdated -= SelectedPlayback_PlaybackInformationUpdated;
                    }
                    selectedPlaybackInformation = value;
                    if (selectedPlaybackInformation != null)
                    {
                        // Hook
                        selectedPlaybackInformation.PlaybackInformationUpdated += SelectedPlayback_PlaybackInformationUpdated;
                    }
                }
            }
        }

        /// <summary>
        /// Notification that the SelectedPlayback has been updated
        /// </summary>
        private void SelectedPlayback_PlaybackInformationUpdated(object sender, EventArgs e)
        {
            // Update the name
            SelectedPlaybackName = SelectedPlayback.Description;
        }

        /// <summary>
        /// Gets the name of the playback being edited
        /// </summary>
        public string SelectedPlaybackName
        {
            get => selectedPlaybackNameProperty.Value;
            set { selectedPlaybackNameProperty.Value = value; }
        }

        [MenuAction("SelectPlaybackByUnfoldedCue", typeof(ItemHandleHandler))]
        public void SelectPlaybackByUnfoldedCue(Handle handle)
        {
            UnfoldedPlaybackStepHandle unfolded = handle as UnfoldedPlaybackStepHandle;
            if (unfolded != null)
            {
                if (unfolded.SourceHandle is PlaybackHandle)
                {
                    // Handles that are not unfolded steps, or whose source is not a playback,
                    // leave the selection unchanged.
                    SelectedPlaybacks = new List<Handle>() { unfolded.SourceHandle };
                }
            }
        }

        [MenuAction("EnsurePlaybackCueSelected", typeof(VoidHandler))]
        public void EnsurePlaybackCueSelected()
        {
            // An existing cue selection is left untouched. The live cue is only added when nothing
            // is selected. If no playback is selected, nothing happens.
            if (SelectedPlaybacks != null && SelectedPlaybacks.Count > 0)
            {
                if (CueSelectionEditor.CueSelection.Count > 0)
                    return;

                // Select the live cue from a cuelist...
                SelectLiveCue();
            }
        }

        /// <summary>
        /// Gets or sets the cue handle currently attached to the context cue
        /// </summary>
        public PlaybackCueHandle ContextCue
        {
            set => contextCue.Value = value;
        }

        /// <summary>
        /// Gets or sets the context cue number
        /// </summary>
        public float ContextCueNumber
        {
            get => contextCueNumber.Value;
            private set { contextCueNumber.Value = value; }
        }

        /// <summary>
        /// Notification that the cue selection has changed its context cue
        /// </summary>
        private void CueSelection_ContextCueChanged(object sender, EventArgs e)
        {
            // Update local copy

            PlaybackCueHandle cueHandle = CueSelectionEditor.CueSelection.ContextHandle;

            // A null context handle also takes this branch, because null?.CueId compares as null,
            // not 0. ContextCue and CueFixtureSelection.ContextCue then become null, but
            // ContextCueNumber and CueToView keep their earlier values. The else branch runs only
            // for a handle whose CueId is 0. A programmer's context cue is never stored as
            // CueToView.
            if (cueHandle?.CueId != 0)
            {
                ContextCue = cueHandle;
                // The number is only updated when Info is present; otherwise the previous number
                // stays.
                if (cueHandle != null && cueHandle.Info != null) ContextCueNumber = cueHandle.Info.Cue.CueNumber;
                if (CueFixtureSelection != null)
                    CueFixtureSelection.ContextCue = CueSelectionEditor.CueSelection.ContextHandle;
                //
                // Store this as last cue to be viewed...
                //
                if (CueSelectionEditor.CueSelection.ContextHandle != null && !(SelectedPlayback is ProgrammerHandle))
                    CueToView = CueSelectionEditor.CueSelection.ContextHandle;
            }
            else
            {
                ContextCue = null;
                ContextCueNumber = 0;
                // Unlike the branch above, this call has no null check, so CueFixtureSelection
                // must already exist.
                CueFixtureSelection.Clear(false);
            }
        }

        /// <summary>
        /// Gets or sets the cue handle visible in the current view
        /// </summary>
        public PlaybackCueHandle CueToView
        {
            get => cueToView.Value;
            set => cueToView.Value = value;
        }

        [MenuAction("SetCueToView", TestVisible = true)]
        public void SetCueToView(int playbackId, int cueId)
        {
            CueToView = Playbacks.CueController.GetHandle(playbackId, cueId);
        }
        
        /// <summary>
        /// Gets or sets the cue selection editor in use by this controller
        /// </summary>
        public PlaybackCueSelectionEditor CueSelectionEditor
        {
            get => cueSelectionEditor.Value;
            set => cueSelectionEditor.Value = value;
        }

        #region cuefixtureselection commands

        [MenuAction("SelectCueFromViewing", typeof(VoidHandler))]
        public void SelectCueFromViewing()
        {
            CueSelectionEditor.CueSelection.Add(CueToView);
            // SetContextCue must run before ContextHandle is read on the next line, or the fixture
            // selection gets the previous context cue.
            CueSelectionEditor.SetContextCue(CueToView);
            CueFixtureSelection.ContextCue = CueSelectionEditor.CueSelection.ContextHandle;
        }

        [MenuAction("SelectLiveCue", typeof(VoidHandler))]
        public void SelectLiveCue()
        {
            PlaybackCueHandle liveHandle = GetLiveCue();
            if (liveHandle != null)
            {
                CueSelectionEditor.CueSelection.Add(liveHandle);
            }
        }

        public delegate PlaybackCueHandle PlaybackCueVoidHandler();
        
        [MenuAction("GetLiveCue", typeof(PlaybackCueVoidHandler))]
        public PlaybackCueHandle GetLiveCue()
        {
            // The live cue is looked up in this order. First, the live cue of a stepped playback
            // that is not Off and reports a cue above 0. Next, the programmer's own cue. Last, the
            // first cue listed for the playback. If all three fail, null is returned.
            if (SelectedPlaybacks != null && SelectedPlaybacks.Count > 0)
            {
                if (SelectedPlayback is SteppedPlaybackHandle)
                {
                    SteppedPlaybackStateInfo info = ((SteppedPlaybackHandle)SelectedPlayback).Info;
                    if (info != null &&
                        info.LivePlaybackInfo != null &&
                        info.LivePlaybackInfo.State != LivePlaybackStates.Stopped)
                    {
                        // A value of 0 or less means there is no live cue, and the lookup falls
                        // through to the later cases.
                        int liveCueNumber = info.LivePlaybackInfo.LiveCue;
                        if (liveCueNumber > 0)
                        {
                            // The stepped lookup uses TitanId, while the programmer lookup below
                            // uses PlaybackId. Keep each id with its case.
                            PlaybackCueHandle cueHandle = Playbacks.CueController.GetHandle(SelectedPlayback.TitanId, liveCueNumber);
                            if (cueHandle != null)
                            {
                                return cueHandle;
                            }
                        }
                    }
                }
                if (SelectedPlayback is ProgrammerHandle)
                {
                    // For a programmer this value is returned even when it is null, so the
                    // first-cue fallback never runs for programmers.
                    return Playbacks.CueController.GetHandle(SelectedPlayback.PlaybackId, ((ProgrammerHandle)SelectedPlayback).CueId);
                }

                PlaybackStateInfo playbackInfo = SelectedPlayback.Info;
                if (playbackInfo != null &&
                    playbackInfo.PlaybackInfo != null &&
                     playbackInfo.PlaybackInfo.Cues.Count > 0)
                {
                    // The first id in Cues is used, whatever cue is currently running.
                    int firstCueId = playbackInfo.PlaybackInfo.Cues[0];
                    PlaybackCueHandle cueHandle = Playbacks.CueController.GetHandle(SelectedPlayback.TitanId, firstCueId);
                    if (cueHandle != null)
                    {
                        return cueHandle;
                    }
                }
            }
            return null;
        }
        #endregion
 
        /// <summary>
        /// Gets or sets the cue editor in use by this controller
        /// </summary>
        public CueEditor CueEditor
        {
            get => cueEditor.Value;
            set => cueEditor.Value = value;
        }

        /// <summary>
        /// Gets or sets the fixture editor in use by this controller
        /// </summary>
        public PlaybackFixtureEditor FixtureEditor
        {
            get => fixtureEditor.Value;
            protected set => fixtureEditor.Value = value;
        }

        /// <summary>
        /// Gets or sets the times editor in use by this controller
        /// </summary>
        internal PlaybackTimesEditor TimesEditor
        {
            get => timesEditor.Value;
            set => timesEditor.Value = value;
        }

        /// <summary>
        /// Gets or sets the fixture order editor in use by this controller
        /// </summary>
        public PlaybackFixtureOrderEditor FixtureOrderEditor
        {
            get => fixureOrderEditor.Value;
            set => fixureOrderEditor.Value = value;
        }

        /// <summary>
        /// Gets or sets the autoload editor in use by this controller
        /// </summary>
        public AutoloadEditor AutoloadEditor
        {
            get => autoloadEditor.Value;
            set => autoloadEditor.Value = value;
        }

        /// <summary>
        /// Gets or sets the macro editor in use by this controller
        /// </summary>
        public PlaybackMacroEditor MacroEditor
        {
            get => macroEditor.Value;
            set => macroEditor.Value = value;
        }

        #region XML Methods

        /// <summary>
        /// Gets the virtual xml node name that this class uses for its persistence.
        /// </summary>
        /// <value>
        /// The tag <see cref="string"/> name for this type.
        /// </value>
        public override string XmlNodeName => "playbacksEditorController";

        /// <summary>
        /// Loads a snapshot of <see cref="PlaybackEditorController"/> into the system from an xml node.
        /// </summary>
        /// <param name="node">The xml node to load from.</param>
        /// <param name="titanUpdated">True if the titan was updated otherwise false.</param>
        /// <exception cref="ObvolinLoadShowException">
        /// The xml node does not match the xml specification this class implements.
        /// </exception>
        public override void Load(XmlNode node, out bool titanUpdated)
        {
            titanUpdated = false;
            // Any node other than playbacksEditorController is rejected before anything is read.
            if (node == null || node.Name != XmlNodeName)
                throw new ObvolinLoadShowException("Attempt to load a playbacksEditorController from a node that isn't a playbacksEditorController");

            XmlNode attributeNode = node.SelectSingleNode("@selectedPlaybackId");
            int playbackId = 0;
            // If the attribute is missing or not an integer, the current selection is kept.
            if (attributeNode != null && int.TryParse(attributeNode.Value, out playbackId))
            {
                SelectedPlayback = Playbacks.GetPlaybackHandle(playbackId, true, true);
            }
        }

        /// <summary>
        /// Saves a snapshot of <see cref="PlaybackEditorController"/> to an xml stream.
        /// </summary>
        /// <param name="writer">An opened <see cref="XmlWriter"/> to write an xml representation of this to.</param>
        /// <exception cref="InvalidOperationException">
        /// <para>The <see cref="XmlWriter" /> is closed or in error state.</para>
        /// </exception>
        public override void Save(XmlWriter writer)
        {
            // The base state is written first, as its own element ahead of this one.
            base.Save(writer);
            writer.WriteStartElement(XmlNodeName);
            // With no selected playback, the element is still written, just without attributes.
            // Load then leaves the selection as it is.
            if (SelectedPlayback != null)
            {
                // TitanId is what Load passes back to GetPlaybackHandle.
                writer.WriteAttributeString("selectedPlaybackId", SelectedPlayback.TitanId.ToString());
                if (CueFixtureSelection.ContextCue != null)
                {
                    writer.WriteAttributeString("contextCueId", CueFixtureSelection.ContextCue.CueId.ToString());
                }
            }
            writer.WriteEndElement();
        }
        #endregion

        /// <summary>
        /// Resets any internal editing state as might be required for a new show to be loaded.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            if (SelectedPlaybacks != null)
            {
                // The stored list is emptied in place rather than replaced, and SelectedPlayback
                // is left as it is.
                SelectedPlaybacks.Clear();
            }
        }
    }
}
