/*
 * A drawable timeline key frame. It holds transition info, frame index, selection and inversion
 * state, and separate pens and brushes for normal, inverted and selected drawing. HalfPenThickness
 * is the only read-only member, and IDisposable is listed both directly and through
 * ITimelineVisual.
 */
namespace Weltezo.Screens.Touch.Controls
{
    using System;
    using System.Windows.Media;
    using Titan.PixelMapper.Info.Shapes;

    internal interface ITimelineKeyFrameVisual : ITimelineVisual, IDisposable
    {
        bool Inverted { get; set; }

        double HalfPenThickness { get; }

        string TypeId { get; set; }

        bool Selected { get; set; }

        KeyFrameTransitionInfo Info { get; set; }

        int FrameIndex { get; set; }

        Pen NormalEdgePen { get; set; }

        Pen SelectedEdgePen { get; set; }

        Brush NormalBackgroundBrush { get; set; }

        Brush InvertedBackgroundBrush { get; set; }

        Brush SelectedBackgroundBrush { get; set; }
    }
}
