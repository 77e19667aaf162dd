/*
 * Backs the "Playbacks.Editor" menu: it holds the selected playback and its cue context, and wires
 * a set of sub-editors to them. The constructor builds the cue selection and the cue-fixture
 * selection first, hands them to each sub-editor and collects everything in EditorItems. Changing
 * the selected playback clears the cue selection and the viewed cue, moves the information
 * subscription, refreshes the name and pushes the playback to every editor item that accepts it.
 * Context cue changes in the cue selection feed the context cue, its number, the fixture
 * selection's context cue and the viewed cue. The file also holds the editor item base classes
 * those sub-editors derive from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Titan.Controllers;
using System.Xml;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Custom;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Editor.Playbacks;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Publishes the MenuProperty fields and MenuAction methods below under the same
    /// "Playbacks.Editor" name that RegisterInterfaces registers.
    /// </summary>
    [MenuProvider("Playbacks.Editor")]
    public class PlaybackEditorController : EditorBase
    {
        #region Fields

        /// <summary>
        /// Used to resolve playback handles by id and to look up cue handles through its
        /// CueController.
        /// </summary>
        protected PlaybackController Playbacks { get; set; }

        /// <summary>
        /// Declared with a null value and only created in the constructor, where
        /// SelectedPlayback_ValueChanged is attached as its change callback; SelectedPlayback
        /// cannot be read or written before that point in the constructor.
        /// </summary>
        [MenuProperty("SelectedPlayback", false)]
        private readonly MenuProperty<PlaybackHandle> selectedPlaybackHandleProperty = null;

        /// <summary>
        /// Kept so the PlaybackInformationUpdated handler can be detached from the old playback's
        /// info when the selection moves.
        /// </summary>
        private Weltezo.Titan.Controllers.Info.PlaybackStateInfo selectedPlaybackInformation;

        [MenuProperty("SelectedPlaybackName", false)]
        private readonly MenuProperty<string> selectedPlaybackNameProperty = new MenuProperty<string>(string.Empty);

        
        [MenuProperty("ContextCue", false)]
        private readonly MenuProperty<PlaybackCueHandle> contextCue = new MenuProperty<PlaybackCueHandle>(null);

        /// <summary>
        /// Only written when the new context cue has Info, so it keeps the previous number when the
        /// context cue is cleared.
        /// </summary>
        [MenuProperty("ContextCueNumber", false)]
        private readonly MenuProperty<float> contextCueNumber = new MenuProperty<float>(0);

        /// <summary>
        /// Cleared whenever the selected playback changes; set from the context cue for
        /// non-programmer playbacks, or directly by SetCueToView.
        /// </summary>
        [MenuProperty("CueToView", false)]
        private readonly MenuProperty<PlaybackCueHandle> cueToView = new MenuProperty<PlaybackCueHandle>(null);

        [MenuProperty("CueSelectionEditor", false)]
        private readonly MenuProperty<PlaybackCueSelectionEditor> cueSelectionEditor = new MenuProperty<PlaybackCueSelectionEditor>(null);

        /// <summary>
        /// Plain field rather than a menu property, exposed through CueFixtureSelection.
        /// </summary>
        private CueFixtureSelectionEditor cueFixtureSelection;

        [MenuProperty("CueEditor", false)]
        private readonly MenuProperty<CueEditor> cueEditor = new MenuProperty<CueEditor>(null);

        [MenuProperty("FixtureEditor", false)]
        private readonly MenuProperty<PlaybackFixtureEditor> fixtureEditor = new MenuProperty<PlaybackFixtureEditor>(null);

        [MenuProperty("TimesEditor", false)]
        private readonly MenuProperty<PlaybackTimesEditor> timesEditor = new MenuProperty<PlaybackTimesEditor>(null);

        /// <summary>
        /// Backs FixtureOrderEditor; the field name is used as it stands.
        /// </summary>
        [MenuProperty("FixtureOrderEditor", false)]
        private readonly MenuProperty<PlaybackFixtureOrderEditor> fixureOrderEditor = new MenuProperty<PlaybackFixtureOrderEditor>(null);


        [MenuProperty("AutoloadEditor", false)]
        private readonly MenuProperty<AutoloadEditor> autoloadEditor = new MenuProperty<AutoloadEditor>(null);

        [MenuProperty("MacroEditor", false)]
        private readonly MenuProperty<PlaybackMacroEditor> macroEditor = new MenuProperty<PlaybackMacroEditor>(null);

        #endregion

        #region Constructor

        /// <summary>
        /// Order matters here: both selections must exist before the sub-editors that take them,
        /// the editors must be in EditorItems before the playback property is created, and the
        /// context-cue handler is attached last.
        /// </summary>
        public PlaybackEditorController(
            Weltezo.Titan.Controllers.Handles.HandleController handles,
            PlaybackController playbacks,
            FixtureController fixtures,
            SettingsController settings, 
            MaskController maskController,
            FixtureSelectionController selectionManager,
            UserMacroController macros,
            TitanEngineController Titan
            )
            : base(fixtures, settings, maskController, selectionManager, null)
        {
            Playbacks = playbacks;

            //Playback Editor Caches (No Interface)
            //-------------------------------------
            this.CueSelectionEditor = new PlaybackCueSelectionEditor("Playbacks.Editor.CueSelection", fixtures, playbacks.CueController, SelectionManager.History);
            // This selection becomes the context selection shared by all the playback sub-editors
            // built below, and is registered with the selection manager under "CueFixtures".
            this.CueFixtureSelection = new CueFixtureSelectionEditor("Playbacks.Editor.Selection", handles, fixtures, playbacks, SelectionManager.History);


            //Register Nested Selections with namespaced strings
            //---------------------------------------------------
            SelectionManager.RegisterSelection("CueFixtures", this.CueFixtureSelection);


            //Playback Editors
            //----------------
            this.CueEditor = new CueEditor("Playbacks.Editor.CueEditor", fixtures, playbacks, this.CueFixtureSelection);
            this.FixtureEditor = new PlaybackFixtureEditor("Playbacks.Editor.Fixtures", fixtures, playbacks, this.CueFixtureSelection);
            // The times, order, autoload and macro editors receive both the cue selection and the
            // cue-fixture selection, so they follow the same cues and fixtures.
            this.TimesEditor = new PlaybackTimesEditor(fixtures, playbacks, this.CueFixtureSelection, this.CueSelectionEditor, maskController, SelectionManager.History);
            this.FixtureOrderEditor = new PlaybackFixtureOrderEditor(handles, fixtures, playbacks, this.CueFixtureSelection, this.CueSelectionEditor, selectionManager);
            this.AutoloadEditor = new AutoloadEditor(fixtures, playbacks, this.CueFixtureSelection, this.CueSelectionEditor);
            this.MacroEditor = new PlaybackMacroEditor(fixtures, playbacks, macros, this.CueFixtureSelection, this.CueSelectionEditor);


            //Add to Editor Items
            //-------------------
            this.EditorItems.Add(CueSelectionEditor);
            this.EditorItems.Add(CueFixtureSelection);
            this.EditorItems.Add(CueEditor);
            this.EditorItems.Add(FixtureEditor);
            this.EditorItems.Add(TimesEditor);
            this.EditorItems.Add(FixtureOrderEditor);
            this.EditorItems.Add(AutoloadEditor);
            this.EditorItems.Add(MacroEditor);


            // Created after the editor items exist so the change callback can push the playback to
            // them.
            this.selectedPlaybackHandleProperty = new MenuProperty<PlaybackHandle>(null, null, SelectedPlayback_ValueChanged);

            RegisterInterfaces();
            RefreshProperties();


            //Register Interfaces
            //-------------------
            this.CueSelectionEditor.CueSelection.ContextHandleChanged += new EventHandler(CueSelection_ContextCueChanged);
        }

        public override void RegisterInterfaces()
        {
            // Registers the controller as a property under "Playbacks.Editor" and then as a
            // provider of its menu actions and properties.
            Provider.RegisterProperty("Playbacks.Editor", this);
            Provider.RegisterProvider(this);
        }

        protected override void RefreshProperties()
        {
        }

        #endregion

        #region Selected Playback

        [MenuAction("SetSelectedPlaybackToProgrammer", typeof(VoidHandler))]
        public void SetSelectedPlaybackToProgrammer()
        {
            // Looks up the handle for the current programmer's playback id; assigning it runs the
            // full selection-change path.
            SelectedPlayback = Playbacks.GetPlaybackHandle(Playbacks.Programmers.CurrentProgrammerIds.PlaybackId);
        }


        /// <summary>
        /// The setter goes through the menu property, which carries SelectedPlayback_ValueChanged
        /// as its change callback.
        /// </summary>
        public PlaybackHandle SelectedPlayback
        {
            get
            {
                return this.selectedPlaybackHandleProperty.Value;
            }
            set
            {
                this.selectedPlaybackHandleProperty.Value = value;
            }
        }

        protected PlaybackStateInfo SelectedPlaybackInformation
        {
            get
            {
                return this.selectedPlaybackInformation;
            }
            set
            {
                // Skipping the same value avoids attaching the update handler twice to one info
                // object.
                if (this.selectedPlaybackInformation != value)
                {
                    if (this.selectedPlaybackInformation != null)
                    {
                        // Detach from the old info first so its updates no longer rename the newly
                        // selected playback.
                        this.selectedPlaybackInformation.PlaybackInformationUpdated -= new EventHandler(SelectedPlayback_PlaybackInformationUpdated);
                    }

                    this.selectedPlaybackInformation = value;

                    if (this.selectedPlaybackInformation != null)
                    {
                        this.selectedPlaybackInformation.PlaybackInformationUpdated += new EventHandler(SelectedPlayback_PlaybackInformationUpdated);
                    }
                }
            }
        }

        /// <summary>
        /// Update the name and information when the selected playback changes
        /// </summary>
        private void SelectedPlayback_ValueChanged(object sender, EventArgs args)
        {
            // Cues from the previous playback are dropped before the new playback's details are
            // applied.
            if (this.CueSelectionEditor.CueSelection != null)
            {
                this.CueSelectionEditor.CueSelection.Clear();
            }
            
            this.CueToView = null;

            // A non-null playback supplies its description and info; null clears the name and
            // detaches from any info.
            if (this.SelectedPlayback != null)
            {
                this.SelectedPlaybackName = SelectedPlayback.Description;
                this.SelectedPlaybackInformation = this.SelectedPlayback.Info;
            }
            else
            {
                this.SelectedPlaybackInformation = null;
                this.SelectedPlaybackName = string.Empty;
            }

            // Pushes the new playback, including null when the selection is cleared, to each
            // editor item that implements IPlaybackSelectionClient.
            foreach (EditorItem editorItem in EditorItems)
            {
                if (editorItem is IPlaybackSelectionClient)
                {
                    ((IPlaybackSelectionClient)editorItem).SelectedPlayback = SelectedPlayback;
                }
            }
        }

        /// <summary>
        /// Runs only while subscribed to the selected playback's info; clearing the selection sets
        /// the info to null first, which detaches this handler.
        /// </summary>
        private void SelectedPlayback_PlaybackInformationUpdated(object sender, EventArgs e)
        {
            // Update in case this has changed
            this.SelectedPlaybackName = this.SelectedPlayback.Description;
        }

        public string SelectedPlaybackName
        {
            get
            {
                return this.selectedPlaybackNameProperty.Value;
            }
            set
            {
                this.selectedPlaybackNameProperty.Value = value;
            }
        }

        /// <summary>
        /// Handles that are not UnfoldedPlaybackStepHandle are ignored; if the unfolded step's
        /// source is not a PlaybackHandle, the as-cast yields null and the selection is cleared.
        /// </summary>
        [MenuAction("SelectPlaybackByUnfoldedCue", typeof(ItemHandleHandler))]
        public void SelectPlaybackByUnfoldedCue(Weltezo.Titan.Controllers.Handles.Handle handle)
        {
            UnfoldedPlaybackStepHandle unfoldedHandleStep = handle as UnfoldedPlaybackStepHandle;
            if (unfoldedHandleStep != null)
            {
                SelectedPlayback = unfoldedHandleStep.SourceHandle as Weltezo.Titan.Controllers.Handles.Custom.PlaybackHandle;
            }
        }

        /// <summary>
        /// Adds the live cue only when a playback is selected and no cue is selected yet;
        /// GetLiveCue may still return null, leaving the selection empty.
        /// </summary>
        [MenuAction("EnsurePlaybackCueSelected", typeof(VoidHandler))]
        public void EnsurePlaybackCueSelected()
        {
            if (SelectedPlayback != null)
            {
                if (CueSelectionEditor.CueSelection.Count <= 0)
                {
                    SelectLiveCue();
                }
            }
        }
        #endregion

        #region Cue Selection

        /// <summary>
        /// Write-only; the value is read through the "ContextCue" menu property.
        /// </summary>
        public PlaybackCueHandle ContextCue
        {
            set
            {
                this.contextCue.Value = value;
            }
        }

        public float ContextCueNumber
        {
            get
            {
                return this.contextCueNumber.Value;
            }
            private set
            {
                this.contextCueNumber.Value = value;
            }
        }


        /// <summary>
        /// Runs when the cue selection's context handle changes and copies it into the context cue,
        /// its number, the fixture selection and, for non-programmer playbacks, the viewed cue.
        /// </summary>
        private void CueSelection_ContextCueChanged(object sender, EventArgs e)
        {
            PlaybackCueHandle contextCueHandle = this.CueSelectionEditor.CueSelection.ContextHandle;
            this.ContextCue = contextCueHandle;

            if (contextCueHandle != null && contextCueHandle.Info != null)
            {
                this.ContextCueNumber = contextCueHandle.Info.Cue.CueNumber;
            }

            // Keeps the fixture selection working on the same cue as the cue selection, including
            // null.
            this.CueFixtureSelection.ContextCue = this.CueSelectionEditor.CueSelection.ContextHandle;

            // Programmer playbacks never change the viewed cue from here; a null context handle
            // also leaves it as it was.
            if (this.CueSelectionEditor.CueSelection.ContextHandle != null && !(SelectedPlayback is ProgrammerHandle))
            {
                this.CueToView = this.CueSelectionEditor.CueSelection.ContextHandle;
            }
        }

        #endregion

        #region CueToView
        public PlaybackCueHandle CueToView
        {
            get
            {
                return this.cueToView.Value;
            }
            set
            {
                this.cueToView.Value = value;
            }
        }

        /// <summary>
        /// Resolves the handle by playback id and cue id through the cue controller and makes it
        /// the viewed cue.
        /// </summary>
        [MenuAction("SetCueToView", typeof(IndexedIntHandler))]
        public void SetCueToView(int playbackId, int cueId)
        {
            CueToView = Playbacks.CueController.GetHandle(playbackId, cueId);
        }
        #endregion

        #region CueSelectionEditor

        public PlaybackCueSelectionEditor CueSelectionEditor
        {
            get
            {
                return cueSelectionEditor.Value;
            }
            set
            {
                cueSelectionEditor.Value = value;
            }
        }

        [MenuAction("SelectCueFromViewing", typeof(VoidHandler))]
        public void SelectCueFromViewing()
        {
            // Adds the viewed cue to the selection and makes it the context cue, then copies the
            // resulting context handle into the fixture selection.
            CueSelectionEditor.CueSelection.Add(this.CueToView);
            CueSelectionEditor.SetContextCue(this.CueToView);

            CueFixtureSelection.ContextCue = this.CueSelectionEditor.CueSelection.ContextHandle;
        }

        [MenuAction("SelectLiveCue", typeof(VoidHandler))]

        public void SelectLiveCue()
        {
            // Adds nothing when no live, programmer or first cue is found.
            PlaybackCueHandle liveCue = GetLiveCue();
            if (liveCue != null)
            {
                CueSelectionEditor.CueSelection.Add(liveCue);
            }
        }

        public delegate PlaybackCueHandle PlaybackCueVoidHandler();
        /// <summary>
        /// Picks a cue in priority order: the running live cue of a stepped playback, then the
        /// programmer's edited cue, then the playback's first cue. Example: a stepped playback that
        /// is stopped with cue ids [5, 7, 9] skips the first branch, is not a programmer, and
        /// returns the handle for cue 5.
        /// </summary>
        [MenuAction("GetLiveCue", typeof(PlaybackCueVoidHandler))]
        public PlaybackCueHandle GetLiveCue()
        {
            if (SelectedPlayback != null)
            {
                // Look for a live cue
                if (SelectedPlayback is SteppedPlaybackHandle)
                {
                    SteppedPlaybackStateInfo playbackInfo = ((SteppedPlaybackHandle)(SelectedPlayback)).Info;
                    // A stepped playback with no info, no live info or a Stopped state falls
                    // through to the later branches.
                    if (playbackInfo != null && playbackInfo.LivePlaybackInfo != null && playbackInfo.LivePlaybackInfo.State != LivePlaybackStates.Stopped)
                    {
                        int liveCueId = playbackInfo.LivePlaybackInfo.LiveCue;
                        // A live cue id of zero or less counts as no live cue.
                        if (liveCueId > 0)
                        {
                            PlaybackCueHandle liveCueHandle = Playbacks.CueController.GetHandle(SelectedPlayback.TitanId, liveCueId);
                            if (liveCueHandle != null)
                            {
                                // We found a live cue return that
                                return liveCueHandle;
                            }
                        }
                    }
                }

                //Programmers select the currently edited cue due to it being the only one returned by a Cuelist SelectCues command query.
                if (SelectedPlayback is ProgrammerHandle)
                {
                    // Looked up by PlaybackId rather than TitanId, and returned as is, even when
                    // null, with no fallback to the first cue.
                    PlaybackCueHandle cue = Playbacks.CueController.GetHandle(SelectedPlayback.PlaybackId, ((ProgrammerHandle)(SelectedPlayback)).CueId);
                    return cue;
                }
                else
                {
                    // Fall back of selecting the first cue in the list
                    PlaybackStateInfo selectedPlaybackInfo = SelectedPlayback.Info;
                    // Cues holds cue ids; only the first one is used, and an empty list gives
                    // null.
                    if (selectedPlaybackInfo != null && selectedPlaybackInfo.PlaybackInfo != null)
                    {
                        if (selectedPlaybackInfo.PlaybackInfo.Cues.Count > 0)
                        {
                            int cueId = selectedPlaybackInfo.PlaybackInfo.Cues[0];
                            PlaybackCueHandle cue = Playbacks.CueController.GetHandle(SelectedPlayback.TitanId, cueId);
                            if (cue != null)
                            {
                                return cue;
                            }
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        #region Cue Fixture Selection

        /// <summary>
        /// The setter is protected; the constructor sets it once and passes the same instance to
        /// every sub-editor.
        /// </summary>
        public CueFixtureSelectionEditor CueFixtureSelection
        {
            get
            {
                return this.cueFixtureSelection;
            }
            protected set
            {
                this.cueFixtureSelection = value;
            }
        }
        #endregion

        #region Cue Editor

        public CueEditor CueEditor
        {
            get
            {
                return cueEditor.Value;
            }
            set
            {
                cueEditor.Value = value;
            }
        } 
        #endregion

        #region Fixture Editor

        public PlaybackFixtureEditor FixtureEditor
        {
            get
            {
                return fixtureEditor.Value;
            }
            protected set
            {
                fixtureEditor.Value = value;
            }
        }
        #endregion

        #region Timing Editor

        /// <summary>
        /// Internal, unlike the other editor properties.
        /// </summary>
        internal PlaybackTimesEditor TimesEditor
        {
            get
            {
                return timesEditor.Value;
            }
            set
            {
                timesEditor.Value = value;
            }
        }



        #endregion

        #region Fixture Order Editor

        public PlaybackFixtureOrderEditor FixtureOrderEditor
        {
            get
            {
                return this.fixureOrderEditor.Value;
            }
            set
            {
                this.fixureOrderEditor.Value = value;
            }
        }

        #endregion

        #region Autoload Editor

        public AutoloadEditor AutoloadEditor
        {
            get
            {
                return this.autoloadEditor.Value;
            }
            set
            {
                this.autoloadEditor.Value = value;
            }
        }
 
        #endregion

        #region Macro Editor

        public PlaybackMacroEditor MacroEditor
        {
            get
            {
                return this.macroEditor.Value;
            }
            set
            {
                this.macroEditor.Value = value;
            }
        }

        #endregion

        #region IXmlItem Methods

        /// <summary>
        /// Used both as the element name written by Save and as the node name Load checks for.
        /// </summary>
        public override string XmlNodeName
        {
            get { return "playbacksEditorController"; }
        }

        /// <summary>
        /// Load this item from the supplied XML node. The called method will have verified 
        /// that the supplied node is really our expected type.
        /// </summary>
        /// <param name="node">XmlNode containing the XML representing this object.</param>
        /// <param name="titanUpdated">Returns true if the loading process already updated titan
        /// and no further more intensive updating should be done.</param>
        public override void Load(XmlNode node, out bool titanUpdated)
        {
            titanUpdated = false;

            // A null node or one with a different name raises ObvolinLoadShowException rather than
            // loading partial state.
            if (node == null || node.Name != this.XmlNodeName)
            {
                throw new ObvolinLoadShowException("Attempt to load a playbacksEditorController from a node that isn't a playbacksEditorController");
            }

            // Load selected playback information
            XmlNode selectedPlaybackId = node.SelectSingleNode("@selectedPlaybackId"); ;
            // A missing or non-integer attribute leaves the current selection unchanged.
            int titanPlaybackId = 0;
            if (selectedPlaybackId != null && int.TryParse(selectedPlaybackId.Value, out titanPlaybackId))
            {
                // Goes through the SelectedPlayback setter, so loading runs the same
                // selection-change path as user selection.
                SelectedPlayback = Playbacks.GetPlaybackHandle(titanPlaybackId);
            }
        }

        /// <summary>
        /// Method to write the items settings into the supplied xml writer
        /// </summary>
        /// <param name="writer">XML writer to write the items XML to</param>
        public override void Save(XmlWriter writer)
        {
            // Whatever the base class writes comes before this controller's own element.
            base.Save(writer);

            writer.WriteStartElement(this.XmlNodeName);
            // Selected playback information
            if (SelectedPlayback != null)
            {
                // The TitanId written here is what Load parses back and passes to
                // GetPlaybackHandle.
                writer.WriteAttributeString("selectedPlaybackId", SelectedPlayback.TitanId.ToString());

                // The context cue id is written only when a playback is selected and the fixture
                // selection has a context cue.
                if (CueFixtureSelection.ContextCue != null)
                {
                    writer.WriteAttributeString("contextCueId", CueFixtureSelection.ContextCue.CueId.ToString());
                }
            }
            writer.WriteEndElement();
        }

        #endregion
 
        /// <summary>
        /// Base state is reset first; clearing the playback then clears the cue selection and
        /// pushes null to every playback selection client.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            SelectedPlayback = null;
        }
    }

    /// <summary>
    /// Base for the items an editor holds: it keeps the fixture controller and offers clear, reset
    /// and show-initialise hooks as virtual no-ops, so subclasses override only those they need.
    /// </summary>
    public abstract class EditorItem : ActionProviderContainer, IReset
    {
        #region Constructor

        public EditorItem(FixtureController fixtures)
        {
            this.fixtures = fixtures;
        }

        #endregion

        #region Fields

        private FixtureController fixtures;

        #endregion

        #region Properties

        public FixtureController Fixtures
        {
            get
            {
                return this.fixtures;
            }
        }

        #endregion

        /// <summary>
        /// Does nothing by default; subclasses override it to apply mask, preset, selection,
        /// programmer and fade-time options.
        /// </summary>
        public virtual void Clear(AcwRecordMask mask, bool presets, bool selected, bool clearAllProgrammers, float fadeTime)
        {
        }

        /// <summary>
        /// Clears the given fixtures (and presets)
        /// </summary>
        /// <param name="fixtureHandles"></param>
        /// <param name="fadeTime"></param>
        public virtual void ClearFixtures(List<FixtureHandle> fixtureHandles, float fadeTime)
        {
        }

        /// <summary>
        /// Default no-op overload for clearing by a control id.
        /// </summary>
        public virtual void Clear(int controlId, bool selected)
        {
        }

        public virtual void Reset()
        {
        }

        public virtual void InitialiseShow()
        {
        }
    }

    /// <summary>
    /// Base class for an editor item
    /// </summary>
    public abstract class ProgrammerEditorItem : EditorItem
    {
        #region Constructor

        /// <summary>
        /// Adds a fixture selection that is fixed at construction and is used to send commands.
        /// </summary>
        public ProgrammerEditorItem(FixtureController fixtures, ContextFixtureSelectionEditor selection)
            : base(fixtures)
        {
            this.selection = selection;
        }

        #endregion

        #region Fields

        private readonly ContextFixtureSelectionEditor selection;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the stepper selection used to send commands
        /// </summary>
        public ContextFixtureSelectionEditor Selection
        {
            get
            {
                return this.selection;
            }
        }

        #endregion
    }

    /// <summary>
    /// Stores its two values in the shared Provider under keys prefixed with the editor name, so
    /// RegisterInterfaces must run before the properties are used.
    /// </summary>
    public abstract class ProgrammerWheelPropertiesEditorItem : ProgrammerEditorItem
    {
        /// <summary>
        /// Set by RegisterInterfaces and prefixed to every property key this item reads or writes.
        /// </summary>
        private string EditorName = string.Empty;

        public ProgrammerWheelPropertiesEditorItem(FixtureController fixtures, ContextFixtureSelectionEditor selection)
            : base(fixtures, selection)
        {
        }

        protected void RegisterInterfaces(string editorName)
        {
            EditorName = editorName;

            // Registers the numeric property id with a null start value and the element id with 0.
            Provider.RegisterProperty(EditorName + ".CurrentNumericPropertyId", null);
            Provider.RegisterProperty(EditorName + ".CurrentElementId", 0);
        }

        public string CurrentNumericPropertyId
        {
            get
            {
                // Read back through the provider each time, so other code writing the same key is
                // seen here.
                return Provider.GetPropertyString(EditorName + ".CurrentNumericPropertyId");
            }
            set
            {
                Provider.SetProperty(EditorName + ".CurrentNumericPropertyId", value);
            }
        }

        public int CurrentElementId
        {
            get
            {
                // Read as an integer from the same key RegisterInterfaces seeded with 0.
                return Provider.GetPropertyInteger(EditorName + ".CurrentElementId");
            }
            set
            {
                Provider.SetProperty(EditorName + ".CurrentElementId", value);
            }
        }
    }
}
