/*
 * Unfold item for stepped playbacks that holds the ids of unfolded cue items. The list stays null
 * until something assigns it.
 */
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public class SteppedPlaybackUnfoldItem : HandleGroupUnfoldItem
  {
    private List<int> unfoldedCueItemIds;

    public SteppedPlaybackUnfoldItem(int id)
      : base(id)
    {
    }

    public List<int> UnfoldedCueItemIds
    {
      get => this.unfoldedCueItemIds;
      set => this.unfoldedCueItemIds = value;
    }
  }
}
