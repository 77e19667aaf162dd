/*
 * Wraps a TransitionViewer and a legend button in one control. The constructor builds a DockPanel
 * with the button docked at the bottom and the viewer filling the rest, and registers that panel
 * as the control's only visual child. Six of its dependency properties are pushed one way into the
 * inner viewer by bindings made whenever the Viewer property is assigned. LegendContent is bound
 * one way to the button's content in the same manner. Measuring caps the button at a fraction of
 * the available space, and disposing drops the inner viewer through its setter, which disposes it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;

namespace Weltezo.General.WpfControlLibrary
{
    public class LegendedTransitionViewer : Control, IDisposable
    {
        #region Dependency Properties

        /// <summary>
        /// Default values held in metadata are single objects, so every instance that leaves
        /// TransitionSelector, GraphPen or LimitPen unset refers to the same selector or pen.
        /// </summary>
        public static readonly DependencyProperty TransitionSelectorProperty = DependencyProperty.Register("TransitionSelector", typeof(ITransitionVisualSelector), typeof(LegendedTransitionViewer), new PropertyMetadata(new DefaultVisualSelector()));
        public static readonly DependencyProperty ContextItemProperty = DependencyProperty.Register("ContextItem", typeof(object), typeof(LegendedTransitionViewer), new PropertyMetadata(null));
        public static readonly DependencyProperty InvertProperty = DependencyProperty.Register("Invert", typeof(bool), typeof(LegendedTransitionViewer), new PropertyMetadata(false));
        public static readonly DependencyProperty GraphPenProperty = DependencyProperty.Register("GraphPen", typeof(Pen), typeof(LegendedTransitionViewer), new PropertyMetadata(new Pen(new SolidColorBrush(Colors.Red), 3)));
        public static readonly DependencyProperty LimitPenProperty = DependencyProperty.Register("LimitPen", typeof(Pen), typeof(LegendedTransitionViewer), new PropertyMetadata(new Pen(new SolidColorBrush(Color.FromRgb(25, 25, 25)), 3)));
        public static readonly DependencyProperty ShowLimitsProperty = DependencyProperty.Register("ShowLimits", typeof(bool), typeof(LegendedTransitionViewer), new PropertyMetadata(false));
        /// <summary>
        /// LegendContent is the one property not passed to the inner viewer; the LegendIcon setter
        /// binds it to the button's Content instead.
        /// </summary>
        public static readonly DependencyProperty LegendContentProperty = DependencyProperty.Register("LegendContent", typeof(object), typeof(LegendedTransitionViewer), new PropertyMetadata(null));

        #endregion

        #region Constructor

        static LegendedTransitionViewer()
        {
            // Makes WPF look up the default style by this type rather than by Control, so a style
            // keyed to LegendedTransitionViewer is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LegendedTransitionViewer), new FrameworkPropertyMetadata(typeof(LegendedTransitionViewer)));
        }

        public LegendedTransitionViewer()
            : base()
        {
            //Initialize core controls.
            this.Viewer = new TransitionViewer();
            // Assigning through the LegendIcon property, as with Viewer above, is what binds the
            // button's Content to LegendContent; writing the field directly would skip that
            // binding.
            this.LegendIcon = new Button() { Name = "IconButton", HorizontalAlignment = HorizontalAlignment.Left };
            this.Panel = new DockPanel();

            //Setup the dock panel to attach legend icon to the bottom.
            this.LegendIcon.SetValue(DockPanel.DockProperty, Dock.Bottom);

            //Make the icon and transition viewer children of the panel.  
            this.Panel.Children.Add(this.LegendIcon);
            // The viewer is added last so that, with DockPanel's default LastChildFill, it takes
            // all the space the bottom-docked button leaves.
            this.Panel.Children.Add(this.Viewer);

            //Make the panel the child control of the entire legended viewer.
            this.AddVisualChild(this.Panel);
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed path does work; Dispose(false) leaves everything as is. The flag is set
        /// first so a repeated call returns at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed && disposing)
            {
                this.disposed = true;
                // With null the setter disposes the current viewer and creates no bindings, since
                // it binds only a non-null viewer.
                this.Viewer = null;  //Auto disposes on setter.
            }
        }

        #endregion

        #region Legend Properties

        /// <summary>
        /// Each delegating property only stores its value on this control; the value reaches the
        /// inner viewer through the one-way binding made in BindDependencyPropertiesToChildViewer.
        /// </summary>
        [Bindable(true)]
        public ITransitionVisualSelector TransitionSelector  //Delegates to inner transition viewer.
        {
            get { return (ITransitionVisualSelector)this.GetValue(TransitionSelectorProperty); }
            set { this.SetValue(TransitionSelectorProperty, value); }
        }

        [Bindable(true)]
        public object ContextItem  //Delegates to inner transition viewer.
        {
            get { return this.GetValue(ContextItemProperty); }
            set { this.SetValue(ContextItemProperty, value); }
        }

        [Bindable(true)]
        public bool Invert  //Delegates to inner transition viewer.
        {
            get { return (bool)this.GetValue(InvertProperty); }
            set { this.SetValue(InvertProperty, value); }
        }

        [Bindable(true)]
        public Pen GraphPen  //Delegates to inner transition viewer.
        {
            get { return (Pen)this.GetValue(GraphPenProperty); }
            set { this.SetValue(GraphPenProperty, value); }
        }

        [Bindable(true)]
        public Pen LimitPen  //Delegates to inner transition viewer.
        {
            get { return (Pen)this.GetValue(LimitPenProperty); }
            set { this.SetValue(LimitPenProperty, value); }
        }

        [Bindable(true)]
        public bool ShowLimits  //Delegates to inner transition viewer.
        {
            get { return (bool)this.GetValue(ShowLimitsProperty); }
            set { this.SetValue(ShowLimitsProperty, value); }
        }

        /// <summary>
        /// Binds each mirrored property of the inner viewer to the same-named property here. OneWay
        /// means changes flow inward only, and a local value later set on the inner viewer would
        /// replace its binding. The Viewer setter calls this for each new non-null viewer, so the
        /// bindings target the current one.
        /// </summary>
        private void BindDependencyPropertiesToChildViewer()
        {
            Binding tsBinding = new Binding() { Source = this, Path = new PropertyPath("TransitionSelector"), Mode = BindingMode.OneWay };
            Binding ciBinding = new Binding() { Source = this, Path = new PropertyPath("ContextItem"), Mode = BindingMode.OneWay };
            Binding inBinding = new Binding() { Source = this, Path = new PropertyPath("Invert"), Mode = BindingMode.OneWay };
            Binding gpBinding = new Binding() { Source = this, Path = new PropertyPath("GraphPen"), Mode = BindingMode.OneWay };
            Binding lpBinding = new Binding() { Source = this, Path = new PropertyPath("LimitPen"), Mode = BindingMode.OneWay };
            Binding slBinding = new Binding() { Source = this, Path = new PropertyPath("ShowLimits"), Mode = BindingMode.OneWay };

            BindingOperations.SetBinding(this.Viewer, TransitionViewer.TransitionSelectorProperty, tsBinding);
            BindingOperations.SetBinding(this.Viewer, TransitionViewer.ContextItemProperty, ciBinding);
            BindingOperations.SetBinding(this.Viewer, TransitionViewer.InvertProperty, inBinding);
            BindingOperations.SetBinding(this.Viewer, TransitionViewer.GraphPenProperty, gpBinding);
            BindingOperations.SetBinding(this.Viewer, TransitionViewer.LimitPenProperty, lpBinding);
            BindingOperations.SetBinding(this.Viewer, TransitionViewer.ShowLimitsProperty, slBinding);
        }

        [Bindable(true)]
        public object LegendContent              //Binds to the legend icon button content.
        {
            get { return this.GetValue(LegendContentProperty); }
            set { this.SetValue(LegendContentProperty, value); }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Recomputes the button's size caps from the incoming constraint on every measure pass,
        /// then runs the base measure. For a 400 by 300 constraint the button may be at most 100
        /// wide and 60 high; an unbounded side divides to infinity and stays uncapped.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            //Adjust the max width and height of the legend icon to a percentage of the control.
            this.LegendIcon.MaxWidth = constraint.Width / 4.0;
            this.LegendIcon.MaxHeight = constraint.Height / 5.0;
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// Together with VisualChildrenCount, exposes the DockPanel added in the constructor as the
        /// sole visual child; 0 is the only valid index and any other throws.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
                throw new ArgumentOutOfRangeException("index", index, "Only one visual child in legended transition viewer.");
            return this.Panel;
        }

        protected override int VisualChildrenCount => 1;

        #endregion

        #region Properties

        private DockPanel Panel
        {
            get { return this.panel; }
            set
            {
                if (this.panel != value)
                {
                    //Only keep one instance.
                    this.panel = value;
                }
            }
        }

        /// <summary>
        /// Disposes the previous viewer before storing the new one, then binds the new one, so at
        /// most one viewer is held and it is wired to this control's properties. Assigning the same
        /// instance again does nothing.
        /// </summary>
        private TransitionViewer Viewer
        {
            get { return this.viewer; }
            set
            {
                if (this.viewer != value)
                {
                    //Only keep one instance and dispose older ones.
                    if (this.viewer != null) this.viewer.Dispose();
                    this.viewer = value;
                    if (this.viewer != null)
                    {
                        //Bind dependency properties to legended viewer.
                        this.BindDependencyPropertiesToChildViewer();
                    }
                }
            }
        }

        /// <summary>
        /// Assigning a different non-null button binds its Content one way to LegendContent;
        /// assigning the same button or null creates no binding.
        /// </summary>
        private Button LegendIcon
        {
            get { return this.legendIcon; }
            set
            {
                if (this.legendIcon != value)
                {
                    //Only keep one instance.
                    this.legendIcon = value;
                    if (this.legendIcon != null)
                    {
                        //Bind the LegendContent content property to the button content.
                        Binding dataBinding = new Binding() { Source = this, Path = new PropertyPath("LegendContent"), Mode = BindingMode.OneWay };
                        BindingOperations.SetBinding(value, Button.ContentProperty, dataBinding);
                    }
                }
            }
        }

        #endregion

        #region Member Data

        private DockPanel panel;
        private TransitionViewer viewer;
        private Button legendIcon;

        private bool disposed = false;

        #endregion
    }
}
