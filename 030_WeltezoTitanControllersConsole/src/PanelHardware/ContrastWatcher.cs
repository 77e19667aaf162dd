/*
 * Holds a panel's contrast as a menu property starting at 0; the Contrast accessors read and write
 * it directly.
 */
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers.Console.PanelHardware
{
    /// <summary>
    /// The state of a panel's contrast level.
    /// </summary>
    public class ContrastWatcher : PanelWatcher
    {
        [MenuProperty("Contrast", MenuAPIVisibility.None)]
        private readonly MenuProperty<float> contrast = new MenuProperty<float>(0f);

        public ContrastWatcher(PanelItem panel) : base(panel) { }

        public float Contrast
        {
            get { return contrast.Value; }
            set { contrast.Value = value; }
        }
    }
}
