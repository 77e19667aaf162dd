/*
 * Draws one fixture as a WPF drawing visual. Render chooses a background brush, border pen and
 * foreground brush from the view model's preview and selection state, repositions the visual and
 * hands drawing to RenderCore in a subclass. The visual is placed by a translation derived from
 * the view model's grid coordinates, drag offset and fixed offsets.
 */
using System.Windows.Media;
using System.Windows.Input;
using System.Windows;



namespace Weltezo.Screens.Touch.Controls.LayoutEditor
{
    internal abstract class FixtureVisual : DrawingVisual
    {
        int offset = 1;
        double globalOffset = 3;

        public FixtureVisual() : base()
        {
            PlacementTranslation = new TranslateTransform(  );
            this.Transform = PlacementTranslation;
        }

        public FixtureViewModel ViewModel { get; set; }

        public Brush Background { get; set; }
        public Brush TopCellBackground { get; set; }
        public Brush BottomCellBackground { get; set; }
        public Pen Border { get; set; }

        public Brush Foreground { get; set; }

        public Brush SelectedBackground { get; set; }
        public Pen SelectedBorder { get; set; }

        public Brush SelectedForeground { get; set; }


        public Brush PreviewSelectedBackground { get; set; }
        public Pen PreviewSelectedBorder { get; set; }

        public Brush PreviewDeSelectedBackground { get; set; }
        public Pen PreviewDeSelectedBorder { get; set; }

        internal void Render()
        {
            Brush b = Background;
            Brush f = Foreground;
            Pen o = Border;
            // Without a view model nothing is drawn and the existing content stays.
            if (ViewModel == null)
                return;
            // Preview state outranks real selection: preview-selected, then preview-deselected,
            // then selected, then normal.
            if (ViewModel.PreviewSelect == Weltezo.Titan.Controllers.Handles.PreviewState.Selected)
            {
                b = PreviewSelectedBackground;
                o = PreviewSelectedBorder;
                f = SelectedForeground;
            }
            else if (ViewModel.PreviewSelect == Weltezo.Titan.Controllers.Handles.PreviewState.DeSelected)
            {
                b = PreviewDeSelectedBackground;
                o = PreviewDeSelectedBorder;
                f = Foreground;
            }
            else if (ViewModel.Selected)
            {
                b = SelectedBackground;
                o = SelectedBorder;
                f = SelectedForeground;
            }
            else
            {
                b = Background;
                o = Border;
                f = Foreground;
            }

            Render(b, o, f);
        }

        void Render(Brush backgroundBrush, Pen outlinePen, Brush foregroundBrush)
        {
            if (ViewModel != null)
            {
                // RenderOpen replaces whatever the visual drew before, so every call redraws in
                // full.
                using (DrawingContext dc = RenderOpen())
                {
                    // The placement is refreshed before RenderCore draws, so subclasses can read
                    // the current translation.
                    UpdateViewModelData();

                    RenderCore(backgroundBrush, outlinePen, foregroundBrush, dc);
                    
                }
            }
        }

        protected abstract void RenderCore(Brush backgroundBrush, Pen outlinePen, Brush foregroundBrush, DrawingContext dc);


        public void Update()
        {
            UpdateViewModelData();
            Render();
        }

        /// <summary>
        /// Subclasses can override this to refresh more than the translation, such as a rotation.
        /// </summary>
        protected virtual void UpdateViewModelData()
        {
            UpdateTransforms();
        }

     

        public int CellOffset
        {
            get { return offset; }
            set { offset = value; }
        }

        public double GlobalOffset
        {
            get { return globalOffset; }
            set { globalOffset = value; }
        }

        internal virtual void UpdateTransforms()
        {
            
            
             // With X = 2, CellOffset 1, edge length L, no drag and GlobalOffset 3, the visual
             // sits at 3·L + 3.
             PlacementTranslation.X = ((ViewModel.X + CellOffset) * LayoutBase.NativeCellEdgeLength) + ViewModel.DragOffset.X + GlobalOffset;
             PlacementTranslation.Y = ((ViewModel.Y + CellOffset) * LayoutBase.NativeCellEdgeLength) + ViewModel.DragOffset.Y + GlobalOffset;
        }
   

        internal TranslateTransform PlacementTranslation { get; set; }
    }
}
