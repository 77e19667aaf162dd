/*
 * Unfold item for a fixture that carries the ids of its unfolded fixtures. The list starts empty,
 * and the setter replaces it outright.
 */
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public class FixtureUnfoldItem : HandleGroupUnfoldItem
  {
    private List<int> unfoldedFixtureIds = new List<int>();

    public FixtureUnfoldItem(int id)
      : base(id)
    {
    }

    public List<int> UnfoldedFixtureIds
    {
      get => this.unfoldedFixtureIds;
      set => this.unfoldedFixtureIds = value;
    }
  }
}
