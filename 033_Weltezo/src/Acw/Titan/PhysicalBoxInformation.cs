/*
 * Describes a box-shaped physical location as menu-editable values: width, height and depth in
 * metres, plus red, green, blue and opacity. Each value lives in a MenuProperty field tagged with
 * its id, which carries the default, range, display group and format string. A getter exposes each
 * MenuProperty object itself, and a plain double property reads and writes its Value. TypeId
 * always reports "PhysicalBox".
 */
using System;
using System.Linq;

using Weltezo.Menus;

namespace Weltezo.Acw.Titan
{
   public class PhysicalBoxInformation : PhysicalLocationInformation
   {
      public const string ItemTypeId     = "PhysicalBox";
      public override string TypeId       { get { return ItemTypeId; } }
      public const string WidthPropertyId = "Width";

      /// <summary>
      /// The width, height and depth coerce callbacks enforce only the lower bound, so an input of
      /// -1 becomes 0. The defaults are 2.4, 0.5 and 2.4 m, and the "0.00 m" format shows 2.4 as
      /// "2.40 m". Depth's MaxValue is 25, against 30 for the other two.
      /// </summary>
      [MenuProperty(WidthPropertyId)]
      protected readonly MenuProperty<double> widthProperty = new MenuProperty<double>(2.4) { MinValue = 0.0, MaxValue = 30, DisplayName = WidthPropertyId, DisplayGroup = "Information", WheelDisplayGroup = "I", DisplayIndex = 0, FormatString = "0.00 m", CoerceCallback = v => Math.Max(0d, v) };
      public MenuProperty<double> WidthProperty { get { return widthProperty; } }
      public double Width
      {
         get { return widthProperty.Value; }
         // Setting Width writes through to widthProperty.Value, so the property's coercion
         // applies. Every other value property here works the same way.
         set { widthProperty.Value = value; }
      }

      public const string HeightPropertyId = "Height";

      [MenuProperty(HeightPropertyId)]
      protected readonly MenuProperty<double> heightProperty = new MenuProperty<double>(0.5) { MinValue = 0.0, MaxValue = 30, DisplayName = HeightPropertyId, DisplayGroup = "Information", WheelDisplayGroup = "I", DisplayIndex = 1, FormatString = "0.00 m", CoerceCallback = v => Math.Max(0d, v) };
      public MenuProperty<double> HeightProperty { get { return heightProperty; } }
      public double Height
      {
         get { return heightProperty.Value; }
         set { heightProperty.Value = value; }
      }

      public const string DepthPropertyId = "Depth";

      [MenuProperty(DepthPropertyId)]
      protected readonly MenuProperty<double> depthProperty = new MenuProperty<double>(2.4) { MinValue = 0.0, MaxValue = 25, DisplayName = DepthPropertyId, DisplayGroup = "Information", WheelDisplayGroup = "I", DisplayIndex = 2, FormatString = "0.00 m", CoerceCallback = v => Math.Max(0d, v) };
      public MenuProperty<double> DepthProperty { get { return depthProperty; } }
      public double Depth
      {
         get { return depthProperty.Value; }
         set { depthProperty.Value = value; }
      }

      public const string RedPropertyId = "Red";

      /// <summary>
      /// The colour values use CoercedDoubleProperty instead of a callback, each ranged 0 to 1. The
      /// "0%" format multiplies by 100, so the 0.5 default shows as "50%".
      /// </summary>
      [MenuProperty(RedPropertyId)]
      protected readonly MenuProperty<double> redProperty = new CoercedDoubleProperty(0.5) { MinValue = 0.0, MaxValue = 1.0, DisplayName = RedPropertyId, DisplayGroup = "Colour", WheelDisplayGroup = "C", DisplayIndex = 0, FormatString = "0%" };
      public MenuProperty<double> RedProperty { get { return redProperty; } }
      public double Red
      {
         get { return redProperty.Value; }
         set { redProperty.Value = value; }
      }

      public const string GreenPropertyId = "Green";

      [MenuProperty(GreenPropertyId)]
      protected readonly MenuProperty<double> greenProperty = new CoercedDoubleProperty(0.5) { MinValue = 0.0, MaxValue = 1.0, DisplayName = GreenPropertyId, DisplayGroup = "Colour", WheelDisplayGroup = "C", DisplayIndex = 1, FormatString = "0%" };
      public MenuProperty<double> GreenProperty { get { return greenProperty; } }
      public double Green
      {
         get { return greenProperty.Value; }
         set { greenProperty.Value = value; }
      }

      public const string BluePropertyId = "Blue";

      [MenuProperty(BluePropertyId)]
      protected readonly MenuProperty<double> blueProperty = new CoercedDoubleProperty(0.5) { MinValue = 0.0, MaxValue = 1.0, DisplayName = BluePropertyId, DisplayGroup = "Colour", WheelDisplayGroup = "C", DisplayIndex = 2, FormatString = "0%" };
      public MenuProperty<double> BlueProperty { get { return blueProperty; } }
      public double Blue
      {
         get { return blueProperty.Value; }
         set { blueProperty.Value = value; }
      }

      public const string OpacityPropertyId = "Opacity";

      /// <summary>
      /// Opacity defaults to 1.0, shown as "100%", while each colour channel starts at half.
      /// </summary>
      [MenuProperty(OpacityPropertyId)]
      protected readonly MenuProperty<double> opacityProperty = new CoercedDoubleProperty(1.0) { MinValue = 0.0, MaxValue = 1.0, DisplayName = OpacityPropertyId, DisplayGroup = "Colour", WheelDisplayGroup = "C", DisplayIndex = 3, FormatString = "0%" };
      public MenuProperty<double> OpacityProperty { get { return opacityProperty; } }
      public double Opacity
      {
         get { return opacityProperty.Value; }
         set { opacityProperty.Value = value; }
      }
   }
}
