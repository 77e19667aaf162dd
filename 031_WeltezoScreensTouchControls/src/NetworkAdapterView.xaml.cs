/*
 * Lists the machine's Ethernet adapters as NetworkAdapterViewModel items for a skinned screen.
 * GetAdapterSettings reads every Ethernet interface and yields AcwAdaptorSettings for its
 * best-ranked IPv4 addresses. UpdateNetworkAdapterList orders those entries by physical address
 * and syncs them into NetworkAdapters. The list is filled in the constructor, again on each
 * Loaded, and after each address change the operating system reports, with that last refresh
 * deferred onto the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;
using System.Windows.Threading;

namespace Weltezo.Screens.Touch.Controls
{
	[LayoutControl("NetworkAdapterView")]
	public class NetworkAdapterView : SkinableScreenControl
	{
		public ObservableCollection<NetworkAdapterViewModel> NetworkAdapters
		{
			get { return this.GetValue( NetworkAdaptersProperty ) as ObservableCollection<NetworkAdapterViewModel>; }
			set { this.SetValue( NetworkAdaptersProperty, value ); }
		}				

		public static readonly DependencyProperty NetworkAdaptersProperty = DependencyProperty.Register
		(
			"NetworkAdapters",
			typeof( ObservableCollection<NetworkAdapterViewModel> ),
			typeof( NetworkAdapterView ),
			new UIPropertyMetadata( null )
		);

		static NetworkAdapterView()
		{
			// Register the default style. 
			DefaultStyleKeyProperty.OverrideMetadata( typeof( NetworkAdapterView ), new FrameworkPropertyMetadata( typeof( NetworkAdapterView ) ) );
				
		}

		public NetworkAdapterView()
		{
			// Set up the adapters. 
			NetworkAdapters = new ObservableCollection<NetworkAdapterViewModel>();	
			
			// Update our adpater list. 
			UpdateNetworkAdapterList(); 

			// Subscribe to network changes. 
			NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;

			// Listen only while the view is in the visual tree.
			this.Loaded += ( s, e ) =>
			{
				// Removing before adding keeps a single subscription, because the constructor has
				// already subscribed and Loaded can fire again after an Unloaded.
				NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;
				NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
				UpdateNetworkAdapterList();
			};
			this.Unloaded += ( s, e ) => NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;

		}

		protected override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();

			// Do any custom properties changes here. 
			if( this.Properties != null )
			{
				if( !Dispatcher.CheckAccess() )
				{
					// Off the UI thread the call is re-posted to the dispatcher, so the base
					// method runs once here and again there; on the UI thread nothing beyond the
					// base method is done.
					Dispatcher.BeginInvoke( new VoidHandler( this.OnPropertiesChanged ) );
				}
			}
		}

		/// <summary>
		/// NetworkAddressChanged is raised on a background thread, so the refresh is queued on the
		/// view's dispatcher at Background priority instead of touching the collection here.
		/// </summary>
		void NetworkChange_NetworkAddressChanged( object sender, EventArgs e )
		{
			// Update the network list with a defer so that this all happens in due course. 
			Dispatcher.BeginInvoke( (VoidHandler)UpdateNetworkAdapterList, DispatcherPriority.Background ); 
		}


		private void UpdateNetworkAdapterList() 
		{
		    // Each settings object reaches its model only through Info, and setting Info makes the
		    // model refresh its own fields.
		    this.NetworkAdapters.SyncModels(
				from a in this.GetAdapterSettings() orderby a.PhysicalAddress.ToString() select a,
				(info, model)  =>
		        {
		            model.Info = info;
		        }
		    );
		}

		/// <summary>
		/// Ranks an address for sorting: 2 for IPv4 outside 169.254.x.x, 1 for 169.254.x.x, and 0
		/// for any address that is not four bytes long.
		/// </summary>
		private int GetNetworkAddressPriority( UnicastIPAddressInformation addr )
		{
			// Gets the mprioirty of a network address. 
			byte[] bytes = addr.Address.GetAddressBytes();

			if( bytes.Length != 4 ) 
			{
				return 0; 
			}
			
			 // Lowest priority is apipa
			if( bytes[0] != 169 || bytes[1] != 254)
			{
				return 2;
			}

			return 1; 
		}

		private IEnumerable<AcwAdaptorSettings> GetAdapterSettings() 
		{
			// Get the ip address and mask. 
			int adaptorIndex = 0;
			foreach( NetworkInterface adpt in 
			        from a in NetworkInterface.GetAllNetworkInterfaces()
			        where a.NetworkInterfaceType == NetworkInterfaceType.Ethernet
			        select a
			       )
			{
				int priority = -1; 
				// Find the first valid ip4 address. 
				foreach( UnicastIPAddressInformation iPAddress in 
					from ip in adpt.GetIPProperties().UnicastAddresses 
					where ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
					orderby GetNetworkAddressPriority( ip ) descending
					select ip
					)
				{
					
					// Set the first address we've not seen, or a valid priority address. 
					if( priority == -1 || priority == GetNetworkAddressPriority( iPAddress ) )
					{
						// Id counts yielded entries across all adapters, not adapters, so an
						// adapter with two kept addresses takes two consecutive ids.
						yield return new AcwAdaptorSettings()
						{
						    IpAddress = iPAddress.Address,
						    SubnetMask = iPAddress.IPv4Mask,
						    DuplicateAddressDetectionState = iPAddress.DuplicateAddressDetectionState,
						    MacAddress = adpt.GetPhysicalAddress().GetAddressBytes(),
						    Name = adpt.Name,
						    Description = adpt.Description,
						    InterfaceId = adpt.Id,
						    Id = (++adaptorIndex).ToString(),
						    OperationalStatus = adpt.OperationalStatus
						};

						priority = GetNetworkAddressPriority( iPAddress );
					}
				}
			}

		}
	}
}
