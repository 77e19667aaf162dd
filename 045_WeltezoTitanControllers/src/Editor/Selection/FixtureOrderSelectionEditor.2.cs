using System;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers.Editor.Selection
{
    /// <summary>
    /// The fixture order selection editor used in the playback view fixture order mode.
    /// </summary>
    [MenuProvider("Editor.FixtureOrder")]
    public class FixtureOrderSelectionEditor : Controller, Handles.ISelectionFilter<FixtureHandle>
    {
        private FixtureSelectionController SelectionManager { get; set; }

        /// <summary>
        /// The delegate that handles handle selection events.
        /// </summary>
        /// <param name="selection">The recently-changed selection.</param>
        public delegate void FixtureHandleSelectionHandler(HandleSelection<FixtureHandle> selection);

        private SelectionEditorBase selection;

        /// <summary>
        /// Moves the SelectionChanged subscription from the old selection to the new one, so the
        /// editor never stays subscribed to a selection it has let go of.
        /// </summary>
        private SelectionEditorBase Selection
        {
            get { return selection; }
            set
            {
                if (selection != value)
                {
                    if (selection != null)
                    {
                        selection.SelectionChanged -= selection_SelectionChanged;
                    }

                    selection = value;

                    if (selection != null)
                    {
                        selection.SelectionChanged += selection_SelectionChanged;
                    }
                }
            }
        }

        private void selection_SelectionChanged(object sender, FixtureSelectionChangedEventArgs e)
        {
            foreach (var fixtureHandlePair in e.FullSelectionRemovedFixtures)
            {
                // Fixtures that leave the full selection lose their order marker, matching what
                // EndFixtureOrderSelection does for every handle.
                fixtureHandlePair.Handle.Info.FixtureOrderNumber = -2f;
            }
        }

        private TitanHandleSelection<FixtureHandle, int> FullSelection
        {
            get { return Selection != null ? Selection.FullSelection : null; }
        }

        private HandleController Handles { get; set; }

        [MenuProperty("AutoIncrementStep", false)]
        private readonly MenuProperty<bool> autoIncrementStep = new MenuProperty<bool>(false);

        [MenuProperty("EditingStepNumber", false)]
        private readonly MenuProperty<int> stepNumber = new MenuProperty<int>(1);

        /// <summary>
        /// Initializes the fixture order selection editor.
        /// </summary>
        /// <param name="selection">The fixture manager.</param>
        /// <param name="handles">The handle controller.</param>
        public FixtureOrderSelectionEditor(FixtureSelectionController selection, HandleController handles)
        {
            SelectionManager = selection;
            Handles = handles;
            RegisterInterfaces();
            // Reset leaves toggleRemovesFromStep false, so the editor starts in assign mode.
            Reset();
        }

        /// <summary>
        /// Begins editing the fixture order of the currently-entering selection.
        /// </summary>
        [MenuAction("BeginFixtureOrderSelection", "Edit Fixture Order", false)]
        public void BeginFixtureOrderSelection()
        {
            Selection = (SelectionManager.ContextSelection.Selection as SelectionEditorBase);

            if (FullSelection != null)
            {
                // Inserted at index 0 so this filter runs before any filter already in the list.
                FullSelection.Filters.Insert(0, this);
                // StartNew is turned off while editing and restored to true in
                // EndFixtureOrderSelection.
                FullSelection.StartNew = false;

                if (Handles != null)
                {
                    // Only handles in the full selection stay enabled while the order is edited.
                    Handles.SetEnabledHandles(FullSelection.Cast<Handle>());
                }

                FullSelection.RefreshSelected();
            }

            // Every editing session starts in assign mode.
            toggleRemovesFromStep = false;
        }

        /// <summary>
        /// Ends editing the fixture order of the currently-entering selection.
        /// </summary>
        [MenuAction("EndFixtureOrderSelection", "Edit Fixture Order", false)]
        public void EndFixtureOrderSelection()
        {
            if (FullSelection != null)
            {
                FullSelection.Filters.Remove(this);
                FullSelection.StartNew = true;

                foreach (var handle in FullSelection)
                {
                    // Clears the shown order number on every handle in the full selection; the
                    // OrderX values held by the selection are left as they are.
                    handle.Info.FixtureOrderNumber = -2f;
                }

                if (Handles != null)
                {
                    Handles.ClearEnabledHandles();
                }

                FullSelection.RefreshSelected();
            }

            // Detaches the SelectionChanged handler through the Selection setter.
            Selection = null;
        }

        private bool toggleRemovesFromStep;

        /// <summary>
        /// Sets the fixture order editing type (whether fixtures will be removed from a step or not).
        /// </summary>
        /// <param name="handles">The handles.</param>
        [MenuAction("SetAssignMode", typeof (HandleRangeHandler))]
        public void SetAssignMode(System.Collections.Generic.IEnumerable<Handles.Handle> handles)
        {
            if (handles != null)
            {
                var firstHandle = handles.FirstOrDefault() as FixtureHandle;

                if (firstHandle != null)
                {
                    var orderPair = FullSelection.GetHandleOrderPair(firstHandle);
                    // Decided from the first handle of a range only: if it already sits on the
                    // editing step, the whole gesture removes; otherwise it assigns. Rounding lets
                    // an OrderX of 2.4 count as step 3 (index 2).
                    toggleRemovesFromStep = (int)Math.Round(orderPair.OrderX) == (EditingStepNumber - 1);
                }
                else
                {
                    toggleRemovesFromStep = false;
                }
            }
            else
            {
                toggleRemovesFromStep = false;
            }
        }

        /// <summary>
        /// Forcefully sets the fixture order editing type to be "explicit assignment"; for use with Select None.
        /// </summary>
        [MenuAction("ForceAssignMode", typeof(VoidHandler))]
        public void ForceAssignMode()
        {
            // Needed because Select None gives no first handle to decide the mode from.
            toggleRemovesFromStep = false;
        }

        /// <summary>
        /// Gets or sets a value specifying whether or not to increment the step number after assigning a fixture order.
        /// </summary>
        public bool AutoIncrementStep
        {
            get { return autoIncrementStep.Value; }
            set { autoIncrementStep.Value = value; }
        }

        /// <summary>
        /// Gets or sets the current step number that should be edited.
        /// </summary>
        public int EditingStepNumber
        {
            get { return stepNumber.Value; }
            set { stepNumber.Value = value; }
        }

        [MenuPropertyChanged("EditingStepNumber", (string)null)]
        private void EditingStepNumber_ValueChanged(object sender, EventArgs args)
        {
            // Zero or a negative step is pulled back to 1. Assigning it raises this handler again,
            // which then passes the check.
            if (EditingStepNumber <= 0)
            {
                EditingStepNumber = 1;
            }

            if (FullSelection != null)
            {
                FullSelection.RefreshSelected();
            }
        }

        /// <summary>
        /// Determines whether or not the editing selection can be cleared.
        /// </summary>
        /// <returns>True if the selection can be cleared.</returns>
        public bool CanClear()
        {
            // The editing selection is never cleared while this filter is active.
            return false;
        }

        /// <summary>
        /// Determines whether or not a fixture handle can be toggled.
        /// </summary>
        /// <param name="item">The fixture handle.</param>
        /// <returns>True if the fixture handle can be toggled.</returns>
        public bool CanToggle(HandleOrderPair<FixtureHandle> item)
        {
            // Without a full selection, or while selection commands go to preview, the toggle goes
            // through as a normal selection change.
            if (FullSelection == null || FullSelection.SendSelectionCommandsToPreview)
            {
                return true;
            }

            // A toggle either clears the fixture from every step (-1) or assigns it to the editing
            // step; the step is stored zero-based, so step 1 becomes OrderX 0.
            item.OrderX = toggleRemovesFromStep ? -1 : EditingStepNumber - 1;
            FullSelection.RefreshSelected();
            
            if (AutoIncrementStep)
            {
                EditingStepNumber++;
            }

            // Returning false stops the selection from toggling the handle itself; the order value
            // written above is the only change, and the refresh recomputes which handles appear
            // selected.
            return false;
        }

        /// <summary>
        /// Determines whether or not a fixture handle can be added to the editing selection.
        /// </summary>
        /// <param name="item">The fixture handle.</param>
        /// <returns>True if the fixture handle can be added to the editing selection.</returns>
        public bool CanAdd(HandleOrderPair<FixtureHandle> item)
        {
            if (FullSelection == null)
            {
                return true;
            }

            // While commands go to preview, adds are refused and the order is left unchanged.
            if (FullSelection.SendSelectionCommandsToPreview)
            {
                return false;
            }

            item.OrderX = EditingStepNumber - 1;
            FullSelection.RefreshSelected();

            if (AutoIncrementStep)
            {
                EditingStepNumber++;
            }

            return false;
        }

        /// <summary>
        /// Determines whether or not a fixture handle can be removed from the editing selection.
        /// </summary>
        /// <param name="item">The fixture handle.</param>
        /// <returns>True if the fixture handle can be removed from the editing selection.</returns>
        public bool CanRemove(HandleOrderPair<FixtureHandle> item)
        {
            if (FullSelection == null)
            {
                return true;
            }

            if (FullSelection.SendSelectionCommandsToPreview)
            {
                return false;
            }

            // Removal clears the fixture from every step. AutoIncrementStep still advances the
            // step afterwards.
            item.OrderX = -1f;
            FullSelection.RefreshSelected();

            if (AutoIncrementStep)
            {
                EditingStepNumber++;
            }

            return false;
        }

        /// <summary>
        /// Determines whether or not a fixture handle can be randomized in the editing selection.
        /// </summary>
        /// <param name="item">The fixture handle.</param>
        /// <param name="itemLocation">The location of the fixture.</param>
        /// <returns>True if the fixture handle can be randomized in the editing selection.</returns>
        public bool CanRandomize(HandleOrderPair<FixtureHandle> item, FixtureLocation itemLocation)
        {
            if (FullSelection == null)
            {
                return true;
            }

            if (FullSelection.SendSelectionCommandsToPreview)
            {
                return false;
            }

            // Randomize places the fixture by its location on both axes instead of by step number.
            // It does not refresh or advance the step.
            item.OrderX = itemLocation.XPosition;
            item.OrderY = itemLocation.YPosition;
            return false;
        }

        /// <summary>
        /// Filters the fixtures in the editing selection.
        /// </summary>
        /// <param name="item">The fixture.</param>
        /// <param name="selected">The selection state of the fixture.</param>
        /// <param name="skip">If this is set to true the handle will be skipped and left as is.</param>
        public void Filter(HandleOrderPair<FixtureHandle> item, ref bool selected, out bool skip)
        {
            skip = false;
            
            // Leaving selected as passed in keeps the current selection when no editing session is
            // active.
            if (FullSelection == null)
            {
                // Skip here, so that the selection is not reset when the handle controller refreshes.
                return;
            }

            // A handle shows as selected only when its order rounds to the editing step's
            // zero-based index, so changing EditingStepNumber changes which fixtures look selected
            // without touching their orders.
            selected = ((int?)Math.Round(item.OrderX) == EditingStepNumber - 1);
            // Mirrors the order into the handle info so it can be displayed; an OrderX of -1 marks
            // a fixture taken out of every step.
            item.Handle.Info.FixtureOrderNumber = item.OrderX;
        }

        /// <summary>
        /// Filters the fixtures in the editing selection.
        /// </summary>
        /// <param name="item">The fixture.</param>
        /// <param name="index">The index of the fixture in the selection.</param>
        /// <param name="selected">The selection state of the fixture.</param>
        /// <param name="skip">If this is set to true the handle will be skipped and left as is.</param>
        public void Filter(HandleOrderPair<FixtureHandle> item, int index, ref bool selected, out bool skip)
        {
            Filter(item, ref selected, out skip);
        }

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(
                this);
        }

        protected override void RefreshProperties()
        {
        }

        public override void Reset()
        {
            base.Reset();

            toggleRemovesFromStep = false;
        }


        public override string XmlNodeName
        {
            get { return "fixtureOrderEditor"; }
        }
    }
}
