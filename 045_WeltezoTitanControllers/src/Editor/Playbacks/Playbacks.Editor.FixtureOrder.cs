/*
 * Edits the fixture order of a playback cue one step at a time. Fixtures whose rounded X position
 * in the cue equals the current step number are shown as a selection, and picking or unpicking
 * fixtures there writes the step back to the cue library. While the editor is active it follows
 * the cue selection's context handle. Switching cues clears the old cue's order display and
 * refills the selection for the new one. Step number changes and the cue info's Updated events
 * also refill the selection, and the FillingSelection flag keeps those refills from being written
 * back as user edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers.Editor.Playbacks
{
    [MenuProvider("Playbacks.Editor.FixtureOrder")]
    public class PlaybackFixtureOrderEditor : CueEditorItem
    {
        #region Constructor

        /// <summary>
        /// Builds its own step selection named PlaybackFixtureOrderStep and attaches the change
        /// handler before registering it with the selection controller under that same name.
        /// </summary>
        public PlaybackFixtureOrderEditor(HandleController handles, FixtureController fixtures, PlaybackController playbacks,
            CueFixtureSelectionEditor selection, PlaybackCueSelectionEditor cueSelection, FixtureSelectionController selectionController)
            : base(fixtures, playbacks, selection)
        {
            SelectionController = selectionController;
            CueSelection = cueSelection;
            StepFixtureSelection = new FixtureSelectionEditor("PlaybackFixtureOrderStep", handles, fixtures, null);
            StepFixtureSelection.SelectionChanged += StepFixtureSelection_SelectionChanged;
            SelectionController.RegisterSelection("PlaybackFixtureOrderStep", StepFixtureSelection);

            RegisterInterfaces();
        }

        #endregion Constructor

        #region Properties

        protected FixtureSelectionController SelectionController { get; set; }

        protected PlaybackCueSelectionEditor CueSelection { get; set; }

        protected FixtureSelectionEditor StepFixtureSelection { get; set; }

        private PlaybackCueHandle editingCueHandle;

        protected PlaybackCueHandle EditingCueHandle
        {
            get { return editingCueHandle; }
            set
            {
                // The Object casts make this a reference comparison, so assigning the same handle
                // again does nothing. The old cue's display is cleared before the field changes
                // because ClearFixtureOrderDisplay reads EditingCueHandle.
                if ((Object)editingCueHandle != (Object)value)
                {
                    ClearFixtureOrderDisplay();
                    editingCueHandle = value;
					SetStepFixtureSelection();
                    
                }
            }
        }
        #endregion Properties

        #region CueSelectionHandling

        /// <summary>
        /// Moves editing to the newly focused cue, then narrows the pickable fixtures to that cue.
        /// </summary>
        private void CueSelection_ContextHandleChanged(object sender, EventArgs e)
        {
            if (Active)
            {
                EditingCueHandle = CueSelection.CueSelection.ContextHandle;
                SetStepRestriction();
            }
        }

        /// <summary>
        /// Limits what can be picked to fixtures already in the editing cue, by id, once its info
        /// is loaded.
        /// </summary>
        private void SetStepRestriction()
        {
            // With no handle or no loaded info, the previous restriction stays as it was.
            if (EditingCueHandle?.Info != null)
            {
                StepFixtureSelection.SetRestrictedSelection(EditingCueHandle.Info.Cue.FixturesInThisCue.Select(loc => loc.Id));
            }
        }

        #endregion CueSelectionHandling

        #region EventHandling

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
        }

        /// <summary>
        /// Left empty, since this editor's state is pushed by its change handlers.
        /// </summary>
        protected override void RefreshProperties()
        {
        }

        #region Active

        [MenuProperty("EditorActive", false)]
        readonly MenuProperty<bool> active = new MenuProperty<bool>(false);

        public bool Active { get { return active.Value; } set { active.Value = value; } }

        /// <summary>
        /// Subscribes to context changes only while active. On deactivation it unsubscribes first,
        /// then sets the handle to null, which clears the old cue's display through the setter.
        /// </summary>
        [MenuPropertyChanged("EditorActive")]
        private void EditorActive_ValueChanged(object sender, EventArgs args)
        {
            if (Active)
            {
                EditingCueHandle = CueSelection.CueSelection.ContextHandle;
                CueSelection.CueSelection.ContextHandleChanged += CueSelection_ContextHandleChanged;
                SetStepRestriction();
            }
            else
            {
                CueSelection.CueSelection.ContextHandleChanged -= CueSelection_ContextHandleChanged;
                EditingCueHandle = null;
            }
        }

        #endregion Active

        #region AutoIncrement

        /// <summary>
        /// Read once per added fixture in the selection handler to advance the step.
        /// </summary>
        [MenuProperty("AutoIncrementStep", false)]
        private readonly MenuProperty<bool> autoIncrementStep = new MenuProperty<bool>(false);

        public bool AutoIncrementStep { get { return autoIncrementStep.Value; } set { autoIncrementStep.Value = value; } }

        #endregion AutoIncrement

        #region EditingStepNumber

        [MenuProperty("EditingStepNumber", false)]
        private readonly MenuProperty<int> stepNumber = new MenuProperty<int>(0);

        [MenuPropertyConverter("EditingStepConverter")]
        private readonly IntConverter editingStepConverter = new IntConverter();

        public int EditingStepNumber
        {
            get { return stepNumber.Value; }
            set { stepNumber.Value = value; }
        }

        [MenuPropertyChanged("EditingStepNumber")]
        private void EditingStepNumber_ValueChanged(object sender, EventArgs args)
        {
            // Negative steps are clamped to 0, so setting -3 ends with the fixtures at position 0
            // selected.
            if (EditingStepNumber < 0)
            {
            	EditingStepNumber = 0;
            }
			
			SetStepFixtureSelection();
        }

        /// <summary>
        /// True while SetStepFixtureSelection pushes a selection, so
        /// StepFixtureSelection_SelectionChanged ignores that event instead of writing it to the
        /// library.
        /// </summary>
        protected bool FillingSelection{ get; set; }

        #endregion EditingStepNumber

		#region CueInfo
		
		private PlaybackCueStateInfo cueInfo;
		public PlaybackCueStateInfo CueInfo
		{
			get{return cueInfo;}
			set
			{
				// Moves the Updated subscription from the old info to the new one, so the previous
				// cue's updates stop triggering refills.
				if((Object)cueInfo != (Object)value)
				{
					if(cueInfo != null)
					{
						cueInfo.Updated -= cueInfo_Updated;
					}
					
					cueInfo = value;

					if(cueInfo != null)
					{
						cueInfo.Updated += cueInfo_Updated;
					}
				}
			}
		}

		private void cueInfo_Updated (object sender, EventArgs e)
		{
			SetStepFixtureSelection();
		}
		
		#endregion CueInfo

        #endregion EventHandling

		/// <summary>
		/// Rebuilds the step selection from the editing cue's info. Every listed fixture with a
		/// handle gets its X position copied into FixtureOrderNumber, and those whose X rounds to
		/// EditingStepNumber are selected. Nothing happens without a handle or loaded info.
		/// </summary>
		private void SetStepFixtureSelection()
        {
			if(EditingCueHandle != null)
			{
				// Assigning CueInfo also moves the Updated subscription to this cue's info.
				CueInfo = EditingCueHandle.Info;
				
				if(CueInfo != null)
				{
					List<FixtureHandle> handles = new List<FixtureHandle>();
				
		            foreach (AcwFixtureLocation loc in this.cueInfo.Cue.FixturesInThisCue)
		            {
		                FixtureHandle handle = this.Fixtures.GetFixtureHandle(loc.Id);
		                if (handle != null)
		                {
		                	float xp = loc.XPosition;
		                	
		                	// Math.Round rounds halves to even by default, so with step 2 the
		                	// positions 1.5, 2.0 and 2.5 all match while 2.6 does not.
		                	if((int)Math.Round(xp) == EditingStepNumber)
		                	{
		                    	handles.Add(handle);
		                	}
		                    
		                    FixtureStateInfo info = handle.Info;
		                    if (info != null)
		                    {
		                        // Written for every fixture in the cue, not just the selected
		                        // ones, so the display shows the whole order.
		                        info.FixtureOrderNumber = xp;
		                    }
		                }
		            }
		            
		            FillingSelection = true;
		            // The flag is reset in finally so an exception in SetNewSelection cannot leave
		            // user edits ignored. The restriction follows the cue first, so a previous cue's
		            // fixtures do not filter the fill, and what it drops is not written back.
		            try
		            {
		                SetStepRestriction();
		                StepFixtureSelection.SetNewSelection(handles);
		            }
		            finally 
		            {
		                FillingSelection = false;
		            }
				}
			}
        }

        /// <summary>
        /// Sets FixtureOrderNumber to -2 for each fixture of the editing cue that has a handle and
        /// info. The EditingCueHandle setter calls it before the handle changes, so it acts on the
        /// cue being left.
        /// </summary>
        [MenuAction("ClearFixtureOrderDisplay", typeof(VoidHandler), null, false)]
        public void ClearFixtureOrderDisplay()
        {
			if(EditingCueHandle != null)
			{
				PlaybackCueStateInfo info = EditingCueHandle.Info;
				
				if(info != null)
				{
		            foreach (var fixtureId in info.Cue.FixturesInThisCue.Select(loc => loc.Id))
		            {
		                FixtureHandle handle = Fixtures.GetFixtureHandle(fixtureId);
		                if (handle != null)
		                {
		                    FixtureStateInfo fixtureInfo = handle.Info;
		                    if (fixtureInfo != null)
		                    {
		                        fixtureInfo.FixtureOrderNumber = -2;
		                    }
		                }
		            }
				}
			}
        }

        /// <summary>
        /// Turns user changes to the step selection into library writes. Removed fixtures are
        /// written with only their id and marked -1, and added fixtures are written at the current
        /// step.
        /// </summary>
        private void StepFixtureSelection_SelectionChanged(object sender, EventArgs e)
        {
            if (!FillingSelection)
            {
                FixtureSelectionChangedEventArgs args = e as FixtureSelectionChangedEventArgs;

                // Every write made in this event shares this one token.
                AcwTransactionToken token = Session.CreateScriptToken(null);

                foreach (var handle in args.FullSelectionRemovedFixtures.Select(item => item.Handle))
                {
                    // Only Id is set on this location, so no step is passed for a removed fixture.
                    TitanCueLibrary.SetPlaybackCueFixtureOrder(token, EditingCueHandle.PlaybackId, CueSelection.CueSelection.ContextHandle.CueId, new AcwFixtureLocation { Id = handle.FixtureId });
                    handle.Info.FixtureOrderNumber = -1;
                }

                foreach (var fixture in args.FullSelectionAddedFixtures.Select(item => item.Handle))
                {
                    TitanCueLibrary.SetPlaybackCueFixtureOrder(token, EditingCueHandle.PlaybackId, CueSelection.CueSelection.ContextHandle.CueId, new AcwFixtureLocation { Id = fixture.FixtureId, XPosition = EditingStepNumber });
                    fixture.Info.FixtureOrderNumber = EditingStepNumber;
                    
                    // Update our viewable info:
                    var cueInfo = Playbacks.CueController.GetCueInfo(CueSelection.CueSelection.ContextHandle.CueId);
                    // Updates the last matching location in the cached cue info so the display
                    // agrees without a reload; a fixture the cached cue does not hold has none.
                    var location = cueInfo.Cue.FixturesInThisCue.FindLast(loc => loc.Id == fixture.FixtureId);
                    if (location != null)
                    {
                        location.XPosition = EditingStepNumber;
                    }

                    // Each added fixture takes the next step, so adding three fixtures at step 4
                    // places them at 4, 5 and 6.
                    if (AutoIncrementStep)
                    {
                        EditingStepNumber++;
                    }
                }
            }
        }

        /// <summary>
        /// Virtual so a subclass can supply another ICueLibrary; by default the playback
        /// controller's is used.
        /// </summary>
        protected virtual ICueLibrary TitanCueLibrary
        {
            get { return Playbacks.TitanCueLibrary; }
        }
    }
}
