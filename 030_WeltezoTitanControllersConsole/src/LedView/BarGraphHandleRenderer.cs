/*
 * Drives one LED as a bar graph of a single handle's fader level. UpdateStateInfo reads the bound
 * handle, takes a colour from the group view's halo settings and a level from a shared
 * HandleLevelQuery, and sends both to the LED output as one static value. The group view supplies
 * the levels used for empty and disabled slots, so changes to those properties show on the next
 * update. Fader-level callbacks are ignored, so only state updates change the LED.
 */
using System;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Console.HardwareRenderers;
using Weltezo.Titan.Controllers.Console.HardwareRenderers.HandleProjections;
using Weltezo.Titan.Controllers.Console.HardwareRenderers.Leds;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.Console.LedView
{
    public class BarGraphHandleRenderer : IHandleRenderer
    {
        #region Private/Protected Members

        private LedHandleGroupView GroupView { get; set; }
        private LedOutputConnection OutputRenderer { get; set; }

        protected Handle handle;

        /// <summary>
        /// Static, so every bar graph renderer shares this one query instance.
        /// </summary>
        private static readonly HandleLevelQuery levelQuery = new HandleLevelQuery();

        #endregion // Private/Protected Members

        #region Public Members

        public BarGraphHandleRenderer(HandleGroupView group, Handle handle, Acw.Titan.Handles.AcwHandleLocation location, HardwareOutputConnection outputRenderer)
        {
            this.GroupView = (LedHandleGroupView)group;
            this.BoundHandle = handle;
            this.OutputRenderer = (LedOutputConnection)outputRenderer;
            BoundLocation = location;
        }

        public virtual Handle BoundHandle
        {
            get { return handle; }
            private set { handle = value; }
        }

        public Acw.Titan.Handles.AcwHandleLocation BoundLocation
        {
            get;
            private set;
        }

        public System.Collections.Generic.IEnumerable<Handle> AllHandles
        {
            get { return this.BoundHandle.ToEnumerable(); }
        }

        public void UpdateStateInfo()
        {
            // Without an output connection nothing is computed or sent.
            if (OutputRenderer != null)
            {
                var panelLedColour = new PanelLedColour(Acw.AcwColour.Empty);
                if (BoundHandle != null)
                {
                    if (this.BoundHandle.Enabled)
                    {
                        // The fader mode depends on where this LED sits within the handle's
                        // footprint, so a handle that spans several locations can show a different
                        // mode at each one. The controller's settings may then replace that mode.
                        HandleFaderMode faderMode = BoundHandle.GetFaderMode(BoundHandle.GetOffsetIntoFootprint(BoundLocation));
                        faderMode = ProfileController.AdjustFaderModeGivenSettings(BoundHandle.Controller.SettingsController, faderMode);

                        if (GroupView.ShowHalo != Handles.HandleHaloView.None)
                        {
                            AcwColour showHaloColour = this.BoundHandle.GetHaloColour(GroupView.ShowHalo);
                            if (showHaloColour != AcwColour.Empty)
                            {
                                panelLedColour = new PanelLedColour(showHaloColour);
                            }
                            else
                            {
                                panelLedColour = new PanelLedColour(GroupView.OccupiedLedColour);
                            }
                        }

                        // When the query returns null, the LED falls back to the disabled level
                        // instead of going dark. The halo colour chosen above is kept in either
                        // case.
                        panelLedColour.Level = levelQuery.Run(handle, faderMode) ?? GroupView.DisabledLevel;
                    }
                    else
                    {
                        panelLedColour.Level = this.GroupView.DisabledLevel;
                    }
                }
                else
                {
                    panelLedColour.Level = this.GroupView.EmptyLevel;
                }
                // The colour object is sent even when no halo is shown. In that case it holds the
                // empty colour and only the computed level.
                OutputRenderer.SetStaticLevel(panelLedColour);
            }
        }

        public virtual void UpdateFaderLevels(AcwClientId clientIdOfOrigin, bool forceChange, HandleFaderMode? faderModeFilter = null)
        {
            // nothing to show for simple bar graphs
        }

        #endregion // Public Members

        #region Implementation of IDisposable

        public void Dispose()
        {
        }

        #endregion
    }
}
