/*
 * Exposes network interface settings to the menu system. It lists interfaces as menu items and
 * copies the chosen interface's first address values into bound menu properties. Each save action
 * only queues a Jobs value on a BackgroundWorker. worker_DoWork reads SelectedInterface and the
 * Current* properties when it runs, so those must be set before the action fires.
 * SaveSettingsInProgress is raised for the whole job, and any exception is logged rather than
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Weltezo.Menus;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers
{
	[MenuProvider( "Network" )]
	public class NetworkController : Controller
	{
		/// <summary>
		/// Picks the first octet in AssignIPAddress: Two gives 2.x.y.z and Ten gives 10.x.y.z.
		/// </summary>
		public enum Subnets
		{
			Two,
			Ten,
			OneNineSix
		};

		/// <summary>
		/// Passed as the BackgroundWorker argument; each menu action queues one and worker_DoWork
		/// switches on it.
		/// </summary>
		private enum Jobs
		{
			EnableDHCP,
			SetIp,
			SetIpTwo,
			SetIpTen
		}
		
		/// <summary>
		/// One worker is shared by all four save actions; RunWorkerAsync throws
		/// InvalidOperationException while it is busy, so a second job cannot start until the first
		/// ends.
		/// </summary>
		BackgroundWorker worker = new BackgroundWorker();
		
		private NetworkInterfaceInformation selectedInterface;
		
		public NetworkController()
		{
			worker.DoWork += worker_DoWork;
			
			RegisterInterfaces();
			RefreshProperties();
		}
		
		public override void RegisterInterfaces()
		{
			Provider.RegisterProvider(this);
		}
		
		/// <summary>
		/// Clears the displayed name and address fields but leaves CurrentDHCP and
		/// SelectedInterface as they are, so selecting the same object again will not refill them,
		/// since the setter ignores an unchanged reference.
		/// </summary>
		protected override void RefreshProperties()
		{
			CurrentName  =  "";
			CurrentIpAddress  =  "";
			CurrentSubnetMask  =  "";
			CurrentDnsServer  =  "";
			CurrentDefaultGateway  =  "";
		}

		public override void Reset()
		{
			RefreshProperties();
		}

		/// <summary>
		/// Runs on the worker's background thread; finally clears the in-progress flag even when a
		/// job throws.
		/// </summary>
		void worker_DoWork ( object sender, DoWorkEventArgs e )
		{
			try
			{
				SaveSettingsInProgress  =  true;
				switch ( (Jobs)e.Argument )
				{
					case Jobs.EnableDHCP:
						EnableDHCP(SelectedInterface.NICName);
						break;
					case Jobs.SetIp:
						// Sends a change only when the edited IP or mask differs from the
						// interface's first values; gateway and DNS come from the interface, not
						// from CurrentDefaultGateway or CurrentDnsServer, so editing only the DNS
						// field sends nothing.
						if (SelectedInterface.FirstIpAddress != CurrentIpAddress || SelectedInterface.FirstSubnetMask != CurrentSubnetMask)
						{
							SetIPAddress(SelectedInterface.NICName, CurrentIpAddress, CurrentSubnetMask, SelectedInterface.FirstDefaultGateway, SelectedInterface.FirstDnsServer);
						}
						break;
					case Jobs.SetIpTen:
						AssignIPAddress(SelectedInterface.NICName, Subnets.Ten);
						break;
					case Jobs.SetIpTwo:
						AssignIPAddress(SelectedInterface.NICName, Subnets.Two);
						break;
				}
			}
			catch ( Exception exception )
			{
				ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
			}
			finally
			{
				SaveSettingsInProgress  =  false;
			}
		}
		
		[MenuAction("NetworkInterfaceList", typeof(MenuItemsHandler))]
		public List<MenuItem> NetworkInterfaceMenuList()
		{
			List<MenuItem> results  =  new List<MenuItem>();

			foreach (NetworkInterfaceInformation i in NetworkInterfaces().OrderBy(info => info.MACAddress))
			{
				// The description shows the name above the first IP, or "Disabled" when there is
				// none; Tag keeps the object so SelectInterface can get it back.
				MenuItem itemIp = new MenuItem(i.SettingID, i.Name, String.Format("{0}\n{1}", i.Name, i.IpAddressName()));
				itemIp.Tag = i;
                results.Add(itemIp);
			}
			// Side effect: the flag reflects only the most recent list build.
			NetworkInterfacesEmpty = (results.Count == 0);
			return results;
		}
		
		[MenuProperty( "NetworkInterfacesEmpty" )]
		MenuProperty<bool> networkInterfacesEmpty  =  new MenuProperty<bool>(false);
		public bool NetworkInterfacesEmpty
		{
			get
			{
				return networkInterfacesEmpty.Value;
			}
			set
			{
				networkInterfacesEmpty.Value  =  value;
			}
		}

		public NetworkInterfaceInformation SelectedInterface
		{
			get
			{
				return selectedInterface;
			}
			set
			{
				// Assigning the same reference does nothing, so edits to the Current* fields
				// survive reselecting that interface.
				if ( selectedInterface != value )
				{
					selectedInterface  =  value;
					if ( selectedInterface==null )
					{
						CurrentName  =  "";
						CurrentDHCP  =  false;
						CurrentIpAddress  =  "";
						CurrentSubnetMask  =  "";
						CurrentDnsServer  =  "";
						CurrentDefaultGateway  =  "";
					}
					else
					{
						CurrentName  =  selectedInterface.Name;
						CurrentDHCP  =  selectedInterface.DHCPEnabled;
						CurrentIpAddress  =  selectedInterface.FirstIpAddress;
						CurrentSubnetMask  =  selectedInterface.FirstSubnetMask;
						CurrentDnsServer  =  selectedInterface.FirstDnsServer;
						CurrentDefaultGateway  =  selectedInterface.FirstDefaultGateway;
					}
				}
			}
		}

		[MenuAction("SelectInterface", typeof(MenuItemHandler))]
		public void SelectInterface(MenuItem selection)
		{
			// A Tag of any other type gives null, which clears every field.
			SelectedInterface  =  selection.Tag as NetworkInterfaceInformation;
		}

		[MenuProperty("SelectedInterface.Name")]
		MenuProperty<string> currentName  =  new MenuProperty<string>(string.Empty);
		public string CurrentName
		{
			get
			{
				return currentName.Value;
			}
			set
			{
				currentName.Value  =  value;
			}
		}
		
		[MenuProperty("SelectedInterface.DHCP")]
		MenuProperty<bool> currentDHCP  =  new MenuProperty<bool>(false);
		public bool CurrentDHCP
		{
			get
			{
				return currentDHCP.Value;
			}
			set
			{
				currentDHCP.Value = value;
			}
		}
		
		[MenuProperty("SelectedInterface.IpAddress")]
		MenuProperty<string> currentIpAddress  =  new MenuProperty<string>(string.Empty);
		public string CurrentIpAddress
		{
			get
			{
				return currentIpAddress.Value;
			}
			set
			{
				currentIpAddress.Value = value;
			}
		}

		[MenuProperty("SelectedInterface.SubnetMask")]
		MenuProperty<string> currentSubnetMask  =  new MenuProperty<string>(string.Empty);
		public string CurrentSubnetMask
		{
			get
			{
				return currentSubnetMask.Value;
			}
			set
			{
				currentSubnetMask.Value = value;
			}
		}

		[MenuProperty("SelectedInterface.DefaultGateway")]
		MenuProperty<string> currentDefaultGateway  =  new MenuProperty<string>(string.Empty);
		public string CurrentDefaultGateway
		{
			get
			{
				return currentDefaultGateway.Value;
			}
			set
			{
				currentDefaultGateway.Value = value;
			}
		}

		[MenuProperty("SelectedInterface.DnsServer")]
		MenuProperty<string> currentDnsServer  =  new MenuProperty<string>(string.Empty);
		public string CurrentDnsServer
		{
			get
			{
				return currentDnsServer.Value;
			}
			set
			{
				currentDnsServer.Value = value;
			}
		}

		[MenuAction("SelectedInterface.SaveSettings", typeof(VoidHandler))]
		public void SaveSettings()
		{
			worker.RunWorkerAsync(Jobs.SetIp);
		}
		
		[MenuAction("SelectedInterface.EnableDHCP", typeof(VoidHandler))]
		public void EnableDHCP()
		{
			worker.RunWorkerAsync(Jobs.EnableDHCP);
		}
		
		[MenuAction("SelectedInterface.SetIpTen", typeof(VoidHandler))]
		public void SetIpAddressTen()
		{
			worker.RunWorkerAsync(Jobs.SetIpTen);
		}

		[MenuAction("SelectedInterface.SetIpTwo", typeof(VoidHandler))]
		public void SetIpAddressTwo()
		{
			worker.RunWorkerAsync(Jobs.SetIpTwo);
		}
		
		[MenuProperty("SelectedInterface.SaveSettings.InProgress")]
		MenuProperty<bool> saveSettingsInProgress  =  new MenuProperty<bool>(false);
		/// <summary>
		/// Set true at the start of every worker job and false in its finally block.
		/// </summary>
		public bool SaveSettingsInProgress
		{
			get
			{
				return saveSettingsInProgress.Value;
			}
			set
			{
				saveSettingsInProgress.Value  =  value;
			}
		}

		public static bool GetMacAddress ( string nicName, out string macAdresses )
		{
			throw new NotImplementedException("GetMacAddress not implimented for droid");
		}

		public static void EnableDHCP(string nicName)
		{
            throw new NotImplementedException("Set IP Address not available on Android");
		}
		
		public static void SetIPAddress(string nicName, string IpAddresses, string SubnetMask, string Gateway, string DnsSearchOrder)
		{
			throw new NotImplementedException("Set IP Address not available on Android");
		}

		public static void AssignIPAddress(string nicName, Subnets subnet)
		{
			string	ipAddress  =  "";
			string subnetMask  =  "255.0.0.0";
			string macAddress;
			if (GetMacAddress(nicName, out macAddress))
			{
				string[] bytes  =  macAddress.Split(new char[]{':'});
				switch ( subnet )
				{
					case Subnets.Ten:
						ipAddress  =  String.Format("10.{0}.{1}.{2}", (Int32.Parse(bytes[3], System.Globalization.NumberStyles.HexNumber) + 43) % 255, Int32.Parse(bytes[4], System.Globalization.NumberStyles.HexNumber), Int32.Parse(bytes[5], System.Globalization.NumberStyles.HexNumber));
						break;
					case Subnets.Two:
						ipAddress  =  String.Format("2.{0}.{1}.{2}", (Int32.Parse(bytes[3], System.Globalization.NumberStyles.HexNumber) + 43) % 255, Int32.Parse(bytes[4], System.Globalization.NumberStyles.HexNumber), Int32.Parse(bytes[5], System.Globalization.NumberStyles.HexNumber));
						break;
				}
				SetIPAddress(nicName, ipAddress, subnetMask, String.Empty, String.Empty);
			}
		}

		public static List<NetworkInterfaceInformation> NetworkInterfaces()
		{
			Dictionary<string, NetworkInterfaceInformation> networkInterfaces  =  new Dictionary<string, NetworkInterfaceInformation>();

			throw new NotImplementedException("Get network interface list not implimented for this platform");
		}
        public override string XmlNodeName { get { return "networkController"; } }
    }
}
