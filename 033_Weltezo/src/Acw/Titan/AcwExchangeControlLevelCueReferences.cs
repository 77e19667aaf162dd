using System.Collections.Generic;
using System.Linq;
using Weltezo.General.Utilities;

namespace Weltezo.Acw.Titan;
/// <summary>
/// Maps multi control levels to a list of cues and optional swatch cues
/// </summary>
public class AcwExchangeControlLevelCueReferences : HashSet<int>
{
    /// <summary>
    /// Null when no swatch colour was given.
    /// </summary>
    public AcwColour Swatch { get; set; }

    public override string ToString()
    {
        return "Cues: " + string.Join(", ", this);
    }
}
