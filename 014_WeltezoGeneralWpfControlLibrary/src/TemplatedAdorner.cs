/*
 * An adorner that hosts one bare Control as its only visual child. Refresh gives that control a
 * template and a render transform, and layout arranges it to the last rectangle passed in. The
 * adorner ignores hit testing, so mouse input passes through to the adorned element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
namespace Weltezo.General.WpfControlLibrary
{
	public class TemplatedAdorner
      : Adorner
   {
      #region Private Data.
      private Rect rect;
      private Control lasso;
      #endregion
      #region Constructor.
      public TemplatedAdorner(UIElement adornedElement)
         : base(adornedElement)
      {
         this.lasso = new Control();
         this.visualChildren = new VisualCollection(this);
         this.visualChildren.Add(this.lasso);
         this.IsHitTestVisible = false;
      }

      #endregion

      #region Public Methods.

      public void Refresh(Rect rect, Transform transform)
      {
         // Rect.Empty is ignored, so the control keeps its previous rectangle and transform.
         if (rect == Rect.Empty) {
            return;
         }
         this.rect = rect;
         this.lasso.RenderTransform = transform;
         this.InvalidateArrange();
      }
      public void Refresh(Rect rect)
      {
         this.Refresh(rect, null);
      }
      public void Refresh(ControlTemplate template)
      {
         this.lasso.Template = template;
      }

      #endregion
      #region Private Methods.

      protected override int VisualChildrenCount
      {
         get
         {
            return 1;
         }
      }
      protected override Visual GetVisualChild(int index)
      {
         // Every index returns the control, matching the child count of one.
         return this.lasso;
      }
      protected override Size ArrangeOverride(Size finalSize)
      {
         this.lasso.Arrange(this.rect);
         return base.ArrangeOverride(finalSize);
      }

      private VisualCollection visualChildren;

      #endregion
   }
}
