using Weltezo.Menus;

namespace Weltezo.Titan.PixelMapper.Info
{
    /// <summary>
    /// An element drawn in a box: its centre (0 to 1 across the map), size, opacity, rotation in
    /// degrees and zoom. The engine's element takes these values by property id.
    /// </summary>
    public abstract class BoundedElementInfo : ElementInfo
    {
        [MenuProperty("X")]
        protected readonly MenuProperty<double> x = new MenuProperty<double>(0.5) { Persist = true };

        [MenuProperty("Y")]
        protected readonly MenuProperty<double> y = new MenuProperty<double>(0.5) { Persist = true };

        [MenuProperty("Width")]
        protected readonly MenuProperty<double> width = new MenuProperty<double>(0.25) { Persist = true };

        [MenuProperty("Height")]
        protected readonly MenuProperty<double> height = new MenuProperty<double>(0.25) { Persist = true };

        [MenuProperty("Alpha")]
        protected readonly MenuProperty<double> alpha = new MenuProperty<double>(1.0) { Persist = true };

        [MenuProperty("Rotation")]
        protected readonly MenuProperty<double> rotation = new MenuProperty<double>(0) { Persist = true };

        [MenuProperty("Zoom")]
        protected readonly MenuProperty<double> zoom = new MenuProperty<double>(1.0) { Persist = true };
    }

    /// <summary>
    /// A square block, filled or drawn as an outline.
    /// </summary>
    public class GeometryElementInfo : BoundedElementInfo
    {
        public const string ItemTypeId = "Block";

        [MenuProperty("Fill")]
        protected readonly MenuProperty<bool> fill = new MenuProperty<bool>(true) { Persist = true };

        [MenuProperty("BorderThickness")]
        protected readonly MenuProperty<double> borderThickness = new MenuProperty<double>(0.05) { Persist = true };

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }

    public class CircleElementInfo : GeometryElementInfo
    {
        public new const string ItemTypeId = "Circle";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }

    public class TriangleElementInfo : GeometryElementInfo
    {
        public new const string ItemTypeId = "Triangle";

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }

    /// <summary>
    /// A star of Points corners.
    /// </summary>
    public class StarElementInfo : GeometryElementInfo
    {
        public new const string ItemTypeId = "Star";

        [MenuProperty("Points")]
        protected readonly MenuProperty<int> points = new MenuProperty<int>(5) { Persist = true };

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }

    /// <summary>
    /// Arms (Points) curling out from the centre: their width at the rim (Thickness, a share of
    /// the angle between arms) and their bend (1 bends them by 90 degrees).
    /// </summary>
    public class SwirlElementInfo : GeometryElementInfo
    {
        public new const string ItemTypeId = "Swirl";

        [MenuProperty("Points")]
        protected readonly MenuProperty<int> points = new MenuProperty<int>(4) { Persist = true };

        [MenuProperty("Thickness")]
        protected readonly MenuProperty<double> thickness = new MenuProperty<double>(0.2) { Persist = true };

        [MenuProperty("Bend")]
        protected readonly MenuProperty<double> bend = new MenuProperty<double>(0.2) { Persist = true };

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }

    /// <summary>
    /// A band wound Turns times round the centre, Thickness wide, thinning towards one end and
    /// spaced by the power 10^Exponent.
    /// </summary>
    public class SpiralElementInfo : GeometryElementInfo
    {
        public new const string ItemTypeId = "Spiral";

        [MenuProperty("Turns")]
        protected readonly MenuProperty<double> turns = new MenuProperty<double>(4.0) { Persist = true };

        [MenuProperty("Thickness")]
        protected readonly MenuProperty<double> thickness = new MenuProperty<double>(0.5) { Persist = true };

        [MenuProperty("Thining")]
        protected readonly MenuProperty<double> thining = new MenuProperty<double>(1.0) { Persist = true };

        [MenuProperty("Exponent")]
        protected readonly MenuProperty<double> exponent = new MenuProperty<double>(0) { Persist = true };

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }

    public class TextElementInfo : GeometryElementInfo
    {
        public new const string ItemTypeId = "Text";

        [MenuProperty("DisplayText")]
        protected readonly MenuProperty<string> displayText = new MenuProperty<string>("Text") { Persist = true };

        [MenuProperty("FontFamily")]
        protected readonly MenuProperty<string> fontFamily = new MenuProperty<string>("Arial") { Persist = true };

        [MenuProperty("FontStyle")]
        protected readonly MenuProperty<PixelMapperFontStyle> fontStyle = new MenuProperty<PixelMapperFontStyle>(PixelMapperFontStyle.Regular) { Persist = true };

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }

    /// <summary>
    /// A picture from the console's image store, by its Titan id.
    /// </summary>
    public class PictureElementInfo : BoundedElementInfo
    {
        public const string ItemTypeId = "Picture";

        [MenuProperty("TitanId")]
        protected readonly MenuProperty<int> titanId = new MenuProperty<int>(0) { Persist = true };

        public override string TypeId
        {
            get { return ItemTypeId; }
        }
    }
}
