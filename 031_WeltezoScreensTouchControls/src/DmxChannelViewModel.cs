/*
 * Describes one DMX channel for display: which fixture control sits on it, its one-based line and
 * address, and its output level. Setting Control refreshes ControlName, or blanks all the
 * inherited fixture text when no control info is present. Setting ChannelDmxAddress derives the
 * displayed Line, Address and AbsoluteAddress. Clear, which also runs on dispose, drops the
 * control.
 */
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Screens.Touch.ViewModels;

namespace Weltezo.Screens.Touch.Controls
{
	public class DmxChannelViewModel : FixtureGenericPatchViewModel
	{
		public DmxChannelViewModel() : base()
		{
		}

		public FixtureControlStateInfo Control
		{
			get { return this.control; }
			set 
			{
				if( this.control != value )
				{
					this.control = value;
					this.UpdateControl();
				}
			}
		}

		public void Clear()
		{
			this.Control = null;
		}

		private void UpdateControl()
		{
			// Update the control information. 
			if( this.Control != null && this.Control.ControlInfo != null )
			{
				// Only the name comes from the control; legend, user number and the other fixture
				// fields keep whatever the base view model holds.
				this.ControlName = this.Control.ControlInfo.Name;
			}
			else 
			{
				this.ControlName = string.Empty;
				this.Legend = string.Empty;
				this.UserNumber = AcwUserNumber.Empty;
				this.FixtureMode = string.Empty;
				this.FixtureName = string.Empty;
				this.Location = string.Empty;
			}
			
			// Output is reset to 0 on every control change, whether the control was set or
			// cleared.
			this.Output = 0;
		}

		public bool IsEmpty()
		{
			// Emptiness depends on the inherited Handle and not on Control, so a channel can have
			// a Control and still report empty, or the reverse.
			return this.Handle == null;
		}

		public DmxAssignment ChannelDmxAddress
		{
			get { return this.channelDmxAddress; }
			set 
			{
				if( this.channelDmxAddress != value )
				{
					this.channelDmxAddress = value;
					this.AbsoluteAddress = this.channelDmxAddress.AbsoluteAddress() + 1;
					this.Line = this.channelDmxAddress.Universe + 1;
					this.Address = this.channelDmxAddress.Address + 1;
				}
			}
		}

		public int AbsoluteAddress
		{
			get { return this.absoluteAddress; }
			set 
			{
				if( this.absoluteAddress != value )
				{
					this.absoluteAddress = value;
					this.OnPropertyChanged( "AbsoluteAddress" );
				}
			}
		}

		public int Line
		{
			get { return this.line; }
			set 
			{
				if( this.line != value )
				{
					this.line = value;
					this.OnPropertyChanged( "Line" );
				}
			}
		}

		public int Address
		{
			get { return this.address; }
			set 
			{
				if( this.address != value )
				{
					this.address = value;
					this.OnPropertyChanged( "Address" );
				}
			}
		}

		private string controlName = string.Empty;
		public string ControlName
		{
			get { return this.controlName; }
			set 
			{
				if( this.controlName != value )
				{
					this.controlName = value;
					this.OnPropertyChanged( "ControlName" );
				}
			}
		}

		public int Output
		{
			get { return output; }
			set 
			{
				if( this.output != value )
				{
					this.output = value;
					this.OnPropertyChanged( "Output" );
				}
			}
		}

		protected override void OnDispose()
		{
			// The base dispose runs first, then Clear releases the control and resets the
			// displayed fields.
			base.OnDispose();

			// Clear the values.
			this.Clear();
		}

		private FixtureControlStateInfo control; 
		private DmxAssignment channelDmxAddress; 
		private int absoluteAddress;
		private int line;
		private int address; 
		private int output;
	}
}
