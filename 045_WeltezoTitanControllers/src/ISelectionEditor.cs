using System;
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.HandleSelection;
using Weltezo.Titan.Controllers.Undo;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Represents an undoable selection editor
    /// </summary>
    public interface ISelectionEditor : IUndoController
    {

        /// <summary>
        /// Clears this selection
        /// </summary>
        void Clear();

        /// <summary>
        /// Selects the fixture.
        /// </summary>
        /// <param name="handle">The fixture</param>
        void SelectFixture(Handle handle);

        /// <summary>
        /// Selects the fixtures.
        /// </summary>
        /// <param name="group"></param>
        /// <param name="handleIndexList">The fixtures</param>
        void SelectFixtures(string group, List<int> handleIndexList);

        /// <summary>
        /// Selects the fixtures previewing them.
        /// </summary>
        /// <param name="handleList">The fixtures</param>
        void PreviewSelectFixtures(string group, List<int> handleIndexList);


        /// <summary>
        /// Selects the fixtures.
        /// </summary>
        /// <param name="handleList">The fixtures</param>
        void SelectFixtures(IEnumerable<FixtureHandle> handleList);

        /// <summary>
        /// Selects the fixtures previewing them.
        /// </summary>
        /// <param name="handleList">The fixtures.</param>
        void PreviewSelectFixtures(IEnumerable<FixtureHandle> handleList);

        /// <summary>
        /// Selects the fixtures with titan ids.
        /// </summary>
        /// <param name="titanIds">The titan ids.</param>
        /// <param name="pattern">The pattern.</param>
        void SelectFixturesWithTitanIds(IEnumerable<int> titanIds, SelectionPattern pattern,
            bool createRestorePoint = true);

        /// <summary>
        /// Selects the fixtures with titan ids.
        /// </summary>
        /// <param name="titanIds">The titan ids.</param>
        /// <param name="pattern">The pattern.</param>
        void SelectFixturesWithTitanIds(IEnumerable<FixtureLocation> titanIds, SelectionPattern pattern);

        /// <summary>
        /// De-selects the fixtures with titan ids.
        /// </summary>
        /// <param name="titanIds">The titan ids.</param>
        /// <param name="pattern">The pattern.</param>
        void DeSelectFixturesWithTitanIds(IEnumerable<int> titanIds, SelectionPattern pattern);
        /// <summary>
        /// Adds fixtures by their ids to the current selection, filtered by pattern.
        /// </summary>
        void AddSelectFixturesWithTitanIds(IEnumerable<int> titanIds, SelectionPattern pattern);
        /// <summary>
        /// Adds fixtures given as locations to the current selection, filtered by pattern.
        /// </summary>
        void AddSelectFixturesWithTitanIds(IEnumerable<FixtureLocation> titanIds, SelectionPattern pattern);

        /// <summary>
        /// Sets the new selection.
        /// </summary>
        /// <param name="newSelection">The new selection.</param>
        void SetNewSelection(IEnumerable<FixtureHandle> newSelection);

        /// <summary>
        /// Gets a value indicating whether the specified id is contained in this selection.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>
        /// 	<c>true</c> if the specified id contains id; otherwise, <c>false</c>.
        /// </returns>
        bool Contains(int id);

        /// <summary>
        /// Gets or sets a value indicating whether [start new selection].
        /// </summary>
        /// <value><c>true</c> if [start new selection]; otherwise, <c>false</c>.</value>
        bool StartNewSelection { get; set; }

        /// <summary>
        /// Gets the selection pattern filtered handle selection.
        /// </summary>
        /// <value>The selection pattern filtered handle selection.</value>
        PatternFilteredHandleSelection<FixtureHandle> PatternFilteredSelection { get; }

        /// <summary>
        /// Clears the selection pattern.
        /// </summary>
        void ClearSelectionPattern();

        /// <summary>
        /// Sets the selection pattern.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        void SetSelectionPattern(SelectionPattern pattern);

        /// <summary>
        /// Gets the selected fixtures.
        /// </summary>
        /// <value>The selected fixtures.</value>
        List<FixtureHandle> SelectedFixtures { get; }

        /// <summary>
        /// Gets all selected fixtures.
        /// </summary>
        /// <value>
        /// All selected fixtures.
        /// </value>
        List<FixtureHandle> AllSelectedFixtures { get; }

        /// <summary>
        /// Gets a value indicating whether this selection is empty.
        /// </summary>
        /// <value><c>true</c> if this selection is empty; otherwise, <c>false</c>.</value>
        bool Empty { get; }

        /// <summary>
        /// Gets the ids of the not hidden fixture handles.
        /// </summary>
        /// <returns>The ids of the not hidden fixture handles.</returns>
        List<int> GetAllSelectedFixtureIds();

        /// <summary>
        /// Gets the ids of the fixtures that are currently visible on screen.
        /// </summary>
        /// <returns> The ids of the fixtures with Hidden = false and Greyed = false</returns>
        List<int> GetSelectedFixtureIds();

        /// <summary>
        /// Occurs when [selection changed].
        /// </summary>
        event EventHandler<FixtureSelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// Gets or sets the context fixture handle.
        /// </summary>
        /// <value>The context fixture handle.</value>
        FixtureHandle ContextFixtureHandle { get; set; }


        /// <summary>
        /// Gets the context fixture id.
        /// </summary>
        /// <value>The context fixture id.</value>
        int ContextFixtureId { get; }

        /// <summary>
        /// Gets the list of Fixture instances that use the same TitanId, but which have a larger UserNumber
        /// </summary>
        IEnumerable<FixtureHandle> SuperFixtureHandles { get; }

        /// <summary>
        /// Occurs when [context fixture handle changed].
        /// </summary>
        event EventHandler ContextFixtureChanged;

        /// <summary>
        /// Gets the context master fixture handle.
        /// </summary>
        /// <value>The context master fixture handle.</value>
        FixtureHandle ContextMasterFixtureHandle { get; }

        /// <summary>
        /// Occurs when [context master fixture handle changed].
        /// </summary>
        event EventHandler ContextMasterFixtureChanged;

        /// <summary>
        /// Selects the master fixtures.
        /// </summary>
        void SelectMasters();

        /// <summary>
        /// Selects the cells with the given user numbers.
        /// </summary>
        void SelectMultipleCells(IEnumerable<int> cellUserNumbers);

        /// <summary>
        /// Selects the cells with one user number.
        /// </summary>
        void SelectCells(int cellUserNumber);

        /// <summary>
        /// Selects the masters for all fixtures in all cells.
        /// </summary>
        void SelectAllCells(bool retainNoCellMasters);

        /// <summary>
        /// Gets the context control.
        /// </summary>
        /// <value>The context control.</value>
        FixtureControlHandle ContextControl { get; }

        /// <summary>
        /// Gets the selected controls.
        /// </summary>
        /// <value>The selected controls.</value>
        IEnumerable<FixtureControlHandle> SelectedControls { get; }

        /// <summary>
        /// Whether no controls are selected.
        /// </summary>
        bool SelectedControlsEmpty { get; }

        /// <summary>
        /// Toggles the control.
        /// </summary>
        /// <param name="controlHandle">The control handle.</param>
        bool ToggleControl(FixtureControlHandle controlHandle);

        /// <summary>
        /// Sets the selected control.
        /// </summary>
        /// <param name="controlId">The control id.</param>
        void SetSelectedControl(int controlId);

        /// <summary>
        /// Occurs when [context control changed].
        /// </summary>
        event EventHandler ContextControlChanged;

        /// <summary>
        /// Sets the fixture order.
        /// </summary>
        /// <param name="consecutive">if set to <c>true</c> [consecutive].</param>
        /// <param name="groupedSelection">The grouped selection.</param>
        void SetFixtureOrder(bool consecutive, IEnumerable<IEnumerable<FixtureHandle>> groupedSelection);

        /// <summary>
        /// Sets the random fixture order.
        /// </summary>
        void SetRandomFixtureOrder();

        /// <summary>
        /// Selects a fixture temporarily for preview.
        /// </summary>
        void PreviewBeginSelect();

        /// <summary>
        /// Shows the selected fixtures in the output (preview.)
        /// </summary>
        void PreviewShow();

        /// <summary>
        /// Clears the output (preview.)
        /// </summary>
        void PreviewClear();
    }
}
