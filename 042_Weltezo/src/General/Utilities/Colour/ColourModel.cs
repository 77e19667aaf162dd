/*
 * Computes drive levels for a set of keyed components so that their mix approximates a target HSI
 * colour. A component is either an HSI colour or a special channel that simply reports the
 * target's hue, saturation or intensity. Adding or removing components rebuilds cached groupings:
 * fully saturated components sorted by hue, white components, and colour-type keys. Changing the
 * target or the components clears the output cache. The indexer refills that cache lazily through
 * CalculateOutput, which interpolates between the two nearest saturated hues when every component
 * is fully saturated or white, and otherwise uses angles between 3D colour vectors.
 */
namespace Weltezo.General.Utilities.Colour {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using Weltezo.General.Utilities.Numerics;

    public class ColourModel<TKey> {
        /// <summary>
        /// When set, outputs are scaled so the strongest colour component reaches full level,
        /// instead of being divided by the total.
        /// </summary>
        private bool overSaturate = false;
        /// <summary>
        /// True when any component has a saturation strictly between 0 and 1; this sends
        /// CalculateOutput straight to the vector-angle method.
        /// </summary>
        private bool HasNonPureSaturatedComponents;

        /// <summary>
        /// The tilt, in radians, of a fully saturated colour's vector away from the Z axis;
        /// HSIToVector3 scales it linearly by saturation.
        /// </summary>
        private const double SaturationTheta = 1.9106332362490186;

        /// <summary>
        /// Components by key; ColourModelInverse shares this dictionary and reads it to rebuild a
        /// target from component levels.
        /// </summary>
        protected Dictionary<TKey, HSI> colourComponent = new Dictionary<TKey, HSI>();
        /// <summary>
        /// Cache of computed levels; Invalidate clears it and the indexer fills it on demand.
        /// </summary>
        private Dictionary<TKey, double> modelOutput = new Dictionary<TKey, double>();

        private HSI target = HSI.Empty;

        /// <summary>
        /// Fully saturated components keyed by hue. SortedList.Add throws on a duplicate key, so
        /// two such components with the same hue make UpdateComponentProperties throw.
        /// </summary>
        private SortedList<double, (TKey Key, HSI Component)> saturatedComponentsByHue = new SortedList<double, (TKey, HSI)>();
        /// <summary>
        /// White weight per key, always 1, used by the desaturation blend in CalculateOutput.
        /// </summary>
        private Dictionary<TKey, double> WhiteValues = new Dictionary<TKey, double>();
        /// <summary>
        /// Keys of Colour-type components; these are the only outputs that FinaliseModelOutput
        /// normalises and scales.
        /// </summary>
        private List<TKey> ColourComponentKeys = new List<TKey>();

        public ColourModel() { }

        public ColourModel(HSI hsi) {
            Target = hsi;
        }

        /// <summary>
        /// Copies components through the HSI copy constructor, which carries only hue, saturation
        /// and intensity, then rebuilds the caches from the copies. The target is assigned before
        /// the outputs are copied, because the setter's Invalidate would otherwise clear them.
        /// </summary>
        public ColourModel<TKey> Clone(bool withTarget) {
            ColourModel<TKey> clone = new ColourModel<TKey>();
            foreach(var pair in this.colourComponent) {
                clone.colourComponent[pair.Key] = new HSI(pair.Value);
            }
            clone.UpdateComponentProperties();

            clone.OverSaturate = this.OverSaturate;

            if(withTarget) {
                clone.Target = Target;
                foreach(var pair in this.modelOutput) {
                    clone.modelOutput[pair.Key] = pair.Value;
                }
            }
            return clone;
        }

        public virtual HSI Target
        {
            get { return target; }
            set
            {
                // HSI's != compares hue to 2 and saturation and intensity to 4 decimal places, so
                // very small changes to the target keep the cached outputs.
                if(target != value) {
                    target = value;
                    Invalidate();
                }
            }
        }

        public void SetTarget(ref RGB value, HSI baseColour) {
            target.Intensity = baseColour.Intensity;
            // ToHSI writes into the target field in place. It sets intensity to the largest
            // channel and stops early for black or grey colours, so the earlier hue, and for black
            // the earlier saturation, survive.
            value.ToHSI(ref target);
            Invalidate();
        }

        public void SetTarget(ref RGB value, bool usePerceivedLuminance) {
            value.ToHSI(ref target);
            
            // Replaces the largest-channel intensity with the perceived luminance; for example,
            // pure red (1, 0, 0) gives about 0.547 instead of 1.
            if(usePerceivedLuminance) {
                target.Intensity = value.GetPerceivedLuminance();
            }

            Invalidate();
        }

        public bool OverSaturate {
            get { return overSaturate; }
            set { overSaturate = value; }
        }

