namespace Weltezo.Screens.Touch.Controls.ShapeView
{
    using System.Windows;
    using System.Windows.Controls;

    using Weltezo.Titan.PixelMapper.Info.Shapes;

    /// <summary>
    /// Chooses the button template for a row in the shape grid. Key-frame and super shapes get
    /// KeyFrameShapeTemplate. Any other ShapeViewModel gets ShapeTemplate, including one whose
    /// ShapeInfo is null.
    /// </summary>
    public class ShapeViewButtonTemplateSelector: DataTemplateSelector
    {
        public DataTemplate ShapeTemplate
        {
            get;
            set;
        }

        public DataTemplate KeyFrameShapeTemplate
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement && item != null && item is ShapeViewModel)
            {
                var shapeInfo = ((ShapeViewModel)item).ShapeInfo ;

                if (shapeInfo != null)
                {
                    if (shapeInfo.EffectEditorShapeInformation is KeyFrameShapeInfo ||
                        shapeInfo.EffectEditorShapeInformation is SuperShapeInfo)
                    {
                        return this.KeyFrameShapeTemplate;
                    }
                }

                return this.ShapeTemplate;
            }

            // Returning null for other items or containers leaves WPF to use its default template
            // choice.
            return null;
        }
    }
}
