/*
 * Media server playback modes: in and out frames, forward and reverse loops or single plays, stop,
 * pause, MTC, bounce, reverse and random.
 */
namespace Weltezo.Screens.Touch.Controls.AttributeEditor.MediaServer
{
    public enum MediaServerPlayMode
    {
        None = 0,
        InFrame = 1,
        OutFrame = 2,
        LoopFWD = 3,
        LoopREV = 4,
        OnceFWD = 5,
        OnceREV = 6,
        Stop = 7,
        Pause = 8,
        MTC = 9,
        PlayBounce = 10,
        PlayReverse = 11,
        PlayRandom = 12
    }
}