        private IList<(TKey Key, HSI Component)> SaturatedComponentsByHue
        {
            get { return saturatedComponentsByHue.Values; }
        }

        /// <summary>
        /// Replaces any component already stored under the key; the caches are rebuilt after every
        /// change.
        /// </summary>
        public void AddComponent(TKey key, HSI colour) {
            colourComponent[key] = colour;
            Invalidate();
            UpdateComponentProperties();
        }

        public void RemoveComponent(TKey key) {
            colourComponent.Remove(key);
            Invalidate();
            UpdateComponentProperties();
        }

        public IEnumerable<TKey> Components
        {
            get { return colourComponent.Keys; }
        }

        public bool HasComponent(TKey key) {
            return colourComponent.ContainsKey(key);
        }

        /// <summary>
        /// Sorts components into groups. Saturation exactly 1 goes to the hue-sorted list, exactly
        /// 0 counts as white, and anything in between sets HasNonPureSaturatedComponents. The
        /// special-component markers from HSI have zero saturation, so they land in the white group
        /// too.
        /// </summary>
        private void UpdateComponentProperties() {
            saturatedComponentsByHue.Clear();
            WhiteValues.Clear();
            ColourComponentKeys.Clear();
            HasNonPureSaturatedComponents = false;

            foreach(var pair in colourComponent) {
                if(pair.Value.Saturation == 1) {
                    saturatedComponentsByHue.Add(pair.Value.Hue, (pair.Key, pair.Value));
                } else if(pair.Value.Saturation == 0) {
                    WhiteValues[pair.Key] = 1;
                } else {
                    HasNonPureSaturatedComponents = true;
                }

                if(pair.Value.ComponentType == HSI.SpecialComponents.Colour) {
                    ColourComponentKeys.Add(pair.Key);
                }
            }

            // With no white component, every fully saturated component also counts as white, so
            // the low-saturation blend still has outputs to raise.
            if(WhiteValues.Count == 0) {
                foreach(var component in SaturatedComponentsByHue) {
                    var key = component.Key;
                    WhiteValues[key] = 1;
                }
            }
        }

        protected virtual void Invalidate() {
            modelOutput.Clear();
        }

