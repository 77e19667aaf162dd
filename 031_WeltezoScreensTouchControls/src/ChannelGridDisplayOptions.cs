/*
 * Holds plain settable options for how grid items are shown: delay-time and palette flags, the
 * display style (Levels by default), the number style and time-code display mode.
 */
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using System.Windows.Controls;
using System.Windows.Input;

namespace Weltezo.Screens.Touch.Controls
{
	/// <summary>
	/// Display options for grid items.
	/// </summary>
	public class ChannelGridDisplayOptions
	{
		public bool DelayTimeActive { get; set; } = false;
		public bool ViewPalettes { get; set; } = false;

		public ControlDisplayStyles Style { get; set; } = ControlDisplayStyles.Levels;

		public NumberStyleOptions NumberStyle { get; set; }

		public bool TimeCodeDisplayMode { get; set; }
	}
}
