/*
 * Turns an existing fixture selection into a step editor for fixture order. While active it sits
 * at the front of the selection's filter list and rewrites add, remove, toggle and randomize
 * requests into writes of each fixture's OrderX, returning false so the selection's own handling
 * is skipped. BeginFixtureOrderSelection attaches it to the selection held by the global context
 * selection, and EndFixtureOrderSelection detaches it and resets the fixtures' order numbers.
 * Steps are one-based in EditingStepNumber and zero-based in OrderX, so step 3 is stored as 2. On
 * each refresh, Filter selects only the fixtures on the current step and copies OrderX into each
 * fixture's FixtureOrderNumber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.General.IconLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers.Editor.Selection
{
    [MenuProvider("Editor.FixtureOrder")]
    public class FixtureOrderSelectionEditor : Controller,
                                               ISelectionFilter<FixtureHandle>
    {
        /// <summary>
        /// Backing field for Selection; it is only assigned through the property, so the
        /// SelectionChanged subscription always follows it.
        /// </summary>
        private SelectionEditorBase selection = null;
        /// <summary>
        /// When true, the next handled toggle clears a fixture from the current step instead of
        /// assigning it. SetAssignMode sets it; ForceAssignMode, BeginFixtureOrderSelection and
        /// Reset clear it.
        /// </summary>
        private bool toggleRemovesFromStep = false;

        private FixtureSelectionController SelectionManager { get; set; }

        /// <summary>
        /// Swapping the selection moves the SelectionChanged handler from the old selection to the
        /// new one. When EndFixtureOrderSelection sets null, no handler stays attached.
        /// </summary>
        private SelectionEditorBase Selection
        {
            get => this.selection;
            set
            {
                if (this.selection != value)
                {
                    if (this.selection != null)
                    {
                        this.selection.SelectionChanged -= this.selection_SelectionChanged;
                    }

                    this.selection = value;

                    if (this.selection != null)
                    {
                        this.selection.SelectionChanged += this.selection_SelectionChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Fixtures that drop out of the full selection get FixtureOrderNumber reset to -2, the
        /// same value EndFixtureOrderSelection writes. They therefore stop carrying a step number
        /// once they leave.
        /// </summary>
        private void selection_SelectionChanged(object sender, FixtureSelectionChangedEventArgs e)
        {
            foreach (HandleOrderPair<FixtureHandle> removed in e.FullSelectionRemovedFixtures)
            {
                removed.Handle.Info.FixtureOrderNumber = -2f;
            }
        }

        /// <summary>
        /// Null whenever no editing session is attached. In that case the Can methods return true,
        /// letting the selection act normally, and Filter leaves selected as passed in.
        /// </summary>
        private TitanHandleSelection<FixtureHandle, int> FullSelection => this.Selection == null ? null : this.Selection.FullSelection;

        private HandleController Handles { get; set; }

        public FixtureOrderSelectionEditor(FixtureSelectionController selection, HandleController handles)
        {
            this.SelectionManager = selection;
            Handles = handles;

            RegisterInterfaces();
            Reset();
        }

        [MenuAction("BeginFixtureOrderSelection", "Edit Fixture Order")]
        public void BeginFixtureOrderSelection()
        {
            // The cast yields null when the context selection is not a SelectionEditorBase. In
            // that case nothing below runs except resetting the toggle flag.
            Selection = SelectionManager.ContextSelection.Selection as SelectionEditorBase;

            if (FullSelection != null)
            {
                // Placed at the front of the filter list. EndFixtureOrderSelection removes it
                // again.
                FullSelection.Filters.Insert(0, this);
                FullSelection.StartNew = false;

                if (Handles != null)
                {
                    // Restricts the enabled handles to the fixtures already in the full selection.
                    Handles.SetEnabledHandles(FullSelection.Cast<Handle>());
                }

                // Re-runs the filters so Filter immediately marks the fixtures on the current
                // step.
                FullSelection.RefreshSelected();
            }

            this.toggleRemovesFromStep = false;
        }

        [MenuAction("EndFixtureOrderSelection", "Edit Fixture Order")]
        public void EndFixtureOrderSelection()
        {
            if (FullSelection != null)
            {
                // The filter is removed and StartNew restored before the refresh, so the refresh
                // runs without the step filter.
                FullSelection.Filters.Remove(this);
                FullSelection.StartNew = true;

                foreach (FixtureHandle fixture in FullSelection)
                {
                    fixture.Info.FixtureOrderNumber = -2f;
                }

                if (Handles != null)
                {
                    Handles.ClearEnabledHandles();
                }

                FullSelection.RefreshSelected();
            }

            // Unsubscribes from SelectionChanged through the property setter.
            this.Selection = null;
        }

        [MenuAction("SetAssignMode", typeof(HandleRangeHandler))]
        public void SetAssignMode(IEnumerable<Handle> handles)
        {
            // Only the first handle decides the mode. Example: with EditingStepNumber 3, a fixture
            // whose OrderX is 2 gives (int)2 == 2, so the next toggle removes it from step 3. Any
            // other OrderX, or no usable handle, selects assign mode.
            if (handles != null) 
            {
                FixtureHandle handle = handles.FirstOrDefault() as FixtureHandle;
                if (handle != null)
                {
                    HandleOrderPair<FixtureHandle> fixtureOrder = this.FullSelection.GetHandleOrderPair(handle);
                    this.toggleRemovesFromStep = (int)fixtureOrder.OrderX == this.EditingStepNumber - 1;
                    return;
                }
            }
            this.toggleRemovesFromStep = false;
        }

        [MenuAction("ForceAssignMode", typeof(VoidHandler))]
        public void ForceAssignMode()
        {
            this.toggleRemovesFromStep = false;
        }

        [MenuProperty("AutoIncrementStep", false, MenuAPIVisibility.PrivateAPI)]
        private readonly MenuProperty<bool> autoIncrementStep = new MenuProperty<bool>(false);
        public bool AutoIncrementStep
        {
            get => this.autoIncrementStep.Value;
            set => this.autoIncrementStep.Value = value;
        }

        [MenuProperty("EditingStepNumber", false, MenuAPIVisibility.PrivateAPI)]
        private readonly MenuProperty<int> stepNumber = new MenuProperty<int>(1);
        public int EditingStepNumber
        {
            get => this.stepNumber.Value;
            set => this.stepNumber.Value = value;
        }

        [MenuPropertyChanged("EditingStepNumber")]
        void EditingStepNumber_ValueChanged(object sender, EventArgs args)
        {
            // Values of 0 or below are pushed back to 1. This keeps EditingStepNumber - 1 at 0 or
            // more, so it can never match the -1 written for removed fixtures.
            if (EditingStepNumber <= 0)
            {
                EditingStepNumber = 1;
            }

            if (FullSelection != null)
            {
                // A step change re-runs Filter so the selection shows the fixtures of the new
                // step.
                FullSelection.RefreshSelected();
            }
        }

        /// <summary>
        /// Clearing is refused whenever this filter is consulted.
        /// </summary>
        public bool CanClear() { return false; }

        /// <summary>
        /// When selection commands go to the preview, this returns true and the normal toggle runs.
        /// Otherwise the item is written to the current step, or to -1 when toggleRemovesFromStep
        /// is set, and returning false suppresses the normal toggle. With AutoIncrementStep on,
        /// each handled toggle advances the step, so picking fixtures one by one numbers them 1, 2,
        /// 3.
        /// </summary>
        public bool CanToggle(HandleOrderPair<FixtureHandle> item)
        {
            if (FullSelection != null)
            {
                if (FullSelection.SendSelectionCommandsToPreview == false)
                {
                    item.OrderX = this.toggleRemovesFromStep ? -1 : this.EditingStepNumber - 1;

                    FullSelection.RefreshSelected();

                    if (this.AutoIncrementStep)
                    {
                        this.EditingStepNumber++;
                    }

                    // Disable base operation
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike CanToggle, this suppresses the normal add even when commands go to the preview;
        /// only the OrderX write depends on that flag.
        /// </summary>
        public bool CanAdd(HandleOrderPair<FixtureHandle> item)
        {
            if (FullSelection != null)
            {
                if (FullSelection.SendSelectionCommandsToPreview == false)
                {
                    item.OrderX = this.EditingStepNumber - 1;

                    FullSelection.RefreshSelected();

                    if (AutoIncrementStep)
                    {
                        this.EditingStepNumber++;
                    }
                }

                // Always disable base operation
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes -1, which Filter never selects because it compares against a step index of 0 or
        /// more. The step counter still advances when AutoIncrementStep is on.
        /// </summary>
        public bool CanRemove(HandleOrderPair<FixtureHandle> item)
        {
            if (FullSelection != null)
            {
                if (FullSelection.SendSelectionCommandsToPreview == false)
                {
                    item.OrderX = -1f;

                    FullSelection.RefreshSelected();

                    if (AutoIncrementStep)
                    {
                        this.EditingStepNumber++;
                    }
                }

                // Always disable base operation
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the fixture's location into both order coordinates without refreshing or
        /// advancing the step. Because Filter truncates OrderX, an XPosition of 2.7 lands on step
        /// index 2, which is EditingStepNumber 3.
        /// </summary>
        public bool CanRandomize(HandleOrderPair<FixtureHandle> item, AcwFixtureLocation itemLocation)
        {
            if (FullSelection != null)
            {
                if (FullSelection.SendSelectionCommandsToPreview == false)
                {
                    item.OrderX = itemLocation.XPosition;
                    item.OrderY = itemLocation.YPosition;
                }

                // Always disable base operation
                return false;
            }
            return true;
        }

        /// <summary>
        /// selected becomes true only for fixtures whose truncated OrderX equals the current
        /// zero-based step, and OrderX is mirrored into FixtureOrderNumber. skip is always false,
        /// so no item is dropped.
        /// </summary>
        public void Filter(HandleOrderPair<FixtureHandle> item, ref bool selected, out bool skip)
        {
            skip = false;

            if (FullSelection != null)
            {
                selected = (int)item.OrderX == this.EditingStepNumber - 1;
                item.Handle.Info.FixtureOrderNumber = item.OrderX;
            }
        }

        /// <summary>Occurs when the editor has been invalidated.</summary>
        public event EventHandler Invalidated;

        /// <summary>Raises the <see cref="Invalidated"/> event.</summary>
        protected void RaiseInvalidated()
        {
            if (this.Invalidated != null)
            {
                this.Invalidated(this, EventArgs.Empty);
            }
        }

        public delegate void FixtureHandleSelectionHandler(HandleSelection<FixtureHandle> selection);

        /// <summary>
        /// Passes the sequence through unchanged; the per-item overloads do the work.
        /// </summary>
        public IEnumerable<HandleOrderPair<FixtureHandle>> Filter(IEnumerable<HandleOrderPair<FixtureHandle>> selection)
        {
            return selection;
        }

        /// <summary>
        /// Leaves the index untouched.
        /// </summary>
        public void FilterIndex(HandleOrderPair<FixtureHandle> item, float maxX, float maxY, ref int index)
        {
        }

        /// <summary>
        /// The index is ignored, so the result is the same as the three-argument overload.
        /// </summary>
        public void Filter(HandleOrderPair<FixtureHandle> item, int index, ref bool selected, out bool skip)
        {
            this.Filter(item, ref selected, out skip);
        }

        public override void RegisterInterfaces()
        {
            this.Provider.RegisterProvider(this);
        }

        protected override void RefreshProperties()
        {
        }

        public override void Reset()
        {
            // Besides the base reset, puts toggles back into assign mode.
            base.Reset();

            this.toggleRemovesFromStep = false;
        }

        public override string XmlNodeName => "fixtureOrderEditor";
    }
}
