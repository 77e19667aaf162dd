/*
 * Keeps two range values, PositionX and PositionY, in step with a pan and a tilt fixture control,
 * and sends user changes back out through ControlSetter. Incoming levels flow from each control's
 * Updated event through UpdateControlValue into the range value. During that write the updating
 * flag is set, so the range value's PropertyChanged handler does not echo the level back. User
 * changes arrive with the flag clear and go out either as an absolute level or, when FanX or FanY
 * is on, as a fan delta. A separate set of ghost controls, grouped per fixture, becomes the
 * GhostLocations points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Weltezo.Screens.Touch.Controls.AttributeEditor.KeystoneControl;
using Weltezo.Menus.Maths;
using Weltezo.Titan.Controllers.Info;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.Position
{
    public class PositionControlViewModel : AttributeControlViewModel
    {
        /// <summary>
        /// True only while UpdateControlValue writes an incoming level into PositionX or PositionY;
        /// the PropertyChanged handlers check it so a value that came from the fixture control is
        /// not sent back through ControlSetter.
        /// </summary>
        protected bool updating;
        /// <summary>
        /// Nulling these through their setters unhooks the Updated handlers from the pan, tilt and
        /// ghost controls, so those objects stop referring to this view model after disposal.
        /// </summary>
        protected override void OnDispose()
        {
            Pan = null;
            Tilt = null;
            GhostPanTilts = null;

            base.OnDispose();
        }

        /// <summary>
        /// Static, so the Template property reads and writes one value shared by every
        /// PositionControlViewModel instance.
        /// </summary>
        private static DataTemplate template;
        private Orientation orientation;
        private RangeValue positionX;
        /// <summary>
        /// The last ScaledValue seen on PositionX, recorded on every change whether it came from
        /// the user or from the pan control; fan mode sends the difference from it.
        /// </summary>
        private LevelAdjust lastXLevel;
        private RangeValue positionY;
        private LevelAdjust lastYLevel;
        private IEnumerable<Point> ghostLocations;
        private bool lockX = false;
        private bool lockY = false;
        private bool fineXY = false;
        private bool fanX = false;
        private bool fanY = false;
        private SliderViewModel mSpeedSlider = new SliderViewModel();


        /// <summary>
        /// Creating both range values here, through the private setters, attaches their
        /// PropertyChanged handlers and makes sure they exist before Pan or Tilt is assigned, since
        /// those setters write into them at once.
        /// </summary>
        public PositionControlViewModel()
        {
            PositionX = new RangeValue();
            PositionY = new RangeValue();
        }



        public FixtureControlStateInfo Pan
        {
            get
            {
                return pan;
            }
            set
            {
                // Reassigning the same object does nothing, so the Updated handler is never
                // attached twice.
                if (pan != value)
                {
                    if (pan != null)
                    {
                        pan.Updated -= pan_Updated;
                    }
                    pan = value;
                    if (pan != null)
                    {
                        // Copies the control's current level into PositionX before subscribing,
                        // rather than waiting for the next Updated event.
                        UpdateControlValue(pan, PositionX);
                        pan.Updated += pan_Updated;
                    }
                }
            }
        }

        private FixtureControlStateInfo pan;

        /// <summary>
        /// Skipped while UserDrag is set, so a level arriving from the control during a drag does
        /// not replace the position being dragged.
        /// </summary>
        void pan_Updated(object sender, EventArgs e)
        {
            if (!UserDrag)
                UpdateControlValue(pan, PositionX);
        }


        public FixtureControlStateInfo Tilt
        {
            get
            {
                return tilt;
            }
            set
            {
                if (tilt != value)
                {
                    if (tilt != null)
                    {
                        tilt.Updated -= tilt_Updated;
                    }
                    tilt = value;
                    if (tilt != null)
                    {
                        UpdateControlValue(tilt, PositionY);
                        tilt.Updated += tilt_Updated;
                    }
                }
            }
        }

        private FixtureControlStateInfo tilt;

        /// <summary>
        /// Same rule as pan_Updated, for Tilt and PositionY.
        /// </summary>
        void tilt_Updated(object sender, EventArgs e)
        {
            if (!UserDrag)
                UpdateControlValue(tilt, PositionY);
        }


        /// <summary>
        /// Each group holds the ghost pan and tilt controls under one key (PositionModule groups by
        /// FixtureId); used only to build GhostLocations.
        /// </summary>
        public IEnumerable<IGrouping<int, FixtureControlStateInfo>> GhostPanTilts
        {
            get
            {
                return ghostPanTilts;
            }
            set
            {
                if (ghostPanTilts != value)
                {
                    if (ghostPanTilts != null)
                    {
                        // The value built by PositionModule is a deferred LINQ query, so each
                        // foreach over it re-runs the grouping against its source.
                        foreach (var group in ghostPanTilts)
                        {
                            foreach (var item in group)
                            {
                                item.Updated -= ghost_Updated;
                            }
                        }
                    }
                    ghostPanTilts = value;
                    // Assigning a non-null sequence computes GhostLocations at once; after that it
                    // is recomputed whenever a ghost raises Updated.
                    if (ghostPanTilts != null)
                    {
                        foreach (var group in ghostPanTilts)
                        {
                            foreach (var item in group)
                            {
                                item.Updated += ghost_Updated;
                            }
                        }
                        UpdateGhostValue();
                    }
                }
            }
        }

        private IEnumerable<IGrouping<int, FixtureControlStateInfo>> ghostPanTilts;

        /// <summary>
        /// A change on any single ghost rebuilds the whole point list, not just that fixture's
        /// point.
        /// </summary>
        void ghost_Updated(object sender, EventArgs e)
        {
            UpdateGhostValue();
        }



        /// <summary>
        /// The try/finally clears the flag even if reading the level or the assignment throws, so
        /// later user changes are still sent out.
        /// </summary>
        private void UpdateControlValue(FixtureControlStateInfo control, RangeValue target)
        {
            updating = true;
            try
            {
                // Setting the value on target may raise target's PropertyChanged, which then runs
                // while updating is true.
                target.ScaledValue = control.ControlInfo.ProgrammerLevel.RangeValue.ScaledValue;
            }
            finally
            {
                updating = false;
            }
        }

        /// <summary>
        /// Builds one Point per group, x from the control with id 32 and y from id 48, the ids
        /// PositionModule uses for pan and tilt; a missing one gives 0, so a group holding only a
        /// pan at 0.25 yields (0.25, 0).
        /// </summary>
        private void UpdateGhostValue()
        {
            var locations = new List<Point>();
            // Only reached from the GhostPanTilts setter with a non-null value, or from
            // ghost_Updated, which is attached only while GhostPanTilts is non-null.
            foreach (var group in GhostPanTilts)
            {
                // When a group holds several controls with the same id, the first one wins.
                var x = (from i in @group where i.ControlId == 32 select i.ControlInfo.ProgrammerLevel.RangeValue.ScaledValue).FirstOrDefault();
                var y = (from i in @group where i.ControlId == 48 select i.ControlInfo.ProgrammerLevel.RangeValue.ScaledValue).FirstOrDefault();

                var value = new Point(x, y);
                locations.Add(value);
            }
            // A new list each time, so the reference check in the GhostLocations setter passes and
            // PropertyChanged is raised on every rebuild.
            GhostLocations = locations;
        }

        #region AttributeControlViewModel Members

        /// <summary>
        /// Names PositionControl as the view type and, below, PositionViewModelProperty as the
        /// property it is bound through.
        /// </summary>
        protected override Type UserControlType
        {
            get
            {
                return typeof(PositionControl);
            }
        }

        protected override DependencyProperty UserControlBindingProperty
        {
            get
            {
                return PositionControl.PositionViewModelProperty;
            }
        }


        protected override DataTemplate Template
        {
            get { return template; }
            set { template = value; }
        }

        #endregion

        public Orientation Orientation
        {
            get
            {
                return orientation;
            }
            set
            {
                if (orientation != value)
                {
                    orientation = value;
                    OnPropertyChanged("Orientation");
                }
            }
        }

        public RangeValue PositionX
        {
            get
            {
                return positionX;
            }
            // Private, so only the constructor replaces the range value; the setter moves the
            // PropertyChanged handler from the old object to the new one.
            private set
            {
                if (positionX != value)
                {
                    if (positionX != null)
                    {
                        positionX.PropertyChanged -= positionX_PropertyChanged;
                    }
                    positionX = value;
                    if (positionX != null)
                    {
                        positionX.PropertyChanged += positionX_PropertyChanged;
                    }
                    OnPropertyChanged("PositionX");
                }
            }
        }

        /// <summary>
        /// Runs on any property change of PositionX; nothing is sent while updating is set or no
        /// ControlSetter is given, yet lastXLevel is still recorded. Pan must be set whenever a
        /// change is sent, since both branches read its ids.
        /// </summary>
        private void positionX_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!updating && ControlSetter != null)
            {
                // Fan mode sends the negated change since the previous value: moving from 0.40 to
                // 0.55 sends LevelAdjust.Delta(-0.15, false) instead of the level 0.55.
                if (FanX)
                {
                    ControlSetter.FanControlValueById(
                    Pan.ControlId,
                    Pan.ControlInfo.ProgrammerLevel.FunctionId,
                    LevelAdjust.Delta(-((float)PositionX.ScaledValue - lastXLevel.Level), false));
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine(PositionX.ScaledValue.ToString());
                    ControlSetter.SetControlValueById(
                        Pan.ControlId,
                        Pan.ControlInfo.ProgrammerLevel.FunctionId,
                        (float)PositionX.ScaledValue);
                }
            }
            // Recorded after the send, so the next fan delta is measured from this value.
            lastXLevel = LevelAdjust.Absolute((float)PositionX.ScaledValue);
        }



        public RangeValue PositionY
        {
            get
            {
                return positionY;
            }
            private set
            {
                if (positionY != value)
                {
                    if (positionY != null)
                    {
                        positionY.PropertyChanged -= positionY_PropertyChanged;
                    }
                    positionY = value;
                    if (positionY != null)
                    {
                        positionY.PropertyChanged += positionY_PropertyChanged;
                    }
                    OnPropertyChanged("PositionY");
                }
            }
        }

        /// <summary>
        /// Mirrors positionX_PropertyChanged for Tilt, lastYLevel and FanY.
        /// </summary>
        private void positionY_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!updating && ControlSetter != null)
            {
                if (FanY)
                {
                    ControlSetter.FanControlValueById(
                    Tilt.ControlId,
                    Tilt.ControlInfo.ProgrammerLevel.FunctionId,
                    LevelAdjust.Delta(-((float)PositionY.ScaledValue - lastYLevel.Level), false));
                }
                else
                {
                    ControlSetter.SetControlValueById(
                        Tilt.ControlId,
                        Tilt.ControlInfo.ProgrammerLevel.FunctionId,
                        (float)PositionY.ScaledValue);
                }
            }
            lastYLevel = LevelAdjust.Absolute((float)PositionY.ScaledValue);
        }

        /// <summary>
        /// Null until a non-null GhostPanTilts is assigned.
        /// </summary>
        public IEnumerable<Point> GhostLocations
        {
            get
            {
                return ghostLocations;
            }
            private set
            {
                if (ghostLocations != value)
                {
                    ghostLocations = value;
                    OnPropertyChanged("GhostLocations");
                }
            }
        }

        public bool LockX
        {
            get
            {
                return lockX;
            }
            set
            {
                if (lockX != value)
                {
                    lockX = value;
                    OnPropertyChanged("LockX");
                }
            }
        }

        public bool LockY
        {
            get
            {
                return lockY;
            }
            set
            {
                if (lockY != value)
                {
                    lockY = value;
                    OnPropertyChanged("LockY");
                }
            }
        }

        public bool FineXY
        {
            get
            {
                return fineXY;
            }
            set
            {
                if (fineXY != value)
                {
                    fineXY = value;
                    OnPropertyChanged("FineXY");
                }
            }
        }


        /// <summary>
        /// When set, changes to PositionX go out through FanControlValueById as deltas rather than
        /// as absolute levels.
        /// </summary>
        public bool FanX
        {
            get
            {
                return fanX;
            }
            set
            {
                if (fanX != value)
                {
                    fanX = value;
                    OnPropertyChanged("FanX");
                }
            }

        }
        /// <summary>
        /// The same switch for PositionY and the tilt control.
        /// </summary>
        public bool FanY
        {
            get
            {
                return fanY;
            }
            set
            {
                if (fanY != value)
                {
                    fanY = value;
                    OnPropertyChanged("FanY");
                }
            }

        }

        public SliderViewModel YSlider{
            get
            {
                return mSpeedSlider;
            }
            set
            {
                if (mSpeedSlider != value)
                {
                    mSpeedSlider = value;
                    OnPropertyChanged("YSlider");
                }
            }
        }

        

        /// <summary>
        /// Sends the pan and tilt ids, in that order; Pan and Tilt must both be set once
        /// ControlSetter is.
        /// </summary>
        public void Locate()
        {
            if (ControlSetter != null)
            {
                ControlSetter.LocateControls(
                    new List<int> {
                        Pan.ControlId,
                        Tilt.ControlId});
            }
        }

        public void Align()
        {
            if (ControlSetter != null)
            {
                ControlSetter.AlignControls(
                    new List<int> {
                        Pan.ControlId,
                        Tilt.ControlId});
            }
        }
        /// <summary>
        /// Unlike Locate and Align, passes no control ids.
        /// </summary>
        public void Flip()
        {
            if (ControlSetter != null)
            {
                ControlSetter.FlipPanTilt();
            }
        }


    }
}
