/*
 * Wheel update kinds valued 0 to 3, NudgeUp through SetValue.
 */
namespace Weltezo.Titan.Controllers
{
    public enum ExchangeMappingWheelUpdateType
    {
        NudgeUp,
        NudgeDown,
        WheelMove,
        SetValue
    }
}
