/*
 * Provides menu value converters and a network controller that lists and changes the machine's
 * IP-enabled adapters through the WMI class Win32_NetworkAdapterConfiguration. The unwrapping
 * converters format a MenuProperty's value for display; on the way back they parse the input and
 * write it into the MenuProperty held by the target parameter's parent. The controller exposes
 * menu properties that mirror the selected adapter; choosing a menu item copies that adapter's
 * first address, mask, gateway and DNS entries into them. The save, DHCP and auto-address actions
 * run as jobs on one BackgroundWorker, which sets the in-progress flag while the WMI calls run.
 */
namespace Weltezo.Titan.Controllers
{
    using System;
    using Weltezo.General.ExceptionHandling;

    using Weltezo.Personality;
    using Weltezo.Menus;
    using Weltezo.Menus.Converters;
    using System.Collections.Generic;
	using Weltezo.Acw.Titan.Clients;
	using Weltezo.Acw.Titan;
	using System.ComponentModel;
    using System.Linq;
    using System.ServiceModel;
    using System.Management;


	/// <summary>
	/// A converter which unwraps a menu property and converts its value as a time span.
	/// When the parameter is "true", the property's own string representation is returned.
	/// </summary>
	public class UnwrapAcwTimeSpanMenuPropertyConverter : AcwTimeSpanConverter
	{

		/// <summary>
		/// converts the value wrapped by a menu property
		/// </summary>
		/// <param name="value">the value to convert</param>
		/// <param name="targetParameter">the target parameter this converter is being called from</param>
		/// <param name="parameter">the parameter defining the value the method needs to look for</param>
		/// <returns>a string to display as the property's value.</returns>
		public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			// Only MenuProperty values are unwrapped; anything else is returned unchanged.
			if(value is MenuProperty)
			{
				var property = (MenuProperty)value;
				// The string parameter "true" returns the property's own ToString text. Any other
				// parameter, including null, falls through to the base time span conversion of the
				// wrapped Value, with no target or parameter.
				if(parameter is String && (string)parameter == "true")
                {
                   return property.ToString();
                }
                return base.Convert(property.Value, null, null);
			}
			return value;

		}

