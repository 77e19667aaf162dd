/*
 * Holds the id and display title of one menu property so a grid column can show it as its header.
 * Both values are copied from the MenuProperty at construction. Each setter raises a change
 * notification only when the new string differs, so assigning the same id or title again causes no
 * header refresh.
 */
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;

namespace Weltezo.Screens.Touch.Controls.EffectGridView
{
    public class EffectGridColumnHeaderViewModel : ViewModelBase
    {
        public EffectGridColumnHeaderViewModel(MenuProperty property)
        {
            PropertyId = property.Id;
            PropertyTitle = property.DisplayName;
        }

        private string propertyId;
        public string PropertyId
        {
            get { return propertyId; }
            set
            {
                if (value != propertyId)
                {
                    propertyId = value;
                    OnPropertyChanged("PropertyId");
                }
            }
        }

        private string propertyTitle;
        public string PropertyTitle
        {
            get { return propertyTitle; }
            set
            {
                if (value != propertyTitle)
                {
                    propertyTitle = value;
                    OnPropertyChanged("PropertyTitle");
                }
            }
        }
    }
}
