/*
 * Holds one label and value pair for display and raises a change notification only when a value
 * really differs; DmxModuleViewModel fills Label from a property name and Value from its text.
 */
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls
{
	public class DmxPropertyViewModel : ViewModelBase
	{
		public DmxPropertyViewModel() : base()
		{
		}
		private string label; 
		
		public string Label
		{
			get { return this.label; }
			set 
			{
				if( this.label != value )
				{
					this.label = value;
					this.OnPropertyChanged( "Label" );
				}
			}
		}

		private string value;
		public string Value
		{
			get { return this.value; }
			set 
			{
				if( this.value != value )
				{
					this.value = value;
					this.OnPropertyChanged( "Value" );
				}
			}
		}

	}
}
