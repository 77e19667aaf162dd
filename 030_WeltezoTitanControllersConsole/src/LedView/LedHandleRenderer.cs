/*
 * Works out what one handle's LED shows on the panel: steady, pulsing or flashing, at what
 * brightness and, when a halo view is chosen, in what colour. UpdateStateInfo checks its cases in
 * a fixed priority. For a bound handle the order is disabled, highlight, preview selection,
 * selection and active state, then a rule per type for fixture, group, master and timeline
 * handles; when no handle is bound, the empty-slot cases apply. The group view supplies every
 * fixed level and the ShowMimics and ShowHalo switches. A chosen flash state replaces the level
 * when the result is sent to the output.
 */
using System;
using Weltezo.Titan.Controllers.Console.HardwareRenderers.Leds;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Acw;
using Weltezo.Titan.Controllers.Console.HardwareRenderers;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.General.Utilities;

namespace Weltezo.Titan.Controllers.Console.LedView
{
    public class LedHandleRenderer : IHandleRenderer
    {
        #region Private/Protected Members

        private LedHandleGroupView GroupView { get; set; }

        private LedOutputConnection OutputRenderer { get; set; }
        
        protected Handle handle;

        #endregion // Private/Protected Members

        #region Public Members

        protected ProgrammerController programmers { get; set; }

