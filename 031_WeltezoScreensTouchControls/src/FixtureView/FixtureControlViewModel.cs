/*
 * Presents one fixture control as change-notifying properties for display: channel offsets, DMX
 * channel addresses, name, inversion and limits. OnControlUpdated copies these from
 * ControlInfo.ControlInfo and rebuilds the address text, which DmxAddress also rebuilds whenever
 * it changes. SubFixtureId, LowerLimit and UpperLimit call OnControlUpdated after they change, so
 * all displayed values are read again from ControlInfo. IsDimmer neither notifies nor recomputes,
 * so it must be set before DmxAddress or the next update.
 */
using Weltezo.Acw;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Weltezo.Screens.Touch.Controls.FixtureView
{
	public class FixtureControlViewModel : ControlViewModelGenericBase
	{
		public FixtureControlViewModel()
		{
		}

		protected override void OnControlUpdated()
		{
			base.OnControlUpdated();

			// Without control info the displayed values keep their previous contents.
			if (ControlInfo != null)
			{
				// Offsets are shown one-based, so offsets [0, 1, 2] become "1, 2, 3".
				ChannelOffsets = string.Join( ", ", ControlInfo.ControlInfo.ChannelOffsets.Select(i => (i + 1).ToString()).ToArray( ));
				CalculateChannelAddesses();
				Inverted = ControlInfo.ControlInfo.Inverted;
				ChannelName = ControlInfo.ControlInfo.Name;
				LowerLimit = ControlInfo.ControlInfo.LowerLimit;
				UpperLimit = ControlInfo.ControlInfo.UpperLimit;
			}
		}

		/// <summary>
		/// Builds "universe.channel" text, both one-based, for each offset; nothing changes until
		/// both DmxAddress and ControlInfo are present.
		/// </summary>
		private void CalculateChannelAddesses()
		{
			if (DmxAddress != null && ControlInfo != null)
			{
				// An address of -1 is shown as a single dash.
				if (DmxAddress.Address == -1)
				{
					ChannelAddresses = "-";
					return;
				}

				if (!IsDimmer)
				{
					// With universe 0, address 9 and offsets [4, 5], this gives "1.14, 1.15".
					ChannelAddresses = string.Join(", ", ControlInfo.ControlInfo.ChannelOffsets.Select(i => string.Format("{0}.{1}", DmxAddress.Universe + 1, DmxAddress.Address + 1 + i)).ToArray());

				}
				else { 

					// Dimmer offsets are made relative to the first offset, so the same input
					// gives "1.10, 1.11".
					ChannelAddresses = string.Join(", ", ControlInfo.ControlInfo.ChannelOffsets.Select(i => string.Format("{0}.{1}", DmxAddress.Universe + 1, DmxAddress.Address + 1 + (i- ControlInfo.ControlInfo.ChannelOffsets.FirstOrDefault( )))).ToArray());
				}
			}
		}

		public FixtureControlStateInfo FixtureControlInfo
		{
			get
			{
				return ControlInfo as FixtureControlStateInfo;
			}
		}

		private int cell = 0; 
		public int Cell
		{
			get
			{
				return cell;
			}
			set
			{
				if (cell != value)
				{
					cell = value;
					OnPropertyChanged("Cell");
				}
			}
		}

		private Acw.DmxAssignment dmxAddress = null;
		public Acw.DmxAssignment DmxAddress
		{
			get
			{
				return dmxAddress;
			}
			set
			{
				if (dmxAddress != value)
				{
					dmxAddress = value;
					CalculateChannelAddesses();
				}
			}
		}

		private string channelAddresses = string.Empty;
		public string ChannelAddresses
		{
			get
			{
				return channelAddresses;
			}
			set
			{
				if (channelAddresses != value)
				{
					channelAddresses = value;
					OnPropertyChanged("ChannelAddresses");
				}
			}
		}

		private string channelOffsets = string.Empty;
		public string ChannelOffsets
		{
			get
			{
				return channelOffsets;
			}
			set
			{
				if (channelOffsets != value)
				{
					channelOffsets = value;
					OnPropertyChanged("ChannelOffsets");
				}
			}
		}

		private bool inverted = false;
		public bool Inverted
		{
			get
			{
				return inverted;
			}
			set
			{
				if (inverted != value)
				{
					inverted = value;
					OnPropertyChanged("Inverted");
				}
			}
		}

		private string channelName = string.Empty;
		public string ChannelName
		{
			get
			{
				return channelName;
			}
			set
			{
				if (channelName != value)
				{
					channelName = value;
					OnPropertyChanged("ChannelName");
				}
			}
		}

		private int subFixtureId = 0;
		public int SubFixtureId
		{
			get
			{
				return subFixtureId;
			}
			set
			{
				if (subFixtureId != value)
				{
					subFixtureId = value;
					OnPropertyChanged("SubFixtureId");
					OnControlUpdated();
				}
			}
		}


		private float lowerLimit = 0f;
		public float LowerLimit
		{
			get
			{
				return lowerLimit;
			}
			set
			{
				// The value is rounded to two decimals before comparing, so 0.125 is stored as
				// 0.13 and changes smaller than the rounding raise no notification.
				var roundedVal = (float)Math.Round(value, 2, MidpointRounding.AwayFromZero);
				if (lowerLimit != roundedVal)
				{
					lowerLimit = roundedVal;
					OnPropertyChanged("LowerLimit");
					OnControlUpdated();
				}
			}
		}

		private float upperLimit = 0f;
		public float UpperLimit
		{
			get
			{
				return upperLimit;
			}
			set
			{
				var roundedVal = (float)Math.Round(value, 2, MidpointRounding.AwayFromZero);
				if (upperLimit != roundedVal)
				{
					upperLimit = roundedVal;
					OnPropertyChanged("UpperLimit");
					OnControlUpdated();
				}
			}
		}

		private bool isDimmer = false;
		public bool IsDimmer
		{
			get
			{
				return isDimmer;
			}
			set
			{
				// No notification or address recalculation happens here.
				isDimmer = value;
			}
		}

	}
}
