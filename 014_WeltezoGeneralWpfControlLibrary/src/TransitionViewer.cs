/*
 * Hosts one interchangeable TransitionVisual inside a single ContainerVisual and keeps it in step
 * with the control's dependency properties. TransitionSelector turns ContextItem into a visual.
 * When either of them changes, the old visual is removed and disposed, and the new one is bound to
 * GraphPen and LimitPen and given the current Invert and ShowLimits values. Arrange passes the
 * final size to the visual, which redraws when that size differs. Becoming visible forces a
 * redraw, and Dispose releases the current visual and unhooks the visibility handler.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;

namespace Weltezo.General.WpfControlLibrary
{
    public class TransitionViewer : FrameworkElement, IDisposable
    {
        /// <summary>
        /// Red pen, 3 units thick, used by every viewer that sets none of its own; it reaches the
        /// visual as VisualPen through a one-way binding.
        /// </summary>
        public static readonly DependencyProperty GraphPenProperty =
            DependencyProperty.Register("GraphPen", typeof(Pen), typeof(TransitionViewer),
                new PropertyMetadata(new Pen(new SolidColorBrush(Color.FromRgb(255, 0, 0)), 3)));

        [System.ComponentModel.Bindable(true)]
        public Pen GraphPen
        {
            get { return (Pen) GetValue(GraphPenProperty); }
            set { SetValue(GraphPenProperty, value); }
        }

        public static readonly DependencyProperty LimitPenProperty =
            DependencyProperty.Register("LimitPen", typeof(Pen), typeof(TransitionViewer),
                new PropertyMetadata(new Pen(new SolidColorBrush(Color.FromRgb(25, 25, 25)), 3)));

        [System.ComponentModel.Bindable(true)]
        public Pen LimitPen
        {
            get { return (Pen) GetValue(LimitPenProperty); }
            set { SetValue(LimitPenProperty, value); }
        }

        public static readonly DependencyProperty ShowLimitsProperty =
            DependencyProperty.Register("ShowLimits", typeof (bool), typeof(TransitionViewer),
                new PropertyMetadata(false, OnShowLimitsChanged));

        [System.ComponentModel.Bindable(true)]
        public bool ShowLimits
        {
            get { return (bool) GetValue(ShowLimitsProperty); }
            set { SetValue(ShowLimitsProperty, value); }
        }


        /// <summary>
        /// The visual's own setter redraws only when the flag actually differs from its current
        /// value.
        /// </summary>
        private static void OnShowLimitsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (TransitionViewer) d;
            viewer.Transition.ShowLimits = viewer.ShowLimits;
        }

        public static readonly DependencyProperty InvertProperty =
            DependencyProperty.Register("Invert", typeof(bool), typeof(TransitionViewer), 
                new PropertyMetadata(false, OnInvertChanged));

        [System.ComponentModel.Bindable(true)]
        public bool Invert { get { return (bool) GetValue(InvertProperty); }  set { SetValue(InvertProperty, value); } }

        private static void OnInvertChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (TransitionViewer) d;

            viewer.Transition.Inverted = viewer.Invert;
        }

        /// <summary>
        /// Shares OnContextItemChanged with ContextItem, so replacing the selector rebuilds the
        /// visual for the current item just as replacing the item does.
        /// </summary>
        public static readonly DependencyProperty TransitionSelectorProperty =
            DependencyProperty.Register("TransitionSelector", typeof(ITransitionVisualSelector), typeof(TransitionViewer),
                new PropertyMetadata(new DefaultVisualSelector(), OnContextItemChanged));

        [System.ComponentModel.Bindable(true)]
        public ITransitionVisualSelector TransitionSelector { get { return (ITransitionVisualSelector)GetValue(TransitionSelectorProperty); }  set { SetValue(TransitionSelectorProperty, value); } }

        public static readonly DependencyProperty ContextItemProperty =
            DependencyProperty.Register("ContextItem", typeof(object), typeof(TransitionViewer),
                new PropertyMetadata(null, OnContextItemChanged));

        [System.ComponentModel.Bindable(true)]
        public object ContextItem { get { return GetValue(ContextItemProperty); } set { SetValue(ContextItemProperty, value); } }

        /// <summary>
        /// A null result from the selector is turned into an ArgumentNullException so it lands in
        /// the same fallback as a NullReferenceException, for example from a null selector. Both
        /// cases end with a NullTransitionVisual. The finally block then binds the pens, copies
        /// Invert and ShowLimits, stores the visual, disposing the previous one, and adds it to the
        /// container.
        /// </summary>
        private static void OnContextItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (TransitionViewer) d;
            // Removed before the replacement is chosen, because assigning Transition below
            // disposes the old visual.
            viewer.VisualContainer.Children.Remove(viewer.Transition);

            TransitionVisual transition = null;

            try
            {
                transition = viewer.TransitionSelector.GetTransitionVisual(viewer.ContextItem);

                if (transition == null)
                {
                    throw new ArgumentNullException(nameof(d), "Transition Selector GetTransitionVisual() was called but failed to provide a non-null result.");
                }
            }
            catch (ArgumentNullException)
            {
                transition = new NullTransitionVisual();
            }
            catch (NullReferenceException)
            {
                transition = new NullTransitionVisual();
            }
            finally
            {
                SetTransitionVisualBindings(viewer, transition);
                transition.Inverted = viewer.Invert;
                transition.ShowLimits = viewer.ShowLimits;
                viewer.Transition = transition;
                viewer.VisualContainer.Children.Add(viewer.Transition);
                // Arrange must run again so that ArrangeOverride hands the current size to the new
                // visual.
                viewer.InvalidateArrange();
            }
        }

        /// <summary>
        /// The bindings are one-way with the viewer as source. Later changes to GraphPen or
        /// LimitPen flow to the visual and redraw it through its OnPenChanged; values set on the
        /// visual are not pushed back.
        /// </summary>
        private static void SetTransitionVisualBindings(TransitionViewer viewer, TransitionVisual transitionVisual)
        {
            if (viewer != null && transitionVisual != null)
            {
                var graphPenBinding = new Binding()
                    { Source = viewer, Path = new PropertyPath("GraphPen"), Mode = BindingMode.OneWay };
                
                var limitPenBinding = new Binding()
                    { Source = viewer, Path = new PropertyPath("LimitPen"), Mode = BindingMode.OneWay };


                BindingOperations.SetBinding(transitionVisual, TransitionVisual.VisualPenProperty, graphPenBinding);
                BindingOperations.SetBinding(transitionVisual, TransitionVisual.LimitPenProperty, limitPenBinding);
            }
        }

        private TransitionVisual transition;

        /// <summary>
        /// The first visual comes from the default selector and a null ContextItem. Pen bindings
        /// are applied only by OnContextItemChanged, not here.
        /// </summary>
        public TransitionViewer()
        {            
            Transition = TransitionSelector.GetTransitionVisual(ContextItem);

            VisualContainer = new ContainerVisual();
            VisualContainer.Children.Add(Transition);            

            AddVisualChild(VisualContainer);

            IsVisibleChanged += OnIsVisibleChanged;
        }

        private ContainerVisual VisualContainer { get; set; }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index), index, "Only one visual child in transition viewer.");
            }

            return VisualContainer;
        }

        protected override int VisualChildrenCount => 1;

        /// <summary>
        /// Returns the offered size unchanged. RenderSize places the bounds at the origin and
        /// redraws only when they differ from the last arrange.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Transition != null)
            {
                Transition.RenderSize = finalSize;
            }

            return finalSize;
        }

        #region memory and disposal
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;

        /// <summary>
        /// Setting Transition to null disposes the hosted visual through the property setter. A
        /// second call, or a call with disposing false, does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed && disposing)
            {
                disposed = true;
                Transition = null;

                IsVisibleChanged -= OnIsVisibleChanged;
            }
        }
        #endregion memory and disposal

        /// <summary>
        /// Hiding the element raises this event too, but IsVisible is then false, so only becoming
        /// visible redraws.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible && Transition != null)
            {
                Transition.Render();
            }
        }

        /// <summary>
        /// Disposes the previous visual whenever a different instance or null is assigned;
        /// assigning the same instance again leaves it untouched.
        /// </summary>
        private TransitionVisual Transition
        {
            get { return transition; }
            set 
            { 
                if (transition != value)
                {
                    if (transition != null)
                    {
                        transition.Dispose();
                    }

                    transition = value; 
                }
            }
        }        
    }
}
