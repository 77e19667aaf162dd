using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Text;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Sessions;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Shapes;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using Weltezo.Titan.Controllers.Editor.Selection;
using Wintellect.PowerCollections;

namespace Weltezo.Titan.Controllers.Editor.Programmer
{
	/// <summary>
	/// A specialist <see cref="ProgrammerWheelPropertiesEditorItem"/> for editing the properties
	/// of handles related to the current programmer.
	/// </summary>
	[MenuProvider("Editor.KeyFrames")]
	public class KeyFrameShapeEditor : ProgrammerWheelPropertiesEditorItem
	{
		/// <summary>
		/// The minimum interval in milliseconds between restore points for the same property.
		/// </summary>
		private const long PropertyEditInterval = 1000;

		/// <summary>
		/// The id of the last edited property.
		/// </summary>
		private string lastTouchedPropertyId;

		/// <summary>
		/// The time of the last property edit.
		/// </summary>
		private long lastTouchedPropertyTime;

		/// <summary>
		/// True while the selection is being updated by this editor.
		/// </summary>
		private bool updatingSelection;

		/// <summary>
		/// The current unfold item.
		/// </summary>
		private KeyFrameShapeUnfoldItem unfoldItem;

		/// <summary>
		/// Initializes a new instance of the <see cref="KeyFrameShapeEditor"/> class.
		/// Associated with the KeyFrameShapeController and the ShapeController.
		/// </summary>
		/// <param name="fixtures">Instance of fixture controller.</param>
		/// <param name="kfController">Instance of key frame shape controller.</param>
		/// <param name="shapeController">Instance of shape controller.</param>
		/// <param name="selection">Instance of fixture selection controller.</param>
		/// <param name="handles">Instance of handle controller.</param>
		/// <param name="history">Instance of history controller.</param>
		/// <param name="groups">Instance of group controller.</param>
		public KeyFrameShapeEditor(FixtureController fixtures, KeyFrameShapeController kfController, ShapeController shapeController, FixtureSelectionController selection, HandleController handles, HistoryController history, GroupController groups)
			: base(fixtures, selection.ContextSelection)
		{
			//get a reference to the controller
			Controller = kfController;
			this.History = history;
			this.Handles = handles;
			this.Shapes = shapeController;
			this.Groups = groups;

			//get a reference to the selected effects
			this.ProgrammerEffects = Enumerable.Empty<KeyFrameShapeHandle>();

			//get the selection event
			this.Selection.SelectionChanged += new EventHandler<FixtureSelectionChangedEventArgs>(this.OnSelectionChanged);

			// The name given to the selection editor must match the name it is registered under on
			// the next line.
			this.FixtureSelection = new FixtureSelectionEditor("KeyFrameShapeFixtureSelection", handles, fixtures, history);
			selection.RegisterSelection("KeyFrameShapeFixtureSelection", this.FixtureSelection);

			this.ShapeEditorGroupSelect = new ShapeEditorGroupSelection(handles, selection.ContextSelection, fixtures, groups);

			//register interfaces
			this.RegisterInterfaces();
		}

		/// <summary>
		/// Gets or sets the ShapeEditorGroupSelection.
		/// </summary>
		protected ShapeEditorGroupSelection ShapeEditorGroupSelect { get; set; }

		/// <summary>
		/// Gets or sets a reference to the history controller.
		/// </summary>
		protected HistoryController History { get; set; }

		/// <summary>
		/// Gets or sets a reference to the group controller.
		/// </summary>
		protected GroupController Groups { get; set; }

		/// <summary>
		/// Occurs when the effects changed.
		/// </summary>
		public event EventHandler ProgrammerEffectsChanged;

		/// <summary>
		/// Gets the collection of selected items.
		/// </summary>
		public IEnumerable<KeyFrameShapeHandle> ProgrammerEffects { get; protected set; }

		/// <summary>
		/// Updates the programmer effects.
		/// </summary>
		private void UpdateProgrammerEffects()
		{
			// With a current programmer only its key frame shapes are listed. Otherwise the
			// controller's unfiltered list is used.
			if (Controller.CurrentProgrammer != AcwProgrammerIdPair.Empty)
			{
				var newEffects = Controller.GetProgrammerKeyFrameShapes(Controller.CurrentProgrammer);
				// A null result keeps the previous list. The event fires only when the contents
				// differ, and the list is copied so later changes to the source do not alter
				// ProgrammerEffects.
				if (newEffects != null &&
					!Algorithms.EqualCollections(ProgrammerEffects, newEffects))
				{
					//copy items and fire event
					this.ProgrammerEffects = newEffects.ToList();
					this.OnProgrammerEffectsChanged(null);
				}
			}
			else
			{
				var newEffects = Controller.GetProgrammerKeyFrameShapes();
				if (newEffects != null &&
					!Algorithms.EqualCollections(ProgrammerEffects, newEffects))
				{
					//copy items and fire event
					this.ProgrammerEffects = newEffects.ToList();
					this.OnProgrammerEffectsChanged(null);
				}
			}
		}

		#region _ProgrammerEditor Overrides_
		/// <summary>
		/// Registers the interfaces.
		/// </summary>
		public override void RegisterInterfaces()
		{
			Provider.RegisterProvider(this);
			Provider.RegisterProperty("KeyFrames.Editor", this);
			
			this.RegisterInterfaces("Editor.KeyFrames");

			//events
			Provider.TryRegisterEvent("KeyFrames.GroupHandle");
			Provider.TryRegisterEvent("Editor.KeyFrames.AddShapeFixtures");
			Provider.TryRegisterEvent("Editor.KeyFrames.RemoveShapeFixtures");
		}
		#endregion

		#region _IProgrammerEditor_
		/// <summary>
		/// Clears the effects selected.
		/// </summary>
		public override void Reset()
		{
			try
			{
				//update the effects
				RefreshProperties();

				//clear effects
				this.ProgrammerEffects = Enumerable.Empty<KeyFrameShapeHandle>();
				this.OnProgrammerEffectsChanged(null);
			}
			finally
			{
				// The base reset runs even if refreshing properties throws.
				base.Reset();
			}
		}
		#endregion

