/*
 * Unfold item for chase steps; SteppedPlaybackUnfoldItem supplies all its behaviour.
 */
namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public class ChaseUnfoldItem : SteppedPlaybackUnfoldItem
  {
    public ChaseUnfoldItem(int id)
      : base(id)
    {
    }
  }
}
