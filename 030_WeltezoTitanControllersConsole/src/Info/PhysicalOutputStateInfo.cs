/*
 * Carries the state for monitoring one physical output: its RDMnet endpoint information, the IP
 * endpoint and RDMnet socket used to reach it, and the key that identifies it. All four are plain
 * settable properties with no checks.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Acn.RdmNet.Sockets;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Console.Dmx;

namespace Weltezo.Titan.Controllers.Console.Info
{
	/// <summary>
	/// State info for monitoring.
	/// </summary>
    public class PhysicalOutputStateInfo
        : Weltezo.Titan.Controllers.Info.StateInfo
    {
        public RdmNetEndpointInformation Info
        {
        	get;
        	set;
        }
        
        public IPEndPoint Endpoint
        {
        	get;
        	set;
        }
        
        public RdmNetSocket Socket
        {
        	get;
        	set;
        }
        
        public PhysicalOutputKey Key
        {
        	get;
        	set;
        }
    }
}
