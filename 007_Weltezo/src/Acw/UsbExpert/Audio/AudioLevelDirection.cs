/*
 * Values for AudioLevel.Direction; S2L, being zero, is the default.
 */
namespace Weltezo.Acw.UsbExpert.Audio
{
    public enum AudioLevelDirection
    {
        S2L,
        Input,
        Output
    }
}
