/*
 * Opens one sACN receiving socket for each IPv4 unicast address that is up, not loopback and has a
 * mask, and turns changed DMX slot levels into stimuli raised through a static event. Universe
 * membership is counted by owner name in memberUniverses: the multicast group is joined on every
 * socket when a universe gains its first owner, and dropped when the last owner leaves. The
 * learn-universe menu property is one such owner. Reset rebuilds all sockets at construction and
 * whenever machine addresses change, then rejoins each universe that still has owners.
 */
namespace Weltezo.Titan.Controllers.Console.Dmx
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Xml;

    using global::Acn.Packets.Dmp;
    using global::Acn.Packets.sAcn;
    using global::Acn.Rdm;
    using global::Acn.Sockets;

    using Weltezo.Acw;
    using Weltezo.General.ExceptionHandling;
    using Weltezo.Menus;
    using Weltezo.Menus.Triggers;
    using Weltezo.Titan.Controllers.Console.Triggers;

    [MenuProvider("NetworkInputs")]
    public class NetworkInputController : Controller
    {
        /// <summary>
        /// Owner name used for the learn universe, so it counts as one owner beside any other
        /// callers of JoinSAcnUniverse.
        /// </summary>
        const string LearnUniverseOwnerName = "Learn";

        /// <summary>
        /// A value of 0 or less means no learn universe, since the change handler only joins or
        /// leaves positive values.
        /// </summary>
        [MenuProperty("SAcn.LearnUniverse")]
        readonly MenuProperty<int> learnUniverse = new MenuProperty<int>(0);

        List<StreamingAcnSocket> sAcnSockets = new List<StreamingAcnSocket>();

        /// <summary>
        /// Maps universe to the owners that want it. After the last owner leaves, an empty set
        /// stays in the map, and JoinAllSAcnUniverses skips it.
        /// </summary>
        Dictionary<int, HashSet<string>> memberUniverses = new Dictionary<int, HashSet<string>>();
        /// <summary>
        /// Being static, it is raised by every instance, and subscribers need no reference to a
        /// controller.
        /// </summary>
        public  static event EventHandler<StimulusEventArgs> StimulusEvent;
        public NetworkInputController()
        {
            this.RegisterInterfaces();
            this.Reset();

            // A controller constructed later replaces this one in that static field.
            SAcnStimulusAdaptor.networkInputController = this;

            // Unsubscribed in Dispose; the static event would otherwise keep this instance
            // reachable and keep calling Reset.
            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += this.NetworkChange_NetworkAddressChanged;
        }

      


        /// <summary>
        /// Passes false so owners survive and are rejoined on the rebuilt sockets. Exceptions are
        /// logged because this handler runs outside any caller's try block.
        /// </summary>
        void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            try
            {
                this.Reset(false);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        public override void RegisterInterfaces()
        {
            this.Provider.RegisterProvider(this);
        }

        #region Networking

        public override void Reset()
        {
            base.Reset();
            this.Reset(true);
        }

        /// <summary>
        /// With clearUniverses true, all memberships are dropped and owners forgotten first, so the
        /// final JoinAllSAcnUniverses has nothing to rejoin.
        /// </summary>
        private void Reset(bool clearUniverses)
        {
            if (clearUniverses)
            {
                this.LeaveAllSAcnUniverse();
            }


            // Old sockets are disposed and forgotten before new ones are made, so each address
            // ends up with exactly one socket.
            foreach (var socket in this.sAcnSockets)
            {
                socket.Dispose();
            }

            this.sAcnSockets.Clear();

            // We create the sockets on all valid networkInterfaces.
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces().Where(item => item.OperationalStatus == OperationalStatus.Up))
            {
                // A failure on one interface is logged and the loop moves on, so the other
                // interfaces still get sockets.
                try
                {
                    for (int i = 0; i < networkInterface.GetIPProperties().UnicastAddresses.Count; i++)
                    {
                        var address = networkInterface.GetIPProperties().UnicastAddresses[i];

                        // An interface with two qualifying IPv4 addresses gets two sockets.
                        if (address.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address.Address) && address.IPv4Mask != null)
                        {
                            // Each socket gets a fresh Guid, so a rebuild gives it a new identity.
                            var socket = new StreamingAcnSocket(Guid.NewGuid(), "Weltezo Titan Panel");
                            socket.UnhandledException += this.OnUnhandledException;
                            socket.NewPacket += this.sAcnSocket_NewPacket;
                            socket.Open(address.Address);

                            this.sAcnSockets.Add(socket);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
                }
            }

            JoinAllSAcnUniverses();
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionManager.LogException((Exception)e.ExceptionObject, System.Diagnostics.TraceEventType.Error);
        }

        /// <summary>
        /// Memberships are not dropped here; the sockets are only disposed.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged -= this.NetworkChange_NetworkAddressChanged;

            foreach (var sAcnSocket in this.sAcnSockets)
            {
                sAcnSocket.Dispose();
            }

            this.sAcnSockets.Clear();
        }


        /// <summary>
        /// Passes this controller as sender. Nothing happens when no one subscribes.
        /// </summary>
        private void StimulusRecieved(Stimulus stimulusEvent)
        {
            if(StimulusEvent !=null)
                StimulusEvent(this, new StimulusEventArgs() { StimulusData = stimulusEvent });
        }

        #endregion // Networking

        #region Menu Items

        #region First Universe used for learning

        public int LearnUniverse
        {
            get
            {
                return this.learnUniverse.Value;
            }
            set
            {
                this.learnUniverse.Value = value;
            }
        }

        /// <summary>
        /// The cast expects ActionParameterChangedEventArgs&lt;int&gt; and throws
        /// InvalidCastException on other args. Example: going from 3 to 5 removes "Learn" from
        /// universe 3 and adds it to 5; going from 0 to 5 only joins.
        /// </summary>
        [MenuPropertyChanged("SAcn.LearnUniverse")]
        protected void CurrentPropertySectionIdChanged(object sender, EventArgs a)
        {
            var args = (ActionParameterChangedEventArgs<int>)a;

            if (args.OldValue > 0)
            {
                LeaveSAcnUniverse(NetworkInputController.LearnUniverseOwnerName, args.OldValue);
            }

            if (args.NewValue > 0)
            {
                JoinSAcnUniverse(NetworkInputController.LearnUniverseOwnerName, args.NewValue);
            }
        }

        #endregion // First Universe used for learning

        #endregion // Menu Items

        #region sAcn Multicasting

        /// <summary>
        /// Example: "Learn" joining universe 5 first makes every socket join it, and a second owner
        /// then only joins the set. Adding the same owner twice changes nothing, because HashSet
        /// ignores the duplicate.
        /// </summary>
        public void JoinSAcnUniverse(string owner, int universe)
        {
            HashSet<string> owners;

            if (!this.memberUniverses.TryGetValue(universe, out owners))
            {
                owners = new HashSet<string>();
                this.memberUniverses[universe] = owners;
            }

            if (owners.Count == 0)
            {
                foreach (var sAcnSocket in this.sAcnSockets)
                {
                    sAcnSocket.JoinDmxUniverse(universe);
                }
            }

            owners.Add(owner);
        }

        /// <summary>
        /// Dropping happens only when this removal leaves the set empty. An unknown universe does
        /// nothing.
        /// </summary>
        public void LeaveSAcnUniverse(string owner, int universe)
        {
            HashSet<string> owners;

            if (this.memberUniverses.TryGetValue(universe, out owners))
            {
                owners.Remove(owner);

                if (owners.Count == 0)
                {
                    foreach (var sAcnSocket in this.sAcnSockets)
                    {
                        sAcnSocket.DropDmxUniverse(universe);
                    }
                }
            }
        }
        /// <summary>
        /// Drops every universe in the map whatever its owner count. An InvalidOperationException
        /// from one socket skips the remaining sockets for that universe only.
        /// </summary>
        public void LeaveAllSAcnUniverse()
        {
            foreach (var entry in this.memberUniverses)
            {
                try
                {
                    foreach (var sAcnSocket in this.sAcnSockets)
                    {
                        sAcnSocket.DropDmxUniverse(entry.Key);
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }

            this.memberUniverses.Clear();
        }

        #endregion // sAcn Multicasting

        #region sAcn Incoming Data

        protected void JoinAllSAcnUniverses()
        {
            foreach (var entry in this.memberUniverses)
            {
                if (entry.Value.Count > 0)
                {
                    foreach (var sAcnSocket in this.sAcnSockets)
                    {
                        sAcnSocket.JoinDmxUniverse(entry.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Last reported level per absolute channel key. Reset never clears it, so after sockets
        /// are rebuilt only levels that differ are reported again.
        /// </summary>
        Dictionary<int, byte> DmxHistory = new Dictionary<int, byte>(2048);

        protected void sAcnSocket_NewPacket(object sender, NewPacketEventArgs<StreamingAcnDmxPacket> e)
        {
            try
            {
                // Only the null start code (dimmer levels) is handled; packets with other start
                // codes are ignored.
                if (e.Packet.Dmx.Data[0] == 0)
                {
                    // channel starts at the start code's position. With M as MaxUniverseAddress,
                    // universe 2 begins at 2M. Its start code is skipped, and slot n gets the key
                    // 2M + n − 1.
                    int channel = e.Packet.Framing.Universe * DmxAssignment.MaxUniverseAddress;

                    foreach (var data in e.Packet.Dmx.Data)
                    {
                        // This skips the start-code byte of every universe, whose key would be
                        // the last slot of the previous universe.
                        if (channel > e.Packet.Framing.Universe * DmxAssignment.MaxUniverseAddress)
                        {
      

                            // An unseen key also counts as a change, so the first packet of a
                            // universe reports every slot.
                            if (!this.DmxHistory.TryGetValue(channel - 1, out byte previousData) || previousData != data)
                            {
                                this.DmxHistory[channel - 1] = data;

                                var source = new SAcnChangeEvent
                                {
                                    Address = new DmxAssignment(channel - 1),
                                    RawLevel = data,
                                    TimeStamp = DateTime.UtcNow
                                };

                                StimulusRecieved(source);
                            }
                        }

                        // Advances for every byte, the start code included, which keeps the
                        // slot-to-key offset above.
                        channel++;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        #endregion // sAcn Incoming Data

        #region Xml Serialization

        public override string XmlNodeName
        {
            get
            {
                return "NetworkInput";
            }
        }

        /// <summary>
        /// Adds nothing beyond the base loading.
        /// </summary>
        public override void Load(XmlNode node, out bool titanUpdated)
        {
            base.Load(node, out titanUpdated);
        }
    }

    #endregion // Xml Serialization

    /// <summary>
    /// Tuple's structural equality and hashing over device id and endpoint make the key usable in
    /// dictionaries and sets.
    /// </summary>
    public class PhysicalOutputKey : Tuple<UId, int>
    {
        public PhysicalOutputKey(UId deviceId, int endpointId) : base(deviceId, endpointId) { }
        public UId DeviceId => this.Item1;
        public int EndpointId => this.Item2;
    }
}
