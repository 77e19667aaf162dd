/*
 * Carries the state for monitoring one device: the device's identifier and a queue of fade engine
 * information records kept as a performance log.
 */
using System.Collections.Generic;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Console.Info
{
	/// <summary>
	/// State info for device monitor.
	/// </summary>
    public class DeviceMonitorStateInfo
        : Weltezo.Titan.Controllers.Info.StateInfo
    {
        public string DeviceId
        {
            get;
            set;
        }
        
        public Queue<FadeEngineInformation> PerfomanceLog
        {
        	get;
        	set;
        }
    }
}
