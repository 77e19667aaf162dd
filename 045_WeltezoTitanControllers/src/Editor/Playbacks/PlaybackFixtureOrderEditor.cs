using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Editor.Playbacks
{
	/// <summary>
	/// Interface for  an editor for cue order for fixtures within that cue
	/// </summary>
	[MenuProvider("Playbacks.Editor.FixtureOrder")]
	public class PlaybackFixtureOrderEditor : CueEditorItem
	{
		private PlaybackCueHandle editingCueHandle;
		private PlaybackCueStateInfo cueInfo;

		[MenuProperty("EditorActive", false)] private readonly MenuProperty<bool> active = new MenuProperty<bool>(false);
		[MenuProperty("AutoIncrementStep", false)] private readonly MenuProperty<bool> autoIncrementStep = new MenuProperty<bool>(false);
		[MenuPropertyConverter("EditingStepConverter")] private readonly IntConverter editingStepConverter = new IntConverter();
		[MenuProperty("EditingStepNumber", false)] private readonly MenuProperty<int> stepNumber = new MenuProperty<int>(0);


		public PlaybackFixtureOrderEditor(HandleController handles, FixtureController fixtures, PlaybackController playbacks, CueFixtureSelectionEditor selection, PlaybackCueSelectionEditor cueSelection, FixtureSelectionController selectionController)
			: base(fixtures, playbacks, selection)
		{
			SelectionController = selectionController;

			CueSelection = cueSelection;
			
			//Create the step selection editor
			StepFixtureSelection = new FixtureSelectionEditor("PlaybackFixtureOrderStep", handles, fixtures);
			// The selection name here must match the one registered with the selection controller
			// below.
			StepFixtureSelection.SelectionChanged += StepFixtureSelection_SelectionChanged;

			// Register the selection with the selection controller
			SelectionController.RegisterSelection("PlaybackFixtureOrderStep", StepFixtureSelection);

			RegisterInterfaces();
		}

		/// <summary>
		/// Selection controller
		/// </summary>
		protected FixtureSelectionController SelectionController
		{
			get; set;
		}

		/// <summary>
		/// Property for the playback cue selection
		/// </summary>
		protected PlaybackCueSelectionEditor CueSelection
		{
			get; set;
		}


		/// <summary>
		/// Property for the step selection editor
		/// </summary>
		protected FixtureSelectionEditor StepFixtureSelection
		{
			get;
			set;
		}

		/// <summary>
		/// The cue handle being editied
		/// </summary>
		protected PlaybackCueHandle EditingCueHandle
		{
			get
			{
				return editingCueHandle;
			}
			set
			{
				// Clearing must run before the field changes, because ClearFixtureOrderDisplay
				// reads the old cue from EditingCueHandle.
				if (editingCueHandle != value)
				{
					ClearFixtureOrderDisplay();

					editingCueHandle = value;

					SetStepFixtureSelection();
				}
			}
		}

		private void CueSelection_ContextHandleChanged(object sender, EventArgs e)
		{
			if (Active)
			{
				EditingCueHandle = CueSelection.CueSelection.ContextHandle;

				SetStepRestriction();
			}
		}

		/// <summary>
		/// Restricts the step selection to the fixtures in the editing cue, when its info is loaded
		/// </summary>
		private void SetStepRestriction()
		{
			var info = EditingCueHandle != null ? EditingCueHandle.Info : null;

			if (info != null)
			{
				StepFixtureSelection.SetRestrictedSelection(info.Cue.FixturesInThisCue.Select(loc => loc.Id));
			}
		}

		#region ICueEditor Implementation

		/// <summary>
		/// Registers with the menu system
		/// </summary>
		public override void RegisterInterfaces()
		{
			Provider.RegisterProvider(this);
		}
		#endregion

		/// <summary>
		/// Refreshes the properties when required
		/// </summary>
		protected override void RefreshProperties()
		{
		}

		/// <summary>
		/// Indicates whether we're actively editing
		/// </summary>
		public bool Active
		{
			get { return active.Value; }
			set { active.Value = value; }
		}

		/// <summary>
		/// Sets the state of the active property
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		[MenuPropertyChanged("EditorActive")]
		private void EditorActive_ValueChanged(object sender, EventArgs args)
		{
			if (Active)
			{
				// The selection is restricted to the context cue's fixtures when its info is loaded.
				EditingCueHandle = CueSelection.CueSelection.ContextHandle;

				CueSelection.CueSelection.ContextHandleChanged += CueSelection_ContextHandleChanged;

				//Set the fixture selection restrictions
				SetStepRestriction();
			}
			else
			{
				// Unsubscribe before clearing the handle, so a context change cannot reassign a
				// cue after deactivation.
				CueSelection.CueSelection.ContextHandleChanged -= CueSelection_ContextHandleChanged;

				EditingCueHandle = null;
			}
		}

		/// <summary>
		/// Indicates if the step number should be auto incremented after each fixture is issued a step number
		/// </summary>
		public bool AutoIncrementStep
		{
			get { return autoIncrementStep.Value; }
			set { autoIncrementStep.Value = value; }
		}

		/// <summary>
		/// The editing step number (zero based)
		/// </summary>
		public int EditingStepNumber
		{
			get { return stepNumber.Value; }
			set { stepNumber.Value = value; }
		}

		/// <summary>
		/// Sets the state of the StepNumber
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		[MenuPropertyChanged("EditingStepNumber")]
		private void EditingStepNumber_ValueChanged(object sender, EventArgs args)
		{
			// Negative steps clamp to 0. Decrementing from step 0 lands back on 0.
			if (EditingStepNumber < 0)
			{
				EditingStepNumber = 0;
			}

			SetStepFixtureSelection();
		}

		/// <summary>
		/// Indicates that the selection is filling the selection
		/// </summary>
		protected bool FillingSelection
		{
			get;
			set;
		}

		/// <summary>
		/// Gets/ sets the cue info being used
		/// </summary>
		public PlaybackCueStateInfo CueInfo
		{
			get
			{
				return cueInfo;
			}
			set
			{
				// Moves the Updated subscription to the new info, so only the current cue's
				// updates refresh the selection.
				if (cueInfo != value)
				{
					if (cueInfo != null)
					{
						cueInfo.Updated -= cueInfo_Updated;
					}

					cueInfo = value;

					if (cueInfo != null)
					{
						cueInfo.Updated += cueInfo_Updated;
					}
				}
			}
		}

		/// <summary>
		/// Subscribes to the cue info update as a time saving measure because the cueinfo may not be updated at the same time as the cuehandle
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cueInfo_Updated(object sender, EventArgs e)
		{
			SetStepFixtureSelection();
		}

		/// <summary>
		/// Sets the current step fixture selection
		/// </summary>
		private void SetStepFixtureSelection()
		{
			if (EditingCueHandle != null)
			{
				// Reassigned on every refresh, so the subscription follows whatever info the
				// handle currently holds.
				CueInfo = EditingCueHandle.Info;

				if (CueInfo != null)
				{
					var fixturesToSelect = new List<FixtureHandle>();

					foreach (AcwFixtureLocation fixLoc in cueInfo.Cue.FixturesInThisCue)
					{
						var handle = Fixtures.GetFixtureHandle(fixLoc.Id);

						if (handle != null)
						{
							// The step is the location's XPosition truncated toward zero, so 2.7
							// gives step 2.
							var stepNumber = (int)fixLoc.XPosition;
							if (stepNumber == EditingStepNumber)
							{
								fixturesToSelect.Add(handle);
							}

							var info = handle.Info;

							if (info != null)
							{
								// Order numbers are written for every resolved fixture in the cue,
								// not only those in the current step.
								info.FixtureOrderNumber = stepNumber;
							}
						}
					}

					// Stops the SelectionChanged handler from writing this programmatic selection
					// back as step assignments. The finally block resets it on failure. The
					// restriction follows the cue first, so a previous cue's fixtures do not
					// filter the fill, and what it drops is not written back.
					FillingSelection = true;

					try
					{
						SetStepRestriction();
						StepFixtureSelection.SetNewSelection(fixturesToSelect);
					}
					finally
					{
						FillingSelection = false;
					}
				}
			}
		}

		/// <summary>
		/// Clears the step numbers from the displayed fixtures (to stop stale information but still smooth out an update operation)
		/// </summary>
		[MenuAction("ClearFixtureOrderDisplay", typeof(VoidHandler))]
		public void ClearFixtureOrderDisplay()
		{
			if (EditingCueHandle != null)
			{
				var info = EditingCueHandle.Info;

				if (info != null)
				{
					foreach (var fixtureId in info.Cue.FixturesInThisCue.Select(loc => loc.Id))
					{
						var handle = Fixtures.GetFixtureHandle(fixtureId);

						if (handle != null)
						{
							var fixInfo = handle.Info;

							if (fixInfo != null)
							{
								// Uses -2 here, a different value from the -1 written when a
								// fixture is removed from a step.
								fixInfo.FixtureOrderNumber = -2;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Updates the cue fixture order
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void StepFixtureSelection_SelectionChanged(object sender, EventArgs e)
		{
			// Make sure we're not selecting the fixture because someone else is setting selection
			if (!FillingSelection)
			{
				// Expects FixtureSelectionChangedEventArgs. Only full-selection additions and
				// removals are written to the cue.
				var args = e as FixtureSelectionChangedEventArgs;

				var token = Session.CreateScriptToken();

				// Removed fixtures are written with a location carrying only the fixture id, with
				// no XPosition set.
				foreach (FixtureHandle fixture in args.FullSelectionRemovedFixtures.Select(item => item.Handle))
				{
					TitanCueLibrary.SetPlaybackCueFixtureOrder(token, EditingCueHandle.PlaybackId, CueSelection.CueSelection.ContextHandle.CueId, new AcwFixtureLocation { Id = fixture.FixtureId });

					// Update the display quickly - not 100% accurate (might be another cue) but quick for UI responsiveness
					fixture.Info.FixtureOrderNumber = -1;
				}

				foreach (FixtureHandle fixture in args.FullSelectionAddedFixtures.Select(item => item.Handle))
				{
					TitanCueLibrary.SetPlaybackCueFixtureOrder(token, EditingCueHandle.PlaybackId, CueSelection.CueSelection.ContextHandle.CueId, new AcwFixtureLocation { Id = fixture.FixtureId, XPosition = EditingStepNumber });

					// Update the display quickly - not 100% accurate (might be another cue) but quick for UI responsiveness
					fixture.Info.FixtureOrderNumber = EditingStepNumber;

					// Update the Fixture/ Cue list too, where the cached cue holds the fixture
					var location = Playbacks.CueController.GetCueInfo(CueSelection.CueSelection.ContextHandle.CueId).Cue.FixturesInThisCue.FindLast(loc => loc.Id == fixture.FixtureId);
					if (location != null)
					{
						location.XPosition = EditingStepNumber;
					}

					if (AutoIncrementStep)
					{
						// Steps once per added fixture. Adding three fixtures at step 0 assigns 0,
						// 1 and 2 and leaves the editor on step 3.
						EditingStepNumber++;
					}
				}
			}
		}

		/// <summary>
		/// Virtual so a derived class can supply another cue library for the fixture order writes.
		/// </summary>
		protected virtual ICueLibrary TitanCueLibrary
		{
			get { return Playbacks.TitanCueLibrary; }
		}
	}
}