        /// <summary>
        /// Special components report the target directly, and colour components start at 0. The
        /// fully saturated colour hues nearest the target, one above it and one at or below it,
        /// become the bounds. A component whose hue equals the target's hue counts as the lower
        /// bound.
        /// </summary>
        public virtual void CalculateOutput() {
            if(HasNonPureSaturatedComponents) {
                CalculateModelOutput();
                return;
            }

            // The bounds start at the extreme double values, so later code can tell whether any
            // saturated hue was found above, or at or below, the target.
            bool hasHues = false;
            (TKey Key, double Hue) lowerBound = (default(TKey), double.MinValue);
            (TKey Key, double Hue) upperBound = (default(TKey), double.MaxValue);

            foreach(var pair in colourComponent) {
                var component = pair.Value;

                switch(component.ComponentType) {
                    case HSI.SpecialComponents.Hue:
                        modelOutput[pair.Key] = target.Hue / 360d;
                        continue;

                    case HSI.SpecialComponents.Satururation:
                        modelOutput[pair.Key] = target.Saturation;
                        continue;

                    case HSI.SpecialComponents.Intensity:
                        modelOutput[pair.Key] = target.Intensity;
                        continue;

                    case HSI.SpecialComponents.Colour:
                        modelOutput[pair.Key] = 0d;
                        hasHues = true;

                        if(pair.Value.Saturation == 1) {
                            if(pair.Value.Hue > target.Hue) {
                                if(pair.Value.Hue < upperBound.Hue) {
                                    upperBound.Key = pair.Key;
                                    upperBound.Hue = pair.Value.Hue;
                                }
                            } else {
                                if(pair.Value.Hue > lowerBound.Hue) {
                                    lowerBound.Key = pair.Key;
                                    lowerBound.Hue = pair.Value.Hue;
                                }
                            }
                        }
                        break;
                }
            }

            if(hasHues) {
                double totalValue = 0;

                if(target.Intensity > 0) {
                    // No fully saturated colour component exists, only whites, so the vector
                    // method is used instead.
                    if(lowerBound.Hue == double.MinValue && upperBound.Hue == double.MaxValue) {
                        CalculateModelOutput();
                        return;
                    }

                    // Wraps around the hue circle. With nothing above, the lowest hue plus 360
                    // becomes the upper bound; with nothing below, the highest hue minus 360
                    // becomes the lower. For components at 0, 120 and 240 and a target hue of 300,
                    // the upper bound becomes 360. With a single saturated component, both bounds
                    // are the same key, and the upper value, written later, wins.
                    if(upperBound.Hue == double.MaxValue) {
                        upperBound.Key = SaturatedComponentsByHue[0].Key;
                        upperBound.Hue = SaturatedComponentsByHue[0].Component.Hue + 360;
                    } else if(lowerBound.Hue == double.MinValue) {
                        lowerBound.Key = SaturatedComponentsByHue[SaturatedComponentsByHue.Count - 1].Key;
                        lowerBound.Hue = SaturatedComponentsByHue[SaturatedComponentsByHue.Count - 1].Component.Hue - 360;
                    }

                    double lowerDelta = Math.Abs(lowerBound.Hue - target.Hue);
                    double upperDelta = Math.Abs(upperBound.Hue - target.Hue);
                    double totalDelta = upperDelta + lowerDelta;

                    double lowerValue, upperValue;

                    // The nearer bound gets 1 and the farther one gets the nearer distance divided
                    // by the farther. For bounds 0 and 120 and a target of 30, the deltas are 30
                    // and 90, so lower is 1 and upper is (1−0.75)/(1−0.25) = 1/3. A target on a
                    // bound's hue gives that bound 1 and the other 0.
                    if(upperDelta > lowerDelta) {
                        lowerValue = 1.0;
                        upperValue = (1 - (upperDelta / totalDelta)) / (1 - (lowerDelta / totalDelta));
                    } else {
                        upperValue = 1.0;
                        lowerValue = (1 - (lowerDelta / totalDelta)) / (1 - (upperDelta / totalDelta));
                    }

                    modelOutput[lowerBound.Key] = lowerValue;
                    modelOutput[upperBound.Key] = upperValue;

                    foreach(var pair in WhiteValues) {
                        double value = modelOutput[pair.Key];
                        if(value <= 0) {
                            var pureValue = pair.Value * (1 - target.Saturation) * colourComponent[pair.Key].Saturation;
                            var mixValue = pair.Value * (1 - colourComponent[pair.Key].Saturation) * ((Math.Min(1.5 - target.Saturation, 1) - 0.5) / 0.5);
                            value = pureValue + mixValue;
                        } else {
                            value += (1 - value) * (1 - target.Saturation);
                        }
                        modelOutput[pair.Key] = value;
                        totalValue += value;
                    }

                    // Only bounds that the white loop has not already counted are adjusted and
                    // added, so no output enters the total twice.
                    if(!WhiteValues.ContainsKey(lowerBound.Key)) {
                        AdjustNonWhiteHueComponentOutput(lowerBound.Key, ref totalValue);
                    }

                    if(!WhiteValues.ContainsKey(upperBound.Key)) {
                        AdjustNonWhiteHueComponentOutput(upperBound.Key, ref totalValue);
                    }
                }

                // When target intensity is 0 the total stays 0, and every colour output ends at 0,
                // or at 1 for subtractive components.
                FinaliseModelOutput(totalValue);
            }
        }

        /// <summary>
        /// Each colour component's output falls as the angle between its vector and the target's
        /// vector grows. The sum of angles is divided by one less than the count, and each output
        /// is (average − angle)/average, floored at 0. For angles 0, 1 and 2 radians the average is
        /// 1.5, giving outputs 1, 1/3 and 0.
        /// </summary>
        private void CalculateModelOutput() {
            Vector3_D targetAxis = HSIToVector3(ref target);

            var colourOutputs = new List<Tuple<TKey, bool, double, double>>(colourComponent.Count);
            double averageAngle = 0.0;

            foreach(var pair in colourComponent) {
                var component = pair.Value;
                switch(component.ComponentType) {
                    case HSI.SpecialComponents.Hue:
                        modelOutput[pair.Key] = target.Hue / 360;
                        break;

                    case HSI.SpecialComponents.Satururation:
                        modelOutput[pair.Key] = target.Saturation;
                        break;

                    case HSI.SpecialComponents.Intensity:
                        modelOutput[pair.Key] = target.Intensity;
                        break;

                    case HSI.SpecialComponents.Colour:
                        HSI colour = pair.Value;
                        Vector3_D componentAxis = HSIToVector3(ref colour);
                        var angle = Math.Round(Math.Acos(Vector3_D.Dot(targetAxis, componentAxis)), 10);

                        colourOutputs.Add(new Tuple<TKey, bool, double, double>(pair.Key, colour.Subtractive, colour.Saturation, angle));
                        averageAngle += angle;
                        break;
                }
            }

            if(colourOutputs.Count > 1) {
                averageAngle = averageAngle / (colourOutputs.Count - 1);
            }

            double overSaturationFactor = -1;

            // Outputs are visited by increasing angle. With OverSaturate, the closest component
            // fixes the factor 1/output that lifts it to 1, and the same factor scales the rest. A
            // closest output of 0 leaves the factor at 1.
            foreach(var output in colourOutputs.OrderBy(c => c.Item4)) {
                var angle = output.Item4;
                double outputValue = 0;

                if(averageAngle != 0) {
                    outputValue = Math.Max((averageAngle - angle) / averageAngle, 0.0);
                }

                if(OverSaturate) {
                    if(overSaturationFactor < 0)
                        overSaturationFactor = outputValue > 0 ? 1 / outputValue : 1;

                    outputValue *= overSaturationFactor;
                }

                // The level is scaled by target intensity and rounded, then inverted for
                // subtractive components.
                outputValue = Math.Round(outputValue * Target.Intensity, 4);

                if(output.Item2)
                    outputValue = 1.0 - outputValue;

                modelOutput[output.Item1] = Math.Round(outputValue, 4);
            }
        }

