/*
 * Carries a panel id, key code and key state for a key event.
 */
namespace Weltezo.Acw.UsbExpert
{
	public class KeyPressArgs : AcwService
	{
		public int PanelId;
		public int KeyCode;
		public int KeyState;
	}
}
