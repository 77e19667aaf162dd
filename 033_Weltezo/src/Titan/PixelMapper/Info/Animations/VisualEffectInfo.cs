using System.Windows.Media;
using Weltezo.Menus;

namespace Weltezo.Titan.PixelMapper.Info
{
    /// <summary>
    /// A gradient laid over an element as an opacity mask: the alpha runs from StartAlpha to
    /// EndAlpha (Offset places the middle stop), from the point X, Y (0 to 1 over the element),
    /// spread past its ends as SpreadMode says.
    /// </summary>
    public abstract class VisualEffectInfo : AnimationInfo
    {
        [MenuProperty("StartAlpha")]
        protected readonly MenuProperty<double> startAlpha = new MenuProperty<double>(1.0) { Persist = true };

        [MenuProperty("EndAlpha")]
        protected readonly MenuProperty<double> endAlpha = new MenuProperty<double>(0) { Persist = true };

        [MenuProperty("Offset")]
        protected readonly MenuProperty<double> offset = new MenuProperty<double>(0.5) { Persist = true };

        [MenuProperty("SpreadMode")]
        protected readonly MenuProperty<GradientFillSpread> spreadMode = new MenuProperty<GradientFillSpread>(GradientFillSpread.Pad) { Persist = true };

        [MenuProperty("X")]
        protected readonly MenuProperty<double> x = new MenuProperty<double>(0.5) { Persist = true };

        [MenuProperty("Y")]
        protected readonly MenuProperty<double> y = new MenuProperty<double>(0.5) { Persist = true };

        public double StartAlpha
        {
            get => startAlpha.Value;
            set => startAlpha.Value = value;
        }

        public double EndAlpha
        {
            get => endAlpha.Value;
            set => endAlpha.Value = value;
        }

        public double Offset
        {
            get => offset.Value;
            set => offset.Value = value;
        }

        /// <summary>
        /// The spread mode as WPF names it (the members are in the same order).
        /// </summary>
        public GradientSpreadMethod Spread
        {
            get => (GradientSpreadMethod)spreadMode.Value;
        }

        public double X
        {
            get => x.Value;
            set => x.Value = value;
        }

        public double Y
        {
            get => y.Value;
            set => y.Value = value;
        }
    }

    /// <summary>
    /// A gradient along a line Length long through X, Y at Angle degrees (0 up).
    /// </summary>
    public class LinearGradientFillVisualEffectInfo : VisualEffectInfo
    {
        public const string ItemTypeId = "LinearGradientFill";

        [MenuProperty("Angle")]
        protected readonly MenuProperty<double> angle = new MenuProperty<double>(0) { Persist = true };

        [MenuProperty("Length")]
        protected readonly MenuProperty<double> length = new MenuProperty<double>(1.0) { Persist = true };

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        public double Angle
        {
            get => angle.Value;
            set => angle.Value = value;
        }

        public double Length
        {
            get => length.Value;
            set => length.Value = value;
        }
    }

    /// <summary>
    /// A gradient out from X, Y over an ellipse of Width by Height times Zoom.
    /// </summary>
    public class RadialGradientFillVisualEffectInfo : VisualEffectInfo
    {
        public const string ItemTypeId = "RadialGradientFill";

        [MenuProperty("Width")]
        protected readonly MenuProperty<double> width = new MenuProperty<double>(0.5) { Persist = true };

        [MenuProperty("Height")]
        protected readonly MenuProperty<double> height = new MenuProperty<double>(0.5) { Persist = true };

        [MenuProperty("Zoom")]
        protected readonly MenuProperty<double> zoom = new MenuProperty<double>(1.0) { Persist = true };

        public override string TypeId
        {
            get { return ItemTypeId; }
        }

        public double Width
        {
            get => width.Value;
            set => width.Value = value;
        }

        public double Height
        {
            get => height.Value;
            set => height.Value = value;
        }

        public double Zoom
        {
            get => zoom.Value;
            set => zoom.Value = value;
        }
    }
}
