/*
 * Declares the settings of the pixel mapper's shaped elements as menu properties, layered by
 * inheritance: EffectBoundedElement adds a size, EffectGeometryElement adds fill and outline, the
 * star, swirl, spiral and text elements add their own shape settings, and the picture element
 * takes only the size and an image id. Each setting is a protected field that holds its default
 * and carries a MenuProperty attribute. A getter-only property reads it and returns the field's
 * current Value. Only Width and Height use AnimateableMenuProperty, like X, Y, Alpha, Rotation and
 * Zoom in EffectElement; the rest are plain MenuProperty values.
 */
using Weltezo.Menus;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Titan.PixelMapper.Engine
{
    /// <summary>
    /// An element drawn in a box of Width by Height around its centre.
    /// </summary>
    public class EffectBoundedElement : EffectElement
    {
        [MenuProperty("Width")]
        protected readonly AnimateableMenuProperty<double> width = new AnimateableMenuProperty<double>(0.25);
        public double Width { get { return width.Value; } }

        [MenuProperty("Height")]
        protected readonly AnimateableMenuProperty<double> height = new AnimateableMenuProperty<double>(0.25);
        public double Height { get { return height.Value; } }
    }

    /// <summary>
    /// A shape drawn filled, or as an outline BorderThickness wide.
    /// </summary>
    public class EffectGeometryElement : EffectBoundedElement
    {
        /// <summary>
        /// Fill defaults to true, so a new shape is drawn filled; BorderThickness, 0.05 by default,
        /// sets the outline width used when Fill is cleared.
        /// </summary>
        [MenuProperty("Fill")]
        protected readonly MenuProperty<bool> fill = new MenuProperty<bool>(true);
        public bool Fill { get { return fill.Value; } }

        [MenuProperty("BorderThickness")]
        protected readonly MenuProperty<double> borderThickness = new MenuProperty<double>(0.05);
        public double BorderThickness { get { return borderThickness.Value; } }
    }

    /// <summary>
    /// Points defaults to 5 here and to 4 on the swirl; each of the two classes declares its own
    /// points field, since EffectGeometryElement has none.
    /// </summary>
    public class EffectStarElement : EffectGeometryElement
    {
        [MenuProperty("Points")]
        protected readonly MenuProperty<int> points = new MenuProperty<int>(5);
        public int Points { get { return points.Value; } }
    }

    public class EffectSwirlElement : EffectGeometryElement
    {
        [MenuProperty("Points")]
        protected readonly MenuProperty<int> points = new MenuProperty<int>(4);
        public int Points { get { return points.Value; } }

        [MenuProperty("Thickness")]
        protected readonly MenuProperty<double> thickness = new MenuProperty<double>(0.2);
        public double Thickness { get { return thickness.Value; } }

        [MenuProperty("Bend")]
        protected readonly MenuProperty<double> bend = new MenuProperty<double>(0.2);
        public double Bend { get { return bend.Value; } }
    }

    /// <summary>
    /// The spiral starts with 4.0 turns, a thickness of 0.5, a Thining of 1.0 and an Exponent of 0.
    /// </summary>
    public class EffectSpiralElement : EffectGeometryElement
    {
        [MenuProperty("Turns")]
        protected readonly MenuProperty<double> turns = new MenuProperty<double>(4.0);
        public double Turns { get { return turns.Value; } }

        [MenuProperty("Thickness")]
        protected readonly MenuProperty<double> thickness = new MenuProperty<double>(0.5);
        public double Thickness { get { return thickness.Value; } }

        [MenuProperty("Thining")]
        protected readonly MenuProperty<double> thining = new MenuProperty<double>(1.0);
        public double Thining { get { return thining.Value; } }

        [MenuProperty("Exponent")]
        protected readonly MenuProperty<double> exponent = new MenuProperty<double>(0);
        public double Exponent { get { return exponent.Value; } }
    }

    public class EffectTextElement : EffectGeometryElement
    {
        /// <summary>
        /// The text starts as an empty string, set in Arial in the Regular style.
        /// </summary>
        [MenuProperty("DisplayText")]
        protected readonly MenuProperty<string> displayText = new MenuProperty<string>(string.Empty);
        public string DisplayText { get { return displayText.Value; } }

        [MenuProperty("FontFamily")]
        protected readonly MenuProperty<string> fontFamily = new MenuProperty<string>("Arial");
        public string FontFamily { get { return fontFamily.Value; } }

        [MenuProperty("FontStyle")]
        protected readonly MenuProperty<PixelMapperFontStyle> fontStyle = new MenuProperty<PixelMapperFontStyle>(PixelMapperFontStyle.Regular);
        public PixelMapperFontStyle FontStyle { get { return fontStyle.Value; } }
    }

    /// <summary>
    /// A picture from the image store, by its Titan id.
    /// </summary>
    public class EffectPictureElement : EffectBoundedElement
    {
        /// <summary>
        /// TitanId starts at 0. The picture derives from EffectBoundedElement, not
        /// EffectGeometryElement, so it has a size but no fill or border settings.
        /// </summary>
        [MenuProperty("TitanId")]
        protected readonly MenuProperty<int> titanId = new MenuProperty<int>(0);
        public int TitanId { get { return titanId.Value; } }
    }
}
