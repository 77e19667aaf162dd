/*
 * Base WPF visual that mirrors one effect element and its children. Setting Element moves the
 * event subscriptions to the new element, clears the old child visuals and rebuilds opacity, the
 * transforms, the gradient opacity mask and one child visual per child element. Element events
 * raised off the UI thread are queued through Dispatcher.BeginInvoke. Subclasses supply
 * GenerateVisualChild and RenderCore. Redraws are deferred through InvalidateRender and carried
 * out in PrePaint, which also recurses into child visuals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Weltezo.Titan.PixelMapper;
using Weltezo.Titan.PixelMapper.Engine;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
    internal abstract class PixelMapElementVisual<TElement> : PixelMapElementVisual, IDisposable
        where TElement : EffectElement
    {
        /// <summary>
        /// Maps each child element to its visual and is kept in step with Children. Removal and
        /// PrePaint both rely on it.
        /// </summary>
        protected Dictionary<EffectElement, Visual> ChildMap = new Dictionary<EffectElement, Visual>();
        /// <summary>
        /// Set by InvalidateRender and cleared by PrePaint just before it renders.
        /// </summary>
        private bool RenderRequired = false;
        private Menus.VoidHandler RenderHandler;
        public PixelMapElementVisual()
        {
            RenderHandler = new Menus.VoidHandler(Render);
            this.PositionTransform = new TranslateTransform();
            this.AngleTransform = new RotateTransform() { CenterX = .5d, CenterY = .5d };
            this.ZoomTransform = new ScaleTransform() { CenterX = 0.5d, CenterY = 0.5d };
            this.CoreTransforms = new TransformGroup();

            // The order matters: scale first, then rotate, both about (0.5, 0.5), then translate,
            // so the position itself is never scaled or rotated.
            CoreTransforms.Children.Add(ZoomTransform);
            CoreTransforms.Children.Add(AngleTransform);
            CoreTransforms.Children.Add(PositionTransform);
            // A virtual call inside the base constructor runs the override before the derived
            // constructor body runs, so overrides must not rely on derived fields.
            SetTransform();
        }

        protected virtual void SetTransform()
        {
            Transform = this.CoreTransforms;
        }

        public new TElement Element
        {
            get
            {
                return (TElement)base.Element;
            }
            set
            {
                // Assigning the current element again does nothing.
                if (Element != value)
                {
                    if (Element != null)
                    {
                        // Unsubscribing with new delegate instances works because delegates
                        // compare equal when their target and method match.
                        Element.Children.ItemAdded -= new General.Utilities.NotifyList<EffectElement>.ItemHandler(Children_ItemAdded);
                        Element.Children.ItemRemoved -= new General.Utilities.NotifyList<EffectElement>.ItemHandler(Children_ItemRemoved);
                        Element.PropertyChanged -= new EventHandler<Menus.ActionParameterChangedEventArgs>(element_PropertyChanged);
                        (Element).VisualEffectsChanged -= new EventHandler(OnVisualEffectsChanged);
                    }
                    base.Element = (EffectElement)value;
                    if (Element != null)
                    {
                        Element.Children.ItemAdded += new General.Utilities.NotifyList<EffectElement>.ItemHandler(Children_ItemAdded);
                        Element.Children.ItemRemoved += new General.Utilities.NotifyList<EffectElement>.ItemHandler(Children_ItemRemoved);
                        Element.PropertyChanged += new EventHandler<Menus.ActionParameterChangedEventArgs>(element_PropertyChanged);
                        (Element).VisualEffectsChanged += new EventHandler(OnVisualEffectsChanged);
                    }
                    OnElementChanged();
                }
            }
        }

        protected virtual void OnElementChanged()
        {
            // The keys are copied first because RemoveChild deletes entries from ChildMap during
            // the loop.
            Children_ItemRemoved(ChildMap.Keys.ToList());

            if (Element != null)
            {
                // A null argument makes OnElementPropertyChanged refresh every mirrored property.
                OnElementPropertyChanged(null);
                Children_ItemAdded(Element.Children);
                UpdateVisuaEffectProperties();
            }
        }

        private void Children_ItemAdded(IEnumerable<EffectElement> items)
        {
            if (Dispatcher.CheckAccess())
            {
                AddChildren(items);
            }
            else
            {
                // The ToList snapshot keeps the queued call independent of later changes to the
                // source collection.
                Dispatcher.BeginInvoke(new General.Utilities.NotifyList<EffectElement>.ItemHandler(AddChildren), items.ToList());
            }
        }

        protected virtual void AddChildren(IEnumerable<EffectElement> items)
        {
            foreach (EffectElement i in items)
            {
                // Children with no Source get no visual and no map entry, so their later removal
                // does nothing.
                if (i.Source != null)
                {
                    AddChild(i, GenerateVisualChild(i));
                }
            }
        }

        protected void AddChild(EffectElement element, Visual visual)
        {
            // ChildMap and Children are updated together so that RemoveChild can find the visual.
            ChildMap[element] = visual;
            Children.Add(visual);
        }

        protected abstract Visual GenerateVisualChild(EffectElement element);

        private void Children_ItemRemoved(IEnumerable<EffectElement> items)
        {
            if (Dispatcher.CheckAccess())
            {
                RemoveChildren(items);
            }
            else
            {
                Dispatcher.BeginInvoke(new General.Utilities.NotifyList<EffectElement>.ItemHandler(RemoveChildren), items.ToList());
            }
        }

        protected virtual void RemoveChildren(IEnumerable<EffectElement> items)
        {
            foreach (EffectElement i in items)
            {
                KillVisualChild(i);
            }
        }

        protected virtual void KillVisualChild(EffectElement element)
        {
            RemoveChild(element);
        }

        protected void RemoveChild(EffectElement element)
        {
            Visual V = null;
            // Elements without a visual are ignored. Disposable visuals, including nested element
            // visuals, are disposed after removal, which detaches a nested visual from its
            // element.
            if (ChildMap.TryGetValue(element, out V))
            {
                Children.Remove(V);
                ChildMap.Remove(element);
                if (V is IDisposable)
                {
                    ((IDisposable)V).Dispose();
                }
            }
        }

        private delegate void ActionParameterChangedHandler(Menus.ActionParameterChangedEventArgs e);
        private void element_PropertyChanged(object sender, Menus.ActionParameterChangedEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                OnElementPropertyChanged(e);
            }
            else
            {
                Dispatcher.BeginInvoke(new ActionParameterChangedHandler(OnElementPropertyChanged), e);
            }
        }

        protected virtual void OnElementPropertyChanged(Menus.ActionParameterChangedEventArgs e)
        {
            if (Element != null)
            {
                // Null means a full refresh. Otherwise only the named property is updated, and
                // unknown ids are left for subclasses such as the geometry visual.
                if (e == null)
                {
                    Opacity = Element.Alpha;
                    PositionTransform.X = Element.X;
                    PositionTransform.Y = Element.Y;
                    AngleTransform.Angle = Element.Rotation;
                    UpdateZoomProperties();
                }
                else
                {
                    switch (e.PropertyId)
                    {
                        case "Alpha":
                            Opacity = Element.Alpha;
                            break;
                        case "X":
                            PositionTransform.X = Element.X;
                            break;
                        case "Y":
                            PositionTransform.Y = Element.Y;
                            break;
                        case "Rotation":
                            AngleTransform.Angle = Element.Rotation;
                            break;
                        case "Zoom":
                            UpdateZoomProperties();
                            break;
                    }
                }
            }
        }

        protected virtual void UpdateZoomProperties()
        {
            // Zoom is uniform, so both axes get the same factor.
            ZoomTransform.ScaleX = Element.Zoom;
            ZoomTransform.ScaleY = Element.Zoom;
        }

        protected virtual void UpdateVisuaEffectProperties()
        {
            if (Element != null)
            {
                if (Element.VisualEffectsEmpty)
                {
                    OpacityMask = null;
                }
                else
                {
                    // Each gradient effect overwrites the mask, so the last gradient in the list
                    // wins. Other effect types leave the mask as it was.
                    foreach (VisualEffectInfo i in Element.GetVisualEffects())
                    {
                        if (i is LinearGradientFillVisualEffectInfo || i is RadialGradientFillVisualEffectInfo)
                        {
                            OpacityMask = PixelMapVisualEffectVisualFactory.GetOpacityMask(i);
                        }
                    }
                }
            }
        }

        private void OnVisualEffectsChanged(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                UpdateVisuaEffectProperties();
            }
            else
            {
                Dispatcher.BeginInvoke(new Menus.VoidHandler(UpdateVisuaEffectProperties));
            }
        }

        protected TranslateTransform PositionTransform { get; set; }

        protected RotateTransform AngleTransform { get; set; }

        protected ScaleTransform ZoomTransform { get; set; }
        public TransformGroup CoreTransforms { get; set; }

        protected void InvalidateRender()
        {
            RenderRequired = true;
        }

        internal override void PrePaint()
        {
            base.PrePaint();
            // Renders at most once per InvalidateRender call. The flag is cleared before Render,
            // so an invalidation raised during the render leaves it set.
            if (RenderRequired)
            {
                RenderRequired = false;
                Render();
            }
            // Recursion reaches only the children that have a visual in ChildMap.
            foreach (Visual i in ChildMap.Values)
            {
                if (i is PixelMapElementVisual)
                {
                    ((PixelMapElementVisual)i).PrePaint();
                }
            }
        }
        public void Render()
        {
            // Disposing the DrawingContext at the end of the using block commits what RenderCore
            // drew.
            using (var dc = RenderOpen())
            {
                RenderCore(dc);
            }
        }

        protected abstract void RenderCore(DrawingContext dc);

        public void Dispose()
        {
            // Setting Element to null unsubscribes from the element and, through OnElementChanged,
            // removes and disposes all child visuals.
            Element = null;
        }
    }
}
