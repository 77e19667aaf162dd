/*
 * Streaming event kind; its only member starts at 1, not 0.
 */
namespace Weltezo.Acw.Titan.Streaming
{
    public enum StreamingEvents
    {
        CaptureShowSaved = 1
    }
}
