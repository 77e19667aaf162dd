/*
 * Carries a status id, message, optional exception and a PanelInfo created with each instance.
 */
using System;

namespace Weltezo.Acw.UsbExpert
{
	public class PanelStatusArgs : AcwService
	{
		public int StatusId;
		public string Message;
		public Exception Ex;

		public PanelInfo PanelInformation = new PanelInfo();
	}
}
