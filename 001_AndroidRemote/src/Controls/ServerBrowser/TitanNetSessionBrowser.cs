/*
 * Shows the device's current Wi-Fi name, IP address and subnet mask above a list of discovered
 * sessions, and fires an action event when one is picked. Connectivity broadcasts refresh the
 * network fields and restart the controller's discovery polling. The controller's
 * ServerListChanged event refills the list, and both paths are marshalled onto the UI thread with
 * Post. Assigning Controller, directly or through the "Controller" property, moves the event
 * subscription and polling from the old controller to the new one. Dispose detaches both the
 * controller and the static connectivity subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Weltezo.Acw.Titan;
using Weltezo.General;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Droid.Layout;
using Weltezo.Titan;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Session;
using Java.Math;

namespace AndroidRemote.Controls.ServerBrowser
{
    public class TitanNetSessionBrowser : ScreenControl
    {
        public const String ControlId = "TitanNetBrowser";

        /// <summary>
        /// Owns the registered event. Replacing it through Provider disposes the previous one.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();

        private TextView NetworkNameText;
        private TextView IpAddressText;
        private TextView SubnetText;
        private ListView ServerList;
        private TitanNetServerListAdaptor listAdapter;

        /// <summary>
        /// Backing list handed to the adapter at construction. FillServerList changes the rows only
        /// through the adapter's Clear and Add.
        /// </summary>
        private List<ISessionInfo> sessions = new List<ISessionInfo>();

        private TitanEngineController controller;

        public TitanNetSessionBrowser(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public TitanNetSessionBrowser(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        protected ActionProvider Provider
        {
            get
            {
                return actionProvider;
            }
            set
            {
                if (actionProvider != null)
                {
                    actionProvider.Dispose();
                }

                actionProvider = value;
            }
        }

        protected void RegisterInterfaces()
        {
            Provider.TryRegisterEvent("TitanNetBrowser.ServerSelected");
        }

        /// <summary>
        /// Registers the event before inflating, and reads the network info before Controller can
        /// be set, so this first UpdateNetworkInformation skips the discovery restart.
        /// </summary>
        private void Initialize()
        {
            RegisterInterfaces();

            Inflate(Context, Resource.Layout.title_net_session_browser, this);

            NetworkNameText = FindViewById<TextView>(Resource.Id.network_name);
            IpAddressText = FindViewById<TextView>(Resource.Id.ip_address);
            SubnetText = FindViewById<TextView>(Resource.Id.subnet_value);
            ServerList = FindViewById<ListView>(Resource.Id.session_list);

            UpdateNetworkInformation();

            // The static event keeps this view reachable until Dispose unsubscribes it.
            ConnectivityChangeReciver.ConnectivityChange += ConnectivityChangeReciver_ConnectivityChange;

            listAdapter = new TitanNetServerListAdaptor(Context, Resource.Layout.titanNetSessionListFooter, this.sessions);
            ServerList.Adapter = listAdapter;
            ServerList.ItemClick += ServerList_ItemClick;
        }

        void ServerList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                // Publishes the selected session's Id under the parameter name sessionId. Failures
                // are logged rather than escaping the click handler.
                ContextExecutor.BeginFireEvent("TitanNetBrowser.ServerSelected", 
                    new ActionParameter("sessionId", listAdapter.GetItem(e.Position).Id));
            }
            catch(System.Exception xcp)
            {
                ExceptionManager.LogException(xcp, System.Diagnostics.TraceEventType.Critical);
            }
        }

        void ConnectivityChangeReciver_ConnectivityChange(object sender, EventArgs e)
        {
            // Posted so the views are updated on the view's UI thread in a later message-loop
            // pass.
            this.Post(() => {
                UpdateNetworkInformation();
            });
        }

        private void UpdateNetworkInformation()
        {
            var wifi = this.Context.GetSystemService(Context.WifiService) as Android.Net.Wifi.WifiManager;

            var info =  wifi.ConnectionInfo;

            // Missing connection info or a blank SSID shows the not-connected text and clears the
            // address.
            if(info != null && !string.IsNullOrWhiteSpace(info.SSID))
            {
                NetworkNameText.Text = info.SSID;
                IpAddressText.Text = IntIpAddressToString(info.IpAddress);
            }
            else
            {
                NetworkNameText.Text = "Not Connected";
                IpAddressText.Text = string.Empty;
            }

            var dhcpInfo = wifi.DhcpInfo;

            // The mask is shown only while the Wi-Fi connection has a non-zero address; otherwise
            // the field is cleared.
            if (dhcpInfo != null && info != null && info.IpAddress != 0)
            {
                SubnetText.Text = IntIpAddressToString(dhcpInfo.Netmask);
            }
            else
            {
                SubnetText.Text = string.Empty;
            }

            // Stops, resets and restarts polling so discovery starts afresh on the new network.
            // Skipped while no controller is attached.
            if(Controller != null)
            {
                Controller.StopPollingTitanNet();
                Controller.ResetDiscovery();
                Controller.StartPollingTitanNet();
            }
        }

        /// <summary>
        /// Converts the integer to bytes through Java BigInteger, whose ToByteArray is big-endian
        /// and minimal, then reverses them so the lowest-order byte becomes the first octet.
        /// Example: 0x0100A8C0 gives [01,00,A8,C0], which reverses to 192.168.0.1. 0xA8C0 gives
        /// [00,A8,C0], where the leading byte keeps the value positive; reversed and padded with
        /// one zero, it becomes 192.168.0.0.
        /// </summary>
        private static string IntIpAddressToString(int ipAddress)
        {
            var bytes = Java.Math.BigInteger.ValueOf(ipAddress).ToByteArray();

            byte[] ipbytes;

            // need to throw away the extra byte in certain cases, and reverse the order to make it a good ip order.
            if(bytes.Length == 5 || bytes.Length == 17)
            {
                ipbytes = bytes.Reverse().Skip(1).ToArray();
            }
            else if (bytes.Length < 4)
            {
                ipbytes = bytes.Reverse().Concat(Enumerable.Repeat((byte)0, 4 - bytes.Length)).ToArray();
            }
            else
            {
                ipbytes = bytes.Reverse().ToArray();
            }

            return new System.Net.IPAddress(ipbytes).ToString();
        }

        /// <summary>
        /// Swapping controllers stops polling on the old one and unhooks it before hooking the new
        /// one. Setting the same instance again does nothing.
        /// </summary>
        public TitanEngineController Controller
        {
            get
            {
                return controller;
            }
            set
            {
                if(controller != value)
                {
                    if(controller != null)
                    {
                        controller.StopPollingTitanNet();
                        controller.ServerListChanged -= controller_ServerListChanged;
                    }

                    controller = value;

                    if(controller != null)
                    {
                        controller.ServerListChanged += controller_ServerListChanged;
                        controller.StartPollingTitanNet();

                        Action action = null;

                        action = () =>
                        {
                            try
                            {
                                this.FillServerList();
                            }
                            catch(Exception xcp)
                            {
                                ExceptionManager.LogException(xcp, System.Diagnostics.TraceEventType.Error);
                            }
                        };

                        // Posts an initial fill so the list shows the controller's current
                        // ServerList without waiting for a ServerListChanged event.
                        this.Post(action);
                    }
                }
            }
        }

        void controller_ServerListChanged(object sender, EventArgs e)
        {
            this.Post(() =>
            {
                try
                {
                    FillServerList();
                }
                catch (Exception xcp)
                {
                    ExceptionManager.LogException(xcp, System.Diagnostics.TraceEventType.Error);
                }
            });
        }

        /// <summary>
        /// Rebuilds the rows from scratch, sorted by session Id, then notifies the list once. With
        /// no controller, or a null server list, the current rows are left untouched.
        /// </summary>
        private void FillServerList()
        {
            if(Controller != null && Controller.ServerList != null)
            {
                listAdapter.Clear();

                foreach(var session in Controller.ServerList.OrderBy(k=>k.Id))
                {
                    listAdapter.Add(session);
                }

                listAdapter.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// A "Controller" value of any other type becomes null through the as-cast, which detaches
        /// the current controller.
        /// </summary>
        protected override void PropertiesChanged()
        {
             ActionParameter param;

            if (Properties.TryGetValue("Controller", out param))
            {
                this.Controller = param.Value as TitanEngineController;
            }
        }

        /// <summary>
        /// Unsubscribes the static event first. Assigning null then stops polling and unhooks the
        /// controller before the base dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ConnectivityChangeReciver.ConnectivityChange -= ConnectivityChangeReciver_ConnectivityChange;

            this.Controller = null;

            base.Dispose(disposing);
        }
    }
}
