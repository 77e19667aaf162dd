/*
 * Turns an AcwAdaptorSettings snapshot into bindable Name, IpAddress, Connected and ConnectionLost
 * values. Assigning a different Info recomputes them all, and a null Info resets them to empty and
 * disconnected.
 */
using System.Net.NetworkInformation;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus.Triggers;

namespace Weltezo.Screens.Touch.Controls
{
	public class NetworkAdapterViewModel : ViewModelBase
	{
		private AcwAdaptorSettings info;
		private bool connected;
		private bool connectionLost;
		private string name = string.Empty;
		private string ipAddress = string.Empty;

		public NetworkAdapterViewModel() : base()
		{
		}

		public AcwAdaptorSettings Info
		{
			get { return this.info; }
			set 
			{
				if( value != this.info )
				{
					this.info = value;
					this.OnInfoUpdated();
				}
			}
		}

		protected virtual void OnInfoUpdated()
		{
			// Update our information. 
			if( this.Info != null )
			{
				this.Name = this.Info.Name;
				this.IpAddress = this.Info.IpAddress.ToString();
				// Only an operational status of Up counts as connected; Down, Testing, Dormant and
				// the other states do not.
				this.Connected = this.Info.OperationalStatus == OperationalStatus.Up;
			}
			else 
			{
				this.Name = string.Empty;
				this.IpAddress = string.Empty;
				this.Connected = false;
			}
		}

		public string Name
		{
			get { return this.name; }
			protected set 
			{
				if( value != this.name )
				{
					this.name = value;
					this.OnPropertyChanged( "Name" );
				}
			}
		}
		
		public string IpAddress
		{
			get { return this.ipAddress; }
			protected set 
			{
				if( value != this.ipAddress )
				{
					this.ipAddress = value;
					this.OnPropertyChanged( "IpAddress" );
				}
			}
		}

		public bool Connected
		{
			get { return this.connected; }
			protected set 
			{
				if( value != this.connected )
				{
					this.connected = value;
					this.OnPropertyChanged( "Connected" );
					// ConnectionLost is updated only when Connected changes. Both start false, so
					// an adapter that is not up from its first Info reports neither state until it
					// has once been up and then drops.
					this.ConnectionLost = !this.connected;
				}
			}
		}

		public bool ConnectionLost
		{
			get { return this.connectionLost; }
			protected set 
			{
				if( value != this.connectionLost )
				{
					this.connectionLost = value;
					this.OnPropertyChanged( "ConnectionLost" );
				}
			}
		}
	}
}
