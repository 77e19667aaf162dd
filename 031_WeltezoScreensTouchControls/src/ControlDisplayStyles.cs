/*
 * What the control display shows: playbacks, levels, in and out times, shapes, effects, programmer
 * times or source.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum ControlDisplayStyles
    {
        Playbacks = 0,
        Levels = 1,
        InTimes = 2,
        OutTimes = 3,
        Shapes = 4,
        Effects = 5,
        ProgrammerTimes = 6,
        Source = 7
    }
}
