using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.ServiceModel.Channels;


namespace Weltezo.Acw
{
    /// <summary>
    /// Assist with establishing WCF connections, Most importantly check for whether an endpoint is reachable to reduce delays with doomed connection attempts.
    /// </summary>
    public static class ConnectionHelper
    {
        /// <summary>
        /// Check whether the address is reachable from here.
        /// 
        /// Useful to get quick and early feedback whether a connected system is running or shutdown.
        /// Loopback addresses are always reachable; IP hosts are pinged, with one retry.
        /// 
        /// </summary>
        public static bool CheckReachability( this EndpointAddress remoteAddress )
        {
            // Loopback hosts are treated as reachable without a ping.
            if( remoteAddress.Uri.IsLoopback )
                return true;

            string iPAddress = remoteAddress.Uri.DnsSafeHost;
            System.Net.IPAddress targetAddress = null;

            // Only literal IP addresses are pinged; a host name fails to parse and the method
            // returns false.
            if( System.Net.IPAddress.TryParse( iPAddress, out targetAddress ) )
            {
                var pingSender = new System.Net.NetworkInformation.Ping();
                PingReply reply = null;

                try
                {
                    // Worst case is two 300 ms pings, about 600 ms before giving up.
                    reply = pingSender.Send( targetAddress, 300 ); // allow up to 300 ms
                    if( reply != null && reply.Status != IPStatus.Success )
                        reply = pingSender.Send( targetAddress, 300 ); // retry once

                }
                catch( Exception ) { }

                // Any exception from Ping leaves reply null, which is reported as unreachable.
                if( reply != null )
                    return ( reply.Status == IPStatus.Success );
            }

            return false;
        }
    }
}
