/*
 * Records one client's live DMX subscription to a universe, taking the caller's address and the
 * address the request arrived on from a WCF OperationContext. Instances serialize as data
 * contracts and compare equal by client address and universe only, so they can serve as set or
 * dictionary keys. The host address is stored as text and turned into an IPAddress only when asked
 * for, with empty or "localhost" meaning loopback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Weltezo.Acw.Ai;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class LiveDmxSubscriptionInfo
    {
        private const string Localhost = "localhost";

        public LiveDmxSubscriptionInfo()
        {
        }

        /// <summary>
        /// HostAddress is still empty at this point, so UpdateHostAddress always fills it from the
        /// request's Via URI. TimeStamp is local time.
        /// </summary>
        public LiveDmxSubscriptionInfo(int universe, OperationContext context)
        {
            if (context.IncomingMessageProperties.TryGetValue(RemoteEndpointMessageProperty.Name, out object remoteEndpointMessageProperty))
            {
                ClientAddress = ((RemoteEndpointMessageProperty)remoteEndpointMessageProperty).Address;
            }
            else
            {
                // This is a local instance, the client address is lost, so use localhost.
                ClientAddress = Localhost;
            }

            Universe = universe;
            UpdateHostAddress(context);
            TimeStamp = DateTime.Now;
        }

        public LiveDmxSubscriptionInfo(LiveDmxSubscriptionInfo other)
        {
            ClientAddress = other.ClientAddress;
            Universe = other.Universe;
            HostAddress = other.HostAddress;
            TimeStamp = other.TimeStamp;
        }

        /// <summary>
        /// Select is lazy, so new instances with fresh timestamps are built on every enumeration,
        /// and the context must still be usable when that happens.
        /// </summary>
        public static IEnumerable<LiveDmxSubscriptionInfo> GetSubscriptionInfo(IEnumerable<int> universes, OperationContext context)
        {
            return universes.Select(universe => new LiveDmxSubscriptionInfo(universe, context));
        }

        [DataMember]
        public string ClientAddress { get; set; }

        [DataMember]
        public int Universe { get; set; }

        [DataMember]
        public string HostAddress { get; set; }

        [DataMember]
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// TimeStamp is also ignored, so a renewed subscription equals its earlier copy.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Because obj is typed as object, this compares references rather than calling the
            // overloaded operator, so it cannot recurse.
            if (this == obj)
            {
                return true;
            }

            if (!(obj is LiveDmxSubscriptionInfo otherInfo))
            {
                return false;
            }

            // Don't bother with comparing HostAddress, as there is a corner case when
            // 2 clients with the same IP (i.e. Titan GUI and ACW running on the same machine)
            // have a different host address (i.e. localhost for Titan GUI, but real IP for ACW).
            return otherInfo.ClientAddress == ClientAddress &&
                   otherInfo.Universe == Universe;
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields Equals compares, so equal instances hash alike.
            return ClientAddress.GetHashCode() ^ Universe.GetHashCode();
        }

        public static bool operator ==(LiveDmxSubscriptionInfo a, LiveDmxSubscriptionInfo b)
        {
            // The casts force reference comparison with null, which keeps this operator from
            // calling itself.
            if ((object)a == null)
            {
                return (object)b == null;
            }

            return a.Equals(b);
        }

        public static bool operator !=(LiveDmxSubscriptionInfo a, LiveDmxSubscriptionInfo b)
        {
            return !(a == b);
        }

        private bool IsLoopbackAddress(string address)
        {
            return string.IsNullOrEmpty(address) || address.Equals(Localhost, StringComparison.InvariantCultureIgnoreCase);
        }

        public IPAddress GetHostAddress()
        {
            // A null or empty value and "localhost" in any casing both map to 127.0.0.1.
            if (IsLoopbackAddress(HostAddress))
            {
                return IPAddress.Loopback;
            }

            // Any value other than empty or "localhost" is either a literal IP address or a host
            // name that is resolved through DNS.
            if (IPAddress.TryParse(HostAddress, out IPAddress address))
            {
                return address;
            }

            // When a name resolves to several addresses, the first one DNS returns is used.
            return Dns.GetHostAddresses(HostAddress).First();
        }

        /// <summary>
        /// Fills in the host address only when it is unset, so a value that is already there is
        /// kept.
        /// </summary>
        public void UpdateHostAddress(OperationContext context)
        {
            if (string.IsNullOrEmpty(HostAddress))
            {
                HostAddress = context.IncomingMessageProperties.Via.Host;
            }
        }

        public LiveDmxSubscriptionInfo CloneWithoutHost()
        {
            // Copies every field and then clears HostAddress, so a later UpdateHostAddress call
            // sets it again from a new context.
            return new LiveDmxSubscriptionInfo(this) { HostAddress = null };
        }

        /// <summary>
        /// True for the "localhost" fallback that the constructor uses when no remote endpoint is
        /// known.
        /// </summary>
        public bool IsLocalClient()
        {
            return IsLoopbackAddress(ClientAddress);
        }
    }
}
