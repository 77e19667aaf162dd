using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Weltezo.General.WpfControlLibrary;

/// <summary>
/// Item container of a SelectionArea. A press on it is handed to its area (or, outside one, to
/// the enclosing ViewModelSelectionArea), which selects it and starts the lasso.
/// </summary>
public class SelectionAreaItem : ContentControl
{
    public static readonly DependencyProperty IsSelectedProperty = Selector.IsSelectedProperty.AddOwner(typeof(SelectionAreaItem));

    public bool IsSelected
    {
        get { return (bool)GetValue(IsSelectedProperty); }
        set { SetValue(IsSelectedProperty, value); }
    }

    public SelectionArea ParentSelectionArea
    {
        get { return ItemsControl.ItemsControlFromItemContainer(this) as SelectionArea; }
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnMouseLeftButtonDown(e);
        var area = ParentSelectionArea;
        if (area != null)
        {
            area.NotifyItemClicked(this);
        }
        else
        {
            VisualTreeHelperExtended.FindVisualParent<ViewModelSelectionArea>(this)?.NotifyItemClicked(this);
        }
        // Handled, so the area does not treat the same press as one on empty space.
        e.Handled = true;
    }
}
