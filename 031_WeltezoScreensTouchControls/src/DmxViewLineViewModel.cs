/*
 * Describes one DMX line row: whether it is empty, its line number, and the text shown for it.
 */
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls
{
	public class DmxViewLineViewModel : ViewModelBase
	{
		public bool IsEmpty
		{
			get { return this.isEmpty; }
			set 
			{
				if( this.isEmpty != value )
				{
					this.isEmpty = value;
					OnPropertyChanged( "IsEmpty" );
				}
			}
		}

		public int DmxLine 
		{
			get { return this.dmxLine; }
			set 
			{
				if( this.dmxLine != value )
				{
					this.dmxLine = value;
					this.DmxLineDisplayString = "Line " + this.dmxLine;
				}
			
			}
		}

		private string label = string.Empty;
		public string DmxLineDisplayString 
		{
			get { return this.label; }
			set 
			{
				if( this.label != value )
				{
					this.label = value;
					OnPropertyChanged( "DmxLineDisplayString" );
				}
			}
		}
		private bool isEmpty;
		private int dmxLine; 

	}
}
