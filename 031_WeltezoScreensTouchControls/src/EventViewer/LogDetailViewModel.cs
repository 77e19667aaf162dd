/*
 * Holds one title/value pair for display and raises a property-change notification through
 * ViewModelBase only when a setter receives a different value.
 */
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls.EventViewer {
	public class LogDetailViewModel : ViewModelBase {
		private string title;
		private string valueString;

		public string Title {
			get { return title; }
			set {
				if (this.title != value) {
					this.title = value;
					OnPropertyChanged("Title");
				}
			}
		}

		public string Value {
			get { return valueString; }
			set {
				if (this.valueString != value) {
					this.valueString = value;
					OnPropertyChanged("Value");
				}
			}
		}
	}
}