		#region _IDisposable_
		/// <summary>
		/// True when the object has been disposed.
		/// </summary>
		private bool disposed = false;

		/// <summary>
		/// Called to perform outstanding tasks before the parent is disposed.
		/// </summary>
		/// <param name="disposing">True when when called from your Dispose method.</param>
		public override void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					try
					{
						//perform dispose actions
						this.Controller = null;
						this.FixtureSelection = null;
						// This unsubscribes the selection handler so the disposed editor no longer
						// receives selection events.
						this.Selection.SelectionChanged -= new EventHandler<FixtureSelectionChangedEventArgs>(OnSelectionChanged);
					}
					finally
					{
						//mark object as disposed
						this.disposed = true;

						//ensure base dispose is also called
						base.Dispose(disposing);
					}
				}
			}
		}
		#endregion

		#region _Current Step_

		/// <summary>
		/// The current step.
		/// </summary>
		[MenuProperty("CurrentStep")]
		private readonly MenuProperty<int> currentStep = new MenuProperty<int>(1);

		/// <summary>
		/// Gets or sets the current step.
		/// </summary>
		/// <value>
		/// The current step.
		/// </value>
		public int CurrentStep
		{
			get
			{
				return this.currentStep.Value;
			}

			set
			{
				this.currentStep.Value = value;
			}
		}

		/// <summary>
		/// Fires when [current step property_ value changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		[MenuPropertyChanged("CurrentStep")]
		private void CurrentStepProperty_ValueChanged(object sender, EventArgs args)
		{
			var action = args as ActionParameterChangedEventArgs;
			if (action != null)
			{
				//if the thing being edited is already a keyframeshape, then check whether to append or overwrite
				if (this.EditShapeHandle != null)
				{
					var maxstep = this.EditShapeHandle.GetKeyFrameIds().Count();
					// A step past the number of key frames appends and any other step overwrites.
					// With 3 frames, step 4 gives Append and step 3 gives Overwrite. This runs
					// only for changes that arrive as ActionParameterChangedEventArgs.
					this.ActionAppendOverwriteInsertStep = (int)action.NewValue > maxstep ? PlaybackController.RecordStepActions.Append : PlaybackController.RecordStepActions.Overwrite;
				}
			}
		}
		#endregion

		#region _ActionAppendOverwriteInsertStep_

		/// <summary>
		/// The record action for the current step.
		/// </summary>
		[MenuProperty("ActionAppendOverwriteInsertStep")]
		private readonly MenuProperty<PlaybackController.RecordStepActions> keyFrameEditRecordAction = new MenuProperty<PlaybackController.RecordStepActions>(PlaybackController.RecordStepActions.Append);

		/// <summary>
		/// Gets or sets the ActionAppendOverwriteInsertStep editing mode.
		/// </summary>
		/// <value>
		/// The cue property edit mode.
		/// </value>
		public PlaybackController.RecordStepActions ActionAppendOverwriteInsertStep
		{
			get
			{
				return this.keyFrameEditRecordAction.Value;
			}

			set
			{
				this.keyFrameEditRecordAction.Value = value;
			}
		} 
		#endregion

		#region _Shape Content_

		/// <summary>
		/// Whether the key frame programmer is empty.
		/// </summary>
		[MenuProperty("Programmer.Empty")]
		private readonly MenuProperty<bool> keyFrameProgrammerEmpty = new MenuProperty<bool>(true);

		/// <summary>
		/// The shape handle being edited.
		/// </summary>
		[MenuProperty("EditShapeHandle")]
		private readonly MenuProperty<KeyFrameShapeHandle> editingHandle = new MenuProperty<KeyFrameShapeHandle>(null);

		/// <summary>
		/// Gets or sets a value indicating whether the programmer is empty.
		/// </summary>
		/// <value>
		/// <c>true</c> if [cue properties editor_ programmers empty]; otherwise, <c>false</c>.
		/// </value>
		public bool KeyFrameProgrammerEmpty
		{
			get
			{
				return this.keyFrameProgrammerEmpty.Value;
			}

			set
			{
				this.keyFrameProgrammerEmpty.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the 'Effect Handle' to edit.
		/// </summary>
		/// <value>The effect handle.</value>
		public KeyFrameShapeHandle EditShapeHandle
		{
			get
			{
				return this.editingHandle.Value;
			}
			set
			{
				this.editingHandle.Value = value;
			}
		}

		[MenuPropertyChanged("EditShapeHandle")]
		private void OnEditShapeHandleChanged(object sender, EventArgs args)
		{
			//reset type
			if (EditShapeHandle != null)
			{
				//subscribe to info
				this.EditShapeInfo = EditShapeHandle.Info;
			}
			else
			{
				this.EditShapeInfo = null;
			}
		}
		#endregion

		#region _Edit Shape Name_

		/// <summary>
		/// The name of the shape being edited.
		/// </summary>
		[MenuProperty("EditShapeHandleName")]
		private readonly MenuProperty<string> editShapeHandleName = new MenuProperty<string>(string.Empty);

		/// <summary>
		/// Gets or sets the edit shape handle name.
		/// </summary>
		/// <value>
		/// The name of the edit shape handle.
		/// </value>
		public string EditShapeHandleName
		{
			get
			{
				return this.editShapeHandleName.Value;
			}

			set
			{
				this.editShapeHandleName.Value = value;
			}
		} 
		#endregion

		#region _Menu Access_

		/// <summary>
		/// Creates the key frame shape.
		/// </summary>
		[MenuAction("CreateKeyFrameShape", "Create Key Frame Shape")]
		public void CreateKeyFrameShape()
		{
			//create the shape
			var id = Controller.CreateKeyFrameShape(Controller.Session.CreateScriptToken());
			// A newly created shape becomes the edit handle and recording restarts at step 1.
			this.SetEditHandle(id);

			//reset step property
			CurrentStep = 1;
		}

		/// <summary>
		/// Creates the key frame shape layer.
		/// </summary>
		/// <param name="superShapeId">The super shape id.</param>
		[MenuAction("CreateKeyFrameShapeLayer", "Create Key Frame Layer")]
		public void CreateKeyFrameShapeLayer(int superShapeId)
		{
			// The new layer is created under the given super shape and becomes the edit handle.
			// Recording restarts at step 1.
			var id = Controller.CreateKeyFrameShapeLayer(Controller.Session.CreateScriptToken(), superShapeId);
			this.SetEditHandle(id);

			//reset step property
			CurrentStep = 1;
		}

		/// <summary>
		/// Sets the shape handle to edit.
		/// </summary>
		/// <param name="shapeTitanId">The shape id.</param>
		[MenuAction("SetEditHandle", typeof(IntHandler))]
		public void SetEditHandle(int shapeTitanId)
		{
			//set the new one
			this.EditShapeHandle = Controller.GetHandle(shapeTitanId);
		}

		/// <summary>
		/// Starts the frame programming mode.
		/// </summary>
		[MenuAction("StartFrameProgrammingMode", typeof (VoidHandler))]
		public void StartFrameProgrammingMode()
		{
			this.Controller.StartFrameProgrammingMode();

			// The step is re-evaluated so that entering programming mode starts on Append or
			// Overwrite according to the existing frames.
			UpdateCurrentStep();
		}

		/// <summary>
		/// Finishes the key frame shape record.
		/// </summary>
		/// <param name="shapeHandle">The shape handle.</param>
		[MenuAction("FinishKeyFrameShapeRecord", typeof(Action<ITitanItemHandle>))]
		public void FinishKeyFrameShapeRecord(ITitanItemHandle shapeHandle)
		{
			// The key frame shape record is finished with the ids of the current programmers.
			this.Controller.FinishKeyFrameShapeRecord(shapeHandle.TitanId, Fixtures.Programmers.CurrentProgrammerIds);
		}

		/// <summary>
		/// Determines whether [is shape going to be empty] [the specified number of fixture to be removed].
		/// </summary>
		/// <param name="noFixtureToBeRemoved">The number of fixture to be removed.</param>
		/// <returns>
		///   <c>true</c> if [is shape going to be empty] [the specified number of fixture to be removed]; otherwise, <c>false</c>.
		/// </returns>
		private bool IsShapeGoingToBeEmpty(int noFixtureToBeRemoved)
		{
			var supershape = this.EditShapeInfo == null ? null : (ShapeInfo)this.EditShapeInfo.EffectEditorShapeInformation;

			// The shape counts as going empty when the number being removed is at least the total
			// of fixture ids across all layers. A fixture listed in two layers counts twice.
			var fixturesIsBeingRemoved = noFixtureToBeRemoved >= supershape.Layers.SelectMany(shapes => shapes.FixtureIds).Count();

			return fixturesIsBeingRemoved; 
		}

		/// <summary>
		/// Checks the shape.
		/// </summary>
		/// <param name="shapeHandle">The shape handle.</param>
		/// <returns>If it doesn't currently exist</returns>
		[MenuAction("DoesShapeExist", "Check Shape Exists")]
		public bool DoesShapeExist(ITitanItemHandle shapeHandle)
		{
			return this.Controller.DoesShapeExist(shapeHandle.TitanId);
		}

		/// <summary>
		/// Overwrites the key frame.
		/// </summary>
		/// <param name="shapeHandle">The shape handle.</param>
		/// <param name="stepNumber">The step number.</param>
		/// <param name="recordMode">The record mode.</param>
		/// <param name="replace">Whether to replace this key frame</param>
		[MenuAction("OverwriteKeyFrame", "Overwrite Shape Frame")]
		public void OverwriteKeyFrame(ITitanItemHandle shapeHandle, int stepNumber, RecordCueMode recordMode, bool replace)
		{
			//no need to record empty programmer
			if (!this.KeyFrameProgrammerEmpty)
			{
				// The replace flag selects replacing the key frame's contents or merging the
				// programmer into it.
				this.Controller.OverwriteKeyFrame(this.Controller.Session.CreateScriptToken(), shapeHandle.TitanId, stepNumber, recordMode, replace ? AcwOverwriteMode.Replace : AcwOverwriteMode.Merge);
			}
		}

		/// <summary>
		/// Appends the or insert key frame step.
		/// </summary>
		/// <param name="shapeHandle">The shape handle.</param>
		/// <param name="stepNumber">The step number.</param>
		/// <param name="recordMode">The record mode.</param>
		[MenuAction("AppendOrInsertKeyFrameStep", "Append Key Frame Step")]
		public void AppendOrInsertKeyFrameStep(ITitanItemHandle shapeHandle, int stepNumber, RecordCueMode recordMode)
		{
			//no need to record empty programmer
			if (!this.KeyFrameProgrammerEmpty)
			{
				this.Controller.AppendOrInsertKeyFrame(this.Controller.Session.CreateScriptToken(), shapeHandle.TitanId, stepNumber, recordMode);
			}
		}

		/// <summary>
		/// Deletes the key frame.
		/// </summary>
		/// <param name="shapeHandle">The shape handle.</param>
		/// <param name="stepNumber">The step number.</param>
		[MenuAction("DeleteKeyFrame", "Delete Key Frame")]
		public void DeleteKeyFrame(ITitanItemHandle shapeHandle, int stepNumber)
		{
			this.Controller.DeleteKeyFrame(this.Controller.Session.CreateScriptToken(), shapeHandle.TitanId, stepNumber);
		}

		/// <summary>
		/// Deletes the key frame by id.
		/// </summary>
		/// <param name="keyFrameShapeId">The key frame shape id.</param>
		/// <param name="keyFrameId">The key frame id.</param>
		[MenuAction("DeleteKeyFrameById", "Delete Key Frame")]
		public void DeleteKeyFrameById(int keyFrameShapeId, int keyFrameId)
		{
			this.Controller.DeleteKeyFrameById(this.Controller.Session.CreateScriptToken(), keyFrameShapeId, keyFrameId);
		}

		/// <summary>
		/// Deletes the key frame shape.
		/// </summary>
		/// <param name="shapeId">The shape id.</param>
		[MenuAction("DeleteKeyFrameShape", "Delete KeyFrame Shape")]
		public void DeleteKeyFrameShape(int shapeId)
		{
			this.Controller.DeleteKeyFrameShape(shapeId, this.Controller.Session.CreateScriptToken());
		}

		/// <summary>
		/// Updates the current step of the editor based on a keyframe being selected.
		/// </summary>
		/// <param name="handle">The handle.</param>
		[MenuAction("SetCurrentStepFromHandle", typeof(ItemHandleHandler))]
		public void SetCurrentStepFromHandle(Handle handle)
		{
			var kfh = handle as KeyFrameHandle;
			if (kfh != null)
			{
				// Steps are 1-based, so the handle's index is shifted by one.
				CurrentStep = kfh.GetIndex() + 1;
			}
		}

		/// <summary>
		/// Updates the current step of the editor based on a keyframe being selected.
		/// </summary>
		/// <param name="keyFrameId">The key frame id.</param>
		[MenuAction("SetCurrentStepFromKeyFrameId", typeof(IntHandler))]
		public void SetCurrentStepFromKeyFrameId(int keyFrameId)
		{
			if (EditShapeHandle != null)
			{
				// This is the 1-based position of the key frame in the shape's list. With ids [7,
				// 9, 4], id 9 gives step 2. An id not in the list counts every entry, so it gives
				// 4, one past the end.
				CurrentStep = 1 + EditShapeHandle.GetKeyFrameIds().TakeWhile(id => id != keyFrameId).Count();
			}
		}

		#endregion _Key Frames_

		#region _Fixtures and Attributes_

		/// <summary>
		/// Performs quick key frame programming.
		/// </summary>
		/// <param name="handles">The handles.</param>
		/// <param name="keyFrameShapeHandle">The key frame shape handle.</param>
		/// <param name="currentStep">The current step.</param>
		[MenuAction("QuickBuildRange", "Quick Build Key Frame")]
		public EventPropergation QuickBuildRange(List<Handle> handles, ITitanItemHandle keyFrameShapeHandle, int currentStep)
		{
			// Each playback contributes its first cue, paired with the playback id.
			var cueIds = from h in handles.OfType<PlaybackHandle>()
						  let info = h.Info
						  let cue = info.Cues.FirstOrDefault()
						  select new Tuple<int, int>(h.PlaybackId, cue.Id);

			// Each palette contributes its cue, paired with the palette id.
			var paletteIds = from h in handles.OfType<PaletteHandle>()
											let info = h.Info
										  select new Tuple<int, int>(h.PaletteId, info.Cue.Id);


			// Fixtures are passed in the pattern-filtered order together with their X and Y
			// positions from that order.
			var fixtureIds = this.Selection.PatternFilteredSelection.GetHandleOrder().Select(item => new FixtureLocation { Id = item.Handle.FixtureId, XPosition = item.OrderX, YPosition = item.OrderY }).ToList();
			try
			{
				this.Controller.RecordQuickBuildKeyFrames(this.Controller.Session.CreateScriptToken(), keyFrameShapeHandle.TitanId, currentStep, cueIds.Concat(paletteIds), fixtureIds);
				
				// Success captures the event. On failure the error is logged and the event
				// propagates so other handlers may act.
				return EventPropergation.Captured;
			}
			catch (Exception ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
			return EventPropergation.Propergate;
		}
		#endregion

		#region _Editing Effects_

		/// <summary>
		/// Stops the key frame shape.
		/// </summary>
		/// <param name="shapeIds">The shape ids.</param>
		[MenuAction("StopKeyFrameShape", typeof(Action<IEnumerable<int>>))]
		public void StopKeyFrameShape(IEnumerable<int> shapeIds)
		{
			this.Controller.StopKeyFrameShape(shapeIds);
		}

		/// <summary>
		/// Pauses the key frame shape.
		/// </summary>
		/// <param name="shapeIds">The shape ids.</param>
		[MenuAction("PauseKeyFrameShape", typeof(Action<IEnumerable<int>>))]
		public void PauseKeyFrameShape(IEnumerable<int> shapeIds)
		{
			this.Controller.PauseKeyFrameShape(shapeIds);
		}

		/// <summary>
		/// Plays the key frame shape.
		/// </summary>
		/// <param name="shapeIds">The shape ids.</param>
		[MenuAction("PlayKeyFrameShape", typeof(Action<IEnumerable<int>>))]
		public void PlayKeyFrameShape(IEnumerable<int> shapeIds)
		{
			this.Controller.PlayKeyFrameShape(shapeIds);
		}

		/// <summary>
		/// Gets the key frame shape fixtures.
		/// </summary>
		/// <param name="keyFrameShapeId">The key frame shape id.</param>
		/// <returns></returns>
		[MenuAction("GetKeyFrameShapeFixtures", typeof(Func<int, IEnumerable<int>>))]
		public IEnumerable<int> GetKeyFrameShapeFixtures(int keyFrameShapeId)
		{
			// The fixtures are read from the controller's current info for the given shape id.
			return this.Controller.GetKeyFrameShapeInfo(keyFrameShapeId).FixtureIds;
		}		
		
		#endregion

		#region _Attributes_

		/// <summary>
		/// Creates the property edit restore point.
		/// </summary>
		/// <param name="propertyId">The property id.</param>
		private void CreatePropertyEditRestorePoint(string propertyId)
		{
			long time = Environment.TickCount;
			var delta = time - this.lastTouchedPropertyTime;

			// A new restore point is made only when the property id differs from the last edit or
			// more than PropertyEditInterval ms have passed since it. Edits to the same id at 0,
			// 400 and 900 ms give one restore point, because the time is refreshed on every call.
			// A drag therefore collapses into a single undo step until it pauses for over a
			// second.
			if (delta > PropertyEditInterval || propertyId != this.lastTouchedPropertyId)
			{
				this.History.CreateRestorePoint(AcwRestoreType.Programmer);
			}

			// The id and time are stored on every call, not only when a restore point is made, so
			// the one-second window is measured from the most recent edit.
			this.lastTouchedPropertyId = propertyId;
			this.lastTouchedPropertyTime = time;
		}

		/// <summary>
		/// Sets the effect properties.
		/// </summary>
		/// <param name="effectId">The effect id.</param>
		/// <param name="properties">The property paths and new values.</param>
		[MenuAction("SetKeyFrameProperties", "Set Key Frame Properties")]
		public void SetEffectProperties(EffectPath effectId, IEnumerable<KeyValuePair<string, object>> properties)
		{
			// Build the combined property id
			var propertyIds = new StringBuilder();
			// The combined id is the keys joined in enumeration order with no separator. The same
			// set of keys in a different order gives a different id, and so a new restore point.
			foreach (var id in properties.Select(v => v.Key))
			{
				propertyIds.Append(id);
			}

			// Create a restore point for the edit
			this.CreatePropertyEditRestorePoint(propertyIds.ToString());

			// Update this effect
			this.Controller.KeyFrames.SetProperty(this.Controller.Session.CreatePropertyEditToken(1, propertyIds.ToString()), effectId, properties);

		} 
		#endregion

		/// <summary>
		/// Sets the key frame to a given transition type.
		/// </summary>
		/// <param name="keyFrameShapeId">The key frame shape id.</param>
		/// <param name="keyFrameId">The key frame id.</param>
		/// <param name="transitionType">Type of the transition.</param>
		[MenuAction("SetKeyFrameTransitionType", "Set Key Frame Transition Type")]
		public void SetKeyFrameTransitionType(int keyFrameShapeId, int keyFrameId, EffectTransitionTypeIdentifier transitionType)
		{
			// A single key frame is sent as a one-element array.
			this.Controller.SetKeyFrameTransition(keyFrameShapeId, new[] { keyFrameId }, transitionType);
		}

		#region _Shape Groups_

		/// <summary>
		/// Adds a group to the shape being edited.
		/// </summary>
		/// <param name="selectedHandle">The group handle.</param>
		/// <returns>The event propagation.</returns>
		[MenuAction("AddGroup", "Add Group To Shape")]
		public EventPropergation AddGroup(GroupHandle selectedHandle)
		{
			if (this.EditShapeInfo == null)
			{
				// The event is captured even when there is no edit shape or adding is disabled, so
				// no other handler acts on it.
				return EventPropergation.Captured;
			}

			if (this.AddRemoveFixtures)
			{
				// The flag is set before the group is added so the resulting selection change is
				// not reported as a fixture add.
				this.updatingSelection = true;
				var token = this.Controller.Session.CreateScriptToken();
				this.Shapes.AddShapeGroups(token, this.EditShapeInfo.Id, selectedHandle.TitanId.ToEnumerable());
				this.ShapeEditorGroupSelect.AddGroup(selectedHandle);
				this.updatingSelection = false;
			}

			return EventPropergation.Captured;
		}

		/// <summary>
		/// Removes a group from the shape being edited.
		/// </summary>
		/// <param name="selectedHandle">The group handle.</param>
		[MenuAction("RemoveGroup", "Remove Group From Shape")]
		public void RemoveGroup(GroupHandle selectedHandle)
		{
			if (this.EditShapeInfo == null)
			{
				return;
			}

			if (this.AddRemoveFixtures)
			{
				// The group is removed only if its selected fixtures would not empty the shape.
				// Otherwise the error property is set.
				if (!IsShapeGoingToBeEmpty(selectedHandle.Info.SelectedFixtureIds.Count))
				{
					this.updatingSelection = true;
					var token = this.Controller.Session.CreateScriptToken();
					this.Shapes.RemoveShapeGroups(token, this.EditShapeInfo.Id, selectedHandle.TitanId.ToEnumerable());
					this.ShapeEditorGroupSelect.RemoveGroup(selectedHandle);
					this.updatingSelection = false;
					return;
				}

				//the last fixtures cannot be removed
				this.AddRemoveFixturesError = AddRemoveFixtureError.EmptyShape;
			}
		}

		/// <summary>
		/// Determines whether the group is linked to the shape being edited.
		/// </summary>
		/// <param name="selectedHandle">The group handle.</param>
		/// <returns><c>true</c> if the group is linked to the shape; otherwise, <c>false</c>.</returns>
		[MenuAction("IsGroupLinkedToShape")]
		public bool IsGroupLinkedToShape(GroupHandle selectedHandle)
		{
			if (this.EditShapeInfo == null)
			{
				return false;
			}

			var shapeInfo = (SuperShapeInfo)this.EditShapeInfo.EffectEditorShapeInformation;
			return shapeInfo.Layers.Any(shape => shape.GroupIds.Any(groupId => selectedHandle.TitanId == groupId));
		}

		/// <summary>
		/// Selects the shape groups containing the given fixtures.
		/// </summary>
		/// <param name="fixtureIds">The fixture ids.</param>
		[MenuAction("SelectShapeGroupFromFixture")]
		public void SelectShapeGroupFromFixture(IEnumerable<int> fixtureIds)
		{
			this.ShapeEditorGroupSelect.SelectShapeGroupsFromFixtureIds(fixtureIds);
		}

		/// <summary>
		/// Displays the selected group.
		/// </summary>
		/// <param name="handle">The group handle.</param>
		[MenuAction("DisplaySelectedGroup")]
		public void DisplaySelectedGroup(GroupHandle handle)
		{
			this.ShapeEditorGroupSelect.SelectShapeGroup(handle);
		}

		/// <summary>
		/// Resets the selected group display.
		/// </summary>
		[MenuAction("ResetSelectedGroupDisplay")]
		public void ResetSelectedGroupDisplay()
		{
			this.updatingSelection = true;
			this.ShapeEditorGroupSelect.Reset();
			this.updatingSelection = false;
		}

		/// <summary>
		/// Breaks the group for the given fixtures.
		/// </summary>
		/// <param name="fixtureIds">The fixture ids.</param>
		[MenuAction("BreakGroup")]
		public void BreakGroup(IEnumerable<int> fixtureIds)
		{
			// The flag is set so that breaking the group and reselecting do not raise add or
			// remove events.
			this.updatingSelection = true;
			this.ShapeEditorGroupSelect.BreakGroup(fixtureIds);

			//reselect the fixtures which are still selected
			var selectedHandles = this.Selection.AllSelectedFixtures.Join(fixtureIds, fixturehandle => fixturehandle.TitanId, fixtureId => fixtureId, (handle, id) => handle);
			this.Selection.SelectFixtures(selectedHandles);
			this.updatingSelection = false;
		}

		/// <summary>
		/// Clears the selected group display.
		/// </summary>
		[MenuAction("ClearSelectedGroupDisplay")]
		public void ClearSelectedGroupDisplay()
		{
			this.ShapeEditorGroupSelect.Clear();
		}

		#endregion _Shape Groups_

		#region _Editing Shape_

		/// <summary>
		/// The info of the shape being edited.
		/// </summary>
		private ShapeStateInfo editShapeInfo;

		/// <summary>
		/// Gets or sets the edit shape info.
		/// </summary>
		/// <value>The edit shape info.</value>
		private ShapeStateInfo EditShapeInfo
		{
			get { return this.editShapeInfo; }
			set
			{
				// Before switching shape info, the editor unsubscribes from the old info so
				// updates from the previous shape no longer arrive.
				if (this.editShapeInfo != null)
				{
					// Unsubscribe from updates
					this.editShapeInfo.Updated -= new EventHandler(OnEditShapeInfoUpdated);
				}
				this.editShapeInfo = value;
				if (this.EditShapeInfo != null)
				{
					// Subscribe to updates
					this.editShapeInfo.Updated += new EventHandler(OnEditShapeInfoUpdated);
				}
				//fire
				OnEditShapeInfoUpdated(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Occurs when the update shape info changes.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void OnEditShapeInfoUpdated(object sender, EventArgs e)
		{
			var info = this.EditShapeInfo;
			if (info != null && info.EffectEditorShapeInformation != null)
			{
				//set the shape name
				this.EditShapeHandleName = info.EffectEditorShapeInformation.Legend;
			}
			else
			{
				// With no shape info the name is cleared, but the step is still re-evaluated
				// below.
				this.EditShapeHandleName = string.Empty;
			}

			UpdateCurrentStep();
		}
		#endregion

		#region _Effect Changes_

		/// <summary>
		/// Raises the <see cref="ProgrammerEffectsChanged"/> event.
		/// </summary>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void OnProgrammerEffectsChanged(EventArgs e)
		{
			// Listeners always receive EventArgs.Empty in place of null.
			e = (e == null ? EventArgs.Empty : e);
			if (this.ProgrammerEffectsChanged != null)
			{
				this.ProgrammerEffectsChanged(this, e);
			}
		}		
		#endregion

		#region _Picel Mapper Controller methods_

		/// <summary>
		/// Updates the current step.
		/// </summary>
		private void UpdateCurrentStep()
		{
			if (EditShapeHandle != null)
			{
				var maxStep = EditShapeHandle.GetKeyFrameIds().Count();
				// A step at or beyond the frame count is moved to one past the end and set to
				// Append. With 3 frames, steps 3 and 5 both become 4. With no frames, any step
				// becomes 1.
				if (this.CurrentStep >= maxStep)
				{
					//step beyond the end of the list
					this.CurrentStep = maxStep + 1;
					this.ActionAppendOverwriteInsertStep = PlaybackController.RecordStepActions.Append;
				}
				else
				{
					// A step inside the list keeps its value and records over the existing frame.
					this.ActionAppendOverwriteInsertStep = PlaybackController.RecordStepActions.Overwrite;
				}
			}
		}

		/// <summary>
		/// Gets or sets a reference to the key frame shape controller.
		/// </summary>
		/// <value>The controller.</value>
		private KeyFrameShapeController Controller
		{
			get
			{
				return this.controller;
			}
			set
			{
				// The equality check stops the same handlers from being attached twice. Setting
				// null detaches from the old controller, which is how Dispose unhooks these
				// events.
				if (this.controller != value)
				{
					if (this.controller != null)
					{
						this.controller.EffectNotification -= this.OnControllerEffectNotification;
						this.controller.ProgrammerUpdated -= this.OnProgrammerUpdated;
						this.controller.Programmer.ProgrammerChanged -= this.OnProgrammerChanged;
					}
					this.controller = value;
					if (this.controller != null)
					{
						this.controller.EffectNotification += this.OnControllerEffectNotification;
						this.controller.ProgrammerUpdated += this.OnProgrammerUpdated;
						this.controller.Programmer.ProgrammerChanged += this.OnProgrammerChanged;
					}
				}
			}
		}
		private KeyFrameShapeController controller;

		/// <summary>
		/// Gets or sets a reference to the handle controller.
		/// </summary>
		/// <value>The handles.</value>
		private HandleController Handles { get; set; }

		/// <summary>
		/// Gets or sets a reference to the ShapeController.
		/// </summary>
		/// <value>The Shapes.</value>
		private ShapeController Shapes { get; set; }

		/// <summary>
		/// Called when either programmer edits happen, or background effect running info
		/// </summary>
		/// <param name="sender">The key frame shape controller.</param>
		/// <param name="e">The event data containing the changed key frame shapes.</param>
		private void OnControllerEffectNotification(object sender, EventArgs<Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Shapes.KeyFrameShapeChangedData>> e)
		{
			//update the programmers effects lists
			UpdateProgrammerEffects();
		}
		/// <summary>
		/// Called when the programmer is updated.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void OnProgrammerUpdated(object sender, EventArgs e)
		{
			//update the programmers effects lists
			UpdateProgrammerEffects();

			// The empty flag is only refreshed while the current programmer is the key frame
			// programmer. Otherwise it keeps its last value.
			if (this.Controller.Programmer.CurrentProgrammerIds == this.Controller.Programmer.KeyFrameProgrammerIds)
			{
				//determine whether the programmer is empty
				var info = this.Controller.Programmer.GetProgrammerCueHandle().Info;
				// The programmer counts as empty when no attribute groups are recorded.
				// OverwriteKeyFrame and AppendOrInsertKeyFrameStep do nothing while it is empty.
				if (info != null && info.Cue != null)
				{
					//return if the attribute groups are empty
					this.KeyFrameProgrammerEmpty = (info.Cue.AttributeGroups == AcwRecordMask.None);
				}
			}
		}
		/// <summary>
		/// Called when the programmer has changed.
		/// </summary>
		/// <param name="sender">The programmer controller.</param>
		/// <param name="e">The <see cref="ProgrammerChangedEventArgs"/> instance containing the event data.</param>
		private void OnProgrammerChanged(object sender, ProgrammerChangedEventArgs e)
		{
			//update the programmers effects lists
			if (e.ChangeType == ProgrammerChangeEventTypes.Blind)
			{
				//update the programmers effects lists
				UpdateProgrammerEffects();

				// This path covers programmer changes that arrive through a blind change rather
				// than through ProgrammerUpdated. It applies the same empty-programmer rule.
				if (this.Controller.Programmer.CurrentProgrammerIds == this.Controller.Programmer.KeyFrameProgrammerIds)
				{
					//determine whether the programmer is empty - when we get notification via blind
					var info = this.Controller.Programmer.GetProgrammerCueHandle().Info;
					if (info != null && info.Cue != null)
					{
						//return if the attribute groups are empty
						this.KeyFrameProgrammerEmpty = (info.Cue.AttributeGroups == AcwRecordMask.None);
					}
				}
			}
		}
		#endregion

		#region _Selection_

		/// <summary>
		/// Selects the fixtures in the edit shape.
		/// </summary>
		[MenuAction("SelectFixturesInEditKeyFrameShape", typeof(VoidHandler))]
		public void SelectFixturesInEditKeyFrameShape()
		{
			// The dictionary is keyed by fixture id, so a fixture in several layers is selected
			// once.
			var newSelection = new Dictionary<int, FixtureHandle>();

			// While this is true OnSelectionChanged ignores the change, so the editor's own
			// selection updates are not turned back into add or remove events.
			this.updatingSelection = true;
			try
			{
				if (this.EditShapeInfo != null)
				{
					if (this.EditShapeInfo.EffectEditorShapeInformation is SuperShapeInfo shapeInfo)
					{
						// Only key frame layers supply fixtures; other layer types are skipped.
						var fixtureIdsInLayers = shapeInfo.Layers
							.Where(layerInfo => layerInfo is KeyFrameShapeInfo)
							.SelectMany(layerInfo => ((KeyFrameShapeInfo)layerInfo).FixtureIds).ToList();

						foreach (var fixtureId in fixtureIdsInLayers)
						{
							var handle = this.Fixtures.GetFixtureHandle(fixtureId);
							newSelection[fixtureId] = handle;
						}

						// Groups used by any layer are highlighted once each.
						this.ShapeEditorGroupSelect.AddGroupsToHighlight(shapeInfo.Layers.SelectMany(shapes => shapes.GroupIds).Distinct());

					}
				}
			}
			catch (FaultException<TitanShapeNotFoundException> ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Information);
			}
			finally
			{
				// The selection is always replaced here. When there is no edit shape, or the shape
				// is not found, it is replaced with an empty set.
				this.Selection.SetNewSelection(newSelection.Values);
				this.updatingSelection = false;
			}
		}

		#endregion	_Selection_

		#region _Groups_

		/// <summary>
		/// Gets the available groups that are linked to the shape.
		/// </summary>
		/// <returns></returns>
		[MenuAction("GetAvailableGroups", "Get Shape Groups")]
		public List<MenuItem> GetAvailableGroups()
		{
			var availableProperties = new List<MenuItem>();
			// Only super shapes supply groups. For any other shape the list is empty.
			if (this.EditShapeInfo.EffectEditorShapeInformation is SuperShapeInfo shapeInfo)
			{
				var groupIds = shapeInfo.Layers.SelectMany(i => i.GroupIds);

				foreach (var groupId in groupIds)
				{
					var info = this.Groups.GetGroupInfoFromTitanId(groupId);

					// Groups with no info are left out of the menu.
					if (info.GroupInfo != null)
					{
						// The menu id is the group's Titan id as text, which SetShapeGroupEdit
						// parses back.
						var menuItem = new MenuItem(groupId.ToString(), "Group", info.GroupInfo.Legend);
						availableProperties.Add(menuItem);
					}
				}
			}

			return availableProperties;
		}

		/// <summary>
		/// Triggers the event to set the group to edit.
		/// </summary>
		/// <param name="targetId">The target id.</param>
		[MenuAction("SetShapeGroupEdit", "Set Shape Group To Edit")]
		public void SetShapeGroupEdit(string targetId)
		{
			var groupId = 0;
			// Text that does not parse as a number is ignored and no event is fired.
			if (int.TryParse(targetId, out groupId))
			{
				Provider.BeginFireEvent("KeyFrames.GroupHandle", new ActionParameter("groupHandle", this.Groups.GetGroupHandle(groupId)));
			}
		}

		#endregion _Groups_

		#region _FixtureSelection_

		/// <summary>
		/// Whether fixtures can be added to or removed from the shape.
		/// </summary>
		[MenuProperty("AddRemoveFixtures")]
		private readonly MenuProperty<bool> addRemoveFixtures = new MenuProperty<bool>(false);

		/// <summary>
		/// The error of the last failed add or remove.
		/// </summary>
		[MenuProperty("AddRemoveFixtures.Error")]
		private readonly MenuProperty<AddRemoveFixtureError> addRemoveFixturesError = new MenuProperty<AddRemoveFixtureError>(AddRemoveFixtureError.None);

		/// <summary>
		/// The fixture selection editor.
		/// </summary>
		[MenuProperty("FixtureSelection")]
		private readonly MenuProperty<FixtureSelectionEditor> fixtureSelection = new MenuProperty<FixtureSelectionEditor>(null);

		/// <summary>
		/// True when the Key HandleSelectionController can add or remove fixtures form a key frame shape selection.
		/// </summary>
		private bool AddRemoveFixtures
		{
			get
			{
				return addRemoveFixtures.Value;
			}
			set
			{
				addRemoveFixtures.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of error causing the last failure for AddRemoveFixtures.
		/// </summary>
		public AddRemoveFixtureError AddRemoveFixturesError
		{
			get
			{
				return addRemoveFixturesError.Value;
			}
			set
			{
				addRemoveFixturesError.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the fixture selection.
		/// </summary>
		/// <value>
		/// The fixture selection.
		/// </value>
		public FixtureSelectionEditor FixtureSelection
		{
			get
			{
				return this.fixtureSelection.Value;
			}

			set
			{
				this.fixtureSelection.Value = value;
			}
		}

		/// <summary>
		/// Called when the [selection changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="FixtureSelectionChangedEventArgs"/> instance containing the event data.</param>
		private void OnSelectionChanged(object sender, FixtureSelectionChangedEventArgs e)
		{
			//check whether the shape can have the selected fixtures added
			if (this.AddRemoveFixtures && !updatingSelection)
			{
				try
				{
					// Only super shapes support adding and removing fixtures here. Other shapes
					// leave the selection change unhandled.
					var shapeInfo = this.EditShapeInfo.EffectEditorShapeInformation as SuperShapeInfo;
					if (shapeInfo == null)
					{
						return;
					}

					// Additions and removals in the same selection change are both handled,
					// additions first.
					if (e.FullSelectionAddedFixtures.Count > 0)
					{
						var fixturesToAdd = new List<int>(e.FullSelectionAddedFixtures.Select(item => item.Handle.FixtureId));
						if (fixturesToAdd.Count > 0)
						{
							// Additions are likewise only announced; listeners make the change to
							// the shape.
							Provider.FireEvent("Editor.KeyFrames.AddShapeFixtures", new ActionParameter("shapeId", shapeInfo.Id), new ActionParameter("fixtureIds", fixturesToAdd));
						}
					}

					if (e.FullSelectionRemovedFixtures.Count > 0)
					{
						// A removal that would leave the shape with no fixtures is refused. The
						// selection is rebuilt from the shape and the error property is set
						// instead.
						var shapeIsGoingToBeEmpty = IsShapeGoingToBeEmpty(e.FullSelectionRemovedFixtures.Count);

						if (shapeIsGoingToBeEmpty)
						{
							//restore the previous selection - as we cannot remove the last fixture
							this.SelectFixturesInEditKeyFrameShape();

							this.AddRemoveFixturesError = AddRemoveFixtureError.EmptyShape;
						}
						else
						{
							var fixturesToRemove = new List<int>(e.FullSelectionRemovedFixtures.Select(item => item.Handle.FixtureId));

							var allGroupFixtures = GetKeyFrameShapeGroupFixtureIds(shapeInfo);
							bool isConflictingDeselection = false;
							// The removal is flagged as a conflict when any removed fixture
							// belongs to the shape through a group rather than as an individual
							// fixture.
							if (allGroupFixtures.Any(fixture => fixturesToRemove.Contains(fixture)))
							{
								isConflictingDeselection = true;
							}

							// Removals are only announced through the event; this method does not
							// change the shape itself.
							Provider.FireEvent("Editor.KeyFrames.RemoveShapeFixtures", new ActionParameter("conflict", isConflictingDeselection), new ActionParameter("shapeId", shapeInfo.Id), new ActionParameter("fixtureIds", fixturesToRemove));
						}
					}
				}
				catch (FaultException<TitanShapeNotFoundException> ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Information);
					// When the shape no longer exists the selection is rebuilt from it, which
					// leaves it empty.
					this.SelectFixturesInEditKeyFrameShape();
				}
			}
		}

		/// <summary>
		/// Gets the fixtures from groups are linked to the shape
		/// Returns fixtures in the shape that is not group fixtures but individual fixtures 
		/// </summary>
		/// <param name="supershape">The super shape.</param>
		/// <returns></returns>
		private IEnumerable<int> GetKeyFrameShapeGroupFixtureIds(SuperShapeInfo supershape)
		{
			// A set is used so a fixture present in several key frame layers is counted once.
			var allFixtures = new HashSet<int>(supershape.Layers
							.Where(layerInfo => layerInfo is KeyFrameShapeInfo)
							.SelectMany(layerInfo => ((KeyFrameShapeInfo)layerInfo).FixtureIds).ToList());

			var nonGroupFixtures = new HashSet<int>(supershape.Layers
							.Where(layerInfo => layerInfo is KeyFrameShapeInfo)
							.SelectMany(layerInfo => ((KeyFrameShapeInfo)layerInfo).NonGroupFixtureIds).ToList());

			// Group fixtures are all fixtures minus those added individually. If a fixture is in
			// both sets, it is treated as individual.
			return allFixtures.Except(nonGroupFixtures);
		}

		#endregion _FixtureSelection_

		#region _UnfoldHandles_

		/// <summary>
		/// Unfolds the key frames item.
		/// </summary>
		/// <param name="keyFrameHandle">The keyframe handle.</param>
		/// <param name="groups">The selected groups as a csv string.</param>
		[MenuAction("UnfoldKeyFrames", "Unfold Keyframes")]
		public void UnfoldKeyFrames(KeyFrameShapeHandle keyFrameHandle, string groups)
		{
			// The first call creates the unfold item. Later calls only refresh it and ignore the
			// handle and groups passed in until ClearUnfold runs.
			if (this.unfoldItem == null)
			{
				//create a new unfold item
				this.unfoldItem = new KeyFrameShapeUnfoldItem(keyFrameHandle, this.Handles, this.Controller, ActionParameter.SplitStringList(groups, true));
			}
			else
			{
				//refresh the unfolded item
				this.Handles.RefreshUnfold(this.unfoldItem, this.Controller.Session.CreateScriptToken());
			}
		}

		/// <summary>
		/// Sets the keyframe unfold visible.
		/// </summary>
		/// <param name="visible">if set to <c>true</c> [visible].</param>
		[MenuAction("SetKeyframeUnfoldVisible", typeof(BooleanHandler))]
		public void SetKeyframeUnfoldVisible(bool visible)
		{
			// Visibility changes are ignored when nothing is unfolded.
			if (this.unfoldItem != null)
			{
				this.unfoldItem.Visible = visible;
			}
		}

		/// <summary>
		/// Clears the keyframe unfold.
		/// </summary>
		[MenuAction("ClearUnfold", typeof(VoidHandler))]
		public void ClearUnfold()
		{
			if (this.unfoldItem != null)
			{
				//dispose and set to null
				this.unfoldItem.Dispose();
				// Clearing the field lets the next UnfoldKeyFrames create a fresh item.
				this.unfoldItem = null;
			}
		}

		#endregion _UnfoldHandles_

	}
}