        /// <summary>
        /// Maps an HSI colour to a direction. Zero saturation gives the Z axis. Otherwise (0, 0, 1)
        /// is tilted about X by saturation times SaturationTheta and turned about Z by the hue in
        /// radians. Intensity plays no part.
        /// </summary>
        private Vector3_D HSIToVector3(ref HSI value) {
            if(value.Saturation == 0) {
                return Vector3_D.UnitZ;
            }

            double verticalAngle = value.Saturation * SaturationTheta;
            Vector3_D reference = new Vector3_D(0.0, 0.0, 1.0);
            return Vector3_D.Transform(reference, Matrix4x4_D.CreateRotationX(verticalAngle) * Matrix4x4_D.CreateRotationZ(NumericExtensions.DegreesToRadians(value.Hue)));
        }

        /// <summary>
        /// Reduces a bound's level by value·max(0.5 − saturation, 0)/0.5, then adds the result to
        /// the running total. For example, 1.0 at target saturation 0.25 becomes 0.5, and at 0.5 or
        /// above it is unchanged.
        /// </summary>
        private void AdjustNonWhiteHueComponentOutput(TKey key, ref double totalValue) {
            var value = modelOutput[key];
            modelOutput[key] -= value * (Math.Max(0.5 - target.Saturation, 0) / 0.5);
            totalValue += modelOutput[key];
        }

        /// <summary>
        /// For each colour-type key, the level is divided by the total (unless OverSaturate is set
        /// or the total is 0), scaled by target intensity, inverted for subtractive components and
        /// rounded to 4 places. Special outputs keep the values already set.
        /// </summary>
        private void FinaliseModelOutput(double totalValue) {
            foreach(var key in ColourComponentKeys) {
                double value = modelOutput[key];

                if(OverSaturate == false && totalValue > 0) {
                    value /= totalValue;
                }

                value *= target.Intensity;

                if(colourComponent[key].Subtractive) {
                    value = 1 - value;
                }

                modelOutput[key] = Math.Round(value, 4);
            }
        }

        protected double DistanceBetweenPoints(PointF a, PointF b) {
            return Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2));
        }

        /// <summary>
        /// Converts polar to Cartesian with hue measured from the +Y axis: X = s·sin(hue) and Y =
        /// s·cos(hue), so hue 90 at saturation 1 gives (1, 0).
        /// </summary>
        protected PointF HSIToPoint(HSI colour) {
            return new PointF(
                (float)(colour.Saturation * Math.Sin(colour.Hue.DegreesToRadians())),
                (float)(colour.Saturation * Math.Cos(colour.Hue.DegreesToRadians()))
            );
        }

        protected PointF HSIToPoint(double hueInRadians, double saturation) {
            return new PointF(
                 (float)(saturation * Math.Sin(hueInRadians)),
                 (float)(saturation * Math.Cos(hueInRadians))
            );
        }

        /// <summary>
        /// Reads the angle with Atan2(Y, X). The origin gives hue 0 and saturation 0, and
        /// saturation is capped at 1.
        /// </summary>
        protected HSI PointToHSI(PointF point, double intensity) {
            double theta = 0.0;
            double distance = 0.0;

            if(point.X != 0f || point.Y != 0f) {
                theta = Math.Atan2(point.Y, point.X).RadiansToDegreesAbsolute();
                distance = Math.Sqrt(Math.Pow(point.X, 2) + Math.Pow(point.Y, 2));
            }

            distance = Math.Min(distance, 1.0);
            return new HSI(theta, distance, intensity);
        }

        /// <summary>
        /// A missing key triggers one CalculateOutput call. If the key is still absent, for
        /// instance because it was never added as a component, KeyNotFoundException is thrown.
        /// </summary>
        public double this[TKey key]
        {
            get {
                if(!modelOutput.ContainsKey(key)) {
                    CalculateOutput();

                    if(!modelOutput.ContainsKey(key)) {
                        throw new KeyNotFoundException();
                    }
                }

                return modelOutput[key];
            }
        }
    }
}
