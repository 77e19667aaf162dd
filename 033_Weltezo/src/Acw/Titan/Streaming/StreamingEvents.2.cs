/*
 * Streaming notification kinds; CaptureShowSaved, at 1, is the only one.
 */
namespace Weltezo.Acw.Titan.Streaming
{
    public enum StreamingEvents
    {
        CaptureShowSaved = 1
    }
}
