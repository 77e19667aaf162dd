/*
 * Exposes six menu properties for the selected BPM master handles and sends each user edit to
 * every matching master through MastersController. FillFilteredHandles narrows the selection to
 * scaleable master handles whose master is a BPM master, and each handler walks FilteredItems as
 * MastersStateInfo. A handler acts only when the change was not authored by Owner, queues its work
 * with QueueAction, and ends by clearing MixedValues, since every selected master now holds the
 * same value. Corrections are written back with Owner credentials, so they are ignored by the
 * handlers' author check instead of being queued again.
 */
using System;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Maths;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw;
using Property = Weltezo.Menus.Property;

namespace Weltezo.Titan.Controllers.Editor.HandleOptions
{
    [MenuProvider("HandleOptions.Masters.Bpm")]
    public class BpmMasterOptionsEditor : BaseOptionsEditor<ScaleableMasterHandle, MastersStateInfo>
    {
        private const string ProviderName = "HandleOptions.Masters.Bpm";

        /// <summary>
        /// Each public id is ProviderName joined by a dot to the name given in the matching
        /// MenuProperty attribute.
        /// </summary>
        public const string BPMPropertyId = "HandleOptions.Masters.Bpm.BPM";
        [MenuProperty("BPM", false, MenuAPIVisibility.None)]
        readonly MenuProperty<float> bpmProperty = new MenuProperty<float>(60.0f)
        {
            DisplayName = "BPM",
            DefaultValue = 60.0f,
            MaxValue = 600.0f,
            MinValue = 0.0f,
            FormatString = "0.#"
        };

        public const string ScalePropertyId = "HandleOptions.Masters.Bpm.Scale";
        [MenuProperty("Scale", false, MenuAPIVisibility.None)]
        readonly MenuProperty<MasterScale> scaleProperty = new MenuProperty<MasterScale>(MasterScale.One)
        {
            DisplayName = "BPM Scale",
            ConvertCallback = v =>
            {
                // A boxed float is truncated before the cast, so 2.7f becomes the MasterScale with
                // integer value 2.
                if (v is float) {
                    var f = (float) v;
                    return (MasterScale) (int) f;
                }

                // Any other value is unboxed straight to MasterScale, which in C# throws
                // InvalidCastException unless the boxed type is MasterScale or its underlying
                // integer type.
                return (MasterScale) v;
            }
        };

        public const string SpeedMultiplierPropertyId = "HandleOptions.Masters.Bpm.SpeedMultiplier";
        [MenuProperty("SpeedMultiplier", false, MenuAPIVisibility.None)]
        readonly MenuProperty<double> speedMultiplierProperty = new MenuProperty<double>(1.0f)
        {
            DisplayName = "Speed Multiplier"
        };

        public const string SpeedMultiplierScalePropertyId = "HandleOptions.Masters.Bpm.SpeedMultiplierScale";
        [MenuProperty("SpeedMultiplierScale", false, MenuAPIVisibility.None)]
        readonly MenuProperty<MasterScale> speedMultiplierScaleProperty = new MenuProperty<MasterScale>(MasterScale.Three)
        {
            DisplayName = "Multiplier Scale",
            ConvertCallback = v =>
            {
                // Same conversion as the BPM scale, except that it checks for a boxed double.
                if (v is double) {
                    var f = (double) v;
                    return (MasterScale)(int)f;
                }
                return (MasterScale)v;
            }
        };

        public const string SpeedMultiplierOnFaderPropertyId = "HandleOptions.Masters.Bpm.SpeedMultiplierOnFader";
        [MenuProperty("SpeedMultiplierOnFader", false, MenuAPIVisibility.None)]
        readonly MenuProperty<bool> speedMultiplierOnFaderProperty = new MenuProperty<bool>(false)
        {
            DisplayName = "Fader Controls"
        };

        public const string ResetSpeedMultiplierOnTapPropertyId = "HandleOptions.Masters.Bpm.ResetSpeedMultiplierOnTap";
        [MenuProperty("ResetSpeedMultiplierOnTap", false, MenuAPIVisibility.None)]
        readonly MenuProperty<bool> resetSpeedMultiplierOnTapProperty = new MenuProperty<bool>(false)
        {
            DisplayName = "Reset Multiplier\nOn TapTempo"
        };

        protected MastersController Masters { get; set; }

        protected override string Name {
            get { return ProviderName; }
        }

