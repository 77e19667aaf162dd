using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Text;
using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Shapes;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Shapes;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using Wintellect.PowerCollections;

namespace Weltezo.Titan.Controllers.Editor.Programmer
{
    /// <summary>
    /// Provides keyFrame shape-specific functionality for the properties editor.
    /// </summary>
    [MenuProvider("Editor.KeyFrames")]
    public class KeyFrameShapeEditor : ProgrammerWheelPropertiesEditorItem
    {
        /// <summary>
        /// The time in milliseconds within which consecutive edits to the same property share a restore point.
        /// </summary>
        private const long TIME_TOLERANCE = 1000L;

        /// <summary>
        /// Whether this instance has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Gets or sets the shape group select
        /// </summary>
        protected ShapeEditorGroupSelection ShapeEditorGroupSelect { get; set; }

        /// <summary>
        /// Gets or sets the history controller
        /// </summary>
        protected HistoryController History { get; set; }

        /// <summary>
        /// Gets or sets the group controller
        /// </summary>
        protected GroupController Groups { get; set; }

        /// <summary>
        /// Initialises a new instance of the <see cref="KeyFrameShapeEditor" /> class.
        /// </summary>
        /// <param name="fixtures">The fixture controller.</param>
        /// <param name="kfController">The kf controller.</param>
        /// <param name="shapeController">The shape controller.</param>
        /// <param name="selection">The Fixture selection Controller</param>
        /// <param name="handles">The handle controller.</param>
        /// <param name="history">The history controller.</param>
        /// <param name="groups">The groups controller.</param>
        public KeyFrameShapeEditor(FixtureController fixtures,
                                   KeyFrameShapeController kfController,
                                   ShapeController shapeController,
                                   FixtureSelectionController selection,
                                   HandleController handles,
                                   HistoryController history,
                                   GroupController groups)
            : base(fixtures, selection.ContextSelection)
        {
            // Assigned through the property so the controller and programmer events are hooked.
            Controller = kfController;
            History = history;
            Handles = handles;
            Shapes = shapeController;
            Groups = groups;
            // Starts empty rather than null so the first comparison in UpdateProgrammerEffects has
            // a sequence to compare.
            ProgrammerEffects = Enumerable.Empty<KeyFrameShapeHandle>();
            // This handler is removed again in Dispose.
            Selection.SelectionChanged += OnSelectionChanged;
            FixtureSelection = new FixtureSelectionEditor("KeyFrameShapeFixtureSelection", handles, fixtures, history);
            // The selection editor is registered under the same name it was created with.
            selection.RegisterSelection("KeyFrameShapeFixtureSelection", FixtureSelection);
            ShapeEditorGroupSelect = new ShapeEditorGroupSelection(handles, selection.ContextSelection, fixtures, groups);
            // Registration comes last, after every controller and selection the menus can reach
            // has been set.
            RegisterInterfaces();
        }

        /// <summary>
        /// Occurs when the [programmer effects changed].
        /// </summary>
        public event EventHandler ProgrammerEffectsChanged;

        /// <summary>
        /// Gets the programmer effects.
        /// </summary>
        /// <value>The programmer effects.</value>
        public IEnumerable<KeyFrameShapeHandle> ProgrammerEffects { get; protected set; }

        /// <summary>
        /// Updates the programmer effects.
        /// </summary>
        private void UpdateProgrammerEffects()
        {
            // With a current programmer the effects come from that programmer only; otherwise the
            // controller's overall programmer effects are used.
            if (Controller.CurrentProgrammer != AcwProgrammerIdPair.Empty)
            {
                IEnumerable<KeyFrameShapeHandle> handles = Controller.GetProgrammerKeyFrameShapes(Controller.CurrentProgrammer);
                // A null result leaves the current list unchanged. The event fires only when the
                // content differs; EqualCollections compares in order, so a reordering counts as a
                // change.
                if (handles != null
                    && !Algorithms.EqualCollections(ProgrammerEffects, handles))
                {
                    // A list is stored so later comparisons run against a fixed snapshot rather
                    // than re-enumerating the controller's sequence.
                    ProgrammerEffects = handles.ToList();
                    OnProgrammerEffectsChanged(null);
                }
            }
            else
            {
                IEnumerable<KeyFrameShapeHandle> handles = Controller.GetProgrammerKeyFrameShapes();
                if (handles != null
                    && !Algorithms.EqualCollections(ProgrammerEffects, handles))
                {
                    ProgrammerEffects = handles.ToList();
                    OnProgrammerEffectsChanged(null);
                }
            }
        }

        /// <summary>
        /// Registers the interfaces.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
            Provider.RegisterProperty("KeyFrames.Editor", this);
            RegisterInterfaces("Editor.KeyFrames");
            // These events must be registered before OnSelectionChanged fires the add and remove
            // fixture events.
            Provider.TryRegisterEvent("KeyFrames.GroupHandle");

