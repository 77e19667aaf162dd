/*
 * Builds the child visual for an effect element of a layer, picking the visual class from the
 * element source's type id, and keeps the children tinted with the layer colour. That colour is
 * read from the element's RGB bytes whenever a colour property changes, and a change is pushed
 * down to the children. The layer itself paints nothing; all of its appearance comes from its
 * child visuals.
 */
using System;
using Weltezo.Menus;
using System.Windows;
using System.Windows.Media;
using Weltezo.Titan.PixelMapper.Engine;
using Weltezo.Titan.PixelMapper.Mapper;

namespace Weltezo.Titan.PixelMapper.WpfRenderer
{

    /// <summary>
    /// Render Pixel Maps (EffectInfo) to the WPF visual tree.
    /// Provides a visual representation for diagnostics and display purposes.
    /// </summary>
    internal class PixelMapLayerVisual : PixelMapElementVisual<EffectLayer>
    {
        /// <summary>
        /// The element must be of the class cast for its type id, or the cast throws
        /// InvalidCastException before any visual is returned.
        /// </summary>
        protected override System.Windows.Media.Visual GenerateVisualChild(EffectElement element)
        {
            PixelMapBoundedVisual visualChild;


            switch (element.Source.TypeId)
            {
                case "Circle" :
                    visualChild = new PixelMapCircleVisual();
                    visualChild.Element = (EffectGeometryElement)element;
                    break;

                // Star and swirl shapes get fixed corner, arm and inner offset values here rather
                // than values read from the element.
                case "Star":
                    visualChild = new PixelMapStarElementVisual();
                    visualChild.Element = (EffectStarElement)element;
                    ((PixelMapStarElementVisual)visualChild).CornerPoints = 5;
                    ((PixelMapStarElementVisual)visualChild).InnerRadiusOffset = 0.3;
                    break;

                case "Swirl":
                    visualChild = new PixelMapSwirlElementVisual();
                    visualChild.Element = (EffectSwirlElement)element;
                    ((PixelMapSwirlElementVisual)visualChild).Arms = 4;
                    ((PixelMapSwirlElementVisual)visualChild).InnerRadiusOffset = 0.3;
                    break;

                case "Spiral":
                    visualChild = new PixelMapSpiralElementVisual();
                    visualChild.Element = (EffectSpiralElement)element;
                    break;

                // A triangle reuses the polygon visual with three corners and no inner offset.
                case "Triangle":
                    visualChild = new PixelMapPolygonElementVisual();
                    visualChild.Element = (EffectGeometryElement)element;
                    ((PixelMapPolygonElementVisual)visualChild).CornerPoints = 3;
                    ((PixelMapPolygonElementVisual)visualChild).InnerRadiusOffset = 0;
                    break;

                case "Text":
                    visualChild = new PixelMapTextElementVisual();
                    visualChild.Element = (EffectTextElement)element;
                    break;

                // Picture visuals share the layer's ImageFetcher, so they draw from the same
                // graphics source as the layer.
                case "Picture":
                    visualChild = new PixelMapPictureVisual();
                    visualChild.Element = (EffectPictureElement)element;
                    ((PixelMapPictureVisual)visualChild).ImageFetcher = ImageFetcher;
                    break;
                    
                // Any type id not matched above, including unknown ones, becomes a block, and its
                // element must then be an EffectGeometryElement.
                default:
                    visualChild = new PixelMapBlockVisual();
                    visualChild.Element = (EffectGeometryElement)element;
                    break;
            }

            // Only geometry visuals and text elements get the layer colour at creation; other
            // child types are not coloured here.
            if (visualChild is PixelMapGeometryVisual || visualChild.Element is EffectTextElement)
                visualChild.DrawingColour = LayerColour;


            // Rendered once here so the child already has content when it is returned.
            visualChild.Render();
            return visualChild;
        }

        /// <summary>
        /// White until a colour change on the element replaces it.
        /// </summary>
        Color layerColour = Colors.White;

        /// <summary>
        /// Color.FromRgb sets alpha to 255, so the layer colour is always opaque; bytes 255, 128, 0
        /// give an opaque orange.
        /// </summary>
        protected virtual Color GetColourFromSource()
        {
            Byte red, green, blue;

            Element.GetRGBBytes(out red, out green, out blue);
            return Color.FromRgb(red, green, blue);
        }

        public Color LayerColour
        {
            get { return layerColour; }
            set
            {
                // Assigning the same colour does nothing, so children are not revisited.
                if (layerColour != value)
                {
                    layerColour = value;
                    OnColourChanged();
                }
            }
        }
 
        /// <summary>
        /// Unlike at creation, every child that is a PixelMapBoundedVisual receives the new colour
        /// here.
        /// </summary>
        protected virtual void OnColourChanged()
        {
            foreach (Visual v in this.Children)
            {
                if (v is PixelMapBoundedVisual)
                {
                    ((PixelMapBoundedVisual)v).DrawingColour = LayerColour;
                }
            }
        }

        protected override void OnElementPropertyChanged(ActionParameterChangedEventArgs e)
        {
            base.OnElementPropertyChanged(e);

            // A null argument is treated as a full refresh; any other property id leaves the
            // colour as it is.
            if ( e == null || e.PropertyId == "Red" || e.PropertyId == "Green" || e.PropertyId == "Blue" || e.PropertyId == "BackgroundAlpha")
            {
                LayerColour = GetColourFromSource();
            }
        }

        
        /// <summary>
        /// Left empty on purpose so the layer adds no drawing of its own beneath its children.
        /// </summary>
        protected override void RenderCore(DrawingContext dc)
        {
        }
    }

}
