/*
 * Keeps a capture box's legend text in step with its state info. Each time the base class reports
 * changed info, the override first lets the base update run, then copies the legend from the info
 * into Legend. Legend raises a property-change notification only when the new text differs from
 * the stored one.
 */
using Weltezo.Screens.Touch.Controls.PixelEffectEditor;

namespace Weltezo.Screens.Touch.Controls
{
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Console.CaptureVisualiser;
    using Weltezo.Titan.PixelMapper.Info;

    public class CaptureBoxObjectViewModel : CaptureStageObjectViewModel
    {
        public CaptureBoxObjectViewModel()
        {
        }

        public override string ReuseId
        {
            get => "CaptureBoxObjectHandle";
        }

        protected override void OnStageObjectInfoChanged()
        {
            base.OnStageObjectInfoChanged();

            if (this.Info != null)
            {
                // When Info is null the legend is left as it was, not cleared.
                this.Legend = this.Info.Info.Legend;
            }
        }

        private string legend;
        public string Legend
        {
            get => this.legend;
            set
            {
                if (this.legend != value)
                {
                    this.legend = value;
                    OnPropertyChanged(nameof(this.Legend));
                }
            }
        }
    }
}
