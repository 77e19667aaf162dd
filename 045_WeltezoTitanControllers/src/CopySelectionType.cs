/*
 * Selection copy modes; None sits at 4, not 0, so the zero default is CopyExistingSelection.
 */
namespace Weltezo.Titan.Controllers
{
    public enum CopySelectionType
    {
        CopyExistingSelection,
        WipeSelection,
        RestorePreviousSelection,
        CopyAndShiftSelection,
        None,
        MergeBothSelections
    }
}
