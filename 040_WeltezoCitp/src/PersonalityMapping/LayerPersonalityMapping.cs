using System;

namespace Weltezo.Citp.PersonalityMapping
{
  /// <summary>
  /// Describes one personality layer, placed by LayerIndex within a layer set.
  /// </summary>
  public class LayerPersonalityMapping
  {
    public LayerPersonalityMapping()
    {
    }

    /// <summary>
    /// Copies all six properties. A property added to this class must also be copied here, or
    /// copies will lose it.
    /// </summary>
    public LayerPersonalityMapping(LayerPersonalityMapping source)
    {
      PersonalityID = source.PersonalityID;
      LayerIndex = source.LayerIndex;
      ChannelCount = source.ChannelCount;
      LayerName = source.LayerName;
      ModeName = source.ModeName;
      Filename = source.Filename;
    }

    /// <summary>
    /// Unique ID for the Personality Source
    /// </summary>
    public Guid PersonalityID { get; set; }

    /// <summary>
    /// Position of this Layer within a Layer Set
    /// </summary>
    public int LayerIndex { get; set; }

    /// <summary>
    /// Number of Channels (DMX Channels) occupied by this Layer
    /// </summary>    
    public int ChannelCount { get; set; }

    /// <summary>
    /// Name of the Personality Layer as it would appear on the console
    /// </summary>
    public string LayerName { get; set; }

    /// <summary>
    /// Personality Mode Name
    /// </summary>
    public string ModeName { get; set; }

    /// <summary>
    /// Name of the file containing the Personality personality
    /// </summary>
    public string Filename { get; set; }
  }
}
