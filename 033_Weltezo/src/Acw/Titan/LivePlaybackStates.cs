/*
 * Playback states numbered 0 to 2 by position, so an unset value reads as Stopped.
 */
namespace Weltezo.Acw.Titan
{
  public enum LivePlaybackStates
  {
    Stopped, Running, Paused
  }
}
