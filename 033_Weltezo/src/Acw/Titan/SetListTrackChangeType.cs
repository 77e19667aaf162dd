/*
 * Track change kinds numbered 0 to 2 by position; an unset value reads as Created.
 */
namespace Weltezo.Acw.Titan
{
  public enum SetListTrackChangeType
  {
    Created, Deleted, Updated
  }
}
