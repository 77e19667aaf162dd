/*
 * Picks the tree-item style for the stage tree. Capture stage view models whose ReuseId is
 * "CaptureBoxObjectHandle" get CaptureBoxStyle, effect layers get LayerStyle, and every other item
 * gets the base StyleSelector's result.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weltezo.Screens.Touch.Controls
{
    using PixelEffectEditor;

    internal class CaptureStageTreeItemStyleSelector : StyleSelector
    {
        public Style CaptureBoxStyle { get; set; }

        public Style LayerStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is CaptureStageObjectViewModel captureSource && captureSource.ReuseId == "CaptureBoxObjectHandle")
            {
                return this.CaptureBoxStyle;
            }
            else if (item is EffectLayerViewModel)
            {
                return this.LayerStyle;
            }

            return base.SelectStyle(item, container);
        }
    }
}
