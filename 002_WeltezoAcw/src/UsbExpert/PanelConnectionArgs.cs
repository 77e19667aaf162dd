/*
 * Carries only the id of the panel an event refers to.
 */
namespace Weltezo.Acw.UsbExpert
{
	public class PanelConnectionArgs : AcwService
	{
		public int PanelId;
	}
}
