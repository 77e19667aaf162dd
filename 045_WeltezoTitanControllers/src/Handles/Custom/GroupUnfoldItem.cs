/*
 * Unfold item keyed by group id that carries unfolded fixture ids. The list stays null until
 * something assigns it.
 */
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public class GroupUnfoldItem : HandleGroupUnfoldItem
  {
    private List<int> unfoldedFixtureIds;

    public GroupUnfoldItem(int groupId)
      : base(groupId)
    {
    }

    public List<int> UnfoldedFixtureIds
    {
      get => this.unfoldedFixtureIds;
      set => this.unfoldedFixtureIds = value;
    }
  }
}
