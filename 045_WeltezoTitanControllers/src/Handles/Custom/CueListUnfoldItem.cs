/*
 * Cue list counterpart of ChaseUnfoldItem, adding nothing to SteppedPlaybackUnfoldItem.
 */
namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public class CueListUnfoldItem : SteppedPlaybackUnfoldItem
  {
    public CueListUnfoldItem(int id)
      : base(id)
    {
    }
  }
}
