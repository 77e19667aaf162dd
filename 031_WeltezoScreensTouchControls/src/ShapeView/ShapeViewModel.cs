/*
 * Turns the shape state reported through a ShapeStateInfo into the display values of
 * ShapeViewModelBase and a list of effect group view models. Assigning ShapeInfo moves the Updated
 * subscription to the new object and refreshes at once, and every later Updated event refreshes
 * again through OnInfoUpdated. The refresh reads a super shape's own fields directly, reads a
 * plain shape's values through getGeneralShapePropertyValue, or resets everything when no shape is
 * present. Disposal clears ShapeInfo, which detaches the handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Shapes;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Acw.Titan;
using System.Linq;

namespace Weltezo.Screens.Touch.Controls.ShapeView
{
    public class ShapeViewModel : ShapeViewModelBase
    {
        ShapeStateInfo shapeInfo;
        ObservableCollection<EffectGroupViewModel> shapeGroups = new ObservableCollection<EffectGroupViewModel>();

        public ShapeViewModel() : base() { }

        private void shapeInfo_Updated(object sender, EventArgs e)
        {
            OnInfoUpdated();
        }

        /// <summary>
        /// Gets or sets the shape state shown by this view model
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Used to make Expression Web show more information in the UI designer")]
        public ShapeStateInfo ShapeInfo
        {
            get { return shapeInfo; }
            set
            {
                // Assigning the same instance does nothing, so no duplicate subscription or
                // redundant refresh happens.
                if (value != shapeInfo)
                {
                    // Detaches from the old object first so that it no longer calls back into this
                    // view model.
                    if (shapeInfo != null) { shapeInfo.Updated -= new EventHandler(shapeInfo_Updated); }

                    shapeInfo = value;

                    if (shapeInfo != null) { shapeInfo.Updated += new EventHandler(shapeInfo_Updated); }

                    OnInfoUpdated();
                }
            }
        }

        protected virtual void OnInfoUpdated()
        {
            // Super shapes are checked first because they carry speed, phase, spread and cycles on
            // the object itself.
            if (ShapeInfo != null && ShapeInfo.EffectEditorShapeInformation is SuperShapeInfo)
            {
                var superShape = (SuperShapeInfo)ShapeInfo.EffectEditorShapeInformation;

                SetTempo(superShape.Speed, false);
                // Speed holds a tempo in BPM, and the period shown is 60 divided by it; for
                // example, 120 BPM gives 0.5 s. A zero tempo shows as 0 instead of dividing by
                // zero.
                SetSpeed(superShape.Speed == 0 ? 0 : (60 / superShape.Speed), false);
                SetFixturePhase(superShape.Phase, superShape.Spread, false);
                SetPhaseOffset(superShape.PhaseOffset, false);
                Cycles = superShape.Cycles;
                IsAbsolute = superShape.IsAbsolute;
                // Super shapes supply no size here, so size is shown as off ("-").
                SetSize(0, true);
                Name = GetShapeNameDisplay();
                UpdateShapeGroups(superShape);
            }
            else if (ShapeInfo != null && ShapeInfo.ShapeInfo != null)
            {
                // This cast may give null when the editor information is not a ShapeInfo. In that
                // case spread stays 1, Cycles and IsAbsolute keep their old values, and every
                // property read below returns null and is shown as off.
                var shapeInfo = ShapeInfo.EffectEditorShapeInformation as ShapeInfo;
                int spread = 1;

                if (shapeInfo != null)
                {
                    Cycles = shapeInfo.Cycles;
                    IsAbsolute = shapeInfo.IsAbsolute;
                    spread = shapeInfo.Spread;
                }

                float? speed = getGeneralShapePropertyValue(ShapeInfo, AcwShapeFixtureProperty.Speed);

                SetTempo(speed == null ? 0 : (float)speed, speed == null);
                // Applies the same 60-over-tempo conversion; for example, 30 BPM gives 2 s. A null
                // value shows as off and a zero value as 0.
                SetSpeed(speed == null ? 0 : (float)speed != 0 ? (60 / (float)speed) : 0, speed == null);

                float? size = getGeneralShapePropertyValue(ShapeInfo, AcwShapeFixtureProperty.Size);
                // Size is scaled by 100 to a percentage; for example, 0.25 becomes 25%.
                SetSize(size == null ? 0 : (float)size * 100, size == null);

                float? phase = getGeneralShapePropertyValue(ShapeInfo, AcwShapeFixtureProperty.Phase);
                SetFixturePhase(phase == null ? 0 : (float)phase, spread, phase == null);

                float? phaseOffset = getGeneralShapePropertyValue(ShapeInfo, AcwShapeFixtureProperty.PhaseOffset);
                SetPhaseOffset(phaseOffset == null ? 0 : (float)phaseOffset, phaseOffset == null);

                Name = GetShapeNameDisplay();
                UpdateShapeGroups(shapeInfo);
            }
            else
            {
                // With no shape, every value resets and is shown as a number (0, with spread 1)
                // rather than as off.
                SetTempo(0, false);
                SetSpeed(0, false);
                SetSize(0, false);
                SetFixturePhase(0, 1, false);
                SetPhaseOffset(0, false);
                IsAbsolute = false;
                Cycles = 0;

                Name = string.Empty;

                ShapeGroups.Clear();
            }
        }
           
        private string GetShapeNameDisplay()
        {
            string value = String.Empty;

            // Super shapes use their DisplayName unchanged, without the off marker or the dash
            // rule below.
            if (ShapeInfo.EffectEditorShapeInformation is SuperShapeInfo)
            {
                return ((SuperShapeInfo)ShapeInfo.EffectEditorShapeInformation).DisplayName;
            }

            // Reads the backing field, which holds the same object as ShapeInfo.
            value = shapeInfo.GetLegendOrDefault(AcwShapeType.Standard);

            if (ShapeInfo.ShapeInfo.ShapeInformation.IsOff)
                value += " [Off]";
            
            // This rule replaces the whole name, including any [Off] suffix just added.
            if (ShapeInfo.ShapeInfo.ShapeInformation is ShapeInfo info
                && info.PlaybackType == AcwPlaybackType.None
                && !info.TaggedProperties.HasFlag(AcwShapeTaggedProperty.ShapeLocked))
            {
                value = "-"; // several timefade shapes are named as blocks. This is confusing when blocks have no time nor dim, hence the "-"
            }

            // An empty legend also falls back to the dash.
            return (!String.IsNullOrEmpty(value)) ? value : "-";
        }

        public static float? getGeneralShapePropertyValue(ShapeStateInfo info, AcwShapeFixtureProperty shapeProperty)
        {
            // Only ShapeInfo editor information yields values. For any other type, and for Shape
            // or unlisted properties, the result is null, which callers show as off; info itself
            // must not be null.
            if(info.EffectEditorShapeInformation is ShapeInfo shapeInfo)
            { 
                switch(shapeProperty)
                {
                    case AcwShapeFixtureProperty.Shape:
                        break;
                    case AcwShapeFixtureProperty.Speed:
                        return shapeInfo.Speed;
                    case AcwShapeFixtureProperty.Phase:
                        return shapeInfo.Phase;
                    case AcwShapeFixtureProperty.Spread:
                        // Spread is converted to float to fit the shared nullable float return
                        // type.
                        return Convert.ToSingle(shapeInfo.Spread);
                    case AcwShapeFixtureProperty.PhaseOffset:
                        return shapeInfo.PhaseOffset;
                    case AcwShapeFixtureProperty.Size:
                        return shapeInfo.Size;

                }
            }
            return null;
        }

        protected override void OnDispose()
        {
            try
            {
                // Going through the setter detaches the Updated handler and resets the display,
                // and the finally block makes sure base disposal runs even if that reset throws.
                ShapeInfo = null;
            }
            finally
            {
                base.OnDispose();
            }
        }

        public ObservableCollection<EffectGroupViewModel> ShapeGroups
        {
            get { return shapeGroups; }
        }

        private IEnumerable<int> GetGroupIds(ShapeInfoWithFixtures shapeInfo)
        {
            // A null shape contributes no ids.
            var thisGroups = shapeInfo?.GroupIds ?? Enumerable.Empty<int>();

            if (shapeInfo is ShapeInfo s && s.Layers?.Count > 0)
                return thisGroups.Concat(s.Layers.SelectMany(l => GetGroupIds(l))).Distinct();

            return thisGroups;
        }

        public void UpdateShapeGroups(ShapeInfoWithFixtures shapeInfo)
        {
            // Passes the collected ids to SyncModels with a callback that stores each id in a
            // model's GroupId.
            ShapeGroups.SyncModels(GetGroupIds(shapeInfo), (groupId, model) => model.GroupId = groupId);
        }
    }
}