        /// <summary>
        /// The group and output connection are cast to their LED types here, so the constructor
        /// throws InvalidCastException if either is of another kind.
        /// </summary>
        public LedHandleRenderer(HandleGroupView group, Handle handle, Acw.Titan.Handles.AcwHandleLocation location, HardwareOutputConnection outputRenderer, ProgrammerController programmers)
        {
            this.GroupView = (LedHandleGroupView)group;
            this.BoundHandle = handle;
            BoundLocation = location;
            this.OutputRenderer = (LedOutputConnection)outputRenderer;
            this.programmers = programmers;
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
                // The state stays Static unless a branch below asks for pulsing or flashing. The
                // colour starts empty, and its level is set by whichever branch matches.
                var flashStates = LedState.FlashStates.Static;
                var panelLedColour = new PanelLedColour(Acw.AcwColour.Empty);
                if (BoundHandle != null)
                {
                    if (this.BoundHandle.Enabled)
                    {
                        // The colour is fixed here, before any level is chosen. The handle's halo
                        // colour is used when it has one; otherwise OccupiedLedColour is used.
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
                        // A highlighted handle pulses, except when mimics are shown and
                        // SelectedLevel is zero or less. In that case it falls through to the
                        // preview and live-level rules, so the mimic level stays visible.
                        if (this.BoundHandle.Highlighted && !(this.GroupView.ShowMimics && GroupView.SelectedLevel <= 0.0f))
                        {
                            flashStates = LedState.FlashStates.Pulsing;
                        }
                        else
                        {
                            // Preview selection takes priority over the real selection. Selected
                            // and DeSelected set the level directly, and only Inactive goes on to
                            // check the handle's own state.
                            switch (this.BoundHandle.PreviewSelected)
                            {
                                case PreviewState.Selected:
                                    panelLedColour.Level = GroupView.SelectedLevel;
                                    break;

                                case PreviewState.DeSelected:
                                    panelLedColour.Level = GroupView.LowlightLevel;
                                    break;

                                case PreviewState.Inactive:

                                    // Uses the same mimic exception as the highlight test. With
                                    // ShowMimics on and SelectedLevel 0, a selected handle shows
                                    // its active or live level instead of 0.
                                    if (this.BoundHandle.Selected && !(this.GroupView.ShowMimics && GroupView.SelectedLevel <= 0.0f))
                                    {
                                        panelLedColour.Level = GroupView.SelectedLevel;
                                    }
                                    else if (this.BoundHandle.Active)
                                    {
                                        // An active group handle at level 0 or below pulses,
                                        // unless its master is of the Special type. Otherwise it
                                        // shows ActiveLevel.
                                        if (this.BoundHandle is GroupHandle)
                                        {
                                            if (((GroupHandle)this.BoundHandle).Info.Level <= 0.0f && ((GroupHandle)this.BoundHandle).Info.GroupInfo.MasterInfo.Type != Weltezo.Acw.Titan.AcwGroupMasterType.Special)
                                            {
                                                flashStates = LedState.FlashStates.Pulsing;
                                            }
                                            else
                                            {
                                                panelLedColour.Level = this.GroupView.ActiveLevel;
                                            }
                                        }
                                        else if ((BoundHandle is PlaybackHandle) && this.GroupView.ShowMimics)
                                        {
                                            var phandle = BoundHandle as PlaybackHandle;
                                            // With mimics on, a playback shows its live level
                                            // directly; a live level of 0.7 is sent as 0.7. If
                                            // there is no live info, the level keeps its initial
                                            // value.
                                            if (phandle?.Info?.LivePlaybackInfo != null)
                                            {
                                                panelLedColour.Level = phandle.Info.LivePlaybackInfo.Level;
                                            }
                                        }
                                        else
                                        {
                                            panelLedColour.Level = this.GroupView.ActiveLevel;
                                        }
                                    }
                                    else
                                    {
                                        // This covers handles that are neither selected nor
                                        // active. Fixture, group, master and timeline handles each
                                        // have their own rule. Any other type, or a handle without
                                        // the expected info, shows LowlightLevel.
                                        if (this.BoundHandle is FixtureHandle)
                                        {
                                            FixtureStateInfo fixtureInfo = this.BoundHandle.Info as FixtureStateInfo;
                                            if ((fixtureInfo != null) && (fixtureInfo.FixtureInfo != null))
                                            {
                                                // A fixture in the context programmer shows
                                                // ProgrammerLevel whether or not mimics are on.
                                                // Otherwise, with mimics on, it shows its intensity,
                                                // so a fixture at 0.4 shows 0.4. Without mimics it
                                                // shows LowlightLevel.
                                                if (fixtureInfo.FixtureInfo.IsInContextProgrammer)
                                                {
                                                    panelLedColour.Level = this.GroupView.ProgrammerLevel;
                                                }
                                                else if (this.GroupView.ShowMimics)
                                                {
                                                    panelLedColour.Level = (float)fixtureInfo.FixtureInfo.Intensity;
                                                }
                                                else
                                                {
                                                    panelLedColour.Level = this.GroupView.LowlightLevel;
                                                }
                                            }
                                            else
                                            {
                                                panelLedColour.Level = this.GroupView.LowlightLevel;
                                            }
                                        }
                                        else if (this.BoundHandle is GroupHandle)
                                        {
                                            GroupStateInfo groupInfo = this.BoundHandle.Info as GroupStateInfo;
                                            if (groupInfo != null)
                                            {
                                                if (groupInfo.GroupInfo != null)
                                                {
                                                    // A group at level 0 or below pulses unless its
                                                    // master is Special. The level is still set below,
                                                    // but the pulse replaces it when the result is sent.
                                                    if (groupInfo.Level <= 0.0f && groupInfo.GroupInfo.MasterInfo.Type != Weltezo.Acw.Titan.AcwGroupMasterType.Special)
                                                    {
                                                        flashStates = LedState.FlashStates.Pulsing;
                                                    }
                                                }

                                                // Without mimics a group shows LowlightLevel. With
                                                // mimics it shows its own level, so a group at 0.5
                                                // shows 0.5.
                                                panelLedColour.Level = this.GroupView.ShowMimics ? groupInfo.Level : this.GroupView.LowlightLevel;
                                            }
                                            else
                                            {
                                                panelLedColour.Level = this.GroupView.LowlightLevel;
                                            }
                                        }
                                        else if (this.BoundHandle is MasterHandle)
                                        {
                                            var masterInfo = this.BoundHandle.Info as MastersStateInfo;

                                            if(masterInfo != null)
                                            {
                                                // A master pulses when either its level or its speed
                                                // multiplier is zero or less, except a speed master,
                                                // which stays steady. With mimics on, the LED shows
                                                // FaderLevel rather than Level.
                                                if(masterInfo.Level <= 0.0f || masterInfo.SpeedMultiplier <= 0.0f)
                                                {
                                                    if(masterInfo.Type != AcwMasterType.speedMaster)
                                                    {
                                                        flashStates = LedState.FlashStates.Pulsing;
                                                    }
                                                }

                                                panelLedColour.Level = this.GroupView.ShowMimics ? masterInfo.FaderLevel : this.GroupView.LowlightLevel;
                                            }
                                            else
                                            {
                                                panelLedColour.Level = this.GroupView.LowlightLevel;
                                            }

                                        }
                                        else if (this.BoundHandle is TimelineHandle)
                                        {
                                            var timelineHandle = (TimelineHandle) this.BoundHandle;
                                            // Only a running timeline shows activity. With mimics
                                            // on it shows its fader level. Without mimics it shows
                                            // ActiveLevel when that level is above zero and pulses
                                            // at zero. A stopped timeline shows LowlightLevel.
                                            if (timelineHandle != null && timelineHandle.Info != null && timelineHandle.TimerIsRunning)
                                            {
                                                if (this.GroupView.ShowMimics)
                                                {
                                                    panelLedColour.Level = timelineHandle.Info.FaderLevel;
                                                }
                                                else if(timelineHandle.Info.FaderLevel > 0.0f)
                                                {
                                                    panelLedColour.Level = GroupView.ActiveLevel;
                                                }
                                                else
                                                {
                                                    flashStates = LedState.FlashStates.Pulsing;
                                                }
                                            }
                                            else
                                            {
                                                panelLedColour.Level = this.GroupView.LowlightLevel;
                                            }
                                        }
                                        else
                                        {
                                            panelLedColour.Level = this.GroupView.LowlightLevel;
                                        }

                                    }
                                    break;


                            }

                        }

                    }
                    else
                    {
                        // A disabled handle skips the highlight, selection and halo rules, so it
                        // shows DisabledLevel with the empty colour.
                        panelLedColour.Level = this.GroupView.DisabledLevel;
                    }
                }
                else if (this.GroupView.Group.HighlightingVacant)
                {
                    // An empty slot flashes when the group highlights vacant positions, and this
                    // takes priority over the empty level.
                    flashStates = LedState.FlashStates.Flashing;
                }
                else
                {
                    // With a halo view on, an empty slot is sent as a fresh empty colour. Without
                    // a halo view it gets EmptyLevel.
                    if (GroupView.ShowHalo != Handles.HandleHaloView.None)
                    {
                        panelLedColour = new PanelLedColour(Acw.AcwColour.Empty);
                    }
                    else
                    {
                        panelLedColour.Level = this.GroupView.EmptyLevel;
                    }
                }

                // A pulsing or flashing result sends only the flash state, so the computed level
                // and colour are not sent.
                if (flashStates != LedState.FlashStates.Static)
                {
                    this.OutputRenderer.SetState(flashStates);
                }
                else
                {
                    // Without a halo the output receives only a brightness. With a halo it
                    // receives the colour together with its level.
                    if (GroupView.ShowHalo == Handles.HandleHaloView.None)
                    {
                        this.OutputRenderer.SetStaticLevel(panelLedColour.Level);
                    }
                    else
                    {
                        this.OutputRenderer.SetStaticLevel(panelLedColour);
                    }
                }
            }
        }

        /// <summary>
        /// Fader movements do not change this LED; it changes only through UpdateStateInfo.
        /// </summary>
        public void UpdateFaderLevels(AcwClientId clientIdOfOrigin, bool forceChange, HandleFaderMode? faderModeFilter = null)
        {
        }

        #endregion // Public Members

        #region Implementation of IDisposable

        public void Dispose()
        {
        }

        #endregion
    }
}
