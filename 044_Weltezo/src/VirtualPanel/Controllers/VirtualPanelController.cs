using VirtualPanel.Controllers;

namespace VirtualPanel.Controllers
{
	/// <summary>
	/// Keeps the panel's on-screen buttons, page buttons, bank buttons and rollers, each keyed by a
	/// string name, together with the USB bridge to the desk.
	/// </summary>
	internal class VirtualPanelController
	{
		private static VirtualPanelController instance;

		private UsbBridge.UsbPanelBridge usbBridge;

		private System.Collections.Generic.Dictionary<string, Weltezo.VirtualPanel.ButtonControl> buttons;

		private System.Collections.Generic.Dictionary<string, Weltezo.VirtualPanel.ButtonControl> pageButtons;

		private System.Collections.Generic.Dictionary<string, Weltezo.VirtualPanel.ButtonControl> bankButtons;

		/// <summary>
		/// Holds a bool per button name, stored apart from the ButtonControl objects.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, bool> buttonStates;

		private System.Collections.Generic.Dictionary<string, Weltezo.VirtualPanel.RollerControl> rollers;

		private bool locked;

		private string panelName;

		private bool initialized;

		public bool Locked
		{
			get
			{
				return true;
			}
			set
			{
			}
		}

        public VirtualPanelController()
		{
		}

		public void PressButton(Weltezo.VirtualPanel.ButtonControl e, int m)
		{
		}

		public void ResetButtons()
		{
		}

		public void SelectPage(int e)
		{
		}

		public void SelectBank(int e)
		{
		}

		public void BindButton(string e, Weltezo.VirtualPanel.ButtonControl m)
		{
		}

		public void ClearAll()
		{
		}

		public bool HasButton(string e)
		{
			return true;
		}

		public void Refresh()
		{
		}

		public void BindRoller(Weltezo.VirtualPanel.RollerControl e, string m)
		{
		}

		public void RefreshRollers()
		{
		}

		public void SetRollerValue(string e, int m)
		{
		}

		private void UpdateLockState(bool e)
		{
		}

		public static VirtualPanelController GetInstance()
		{
			return null;
		}
	}
}