        public BpmMasterOptionsEditor(MastersController mastersController, HandleController handleController)
            : base(handleController)
        {
            // All queued handlers below reach the masters and the session client id through this
            // controller.
            Masters = mastersController;
            RegisterInterfaces();
        }

        protected override void FillFilteredHandles()
        {
            // Only BPM masters pass; other scaleable master handles in the selection are left out,
            // so they are never changed by this editor.
            FilteredHandles = GetHandlesOfType<ScaleableMasterHandle>(AllSelectedHandles).Where(h => h.Master.Type == AcwMasterType.BPMMaster);
        }

        public float BPM {
            get { return bpmProperty.Value; }
            set { bpmProperty.Value = value; }
        }

        [MenuPropertyChanged("BPM", "Set Master BPM")]
        protected void BPM_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            // Owner-authored changes are the editor's own write-backs, such as the clamp below, so
            // returning here stops a correction from being queued again.
            if(args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner) {
                QueueAction(delegate ()
                {
                    // The scale's integer value times 60 is the BPM ceiling; an integer value of 2
                    // gives a ceiling of 120.
                    float scale = (int)Scale;
                    
                    // The property's own MaxValue of 600 can be higher than this ceiling, so the
                    // check against the current scale is still needed.
                    if(BPM > 60 * scale) {
                        bpmProperty.SetValue(60 * scale, Property.MenuPropertyAuthorCredentials.Owner);
                    }

                    // The adjustment is built after the clamp step, so BPM is read after any
                    // clamping.
                    var adjust = LevelAdjust.Absolute(BPM);
                    var info = FilteredItems.Cast<MastersStateInfo>();

                    foreach(var state in info) {
                        Masters.TitanMasters.SetMasterLevel(Masters.Session.ClientId, state.MasterId, adjust);
                    }
                    bpmProperty.MixedValues = false;
                });
            }
        }

        public MasterScale Scale {
            get { return scaleProperty.Value; }
            set { scaleProperty.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
        }

        [MenuPropertyChanged("Scale", "Set Master Scale")]
        protected void Scale_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if(args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner) {
                QueueAction(delegate(AcwTransactionToken token)
                {
                    // The new ceiling is computed the same way as in BPM_ValueChanged, as 60 times
                    // the scale's integer value.
                    float scale = (int)Scale;
                    float bpmMax = 60 * scale;

                    var info = FilteredItems.Cast<MastersStateInfo>();

                    foreach(var state in info) {
                        // The scale is stored on each master as its intensity property Value
                        // inside the queued transaction.
                        Masters.TitanMasters.SetIntensityMasterPropertyValue(token, state.MasterId, new TitanProperty<IntensityMasterProperties>(IntensityMasterProperties.Value, scale));
                        
                        // When a master's level is above the new ceiling, its fader is set to an
                        // absolute level of 1 and the BPM display is pulled down to the ceiling
                        // with Owner credentials.
                        if(state.Level > bpmMax) {
                            Masters.SetMasterFaderLevel(new AcwMaster(state.Type, state.Index), LevelAdjust.Absolute(1, true));
                            bpmProperty.SetValue(bpmMax, Property.MenuPropertyAuthorCredentials.Owner);
                        } else {
                            // Masters still inside the new range are not changed, only
                            // re-announced, so their views pick up the new scale.
                            state.OnUpdated();
                            state.OnFaderUpdated(AcwClientId.Empty);
                        }
                    }

                    scaleProperty.MixedValues = false;
                });
            }
        }

        public double SpeedMultiplier {
            get { return speedMultiplierProperty.Value; }
            set { speedMultiplierProperty.Value = value; }
        }