		public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			// The property being edited is found on the target parameter's parent, not in value.
			// If the parent holds no MenuProperty, nothing is written and the parent value is
			// returned as it is.
			var property = targetParameter.Parent.Value as MenuProperty;
			if (property != null)
			{
				// An empty input string resets the property to its DefaultValue; any other input
				// is parsed by the base time span converter.
				var newvalue = (value is string && (string)value == String.Empty) ? property.DefaultValue : base.ConvertBack(value, null, null);
				property.SetValue(newvalue, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.User, false);
			}
			// The caller gets the parent value, the updated MenuProperty itself, rather than the
			// converted value.
			return targetParameter.Parent.Value;
		}
	}

	/// <summary>
	/// A compact class to convert any N value to a string using a given display formatter
	/// </summary>
	public class UnwrapFormatedMenuPropertyConverter : FormatedMenuPropertyConverter
	{

		/// <summary>
		/// converts the value wrapped by a menu property using its format string
		/// </summary>
		/// <param name="value">the value to convert</param>
		/// <param name="targetParameter">the target parameter this converter is being called from</param>
		/// <param name="parameter">the parameter defining the value the method needs to look for</param>
		/// <returns>a string to display as the property's value.</returns>
		public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			var property = value as MenuProperty;
			if (property != null)
			{
				if (parameter is string &&(string)parameter == "true")
				{
					return property.ToString();
				}
				// Formatting uses the property's own FormatString and DefaultValue through the
				// base class overload, so each property carries its own display format.
				return Convert(property.Value, property.FormatString, property.DefaultValue);
			}

			return value;
		}


		public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			var property = targetParameter.Parent.Value as MenuProperty;
			if (property != null)
			{
				// Parsing mirrors Convert, using the FormatString and DefaultValue of the property
				// being edited.
				var newvalue = ConvertBack(value, property.FormatString, property.DefaultValue);
				property.SetValue(newvalue, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.User, false);
			}
			return targetParameter.Parent.Value;
		}
	}

	/// <summary>
	/// A converter which will convert any AcwUserNumber to a string
	/// if parameter is given and value is empty, returns parameter
	/// </summary>
	public class UserNumberConverter : MenuPropertyConverter
	{
		public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			// The placeholder is returned only when a parameter was supplied and the value is an
			// empty AcwUserNumber. Every other value, including objects that are not
			// AcwUserNumber, becomes its ToString text.
			if (parameter != null && value is AcwUserNumber && ((AcwUserNumber)value).IsEmpty) return parameter;
			return value.ToString();
		}

		public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			AcwUserNumber result;
			// The placeholder maps back to Empty; any other input must be a string that parses, or
			// ObvolinExpertPanelException is thrown.
			if (parameter != null && object.Equals(value, parameter))
			{
				result = AcwUserNumber.Empty;
			}
			else if (!AcwUserNumber.TryParse((string)value, out result))
			{
				throw new ObvolinExpertPanelException("Failed to parse string to usernumber");
			}
			return result;
		}
	}

	/// <summary>
	/// Converter that turns a visibility mode into a display style
	/// </summary>
	public class VisibilityConverter : MenuPropertyConverter
	{
		public VisibilityConverter()
		{ }

		/// <summary>
		/// Declares DisplayStyles as the type this converter produces.
		/// </summary>
		public override Type TargetType
		{
			get { return typeof(DisplayStyles); }
		}

		public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
		{
            // targetParameter must be non-null, even though the mapping itself uses only value.
            if (targetParameter == null)
            {
                throw new ArgumentNullException("targetParameter");
            }

			// value must be a boxed VisibilityMode; the unboxing cast throws for any other type.
			// Visible maps to Visible, and every other mode maps to Collapsed.
			VisibilityMode mode = (VisibilityMode)value;
            DisplayStyles result = DisplayStyles.Collapsed;
            if (mode == VisibilityMode.Visible)
            {
                result = DisplayStyles.Visible;
            }
			return result;
		}

		public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			// The conversion is one-way; a display style cannot be written back into a visibility
			// mode.
			throw new NotSupportedException();
		}
	}


    [MenuProvider("Network")]
    public class NetworkController : Controller
    {
        #region Private Members

        /// <summary>
        /// The adapter chosen in the menu. Worker jobs read it from the background thread several
        /// times, so changing the selection while a job runs changes which adapter the later steps
        /// use.
        /// </summary>
        NetworkInterfaceInformation selectedInterface;

        /// <summary>
        /// One worker is shared by all four actions. BackgroundWorker.RunWorkerAsync throws
        /// InvalidOperationException if it is called while an earlier job is still busy.
        /// </summary>
        BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// Job codes passed as the worker argument and dispatched in worker_DoWork.
        /// </summary>
        enum Jobs
        {
            EnableDHCP,
            SetIp,
            SetIpTwo,
            SetIpTen
        }


        #endregion
        
        #region Constructors

        /// <summary>
        /// The DoWork handler is attached before any action can start the worker, and the displayed
        /// fields then start cleared.
        /// </summary>
        public NetworkController()
        {
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            RegisterInterfaces();
            RefreshProperties();
        }

        #endregion
        
        #region Controller Implementation

        public override void RegisterInterfaces()
        {
            this.Provider.RegisterProvider(this);
        }

        protected override void RefreshProperties()
        {
            // Clears only the text fields; CurrentDHCP and the selected interface keep their
            // values, and Reset relies on this.
            CurrentName = "";
            CurrentIpAddress = "";
            CurrentSubnetMask = "";
            CurrentDnsServer = "";
            CurrentDefaultGateway = "";
        }

        public override void Reset()
        {
            this.RefreshProperties();
        }
        #endregion

        #region Worker Methods

        // Workerthread uses SaveSettingsInProgress to show progressbar
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Any exception from the WMI calls, including one caused by having no selection, is
            // logged and swallowed, so the menu sees no failure. The finally block clears the
            // progress flag on every path.
            try
            {
                SaveSettingsInProgress = true;
                switch ((Jobs)e.Argument)
                {
                    case Jobs.EnableDHCP:
                        NetworkController.EnableDHCP(SelectedInterface.NICName);
                        break;
                    case Jobs.SetIp:
                        // SetIp sends only when the edited address or mask differs from the
                        // adapter's first entry. Gateway and DNS are taken from the adapter's own
                        // first entries, not from CurrentDefaultGateway and CurrentDnsServer.
                        if ((SelectedInterface.FirstIpAddress != CurrentIpAddress) || (SelectedInterface.FirstSubnetMask != CurrentSubnetMask))
                        {
                            NetworkController.SetIPAddress(SelectedInterface.NICName, CurrentIpAddress, CurrentSubnetMask, SelectedInterface.FirstDefaultGateway, SelectedInterface.FirstDnsServer);
                        }
                        break;
                    case Jobs.SetIpTen:
                        NetworkController.AssignIPAddress(SelectedInterface.NICName, Weltezo.Titan.Controllers.NetworkController.Subnets.Ten);
                        break;
                    case Jobs.SetIpTwo:
                        NetworkController.AssignIPAddress(SelectedInterface.NICName, Weltezo.Titan.Controllers.NetworkController.Subnets.Two);
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
            }
            finally
            {
                SaveSettingsInProgress = false;
            }
        }
        # endregion

        #region Menu Actions
        [MenuAction("NetworkInterfaceList", typeof(MenuItemsHandler))]
        public List<MenuItem> NetworkInterfaceMenuList()
        {
            List<MenuItem> result = new List<MenuItem>();

            // NetworkInterfaces returns dictionary values in no set order, so sorting by MAC
            // address gives the same item order for the same set of adapters.
            foreach (NetworkInterfaceInformation info in NetworkInterfaces().OrderBy(info => info.MACAddress))
            {

                // Each item uses SettingID as its id. Its text shows the name and, on a second
                // line, the first IP address, or "Disabled" when the adapter has none.
                MenuItem mi = new MenuItem(info.SettingID, info.Name, String.Format("{0}\n{1}", info.Name, info.IpAddressName()));
                // The info object travels in Tag so that SelectInterface can recover it from the
                // chosen item.
                mi.Tag = info;
                result.Add(mi);
            }

            // Recomputed on every listing, so the flag follows the latest set of adapters.
            this.NetworkInterfacesEmpty = result.Count == 0;

            return result;
        }

        #region NetworkInterfacesEmpty

        [MenuProperty("NetworkInterfacesEmpty")]
        readonly MenuProperty<bool> networkInterfacesEmpty = new MenuProperty<bool>(false);

        public bool NetworkInterfacesEmpty
        {
            get { return networkInterfacesEmpty.Value; }
            set { networkInterfacesEmpty.Value = value; }
        }

        #endregion

		#region SelectedInterface

		public NetworkInterfaceInformation SelectedInterface
		{
			get { return selectedInterface; }
			set
			{
				// This is a reference comparison: selecting the same object again does nothing, so
				// values already edited in the Current fields are not overwritten.
				if (this.selectedInterface != value)
				{
					this.selectedInterface = value;
					// Each list-backed field takes its first entry, or an empty string when the
					// list is empty.
					if (value != null)
					{
						CurrentName = value.Name;
						CurrentDHCP = value.DHCPEnabled;
						CurrentIpAddress = value.FirstIpAddress;
						CurrentSubnetMask = value.FirstSubnetMask;
						CurrentDnsServer = value.FirstDnsServer;
						CurrentDefaultGateway = value.FirstDefaultGateway;
					}
					else
					{
						CurrentName = "";
						CurrentDHCP = false;
						CurrentIpAddress = "";
						CurrentSubnetMask = "";
						CurrentDnsServer = "";
						CurrentDefaultGateway = "";
					}
				}
			}
		}

		#region SelectInterface

		[MenuAction("SelectInterface", typeof(MenuItemHandler))]
		public void SelectInterface(MenuItem selection)
		{
			// A Tag that is null or not a NetworkInterfaceInformation clears the selection and
			// every Current field.
			this.SelectedInterface = selection.Tag as NetworkInterfaceInformation;
		}


		#endregion

		#endregion

		#region CurrentName

		/// <summary>
		/// Each Current property below reads and writes the Value of a MenuProperty field
		/// registered under a SelectedInterface.* name.
		/// </summary>
		[MenuProperty("SelectedInterface.Name")]
		readonly MenuProperty<string> currentName = new MenuProperty<string>(string.Empty);
		public string CurrentName
		{
			get { return currentName.Value; }
			set { currentName.Value = value; }
		}

		#endregion

		#region CurrentDHCP

		[MenuProperty("SelectedInterface.DHCP")]
		readonly MenuProperty<bool> currentDHCP = new MenuProperty<bool>(false);
		public bool CurrentDHCP
		{
			get { return currentDHCP.Value; }
			set { currentDHCP.Value = value; }
		}

		#endregion

		#region CurrentIpAddress

		[MenuProperty("SelectedInterface.IpAddress")]
		readonly MenuProperty<string> currentIpAddress = new MenuProperty<string>(string.Empty);
		public string CurrentIpAddress
		{
			get { return currentIpAddress.Value; }
			set { currentIpAddress.Value = value; }
		}

		#endregion

		#region CurrentSubnetMask

		[MenuProperty("SelectedInterface.SubnetMask")]
		readonly MenuProperty<string> currentSubnetMask = new MenuProperty<string>(string.Empty);
		public string CurrentSubnetMask
		{
			get { return currentSubnetMask.Value; }
			set { currentSubnetMask.Value = value; }
		}

		#endregion

		#region CurrentDefaultGateway

		[MenuProperty("SelectedInterface.DefaultGateway")]
		readonly MenuProperty<string> currentDefaultGateway = new MenuProperty<string>(string.Empty);
		public string CurrentDefaultGateway
		{
			get { return currentDefaultGateway.Value; }
			set { currentDefaultGateway.Value = value; }
		}

		#endregion

		#region CurrentDnsServer

		[MenuProperty("SelectedInterface.DnsServer")]
		readonly MenuProperty<string> currentDnsServer = new MenuProperty<string>(string.Empty);
		public string CurrentDnsServer
		{
			get { return currentDnsServer.Value; }
			set { currentDnsServer.Value = value; }
		}

		#endregion

		#region SaveSettings

		[MenuAction("SelectedInterface.SaveSettings", typeof(VoidHandler))]
		public void SaveSettings()
		{
			// The job applies CurrentIpAddress and CurrentSubnetMask as edited in the menu. It
			// needs a selected interface, because the worker reads SelectedInterface.NICName.
			worker.RunWorkerAsync(Jobs.SetIp);
		}


		#endregion

		#region EnableDHCP

		[MenuAction("SelectedInterface.EnableDHCP", typeof(VoidHandler))]
		public void EnableDHCP()
		{
			// DHCP is enabled on the selected adapter whatever CurrentDHCP currently shows.
			worker.RunWorkerAsync(Jobs.EnableDHCP);
		}

		#endregion

		#region SetIpAddressTen

		[MenuAction("SelectedInterface.SetIpTen", typeof(VoidHandler))]
		public void SetIpAddressTen()
		{
			worker.RunWorkerAsync(Jobs.SetIpTen);
		}

		#endregion

		#region SetIpAddressTwo

		[MenuAction("SelectedInterface.SetIpTwo", typeof(VoidHandler))]
		public void SetIpAddressTwo()
		{
			worker.RunWorkerAsync(Jobs.SetIpTwo);
		}

		#endregion


		#region SaveSettingsInProgress

		/// <summary>
		/// Set to true and back to false only by worker_DoWork, on the background thread.
		/// </summary>
		[MenuProperty("SelectedInterface.SaveSettings.InProgress")]
		readonly MenuProperty<bool> saveSettingsInProgress = new MenuProperty<bool>(false);
		public bool SaveSettingsInProgress
		{
			get { return saveSettingsInProgress.Value; }
			set { saveSettingsInProgress.Value = value; }
		}

		#endregion

		#endregion

		#region Network Interfaces Methods

		/// <summary>
		/// Returns the MACAddress of the first IP-enabled adapter whose Caption equals nicName; a
		/// null or empty nicName matches the first IP-enabled adapter. When none match, it returns
		/// false and macAdresses stays null.
		/// </summary>
		public static bool GetMacAddress(string nicName, out string macAdresses)
        {
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            macAdresses = null;
            foreach (ManagementObject mo in mc.GetInstances())
            {
                if ((bool)mo["ipEnabled"] == true)
                {
                    if (mo["Caption"].Equals(nicName) || String.IsNullOrEmpty(nicName))
                    {
                        macAdresses = mo["MACAddress"] as String;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Only the first matching IP-enabled adapter is switched to DHCP. An empty name matches
        /// the first one, and nothing happens when none match.
        /// </summary>
        public static void EnableDHCP(string nicName)
        {
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            
            foreach (ManagementObject mo in mc.GetInstances())
            {
                if ((bool)mo["IPEnabled"] == true)
                {
                    if ((mo["Caption"].Equals(nicName)) || (nicName == ""))
                    {
                        mo.InvokeMethod("EnableDHCP", null);
                        return;
                    }
                }
            }
        }

        public static void SetIPAddress(string nicName, string IpAddresses, string SubnetMask, string Gateway, string DnsSearchOrder)
        {
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");

            foreach (ManagementObject mo in mc.GetInstances())
            {
                if ((bool)mo["IPEnabled"] == true)
                {
                    if (mo["Caption"].Equals(nicName) || String.IsNullOrEmpty(nicName))
                    {
                        ManagementBaseObject enableStatic = mo.GetMethodParameters("EnableStatic");
                        ManagementBaseObject setGateways = mo.GetMethodParameters("SetGateways");
                        ManagementBaseObject setDNS = mo.GetMethodParameters("SetDNSServerSearchOrder");

                        setGateways["DefaultIPGateway"] = new string[] {Gateway};
                        // The single gateway gets a cost metric of 1.
                        setGateways["GatewayCostMetric"] = new int[] { 1 };

                        enableStatic["IPAddress"] = IpAddresses.Split(new char[] { ',' });
                        enableStatic["SubnetMask"] = new string[] { SubnetMask };

                        setDNS["DNSServerSearchOrder"] = DnsSearchOrder.Split(new char[] { ',' });

                        // The three calls run in this order on the first matching adapter only,
                        // and then the method returns.
                        mo.InvokeMethod("EnableStatic", enableStatic, null);
                        mo.InvokeMethod("SetGateways", setGateways, null);
                        mo.InvokeMethod("SetDNSServerSearchOrder", setDNS, null);
                        return;
                    }
                }
            }
        }

        public static void AssignIPAddress(string nicName, Subnets subnet)
        {
            string ipAddress = "";
            const string subnetMask = "255.0.0.0";

            string macAddress;
            
            if (GetMacAddress(nicName, out macAddress))
            {
                // The MAC is split on colons into hex pairs, and the last three pairs become the
                // host octets. Example: 00:11:22:AB:CD:EF with Two gives (0xAB=171+43)%255=214,
                // 0xCD=205 and 0xEF=239, so 2.214.205.239. A fourth pair of FF gives
                // (255+43)%255=43.
                string[] availableRange = macAddress.Split(new char[] { ':' });
                switch (subnet)
                {
                    case Subnets.Two:
                        ipAddress = String.Format("2.{0}.{1}.{2}", (int.Parse(availableRange[3], System.Globalization.NumberStyles.HexNumber) + 43) % 255, int.Parse(availableRange[4], System.Globalization.NumberStyles.HexNumber), int.Parse(availableRange[5], System.Globalization.NumberStyles.HexNumber));
                        break;
                    case Subnets.Ten:
                        ipAddress = String.Format("10.{0}.{1}.{2}", (int.Parse(availableRange[3], System.Globalization.NumberStyles.HexNumber) + 43) % 255, int.Parse(availableRange[4], System.Globalization.NumberStyles.HexNumber), int.Parse(availableRange[5], System.Globalization.NumberStyles.HexNumber));
                        break;
                }

                // The generated address is applied with no gateway or DNS server; nothing happens
                // when no MAC address was found.
                SetIPAddress(nicName, ipAddress, subnetMask, String.Empty, String.Empty);
            }
        }

        public static List<NetworkInterfaceInformation> NetworkInterfaces()
        {
            // Keyed by SettingID; Dictionary.Add throws ArgumentException if two IP-enabled
            // entries share a SettingID.
            Dictionary<string, NetworkInterfaceInformation> dict = new Dictionary<string, NetworkInterfaceInformation>();

            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");

            foreach (ManagementObject entry in mc.GetInstances())
            {
                NetworkInterfaceInformation newInterface = new NetworkInterfaceInformation();

                // A new object is created for every adapter, but only IP-enabled ones are filled
                // and kept.
                if ((bool)entry["ipEnabled"] == true)
                {
                    newInterface.SettingID = entry["SettingID"] as string;
                    newInterface.NICName = entry["Caption"] as string;
                    newInterface.MACAddress = entry["MACAddress"] as string;
                    newInterface.DHCPEnabled = (bool)entry["DHCPEnabled"];

                    // An array is copied only when WMI returns it. Otherwise the list keeps its
                    // empty default, which the First* properties turn into an empty string.
                    if (entry["IPAddress"] != null)
                    {
                        newInterface.IpAddress = new List<string>((string[])entry["IPAddress"]);
                    }

                    if (entry["IPSubnet"] != null)
                    {
                        newInterface.SubnetMask = new List<string>((string[])entry["IPSubnet"]);
                    }

                    if (entry["DefaultIPGateway"] != null)
                    {
                        newInterface.DefaultGateway = new List<string>((string[])entry["DefaultIPGateway"]);
                    }

                    if (entry["DNSServerSearchOrder"] != null)
                    {
                        newInterface.DnsServer = new List<string>((string[])entry["DNSServerSearchOrder"]);
                    }

                    // The friendly name comes from the System.Net NetworkInterface whose Id equals
                    // the WMI SettingID; it stays null when no interface matches.
                    newInterface.Name = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                        .Where(i => i.Id == newInterface.SettingID)
                        .Select(i => i.Name).FirstOrDefault();

                    dict.Add(newInterface.SettingID, newInterface);
                }
            }

            return new List<NetworkInterfaceInformation>(dict.Values);
        }


        public override string XmlNodeName
        {
            get
            {
                return "networkController";
            }
        }


        /// <summary>
        /// The target network for AssignIPAddress, chosen by the SetIpTwo and SetIpTen jobs.
        /// </summary>
        public enum Subnets
        {
            Two,
            Ten,
            OneNineSix,
        }

        #endregion
    }
}
