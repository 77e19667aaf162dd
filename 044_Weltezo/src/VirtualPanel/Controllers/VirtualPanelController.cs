/*
 * Keeps named panel buttons and rollers in maps and forwards button presses to the USB bridge.
 * GetInstance lazily creates one shared instance that the Options dialog also uses. BindButton
 * files names starting with "Page" or "Bank" into extra groups, which SelectPage and SelectBank
 * light by number. Setting Locked enables or disables every bound button and makes PressButton
 * drop presses. ClearAll empties every map and the bridge's registrations, so controls must be
 * bound again afterward.
 */
using VirtualPanel.Controllers;

namespace VirtualPanel.Controllers
{
	internal class VirtualPanelController
	{
		private static VirtualPanelController instance;

		private UsbBridge.UsbPanelBridge usbBridge;

		private System.Collections.Generic.Dictionary<string, Weltezo.VirtualPanel.ButtonControl> buttons;

		private System.Collections.Generic.Dictionary<string, Weltezo.VirtualPanel.ButtonControl> pageButtons;

		private System.Collections.Generic.Dictionary<string, Weltezo.VirtualPanel.ButtonControl> bankButtons;

		/// <summary>
		/// Pressed state per name; BindButton adds each name here set to false, and PressButton
		/// records later presses.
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
				return locked;
			}
			set
			{
				locked = value;
				// Only buttons bound so far change here; BindButton applies the flag to buttons
				// bound later.
				UpdateLockState(value);
			}
		}

        public VirtualPanelController()
		{
			usbBridge = UsbBridge.UsbPanelBridge.GetInstance();
			buttons = new System.Collections.Generic.Dictionary<string, Weltezo.VirtualPanel.ButtonControl>();
			pageButtons = new System.Collections.Generic.Dictionary<string, Weltezo.VirtualPanel.ButtonControl>();
			bankButtons = new System.Collections.Generic.Dictionary<string, Weltezo.VirtualPanel.ButtonControl>();
			buttonStates = new System.Collections.Generic.Dictionary<string, bool>();
			rollers = new System.Collections.Generic.Dictionary<string, Weltezo.VirtualPanel.RollerControl>();
			initialized = true;
		}

		public void PressButton(Weltezo.VirtualPanel.ButtonControl e, int m)
		{
			// A locked panel sends no keys.
			if (locked || !initialized)
			{
				return;
			}
			// Any nonzero m counts as pressed, so m = 2 stores true, while the bridge still gets m
			// itself.
			buttonStates[e.Name] = m != 0;
			usbBridge.UpdateScreen(e.PanelId, e.Name, m, 1);
		}

		public void ResetButtons()
		{
			// The keys are copied to a list so the dictionary can be written while looping.
			foreach (var name in new System.Collections.Generic.List<string>(buttonStates.Keys))
			{
				buttonStates[name] = false;
				buttons[name].ButtonState(0);
			}
		}

		public void SelectPage(int e)
		{
			Select(pageButtons, e);
		}

		public void SelectBank(int e)
		{
			Select(bankButtons, e);
		}

		public void BindButton(string e, Weltezo.VirtualPanel.ButtonControl m)
		{
			// Page and bank buttons are named Page1, Page2... and Bank1, Bank2...
			buttons[e] = m;
			buttonStates[e] = false;
			// "Page" is tested first, so a name goes into at most one group; binding a name again
			// replaces its entry in each map.
			if (e.StartsWith("Page"))
			{
				pageButtons[e] = m;
			}
			else if (e.StartsWith("Bank"))
			{
				bankButtons[e] = m;
			}
			// A new button takes the current lock state at once.
			m.Enabled = !locked;
			usbBridge.RegisterButton(e, m);
		}

		public void ClearAll()
		{
			buttons.Clear();
			pageButtons.Clear();
			bankButtons.Clear();
			buttonStates.Clear();
			rollers.Clear();
			// The bridge's registrations are dropped too, so a later BindButton registers afresh.
			usbBridge.ClearButtons();
		}

		public bool HasButton(string e)
		{
			return buttons.ContainsKey(e);
		}

		public void Refresh()
		{
			foreach (var button in buttons.Values)
			{
				button.Invalidate();
			}
			RefreshRollers();
		}

		public void BindRoller(Weltezo.VirtualPanel.RollerControl e, string m)
		{
			rollers[m] = e;
		}

		public void RefreshRollers()
		{
			foreach (var roller in rollers.Values)
			{
				roller.Invalidate();
			}
		}

		public void SetRollerValue(string e, int m)
		{
			Weltezo.VirtualPanel.RollerControl roller;
			// An unknown roller name is ignored.
			if (rollers.TryGetValue(e, out roller))
			{
				roller.Value = m;
			}
		}

		private void UpdateLockState(bool e)
		{
			foreach (var button in buttons.Values)
			{
				button.Enabled = !e;
			}
		}

		public static VirtualPanelController GetInstance()
		{
			if (instance == null)
			{
				instance = new VirtualPanelController();
			}
			return instance;
		}

		/// <summary>
		/// Lights the numbered button of a group (Page2 for 2) and puts out the others.
		/// </summary>
		private void Select(System.Collections.Generic.Dictionary<string, Weltezo.VirtualPanel.ButtonControl> group, int number)
		{
			foreach (var pair in group)
			{
				// Substring(4) drops the four-letter prefix and compares the rest as text, so
				// number 12 lights "Page12" but would not match "Page012".
				pair.Value.ChangeLEDLevel(pair.Key.Substring(4) == number.ToString() ? 1 : 0);
			}
		}
	}
}
