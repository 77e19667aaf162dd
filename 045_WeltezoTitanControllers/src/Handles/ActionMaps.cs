using Weltezo.Acw.Titan.Handles;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Weltezo.Titan.Controllers.Handles {
#region Fader mode maps

#region First and Rest mode map
  /*
   * This is implemented as a degenerate form of the
   * FixedModeMap where the first handle has its own
   * mode and the rest all share another common mode
   */
  public class FirstAndRestModeMap : FixedModeMap {
    /// <summary>
    /// Offset 0 maps to first and every later offset to rest, e.g. offsets 1 and 5 both get rest.
    /// </summary>
    public FirstAndRestModeMap (HandleFaderMode first, HandleFaderMode rest) :
      base(new HandleFaderMode[] { first }, rest) { }
  }
#endregion

#region Fixed mode map
  // Allow any fixed mapping from handle index to mode
  public class FixedModeMap : HandleFaderModeMapBase {
    protected readonly Dictionary<int, HandleFaderMode> ModeMap;
    protected readonly HandleFaderMode DefaultMode;

    public FixedModeMap (
      IEnumerable<HandleFaderMode> modeList,
      HandleFaderMode defaultMode) {

      // Keys are list positions 0 to n-1, so the Count check below alone decides list or default.
      // An empty list gives the default everywhere.
      this.ModeMap = modeList
                      .Select(((mode, index) => (index, mode)))
                      .ToDictionary(element => element.index, element => element.mode);

      this.DefaultMode = defaultMode;
    }

    // if no value supplied use the default
    public override HandleFaderMode GetFaderMode (int offset) =>
      offset < this.ModeMap.Count ? this.ModeMap[offset] : this.DefaultMode;
  }
#endregion

#region Mode Map base class

  // This abstract class does all the work to take index to mode
  // the user only provides the GetFaderMode method
  // to possibly do something smarter based on a users bespoke handle layout
  public abstract class HandleFaderModeMapBase : IHandleFaderModeMap {

    /// <summary>
    /// Starting with an empty handler keeps OnChanged non-null until every handler is removed.
    /// </summary>
    public virtual event EventHandler OnChanged = (a, b) => { };

    public abstract HandleFaderMode GetFaderMode (int offset);

    //For mode changes the user has to inform the map when the mode changes
    public void RaiseOnChanged () => this.OnChanged?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Coordinates are turned into an offset first, so subclasses only implement the offset
    /// overload.
    /// </summary>
    public HandleFaderMode GetFaderMode (AcwHandleDimensions dimensions, (int, int) coordinate) =>
      GetFaderMode(dimensions.GetCoordinateOffset(coordinate));

    public HandleFaderMode this[int offset] => GetFaderMode(offset);

  }
    #endregion
  #endregion
}