            Provider.TryRegisterEvent("Editor.KeyFrames.AddShapeFixtures");
            Provider.TryRegisterEvent("Editor.KeyFrames.RemoveShapeFixtures");
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public override void Reset()
        {
            try
            {
                RefreshProperties();
                ProgrammerEffects = Enumerable.Empty<KeyFrameShapeHandle>();
                OnProgrammerEffectsChanged(null);
            }
            finally
            {
                // The base reset runs even if refreshing the properties throws.
                base.Reset();
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        public override void Dispose(bool disposing)
        {
            // Only an explicit dispose does any work; a second call is ignored.
            if (disposed == false && disposing)
            {
                try
                {
                    // Setting Controller to null goes through its setter and unhooks the
                    // controller and programmer events.
                    Controller = null;
                    FixtureSelection = null;
                    Selection.SelectionChanged -= OnSelectionChanged;
                }
                finally
                {
                    // Marked disposed before the base call, so a later call is ignored even if
                    // unhooking threw.
                    disposed = true;
                    base.Dispose(disposing);
                }
            }
        }

        #region Menu Properties

        /// <summary>
        /// The current step property.
        /// </summary>
        [MenuProperty("CurrentStep", false)]
        private readonly MenuProperty<int> currentStep = new MenuProperty<int>(1);

        /// <summary>
        /// Gets or sets the Current Step.
        /// </summary>
        /// <value>
        /// The Current Step.
        /// </value>
        public int CurrentStep
        {
            get { return currentStep.Value; }
            set { currentStep.Value = value; }
        }

        /// <summary>
        /// Changes the ActionAppendOverwriteInsertStep based in the current step number.
        /// </summary>
        /// <param name="sender">The Sender.</param>
        /// <param name="args">The Args.</param>
        [MenuPropertyChanged("CurrentStep")]
        private void CurrentStepProperty_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs changedEventArgs = args as ActionParameterChangedEventArgs;
            if (changedEventArgs != null)
            {
                if (EditShapeHandle != null)
                {
                    var stepCount = EditShapeHandle.GetKeyFrameIds().Count();
                    // Only a step past the last frame selects Append; any other step selects
                    // Overwrite, and Insert is never chosen here. With 3 frames, step 4 gives
                    // Append and step 3 gives Overwrite, unlike UpdateCurrentStep, which moves
                    // step 3 to 4. The new value is unboxed, so it must be an int.
                    ActionAppendOverwriteInsertStep = (int)changedEventArgs.NewValue > stepCount ? PlaybackController.RecordStepActions.Append : PlaybackController.RecordStepActions.Overwrite;
                }
            }
        }

        /// <summary>
        /// The keyFrame Edit record action property.
        /// </summary>
        [MenuProperty("ActionAppendOverwriteInsertStep", false)]
        private readonly MenuProperty<PlaybackController.RecordStepActions> keyFrameEditRecordAction = new MenuProperty<PlaybackController.RecordStepActions>(PlaybackController.RecordStepActions.Append);

        /// <summary>
        /// Gets or sets the Next keyFrame Edit action.
        /// </summary>
        /// <value>
        /// The Next keyFrame Edit action.
        /// </value>
        public PlaybackController.RecordStepActions ActionAppendOverwriteInsertStep
        {
            get { return keyFrameEditRecordAction.Value; }
            set { keyFrameEditRecordAction.Value = value; }
        }

        /// <summary>
        /// Handle of the shape being edited, or null when none is; changing it also replaces
        /// EditShapeInfo.
        /// </summary>
        [MenuProperty("EditShapeHandle", false)]
        private readonly MenuProperty<KeyFrameShapeHandle> editingHandle = new MenuProperty<KeyFrameShapeHandle>(null);

        /// <summary>
        /// Gets or sets the Edit Shape Handle.
        /// </summary>
        /// <value>
        /// the edit Shape Handle.
        /// </value>
        public KeyFrameShapeHandle EditShapeHandle
        {
            get { return editingHandle.Value; }
            set { editingHandle.Value = value; }
        }

        /// <summary>
        /// Called when the edit handle changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs" /> instance containing the event data.</param>
        [MenuPropertyChanged("EditShapeHandle")]
        private void OnEditShapeHandleChanged(object sender, EventArgs args)
        {
            // EditShapeInfo follows the handle, and its setter moves the Updated subscription with
            // it.
            if (EditShapeHandle != null)
            {
                EditShapeInfo = EditShapeHandle.Info;
            }
            else
            {
                EditShapeInfo = null;
            }
        }

        /// <summary>
        /// The editing handle name.
        /// </summary>
        [MenuProperty("EditShapeHandleName", false)]
        private readonly MenuProperty<string> editShapeHandleName = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// Gets or sets the edit Shape Handle name.
        /// </summary>
        ///
        /// <value>
        /// The edit shape handle name.
        /// </value>
        public string EditShapeHandleName
        {
            get { return editShapeHandleName.Value; }
            set { editShapeHandleName.Value = value; }
        }

        /// <summary>
        /// The keyFrame programmer empty property.
        /// </summary>
        [MenuProperty("Programmer.Empty", false)]
        private readonly MenuProperty<bool> keyFrameProgrammerEmpty = new MenuProperty<bool>(true);

        /// <summary>
        /// Gets or sets whether the keyFrame programmer is empty.
        /// </summary>
        /// <value>
        /// True, if the keyFrame programmer is empty.
        /// </value>
        public bool KeyFrameProgrammerEmpty
        {
            get { return keyFrameProgrammerEmpty.Value; }
            set { keyFrameProgrammerEmpty.Value = value; }
        }

        #endregion

        #region Menu Actions

        /// <summary>
        /// Creates a keyFrame shape.
        /// </summary>
        [MenuAction("CreateKeyFrameShape", "Create Key Frame Shape")]
        public void CreateKeyFrameShape()
        {
            int shapeId = Controller.CreateKeyFrameShape(AcwTransactionToken.Null);
            SetEditHandle(shapeId);
            CurrentStep = 1; // setting current step to 2 will lead to a bug which asks you to start frame recording again
        }

        /// <summary>
        /// Creates a keyFrame shape as a layer
        /// </summary>
        [MenuAction("CreateKeyFrameShapeLayer", "Create Key Frame Layer")]
        public void CreateKeyFrameShapeLayer(int superShapeId)
        {
            int titanId = Controller.CreateKeyFrameShapeLayer(AcwTransactionToken.Null, superShapeId);
            SetEditHandle(titanId);
            CurrentStep = 1; // setting current step to 2 will lead to a bug which asks you to start frame recording again
        }

        /// <summary>
        /// Sets the edit handle.
        /// </summary>
        /// <param name="shapeTitanId">The shape titan id.</param>
        [MenuAction("SetEditHandle", typeof(IntHandler))]
        public void SetEditHandle(int shapeTitanId)
        {
            EditShapeHandle = Controller.GetHandle(shapeTitanId);
        }

        /// <summary>
        /// Starts the keyFrame record mode.
        /// </summary>
        [MenuAction("StartFrameProgrammingMode", typeof(VoidHandler))]
        public void StartFrameProgrammingMode()
        {
            Controller.StartFrameProgrammingMode();
            UpdateCurrentStep();
        }

        /// <summary>
        /// Records the keyFrame shape.
        /// </summary>
        /// <param name="shapeHandle">The shape to record to</param>
        [MenuAction("FinishKeyFrameShapeRecord", typeof(Action<ITitanItemHandle>))]
        public void FinishKeyFrameShapeRecord(ITitanItemHandle shapeHandle)
        {
            // The frame is recorded from the current programmer ids, not only the key-frame
            // programmer.
            Controller.FinishKeyFrameShapeRecord(shapeHandle.TitanId, Fixtures.Programmers.CurrentProgrammerIds);
        }

        /// <summary>
        /// Checks if this shape handle exist
        /// </summary>
        /// <param name="shapeHandle">the handle to verify</param>
        /// <returns>if this shape does exist</returns>
        [MenuAction("DoesShapeExist", "Check Shape Exists")]
        public bool DoesShapeExist(ITitanItemHandle shapeHandle)
        {
            return Controller.DoesShapeExist(shapeHandle.TitanId);
        }

        /// <summary>
        /// Records the keyFrame shape override.
        /// </summary>
        /// <param name="shapeHandle">The shape to record to</param>
        /// <param name="stepNumber">The step number to record</param>
        /// <param name="recordMode">The record mode.</param>
        /// <param name="replace">Determines whether to replace the programmer data or append it.</param>
        [MenuAction("OverwriteKeyFrame", "Overwrite Shape Frame")]
        public void OverwriteKeyFrame(ITitanItemHandle shapeHandle, int stepNumber, RecordCueMode recordMode, bool replace)
        {
            // Recording is skipped silently while the key-frame programmer is empty. The flag
            // starts true and changes only when the key-frame programmer is current.
            if (KeyFrameProgrammerEmpty == false)
            {
                // replace true discards the frame's existing data; false merges the programmer
                // into it.
                Controller.OverwriteKeyFrame(AcwTransactionToken.Null, shapeHandle.TitanId, stepNumber, recordMode, replace ? AcwOverwriteMode.OverwriteModeReplace : AcwOverwriteMode.OverwriteModeMerge);
            }
        }

        /// <summary>
        /// Inserts the keyFrame shape.
        /// </summary>
        /// <param name="shapeHandle">The shape to record to</param>
        /// <param name="stepNumber">The step number after which to insert.</param>
        /// <param name="recordMode">The record mode.</param>
        [MenuAction("AppendOrInsertKeyFrameStep", "Append Key Frame Step")]
        public void AppendOrInsertKeyFrameStep(ITitanItemHandle shapeHandle, int stepNumber, RecordCueMode recordMode)
        {
            // Like overwrite, nothing is recorded while the key-frame programmer is empty.
            if (KeyFrameProgrammerEmpty == false)
            {
                Controller.AppendOrInsertKeyFrame(AcwTransactionToken.Null, shapeHandle.TitanId, stepNumber, recordMode);
            }
        }

        /// <summary>
        /// Deletes the keyFrame shape.
        /// </summary>
        /// <param name="shapeHandle">The shape handle.</param>
        /// <param name="stepNumber">The step number.</param>
        [MenuAction("DeleteKeyFrame", "Delete Key Frame")]
        public void DeleteKeyFrame(ITitanItemHandle shapeHandle, int stepNumber)
        {
            Controller.DeleteKeyFrame(AcwTransactionToken.Null, shapeHandle.TitanId, stepNumber);
        }

        /// <summary>
        /// Deletes the keyFrame shape by id.
        /// </summary>
        /// <param name="keyFrameShapeId">The shape id.</param>
        /// <param name="keyFrameId">The keyFrame id.</param>
        [MenuAction("DeleteKeyFrameById", "Delete Key Frame")]
        public void DeleteKeyFrameById(int keyFrameShapeId, int keyFrameId)
        {
            Controller.DeleteKeyFrameById(AcwTransactionToken.Null, keyFrameShapeId, keyFrameId);
        }

        /// <summary>
        /// Deletes the keyFrame shape.
        /// </summary>
        /// <param name="shapeId">The shapeId.</param>
        [MenuAction("DeleteKeyFrameShape", "Delete KeyFrame Shape")]
        public void DeleteKeyFrameShape(int shapeId)
        {
            Controller.DeleteKeyFrameShape(shapeId, AcwTransactionToken.Null);
        }

        /// <summary>
        /// Sets the current step from the supplied handle.
        /// </summary>
        /// <param name="handle">The handle.</param>
        [MenuAction("SetCurrentStepFromHandle", typeof(ItemHandleHandler))]
        public void SetCurrentStepFromHandle(Handle handle)
        {
            KeyFrameHandle keyFrameHandle = handle as KeyFrameHandle;

            if (keyFrameHandle != null)
            {
                // Handle indexes are converted to the 1-based step numbers used throughout this
                // editor, where 1 is the first frame.
                CurrentStep = keyFrameHandle.GetIndex() + 1;
            }
        }

        /// <summary>
        /// Sets current step from a keyFrame Id.
        /// </summary>
        /// <param name="keyFrameId"></param>
        /// <remarks>
        /// This method allows us to select a step from the keyFrame list and automatically set the current step number
        /// </remarks>
        [MenuAction("SetCurrentStepFromKeyFrameId", typeof(IntHandler))]
        public void SetCurrentStepFromKeyFrameId(int keyFrameId)
        {
            if (EditShapeHandle != null)
            {
                // The step is one more than the number of ids before the match. With ids [10, 20,
                // 30] and keyFrameId 20 the step is 2. An id that is not present gives count + 1,
                // which is the append position.
                CurrentStep = EditShapeHandle.GetKeyFrameIds().TakeWhile(id => id != keyFrameId).Count() + 1;
            }
        }

        /// <summary>
        /// Quick builds a range of keyFrame. Iterates through each handle, setting the value we're interested in for the current fixture handle. 
        /// </summary>
        /// <param name="handles">List of handles that we're applying to the projection element.</param>
        /// <param name="keyFrameShapeHandle">The keyFrame Shape Handle to record to.</param>
        /// <param name="currentStep">The current step to record to.</param>
        /// <returns>the event propagation</returns>
        [MenuAction("QuickBuildRange", "Quick Build Key Frame")]
        public EventPropergation QuickBuildRange(List<Handle> handles, ITitanItemHandle keyFrameShapeHandle, int currentStep)
        {
            // Each playback contributes its first cue and each palette its single cue, as (id, cue
            // id) pairs. Playbacks come before palettes in the concatenation whatever the order of
            // the handles.
            IEnumerable<Tuple<int, int>> playbackHandles = handles.OfType<PlaybackHandle>().Select(h => new Tuple<int, int>(h.PlaybackId, h.Info.Cues.FirstOrDefault().Id));
            IEnumerable<Tuple<int, int>> paletteHandles = handles.OfType<PaletteHandle>().Select(h => new Tuple<int, int>(h.PaletteId, h.Info.Cue.Id));
            // Fixture order and X/Y positions come from the pattern-filtered selection, not from
            // the handles passed in.
            List<AcwFixtureLocation> fixtureLocations = Selection.PatternFilteredSelection.GetHandleOrder().Select(item => new AcwFixtureLocation { Id = item.Handle.FixtureId, XPosition = item.OrderX, YPosition = item.OrderY }).ToList();
            // Only the recording call is inside the try. Errors while building the lists above
            // reach the caller instead of being logged.
            try
            {
                Controller.RecordQuickBuildKeyFrames(AcwTransactionToken.Null, keyFrameShapeHandle.TitanId, currentStep, playbackHandles.Concat(paletteHandles), fixtureLocations);
                return EventPropergation.Handled;
            }
            catch (Exception e)
            {
                // A failed build is logged and not rethrown. Returning UnHandled lets the event
                // continue to other handlers, while Handled on success ends it.
                ExceptionManager.LogException(e, TraceEventType.Error);
                return
                    EventPropergation.UnHandled;
            }
        }

        /// <summary>
        /// Stops the keyFrame shape.
        /// </summary>
        /// <param name="shapeIds">The shape ids.</param>
        [MenuAction("StopKeyFrameShape", typeof(Action<IEnumerable<int>>))]
        public void StopKeyFrameShape(IEnumerable<int> shapeIds)
        {
            Controller.StopKeyFrameShape(shapeIds);
        }

        /// <summary>
        /// Pauses the keyFrame shape.
        /// </summary>
        /// <param name="shapeIds">The shape ids.</param>
        [MenuAction("PauseKeyFrameShape", typeof(Action<IEnumerable<int>>))]
        public void PauseKeyFrameShape(IEnumerable<int> shapeIds)
        {
            Controller.PauseKeyFrameShape(shapeIds);
        }

        /// <summary>
        /// Plays the keyFrame shape.
        /// </summary>
        /// <param name="shapeIds">The shape ids.</param>
        [MenuAction("PlayKeyFrameShape", typeof(Action<IEnumerable<int>>))]
        public void PlayKeyFrameShape(IEnumerable<int> shapeIds)
        {
            Controller.PlayKeyFrameShape(shapeIds);
        }

        /// <summary>
        /// Gets a list of fixture IDs for a keyFrame shape.
        /// </summary>
        /// <param name="keyFrameShapeId">The keyFrame shape ID.</param>
        /// <returns>The fixture IDs for the keyFrame shape.</returns>
        [MenuAction("GetKeyFrameShapeFixtures", typeof(Func<int, IEnumerable<int>>))]
        public IEnumerable<int> GetKeyFrameShapeFixtures(int keyFrameShapeId)
        {
            var shapeInfo = Controller.GetKeyFrameShapeInfo(keyFrameShapeId);
            // The shape info's fixture ids are returned as they are, without copying.
            return shapeInfo.FixtureIds;
        }

        /// <summary>
        /// Creates a restore point on property edits. Consecutive edits to the same property within one
        /// second will not create additional restore points.
        /// </summary>
        /// <param name="propertyId">The property id</param>
        private void CreatePropertyEditRestorePoint(string propertyId)
        {
            // Create a restore point only if its a different property or different effect
            // or if the last restore point is more than a sec old.
            long currentTime = Environment.TickCount;

            // A restore point is made when more than TIME_TOLERANCE (1000 ms) has passed since the
            // previous edit, or when the property id differs from the last one. For edits of one
            // property at t, t+600 and t+1700, restore points are made at t and at t+1700. The
            // second gap is 1100 ms because it is measured from t+600, not from t.
            if ((currentTime - lastTouchedPropertyTime) > TIME_TOLERANCE || propertyId != lastTouchedPropertyId)
            {
                History.CreateRestorePoint(AcwRestoreType.KeyFrameChanged);
            }

            // The id and time are updated on every call, even when no restore point was made. A
            // steady run of same-property edits each under a second apart therefore keeps sharing
            // the first restore point, however long the run lasts.
            lastTouchedPropertyId = propertyId;
            lastTouchedPropertyTime = currentTime;
        }

        /// <summary>
        /// Sets properties for specified effect argument.
        /// </summary>
        /// <param name="effectId">The effectId whose property needs to be set.</param>
        /// <param name="programmerEffect">Indicates whether the effect to set is a programmer effect.</param>
        /// <param name="properties">The properties enumerable.</param>
        [MenuAction("SetKeyFrameProperties", "Set Key Frame Properties")]
        public void SetEffectProperties(EffectPath effectId, bool programmerEffect, IEnumerable<KeyValuePair<string, object>> properties)
        {
            // Get all property details to form a propertyId used for storing and retrieving restore points on 
            // consecutive edits to the same property.
            StringBuilder propertyId = new StringBuilder();
            // The keys are joined in enumeration order with no separator. Keys "A","B" give "AB",
            // so the same keys in the other order count as a different property and start a new
            // restore point.
            foreach (string property in properties.Select(v => v.Key))
            {
                propertyId.Append(property);
            }

            // The restore point is requested before the value is sent to the controller, so it
            // comes ahead of the change it belongs to.
            CreatePropertyEditRestorePoint(propertyId.ToString());

            // Programmer effects are set with a null token. Only stored effects get a property
            // edit token, and that token is keyed by the same joined property id used for restore
            // points.
            if (programmerEffect)
            {
                // Dont use a property edit token for programmer effects
                Controller.KeyFrames.SetProperty(AcwTransactionToken.Null, effectId, properties);
            }
            else
            {
                Controller.KeyFrames.SetProperty(Controller.Session.CreatePropertyEditToken(AcwPropertyEditType.KeyFrames, propertyId.ToString()), effectId, properties);
            }
        }

        /// <summary>
        /// Sets the transition type of a single key frame in the given shape.
        /// </summary>
        [MenuAction("SetKeyFrameTransitionType", "Set Key Frame Transition Type")]
        public void SetKeyFrameTransitionType(int keyFrameShapeId, int keyFrameId, EffectTransitionTypeIdentifier transitionType)
        {
            // The single key frame is passed as a one-element sequence.
            Controller.SetKeyFrameTransition(keyFrameShapeId, Enumerable.Repeat<int>(keyFrameId, 1), transitionType);
        }

        /// <summary>
        /// Check if we have enough fixtures to be removed for a shape to get empty
        /// </summary>
        /// <param name="noFixtureToBeRemoved">The number of fixtures to be removed from the shape</param>
        private bool IsShapeGoingToBeEmpty(int noFixtureToBeRemoved)
        {

            ShapeInfo EditShapeInfos = null;
            if (EditShapeInfo != null)
            {
                EditShapeInfos = EditShapeInfo.EffectEditorShapeInformation as ShapeInfo;
            }
            var keyFrameShapes = EditShapeInfos.Layers.SelectMany(shapes => shapes.FixtureIds);
            // True when the number to remove is at least the number of fixture ids across all
            // layers. With 5 fixtures, removing 5 gives true and removing 4 gives false.
            bool isShapeEmpty = noFixtureToBeRemoved >= keyFrameShapes.Count();

            return isShapeEmpty;
        }

        /// <summary>
        /// Adds the selected group to the shape.
        /// </summary>
        /// <param name="selectedHandle">The selected group handle.</param>
        [MenuAction("AddGroup", "Add Group To Shape")]
        public EventPropergation AddGroup(GroupHandle selectedHandle)
        {
            if (EditShapeInfo == null)
            {
                return EventPropergation.Handled;
            }

            // Outside add/remove mode nothing is changed, but the event is still stopped.
            if (AddRemoveFixtures == true)
            {
                // Set while the shape and group selection change, so OnSelectionChanged does not
                // treat the resulting selection change as a user add.
                this.updatingSelection = true;
                this.Shapes.AddShapeGroups(AcwTransactionToken.Null, EditShapeInfo.Id, selectedHandle.TitanId.ToEnumerable());
                this.ShapeEditorGroupSelect.AddGroup(selectedHandle);
                this.updatingSelection = false;
            }
            return EventPropergation.Handled;
        }

        /// <summary>
        /// Removes the selected group to the shape.
        /// </summary>
        /// <param name="selectedHandle">The selected group handle.</param>
        [MenuAction("RemoveGroup", "Remove Group From Shape")]
        public void RemoveGroup(GroupHandle selectedHandle)
        {
            if (EditShapeInfo == null)
            {
                return;
            }

            if (AddRemoveFixtures == true)
            {
                // The guard uses the group's selected fixture count as the number that would leave
                // the shape.
                if (IsShapeGoingToBeEmpty(selectedHandle.Info.SelectedFixtureIds.Count) == false)
                {
                    //There is at least one fixture remaining in the keyframeshape, update the selection
                    this.updatingSelection = true;
                    this.Shapes.RemoveShapeGroups(AcwTransactionToken.Null, EditShapeInfo.Id, selectedHandle.TitanId.ToEnumerable());
                    this.ShapeEditorGroupSelect.RemoveGroup(selectedHandle);
                    this.updatingSelection = false;
                }
                else
                {
                    //nothing can be removed, notify UI
                    AddRemoveFixturesError = AddRemoveFixtureError.EmptyShape;
                }
            }
        }

        /// <summary>
        /// Check if a groupId is linked to the shape
        /// </summary>
        /// <param name="selectedHandle">the group handle that needs to be verified</param>
        /// <returns></returns>
        [MenuAction("IsGroupLinkedToShape")]
        public bool IsGroupLinkedToShape(GroupHandle selectedHandle)
        {
            if (EditShapeInfo == null)
            {
                return false;
            }

            bool groupInUse = false;
            var superShape = EditShapeInfo.EffectEditorShapeInformation as SuperShapeInfo;
            foreach (var shape in superShape.Layers)
            {
                // A group counts as linked when any layer lists its id.
                if (shape.GroupIds.Any(groupId => selectedHandle.TitanId == groupId))
                {
                    groupInUse = true;
                    break;
                }
            }
            return groupInUse;
        }

        /// <summary>
        /// Selects the correct shape group for the given fixtures.
        /// </summary>
        /// <param name="fixtureIds">The fixture ids.</param>
        [MenuAction("SelectShapeGroupFromFixture")]
        public void SelectShapeGroupFromFixture(IEnumerable<int> fixtureIds)
        {
            this.ShapeEditorGroupSelect.SelectShapeGroupsFromFixtureIds(fixtureIds);
        }

        /// <summary>
        /// Display the groups of fixtures
        /// </summary>
        /// <param name="handle">the group handle to display</param>
        [MenuAction("DisplaySelectedGroup")]
        public void DisplaySelectedGroup(GroupHandle handle)
        {
            ShapeEditorGroupSelect.SelectShapeGroup(handle);
        }

        /// <summary>
        /// reset the selection of groups
        /// </summary>
        [MenuAction("ResetSelectedGroupDisplay")]
        public void ResetSelectedGroupDisplay()
        {
            // Resetting group selection changes the fixture selection, which must not be taken as
            // a user edit.
            updatingSelection = true;
            ShapeEditorGroupSelect.Reset();
            updatingSelection = false;
        }

        /// <summary>
        /// Breaks the group.
        /// </summary>
        /// <param name="fixtureIds">The fixture ids.</param>
        [MenuAction("BreakGroup", "Key Frame Shape: Break Group Link")]
        public void BreakGroup(IEnumerable<int> fixtureIds)
        {
            // Raised around the break and reselect so OnSelectionChanged ignores the change this
            // causes.
            updatingSelection = true;

            ShapeEditorGroupSelect.BreakGroup(fixtureIds);

            // Keeps only fixtures that are already selected and whose titan id is in fixtureIds,
            // in selection order.
            IEnumerable<FixtureHandle> selectedFixtures = Selection.AllSelectedFixtures.Join(fixtureIds, fixturehandle => fixturehandle.TitanId, fixtureId => fixtureId, (handle, id) => handle);
            Selection.SelectFixtures(selectedFixtures);

            updatingSelection = false;
        }

        /// <summary>
        /// Clears the selected group display.
        /// </summary>
        [MenuAction("ClearSelectedGroupDisplay", "Key Frame Shape: Clear Groups")]
        public void ClearSelectedGroupDisplay()
        {
            ShapeEditorGroupSelect.Clear();
        }
        #endregion//Menu Actions

        #region ShapeEditor

        /// <summary>
        /// The changed event handler for when the edit shape info changes.
        /// </summary>
        /// <param name="sender">The Sender.</param>
        /// <param name="e">The EventArgs</param>
        private void OnEditShapeInfoUpdated(object sender, EventArgs e)
        {
            var info = EditShapeInfo;
            EditShapeHandleName = info.GetLegendOrDefault(AcwShapeType.KeyFrameShape);

            UpdateCurrentStep();
        }

        /// <summary>
        /// Raises the <see cref="E:ProgrammerEffectsChanged" /> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnProgrammerEffectsChanged(EventArgs e)
        {
            // Null arguments are replaced with EventArgs.Empty so subscribers never receive null.
            e = e == null ? EventArgs.Empty : e;

            // No subscribers means nothing is raised.
            if (this.ProgrammerEffectsChanged != null)
            {
                this.ProgrammerEffectsChanged(this, e);
            }
        }

        /// <summary>
        /// Updates the current step.
        /// </summary>
        private void UpdateCurrentStep()
        {
            if (EditShapeHandle != null)
            {
                var stepCount = EditShapeHandle.GetKeyFrameIds().Count();
                // The last existing frame is treated as the append position too. With 3 frames, a
                // current step of 3 or more becomes 4 with Append, and a step of 2 stays 2 with
                // Overwrite. With no frames the step becomes 1 with Append.
                if (CurrentStep >= stepCount)
                {
                    CurrentStep = stepCount + 1;

                    ActionAppendOverwriteInsertStep = PlaybackController.RecordStepActions.Append;
                }
                else
                {
                    ActionAppendOverwriteInsertStep = PlaybackController.RecordStepActions.Overwrite;
                }
            }
        }

        /// <summary>
        /// Backing field for EditShapeInfo; assign through the property so the Updated subscription
        /// stays matched.
        /// </summary>
        private ShapeStateInfo editShapeInfo;
        /// <summary>
        /// Gets or sets the edit shape info.
        /// </summary>
        private ShapeStateInfo EditShapeInfo
        {
            get { return editShapeInfo; }
            set
            {
                // The old info is detached first so updates from a shape no longer being edited
                // are not handled.
                if (editShapeInfo != null)
                {
                    editShapeInfo.Updated -= this.OnEditShapeInfoUpdated;
                }

                editShapeInfo = value;

                if (EditShapeInfo != null)
                {
                    editShapeInfo.Updated += this.OnEditShapeInfoUpdated;
                }

                // Runs the update handler at once so the name and current step follow the new
                // shape without waiting for its Updated event.
                this.OnEditShapeInfoUpdated(this, EventArgs.Empty);
            }
        }
        #endregion//ShapeEditor

        #region Effect Controller Notifications

        /// <summary>
        /// Starts null and lastTouchedPropertyTime starts at 0. Because the built property id is
        /// never null, the first edit after construction always differs and always creates a
        /// restore point.
        /// </summary>
        private string lastTouchedPropertyId;
        private long lastTouchedPropertyTime;
        private KeyFrameShapeController controller;
        private bool updatingSelection;
        private KeyFrameShapeUnfoldItem unfoldItem;

        /// <summary>
        /// Gets or sets the controller.
        /// </summary>
        private KeyFrameShapeController Controller
        {
            get { return controller; }
            set
            {
                // Assigning the same controller again does nothing, so its handlers are never
                // attached twice.
                if (controller != value)
                {
                    // Handlers are removed from the old controller before the field changes, so a
                    // replaced controller no longer calls into this editor.
                    if (controller != null)
                    {
                        controller.EffectNotification -= OnControllerEffectNotification;
                        controller.ProgrammerUpdated -= this.OnProgrammerUpdated;
                        controller.Programmer.ProgrammerChanged -= this.OnProgrammerChanged;
                    }

                    controller = value;

                    if (controller != null)
                    {
                        controller.EffectNotification += OnControllerEffectNotification;
                        controller.ProgrammerUpdated += this.OnProgrammerUpdated;
                        controller.Programmer.ProgrammerChanged += this.OnProgrammerChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the handle controller
        /// </summary>
        private HandleController Handles { get; set; }
        /// <summary>
        /// Gets or sets the shape controller
        /// </summary>
        private ShapeController Shapes { get; set; }

        /// <summary>
        /// Called when there is an effect notification.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">the event args</param>
        private void OnControllerEffectNotification(object sender, EventArgs<AcwEventDataCollection<KeyFrameShapeChangedData>> e)
        {
            UpdateProgrammerEffects();
        }

        /// <summary>
        /// Called when the programmer is updated.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">the event args</param>
        private void OnProgrammerUpdated(object sender, EventArgs e)
        {
            UpdateProgrammerEffects();

            // The empty flag is refreshed only while the current programmer is the key-frame
            // programmer; otherwise it keeps its last value.
            if (this.Controller.Programmer.CurrentProgrammerIds == this.Controller.Programmer.KeyFrameProgrammerIds)
            {
                PlaybackCueStateInfo programmerinfo = this.Controller.Programmer.GetProgrammerCueHandle().Info;
                if (programmerinfo != null && programmerinfo.Cue != null)
                {
                    // The programmer counts as empty when its cue records no attribute groups.
                    KeyFrameProgrammerEmpty = programmerinfo.Cue.AttributeGroups == AcwRecordMask.None;
                }
            }
        }

        /// <summary>
        /// Called when the programmer changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">the event args</param>
        private void OnProgrammerChanged(object sender, ProgrammerChangedEventArgs e)
        {
            // Only blind changes refresh the effects and the empty flag; other change types are
            // ignored.
            if (e.ChangeType == ProgrammerChangeEventTypes.Blind)
            {
                UpdateProgrammerEffects();
                if (this.Controller.Programmer.CurrentProgrammerIds == this.Controller.Programmer.KeyFrameProgrammerIds)
                {
                    PlaybackCueStateInfo programmerinfo = this.Controller.Programmer.GetProgrammerCueHandle().Info;
                    if (programmerinfo != null && programmerinfo.Cue != null)
                    {
                        KeyFrameProgrammerEmpty = programmerinfo.Cue.AttributeGroups == AcwRecordMask.None;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Selects all &quot;generic&quot; fixtures in the edit keyFrame shape.
        /// </summary>
        [MenuAction("SelectFixturesInEditKeyFrameShape", "Key Frame Shape: Select Edit Fixtures")]
        public void SelectFixturesInEditKeyFrameShape()
        {
            // Keyed by fixture id, so a fixture listed by several layers is selected once.
            var fixtures = new Dictionary<int, FixtureHandle>();
            this.updatingSelection = true;
            try
            {
                var editShapeInfo = EditShapeInfo;
                if (editShapeInfo != null)
                {
                    var superShape = editShapeInfo.EffectEditorShapeInformation as SuperShapeInfo;
                    if (superShape != null)
                    {
                        //get the fixture that are directly linked to the shape
                        foreach (int fixtureId in superShape.Layers.Where(layerInfo => layerInfo is KeyFrameShapeInfo)
                            .SelectMany(layerInfo => ((KeyFrameShapeInfo)layerInfo).FixtureIds).ToList())
                        {
                            var fixture = Fixtures.GetFixtureHandle(fixtureId);
                            fixtures[fixtureId] = fixture;
                        }

                        //highlight the groups referenced by the layers
                        this.ShapeEditorGroupSelect.AddGroupsToHighlight(
                            superShape.Layers.SelectMany(shapes => shapes.GroupIds).Distinct()
                        );
                    }
                }
                return;
            }
            catch (FaultException<TitanShapeNotFoundException> exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Information);
            }
            finally
            {
                // The selection is replaced in finally, so it happens on success and after a
                // shape-not-found fault alike. In the fault case it holds only the fixtures
                // gathered so far, which may be none. Other exceptions still propagate after this
                // runs.
                this.Selection.SetNewSelection(fixtures.Values); // Select the fixtures
                this.updatingSelection = false;
            }
        }

        /// <summary>
        /// Get a list of the groups used by the current shape
        /// </summary>
        /// <returns></returns>
        [MenuAction("GetAvailableGroups", "Get Shape Groups")]
        public List<MenuItem> GetAvailableGroups()
        {
            var groups = new List<MenuItem>();
            var superShape = EditShapeInfo.EffectEditorShapeInformation as SuperShapeInfo;
            if (superShape != null)
            {
                //for each existing group in the shape, add it as a menu Item.
                foreach (int groupId in superShape.Layers.SelectMany(i => i.GroupIds))
                {
                    var group = Groups.GetGroupInfoFromTitanId(groupId);
                    // Groups with no info are left out of the list.
                    if (group.GroupInfo != null)
                    {
                        // The item id is the group's titan id as text, the form SetShapeGroupEdit
                        // parses.
                        var item = new MenuItem(groupId.ToString(), "Group", group.GroupInfo.Legend);
                        groups.Add(item);
                    }
                }
            }
            return groups;
        }

        /// <summary>
        /// immediately edit the group
        /// </summary>
        /// <param name="targetId">The group Id</param>
        [MenuAction("SetShapeGroupEdit", "Set Shape Group To Edit")]
        public void SetShapeGroupEdit(string targetId)
        {
            int titanId;
            // A target id that is not an integer is ignored.
            if (int.TryParse(targetId, out titanId))
            {
                Provider.BeginFireEvent(
                    "KeyFrames.GroupHandle",
                    new ActionParameter("groupHandle", Groups.GetGroupHandle(titanId))
                    );
            }
        }

        /// <summary>
        /// The boolean indicating a Keyframe shape is being edited in add/remove fixture mode
        /// </summary>
        [MenuProperty("AddRemoveFixtures", false)]
        private readonly MenuProperty<bool> addRemoveFixtures = new MenuProperty<bool>(false);

        /// <summary>
        /// Gets or sets a boolean indicating a Keyframe shape is being edited in add/remove fixture mode.
        /// </summary>
        private bool AddRemoveFixtures
        {
            get { return addRemoveFixtures.Value; }
            set { addRemoveFixtures.Value = value; }
        }

        /// <summary>
        /// The variable storing if there's an error when adding/removing fixtures
        /// </summary>
        [MenuProperty("AddRemoveFixtures.Error", false)]
        private readonly MenuProperty<AddRemoveFixtureError> addRemoveFixturesError = new MenuProperty<AddRemoveFixtureError>(AddRemoveFixtureError.None);

        /// <summary>
        /// Gets or sets the add remove fixtures error.
        /// </summary>
        ///
        /// <value>
        /// The add remove fixtures error.
        /// </value>
        public AddRemoveFixtureError AddRemoveFixturesError
        {
            get { return addRemoveFixturesError.Value; }
            set { addRemoveFixturesError.Value = value; }
        }

        /// <summary>
        /// Gets or sets the fixture selection.
        /// </summary>
        [MenuProperty("FixtureSelection", false)]
        private readonly MenuProperty<FixtureSelectionEditor> fixtureSelection = new MenuProperty<FixtureSelectionEditor>(null);

        /// <summary>
        /// Gets or sets the fixture selection editor.
        /// </summary>
        /// <value>
        /// The fixture selection editor.
        /// </value>
        public FixtureSelectionEditor FixtureSelection
        {
            get { return fixtureSelection.Value; }
            set { fixtureSelection.Value = value; }
        }

        /// <summary>
        /// Send an event when the fixture selection has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectionChanged(object sender, FixtureSelectionChangedEventArgs e)
        {
            // Only changes made by the user in add/remove mode are handled. Changes made by this
            // class set updatingSelection first so they are ignored here.
            if (this.AddRemoveFixtures && this.updatingSelection == false)
            {
                try
                {
                    var superShape = this.EditShapeInfo.EffectEditorShapeInformation as SuperShapeInfo;
                    if (superShape == null)
                    {
                        // This is not a supershape, so cant somehow be edited in this mode
                        return;
                    }

                    // An add and a remove can both be raised from one selection change; the add
                    // event is fired first.
                    if (e.FullSelectionAddedFixtures.Count > 0)
                    {
                        List<int> fixturesToAdd = new List<int>(e.FullSelectionAddedFixtures.Select(item => item.Handle.FixtureId));

                        if (fixturesToAdd.Count > 0)
                        {
                            Provider.FireEvent(
                                "Editor.KeyFrames.AddShapeFixtures",
                                new ActionParameter("shapeId", superShape.Id),
                                new ActionParameter("fixtureIds", fixturesToAdd));
                        }
                    }
                    if (e.FullSelectionRemovedFixtures.Count > 0)
                    {
                        // The check compares only counts, not which fixtures are removed. When the
                        // removal would leave nothing, the shape's fixtures are reselected to undo
                        // the user's deselection, and the UI is given an error instead of a remove
                        // event.
                        if (this.IsShapeGoingToBeEmpty(e.FullSelectionRemovedFixtures.Count))
                        {
                            // This call raises updatingSelection itself, so restoring the
                            // selection does not re-enter this handler.
                            this.SelectFixturesInEditKeyFrameShape();
                            this.AddRemoveFixturesError = AddRemoveFixtureError.EmptyShape;
                        }
                        else
                        {
                            List<int> fixturesToRemove = new List<int>(e.FullSelectionRemovedFixtures.Select(item => item.Handle.FixtureId));
                            // The conflict flag is true when any removed fixture reaches the shape
                            // through a group link rather than being added directly.
                            var groupedFixtures = this.GetKeyFrameShapeGroupFixtureIds(superShape);
                            var isRemovedAGroupMember = false;
                            if (groupedFixtures.Any(fixture => fixturesToRemove.Contains(fixture)))
                            {
                                isRemovedAGroupMember = true;
                            }

                            Provider.FireEvent(
                                "Editor.KeyFrames.RemoveShapeFixtures",
                                new ActionParameter("conflict", isRemovedAGroupMember),
                                new ActionParameter("shapeId", superShape.Id),
                                new ActionParameter("fixtureIds", fixturesToRemove));
                        }
                    }
                }
                catch (FaultException<TitanShapeNotFoundException> exception)
                {
                    // When the shape no longer exists, the selection is rebuilt from whatever
                    // shape info remains rather than left showing the user's edit.
                    ExceptionManager.LogException(exception, TraceEventType.Information);
                    this.SelectFixturesInEditKeyFrameShape();
                }
            }
        }

        /// <summary>
        /// Get fixture Ids that come from group links, i.e. not generic fixtures
        /// </summary>
        /// <param name="supershape">The shape to search into</param>
        /// <returns></returns>
        private IEnumerable<int> GetKeyFrameShapeGroupFixtureIds(SuperShapeInfo supershape)
        {
            HashSet<int> hashAllFixtures =
                new HashSet<int>(supershape.Layers.Where(layerInfo => layerInfo is KeyFrameShapeInfo)
                        .SelectMany(layerInfo => ((KeyFrameShapeInfo)layerInfo).FixtureIds));

            HashSet<int> hashNonGroupFixtures =
                new HashSet<int>(supershape.Layers.Where(layerInfo => layerInfo is KeyFrameShapeInfo)
                        .SelectMany(layerInfo => ((KeyFrameShapeInfo)layerInfo).NonGroupFixtureIds));

            // Group-linked fixtures are all layer fixtures minus the non-group ones. All {1,2,3,4}
            // with non-group {1,2} gives {3,4}. The result is a lazy Except over the two sets
            // built here.
            return hashAllFixtures.Except(hashNonGroupFixtures);
        }

        /// <summary>
        /// Unfolds a keyframe in the current timeline
        /// </summary>
        /// <param name="keyFrameHandle">The handle of the keyframe to unfold</param>
        /// <param name="groups"></param>
        [MenuAction("UnfoldKeyFrames", "Unfold Keyframes")]
        public void UnfoldKeyFrames(KeyFrameShapeHandle keyFrameHandle, string groups)
        {
            // The unfold item is created once. Later calls only refresh it and ignore the handle
            // and groups passed in, until ClearUnfold disposes it.
            if (this.unfoldItem == null)
            {
                this.unfoldItem = new KeyFrameShapeUnfoldItem(
                    keyFrameHandle,
                    this.Handles,
                    this.Controller,
                    ActionParameter.SplitStringList(groups, true));
            }
            else
            {
                this.Handles.RefreshUnfold(this.unfoldItem, Controller.Session.CreateScriptToken(null, false));
            }
        }

        /// <summary>
        /// Sets the unfold item of the keyframe visible
        /// </summary>
        /// <param name="visible">The visibility state</param>
        [MenuAction("SetKeyframeUnfoldVisible", typeof(BooleanHandler))]
        public void SetKeyframeUnfoldVisible(bool visible)
        {
            if (this.unfoldItem != null)
            {
                this.unfoldItem.Visible = visible;
            }
        }

        /// <summary>
        /// Clears the unfold
        /// </summary>
        [MenuAction("ClearUnfold", typeof(VoidHandler))]
        public void ClearUnfold()
        {
            if (this.unfoldItem != null)
            {
                // Disposed and cleared so the next unfold creates a fresh item.
                this.unfoldItem.Dispose();
                this.unfoldItem = null;
            }
        }
    }
}
