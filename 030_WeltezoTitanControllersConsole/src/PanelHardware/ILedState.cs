/*
 * Contract for one LED's state: its panel item, level, flash state and intensity, a render lock
 * object, an on switch and change tracking.
 */
namespace Weltezo.Titan.Controllers.Console.PanelHardware
{
    public interface ILedState
    {
        int Level { get; }

        LedState.FlashStates State { get; set; }

        float Intensity { get; set; }

        PanelItem Item { get; }

        object RenderLock { get; }

        void OnChanged();

        bool On { set; }

        void SetOnStateDeferUpdate(bool state);

        bool Changed { get; set; }
    }
}
