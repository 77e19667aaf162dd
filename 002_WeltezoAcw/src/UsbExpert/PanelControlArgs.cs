/*
 * Pairs a panel id with one int whose meaning depends on the raising event.
 */
namespace Weltezo.Acw.UsbExpert
{
	public class PanelControlArgs : AcwService
	{
		public int PanelId;
		public int Value;
	}
}
