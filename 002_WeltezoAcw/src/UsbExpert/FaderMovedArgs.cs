/*
 * Carries a list of fader items; the copy constructor gives the copy its own list.
 */
using System.Collections.Generic;

namespace Weltezo.Acw.UsbExpert
{
	public class FaderMovedArgs : AcwService
	{
		public List<PanelItemArgs> Faders;
		public FaderMovedArgs()
			: base()
		{
			Faders = new List<PanelItemArgs>();
		}
		public FaderMovedArgs(FaderMovedArgs Source)
			: base()
		{
			// Only the list is new: it holds the same PanelItemArgs objects as Source, and a null
			// Source throws here.
			Faders = new List<PanelItemArgs>(Source.Faders);
		}
	};
}
