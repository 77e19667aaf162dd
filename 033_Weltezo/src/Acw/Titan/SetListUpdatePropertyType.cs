/*
 * Says whether an update targets a set list (0) or a track (1); the default is SetList.
 */
namespace Weltezo.Acw.Titan
{
  public enum SetListUpdatePropertyType
  {
    SetList,
    Track
  }
}
