/*
 * Bindable state for a filter button: setting Id derives Label through PascalCaseToNatural, and
 * Label, IsSelected and Tag raise PropertyChanged only when their value actually changes.
 */
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls
{
    public class FilterButtonViewModel : ViewModelBase
    {


        private string id;
        public string Id
        {
            get { return id; }
            set
            {
                // Id raises no notification of its own; listeners see the change through Label.
                if (id != value)
                {
                    id = value;
                    Label = id.PascalCaseToNatural();
                }
            }
        }


        private string label;
        public string Label
        {
            get { return label; }
            set
            {
                if (label != value)
                {
                    label = value;
                    OnPropertyChanged("Label");
                }
            }
        }


        private bool isSelected = false;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }



        private object tag;
        public object Tag
        {
            get { return tag; }
            set
            {
                // Tag is compared by reference, so two separate boxes of the same value still
                // count as a change.
                if (tag != value)
                {
                    tag = value;
                    OnPropertyChanged("Tag");
                }
            }
        }


    }
}
