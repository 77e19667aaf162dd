/*
 * Reasons for starting a new show, with NoNewShowType as the zero default.
 */
namespace Weltezo.Acw.Titan.Show
{
    public enum AcwNewShowType
    {
        NoNewShowType,

        StartupNewShow,

        ShutdownNewShow,

        LoadShowNewShow,

        WipeAllNewShow
    }
}
