/*
 * A content control whose template must contain a Viewport3D named PART_ViewPort holding a
 * Viewport2DVisual3D with a MeshGeometry3D. OnApplyTemplate stores that mesh's position and
 * texture coordinate collections. Every SplitPosition change rewrites them: vertices 1, 2, 6 and 7
 * move to X = split. The texture coordinates make vertices 0 to 3 show u from 1 - split to 1, and
 * vertices 4 to 7 show u from 0 to 1 - split.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Weltezo.General.WpfControlLibrary;

public class ViewportSplitter : ContentControl
{

    public static readonly DependencyProperty SplitPositionProperty =
        DependencyProperty.Register(
            "SplitPosition",
            typeof(double),
            typeof(ViewportSplitter),
            new FrameworkPropertyMetadata(0.5, OnSplitPositionChanged, CoerceSplitPosition));

    private Viewport3D viewport;

    static ViewportSplitter()
    {
        DefaultStyleKeyProperty.OverrideMetadata(
            typeof(ViewportSplitter),
            new FrameworkPropertyMetadata(typeof(ViewportSplitter)));
    }

    public override void OnApplyTemplate()
    {
        //get the point collections from the template
        var vp = Template.FindName("PART_ViewPort", this);
        Viewport = (Viewport3D)vp;

        // First throws if the viewport holds no Viewport2DVisual3D, and the casts throw if the
        // template part or geometry has another type.
        ViewportPositions = ((MeshGeometry3D)((Viewport2DVisual3D)Viewport.Children.First(item => item is Viewport2DVisual3D)).Geometry).Positions;
        TexturePositions = ((MeshGeometry3D)((Viewport2DVisual3D)Viewport.Children.First(item => item is Viewport2DVisual3D)).Geometry).TextureCoordinates;

        // Changes made before the template was applied returned early because the collections were
        // still null, so the current value is applied here.
        OnSplitPositionChanged(SplitPosition, SplitPosition);
    }

    public double SplitPosition
    {
        get { return (double)GetValue(SplitPositionProperty); }
        set { SetValue(SplitPositionProperty, value); }
    }

    private static void OnSplitPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var target = (ViewportSplitter)d;
        double oldSplitPosition = (double)e.OldValue;
        // The coerced effective value is read from the property rather than from e.NewValue.
        double newSplitPosition = target.SplitPosition;

        target.OnSplitPositionChanged(oldSplitPosition, newSplitPosition);
    }

    /// <summary>
    /// Clamps to the range 0 to 1, so 1.3 becomes 1 and -0.2 becomes 0.
    /// </summary>
    private static object CoerceSplitPosition(DependencyObject d, object baseValue)
    {
        double newValue = (double)baseValue;

        if (newValue < 0)
        {
            newValue = 0;
        }
        if (newValue > 1)
        {
            newValue = 1;
        }

        return (newValue);
    }

    protected virtual void OnSplitPositionChanged(double oldSplitPosition, double newSplitPosition)
    {
        // Values arriving through the property are already clamped by CoerceSplitPosition, so this
        // check concerns direct calls from derived classes.
        if (newSplitPosition > 1 || newSplitPosition < 0)
        {
            throw new ArgumentOutOfRangeException("newSplitPosition", "A new split position was provided outside of the allowable range of 0 - 1.");
        }

        if (ViewportPositions == null || TexturePositions == null)
        {
            return;
        }

        foreach (var positionSplit in positionSplits)
        {
            // we can never have a reordered point, so we can just sub in the Xs needed to correctly map the image
            double y = ViewportPositions[positionSplit].Y;
            double z = ViewportPositions[positionSplit].Z;

            ViewportPositions[positionSplit] = new Point3D(newSplitPosition, y, z);
        }

        // update the texture coordinates by actually remapping them...
        TexturePositions[0] = new Point(1 - newSplitPosition, 1);
        TexturePositions[1] = new Point(1, 1);
        TexturePositions[2] = new Point(1, 0);
        TexturePositions[3] = new Point(1 - newSplitPosition, 0);

        TexturePositions[4] = new Point(1 - newSplitPosition, 1);
        TexturePositions[5] = new Point(1 - newSplitPosition, 0);
        TexturePositions[6] = new Point(0, 0);
        TexturePositions[7] = new Point(0, 1);

    }

    protected Viewport3D Viewport
    {
        get { return viewport; }
        private set
        {
            if (viewport != value)
            {
                viewport = value;
            }
        }
    }

    protected Point3DCollection ViewportPositions { get; private set; }
    protected PointCollection TexturePositions { get; private set; }

    /// <summary>
    /// Indices of the mesh vertices whose X follows SplitPosition. The texture writes reach index
    /// 7, so the mesh needs at least eight texture coordinates.
    /// </summary>
    protected readonly int[] positionSplits = { 1, 2, 6, 7 };
}