        [MenuPropertyChanged("SpeedMultiplier", "Set Speed Multiplier")]
        protected void SpeedMultiplier_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if(args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner) {
                QueueAction(delegate()
                {
                    // The adjustment is taken from the value as entered, before the corrections
                    // below change the displayed property.
                    var adjust = LevelAdjust.Absolute((float)SpeedMultiplier);
                    
                    double scale = (int)SpeedMultiplierScale;
                    // The allowed range is 2 to the power of ±scale; an integer value of 3 gives
                    // 0.125 to 8.
                    double scaleMax = Math.Pow(2, scale);
                    double scaleMin = Math.Pow(2, -scale);
                    
                    if(SpeedMultiplier > scaleMax) {
                        speedMultiplierProperty.SetValue(scaleMax, Property.MenuPropertyAuthorCredentials.Owner);
                    } else if(SpeedMultiplier == -1) {
                        speedMultiplierProperty.SetValue(1, Property.MenuPropertyAuthorCredentials.Owner);
                    } else if(SpeedMultiplier > 0 && SpeedMultiplier < scaleMin) {
                        speedMultiplierProperty.SetValue(scaleMin, Property.MenuPropertyAuthorCredentials.Owner);
                    }

                    var info = FilteredItems.Cast<MastersStateInfo>();

                    foreach(var state in info) {
                        Masters.TitanMasters.SetSpeedMultiplier(state.MasterId, adjust, Masters.Session.ClientId);
                    }

                    speedMultiplierProperty.MixedValues = false;
                });
            }
        }

        public MasterScale SpeedMultiplierScale {
            get { return speedMultiplierScaleProperty.Value; }
            set { speedMultiplierScaleProperty.Value = value; }
        }

        [MenuPropertyChanged("SpeedMultiplierScale", "Set Master Multiplier Scale")]
        protected void SpeedMultiplierScale_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if(args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner) {
                QueueAction(delegate(AcwTransactionToken token)
                {
                    double scale = (int)SpeedMultiplierScale;
                    var info = FilteredItems.Cast<MastersStateInfo>();

                    foreach(var state in info) {
                        // The new scale is written first, and then each master's current
                        // multiplier is checked against the range it gives.
                        Masters.TitanMasters.SetSpeedMultiplierScale(token, state.MasterId, scale);

                        double multiplier = state.SpeedMultiplier;
                        double scaleMax = Math.Pow(2, scale);
                        double scaleMin = Math.Pow(2, -scale);
                        // Out-of-range masters are sent an absolute adjust, 1 above the range and
                        // 0 below it, rather than the exact limit.
                        if(multiplier > scaleMax) {
                            Masters.TitanMasters.SetSpeedMultiplier(state.MasterId, LevelAdjust.Absolute(1, true), Masters.Session.ClientId);
                            // The displayed multiplier follows only the context master, because
                            // one property cannot show every master's value.
                            if(state.MasterId == ContextInfo.MasterId) {
                                speedMultiplierProperty.SetValue(scaleMax, Property.MenuPropertyAuthorCredentials.Owner);
                            }
                        } else if(multiplier < scaleMin) {
                            Masters.TitanMasters.SetSpeedMultiplier(state.MasterId, LevelAdjust.Absolute(0, true), Masters.Session.ClientId);
                            if(state.MasterId == ContextInfo.MasterId) {
                                speedMultiplierProperty.SetValue(scaleMin, Property.MenuPropertyAuthorCredentials.Owner);
                            }
                        } else {
                            // Masters whose multiplier stays in range are only re-announced.
                            state.OnUpdated();
                            state.OnFaderUpdated(AcwClientId.Empty);
                        }
                    }

                    speedMultiplierScaleProperty.MixedValues = false;
                });
            }
        }

        public bool SpeedMultiplierOnFader {
            get { return speedMultiplierOnFaderProperty.Value; }
            set { speedMultiplierOnFaderProperty.Value = value; }
        }

        [MenuPropertyChanged("SpeedMultiplierOnFader", "Set Speed Multiplier On Fader")]
        protected void SpeedMultiplierOnFader_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if(args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner) {
                QueueAction(delegate(AcwTransactionToken token)
                {
                    var info = FilteredItems.Cast<MastersStateInfo>();
                    foreach(var state in info) {
                        Masters.TitanMasters.SetSpeedMultiplierOnFader(token, state.MasterId, SpeedMultiplierOnFader);
                    }

                    speedMultiplierOnFaderProperty.MixedValues = false;
                });
            }
        }

        public bool ResetSpeedMultiplierOnTap {
            get { return resetSpeedMultiplierOnTapProperty.Value; }
            set { resetSpeedMultiplierOnTapProperty.Value = value; }
        }

        [MenuPropertyChanged("ResetSpeedMultiplierOnTap", "Set Reset Speed Multiplier On Tap")]
        protected void ResetSpeedMultiplierOnTap_ValueChanged(object sender, ActionParameterChangedEventArgs args)
        {
            if(args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner) {
                QueueAction(delegate(AcwTransactionToken token)
                {
                    var info = FilteredItems.Cast<MastersStateInfo>();
                    foreach(var state in info) {
                        // The tap option is stored through the master's reset-on-sync setting.
                        Masters.TitanMasters.SetResetSpeedMultiplierOnSync(token, state.MasterId, ResetSpeedMultiplierOnTap);
                    }

                    resetSpeedMultiplierOnTapProperty.MixedValues = false;
                });
            }
        }
    }
}
