using Weltezo.Menus;
using System;

namespace Weltezo.Titan.Controllers.Console.PanelHardware
{
    /// <summary>
    /// The state of a panels brightness level.
    /// </summary>
    public class BrightnessWatcher : PanelWatcher
    {
        [MenuProperty("Brightness", MenuAPIVisibility.None)]
        private readonly MenuProperty<float> brightness = new MenuProperty<float>(0f);
        /// <summary>
        /// -1 means not yet set: the first Brightness assignment then also becomes the local
        /// brightness.
        /// </summary>
        private float localBrightness = -1f;

        public BrightnessWatcher(PanelItem panel) : base(panel) { }

        /// <summary>
        /// The brightness this panel should be when there is no fader control
        /// </summary>
        public float LocalBrightness
        {
            get { return localBrightness; }
            set
            {
                localBrightness = value;
                // Setting the local level also replaces the current brightness.
                Brightness = value;
            }
        }

        public float Brightness
        {
            get { return brightness.Value; }
            set
            {
                brightness.Value = value;

                // Initially set the local brightness of the panel. This will get modified later on in the rendering pipeline
                if( localBrightness < 0 )
                {
                    localBrightness = value;
                }
            }
        }
        /// <summary>
        /// Calculate the combined maser brightness taking into account the local panel fader
        /// </summary>
        /// <param name="boost">The boost value as determined by the highlight fader</param>
        public void ApplyAverageMaster( float boost )
        {
            // Boost runs from -1 to 1 around the local level, which itself stays unchanged, so
            // repeated calls do not compound. Local 0.8: boost -0.5 gives 0.4, boost 0.5 gives
            // 0.9, boost -1 gives 0, boost 1 gives 1.
            if (boost < 0f)
            {
                // Reduce the master brightness below the panel level using the local brightness value.
                Brightness = LocalBrightness * ( 1f - Math.Abs(boost) );
            }
            else
            {
                // Increase the master brightness using the local brightness value
                Brightness = LocalBrightness + ( (1f - LocalBrightness) * boost );
            }
        }
    }
}
