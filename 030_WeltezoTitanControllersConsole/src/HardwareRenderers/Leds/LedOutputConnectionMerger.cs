/*
 * Keeps one LED state per priority for a single hardware item and sends the winning state to the
 * panel after each change. Connections call SetStaticLevel or SetState with their socket priority,
 * and GetStateObject creates the state on first use. UpdateOutput then writes the entry with the
 * lowest priority number, either as a plain level or flash state, or as a colour plus level and
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Titan.Controllers.Console.LedView;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Leds
{
    public class LedOutputConnectionMerger : HardwareOutputConnectionMerger
    {
        /// <summary>
        /// The current state info in an ordered sort from highest to lowest priority state.
        /// The top item should always be the one used when it is time to switch over to the hardware.
        /// </summary>
        SortedDictionary<int, LedLevelState> priorityStates = new SortedDictionary<int, LedLevelState>();

        /// <summary>
        /// In a plain state, Level reaches the panel only while State is Static.
        /// </summary>
        private class LedLevelState
        {
            private float level;
            public float Level
            {
                get { return level; }
                set { level = value; }
            }

            private LedState.FlashStates state;
            public LedState.FlashStates State
            {
                get { return state; }
                set { state = value; }
            }
        }

        private class ColouredLedLevelState : LedLevelState
        {
            public byte AlphaLevel
            {
                get
                {
                    // The value is truncated: Level 0.5 gives 127, and Level 1 gives 255.
                    return (byte)(Level * 255f);
                }
            }
            public byte RedLevel { get; set; }
            public byte GreenLevel { get; set; }
            public byte BlueLevel { get; set; }
        }

        public LedOutputConnectionMerger(PanelItemDecoder panel, string itemClass, string itemGroup, int itemIndex)
            : base(panel, itemClass, itemGroup, itemIndex)
        {
        }

        internal void SetStaticLevel(int priority, float level)
        {
            LedLevelState state = GetStateObject(priority, false);
            state.Level = level;
            state.State = LedState.FlashStates.Static;

            UpdateOutput(false);
        }

        internal void SetStaticLevel(int priority, PanelLedColour colour)
        {
            // The coloured flag matters only when the state is created. If this priority already
            // holds a plain LedLevelState, the cast yields null and the colour is ignored. A
            // coloured state, in turn, also serves the plain setters.
            ColouredLedLevelState state = GetStateObject(priority, true) as ColouredLedLevelState;

            if ( state != null )
            {
                state.Level = colour.Level;
                state.RedLevel = colour.Red;
                state.GreenLevel = colour.Green;
                state.BlueLevel = colour.Blue;

                UpdateOutput(false);
            }
        }

        /// <summary>
        /// Changes only the flash state and leaves any stored level or colour as it is.
        /// </summary>
        internal void SetState(int priority, LedState.FlashStates state)
        {
            LedLevelState lls = GetStateObject(priority, false);
            lls.State = state;

            UpdateOutput(false);
        }

        private LedLevelState GetStateObject(int priority, bool coloured)
        {
            LedLevelState state;
            
            if ( !priorityStates.TryGetValue(priority, out state) )
            {
                if (coloured)
                {
                    state = new ColouredLedLevelState();
                }
                else
                {
                    state = new LedLevelState();
                }
                    // A new state starts with Level 0 and the default flash state until a setter
                    // fills it.
                    priorityStates[priority] = state;
            }

            return state;
        }

        protected override void UpdateOutput(bool forceChange)
        {
            // SortedDictionary orders keys ascending, so with states at priorities 1 and 5, the
            // one at 1 is output. Each setter adds a state before calling this, so the dictionary
            // is not empty on those paths.
            LedLevelState lls = priorityStates.Values.First();

            if (!(lls is ColouredLedLevelState))
            {
                // For plain LEDs, a flashing state goes out as a state and Static goes out as a
                // level, never both.
                if (lls.State != LedState.FlashStates.Static)
                {
                    Panel.SetLedState(ItemClass, ItemGroup, ItemIndex, lls.State);
                }
                else
                {
                    Panel.SetLedLevel(ItemClass, ItemGroup, ItemIndex, lls.Level);
                }
            }
            else
            {
                ColouredLedLevelState clls = lls as ColouredLedLevelState;

                if (clls != null)
                {
                    PanelLedColour colour = new PanelLedColour(clls.AlphaLevel, clls.RedLevel, clls.GreenLevel, clls.BlueLevel);

                    // In this branch, colour, level and state are all sent together.
                    Panel.SetColourLed(ItemClass, ItemGroup, ItemIndex, colour);
                    Panel.SetLedLevel(ItemClass, ItemGroup, ItemIndex, lls.Level);
                    Panel.SetLedState(ItemClass, ItemGroup, ItemIndex, lls.State);
                }
            }
        }
    }
}
