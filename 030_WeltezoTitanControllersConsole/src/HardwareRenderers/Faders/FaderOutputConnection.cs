/*
 * Links one input socket to a fader merger. SetLevel passes the level on, tagged with the socket's
 * priority, so the merger can choose between sockets.
 */
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Faders
{
	public class FaderOutputConnection : HardwareOutputConnection
	{
		public FaderOutputConnection(HardwareOutputConnectionMerger output, HardwareGroup.InputSocket socket)
			: base(output, socket)
		{
		}

		protected FaderOutputConnectionMerger FaderMerger => Merger as FaderOutputConnectionMerger;

		public void SetLevel(float level, bool forceChange)
		{
			FaderMerger.SetLevel(Socket.Priority, level, forceChange);
		}
	}
}
