/*
 * Abstract base for button view models: a Label that starts empty and raises a change only when
 * the text differs, and an internal Click that each subclass implements.
 */
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls
{
    public abstract class ButtonViewModel : ViewModelBase
    {
        private string label=string.Empty;
        public string Label
        {
            get { 
                return label; 
            }
            set
            {
                if (label != value)
                {
                    label = value;
                    OnPropertyChanged("Label");
                }
            }
        }
        abstract internal void Click();
    }
}
