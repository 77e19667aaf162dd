/*
 * Holds one fader level per priority key and writes a single level to the panel fader at its
 * class, group and index.
 */
using System.Collections.Generic;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Faders
{
	public class FaderOutputConnectionMerger : HardwareOutputConnectionMerger
	{
		class FaderLevelState
		{
			public float Level
			{
				get;set;
			}
		}

		private SortedDictionary<int, FaderLevelState> priorityStates = new SortedDictionary<int, FaderLevelState>();

		public FaderOutputConnectionMerger(PanelItemDecoder panel, string itemClass, string itemGroup, int itemIndex) : base(panel, itemClass, itemGroup, itemIndex)
		{
		}

		internal void SetLevel(int priority, float level, bool forceChange)
		{
			GetStateObject(priority).Level = level;
			this.UpdateOutput(forceChange);
		}

		private FaderLevelState GetStateObject(int priority)
		{
			FaderLevelState state;
			if (!this.priorityStates.TryGetValue(priority, out state))
			{
				state = new FaderLevelState();
				this.priorityStates[priority] = state;
			}
			return state;
		}

		protected override void UpdateOutput(bool forceChange)
		{
			// SortedDictionary iterates keys in ascending order and the loop breaks after one, so
			// only the lowest key's level is sent. With key 1 at 0.3 and key 5 at 0.8, the panel
			// gets 0.3 even when key 5 changes. With no entries, nothing is written.
			foreach (var state in this.priorityStates.Values)
			{
				this.Panel.SetFaderLevel(this.ItemClass, this.ItemGroup, this.ItemIndex, state.Level, forceChange);
				break;
			}
		}
	}
}
