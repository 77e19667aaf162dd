/*
 * A serialisable description of one master control. It holds the master's kind, scale, level,
 * beats-per-minute rate, speed multiplier settings, inversion flag, output level and the client
 * that last set the level. Constants give string names for several of these properties. A static
 * extension class classifies AcwMasterType values into size, rate and speed groups, with the speed
 * check building on the rate check.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
  [DataContract]
  public class MasterInformation : Entities.AcwTitanEntityInformation
  {
    /// <summary>
    /// String names for properties of this class, each equal to the matching C# property name, for
    /// code that refers to a property by name.
    /// </summary>
    public const string MasterTypeProperty = "MasterType";
    public const string ScaleProperty = "Scale";
    public const string LevelProperty = "Level";
    public const string RateBPMProperty = "RateBPM";
    public const string SpeedMultiplierProperty = "SpeedMultiplier";
    public const string SpeedMultiplierScaleProperty = "SpeedMultiplierScale";
    public const string SpeedMultiplierOnFaderProperty = "SpeedMultiplierOnFader";

    private float level;
    private float rateBpm;
    private bool speedMultiplierOnFader;
    private bool isInverted;

    /// <summary>
    /// Backed by masterType, which starts as AcwMaster.Empty.
    /// </summary>
    [DataMember]
    public AcwMaster MasterType
    {
      get { return masterType; }
      set { masterType = value; }
    }

    [DataMember]
    public float Scale
    {
      get { return scale; }
      set { scale = value; }
    }

    /// <summary>
    /// Level and RateBPM use plain fields with no initialiser, so both start at 0.
    /// </summary>
    [DataMember]
    public float Level
    {
      get
      {
        return level;
      }
      set
      {
        level = value;
      }
    }

    [DataMember]
    public float RateBPM
    {
      get
      {
        return rateBpm;
      }
      set
      {
        rateBpm = value;
      }
    }

    /// <summary>
    /// SpeedMultiplier and SpeedMultiplierScale are doubles, unlike the float Scale and level
    /// values.
    /// </summary>
    [DataMember]
    public double SpeedMultiplier
    {
      get { return speedMultiplier; }
      set { speedMultiplier = value; }
    }

    [DataMember]
    public double SpeedMultiplierScale
    {
      get { return speedMultiplierScale; }
      set { speedMultiplierScale = value; }
    }

    [DataMember]
    public float SpeedMultiplierFaderDisplayLevel
    {
      get { return speedMultiplierFaderDisplayLevel; }
      set { speedMultiplierFaderDisplayLevel = value; }
    }

    [DataMember]
    public bool SpeedMultiplierOnFader
    {
      get
      {
        return speedMultiplierOnFader;
      }
      set
      {
        speedMultiplierOnFader = value;
      }
    }

    [DataMember]
    public bool IsInverted
    {
      get
      {
        return isInverted;
      }
      set
      {
        isInverted = value;
      }
    }

    /// <summary>
    /// Starts as AcwClientId.Empty until a value is assigned.
    /// </summary>
    [DataMember]
    public AcwClientId LevelSetByClientId
    {
      get { return levelSetByClientId; }
      set { levelSetByClientId = value; }
    }

    /// <summary>
    /// An auto-property separate from Level; nothing here keeps the two in step, so each must be
    /// set on its own.
    /// </summary>
    [DataMember]
    public float OutputLevel { get; set; }

    /// <summary>
    /// Initialisers placed after the members: Scale, both speed multipliers and the fader display
    /// level start at 1, while master type and client id start at their Empty values.
    /// </summary>
    private AcwMaster masterType = AcwMaster.Empty;
    private float scale = 1;
    private double speedMultiplier = 1;
    private double speedMultiplierScale = 1;
    private float speedMultiplierFaderDisplayLevel = 1;
    private AcwClientId levelSetByClientId = AcwClientId.Empty;
  }

  /// <summary>
  /// Group tests on AcwMasterType, a different type from the AcwMaster held by
  /// MasterInformation.MasterType.
  /// </summary>
  public static class MasterTypeExtensions
  {
    public static bool IsTypeOfSizeMaster(this AcwMasterType masterType)
    {
      // True for exactly SizeMaster and SizeGrandMaster.
      return masterType == AcwMasterType.SizeMaster || masterType == AcwMasterType.SizeGrandMaster;
    }

    /// <summary>
    /// Validates the specified Master Type is of type 'Rate'
    /// </summary>
    public static bool IsTypeOfRateMaster(this AcwMasterType masterType)
    {
      return masterType == AcwMasterType.RateMaster || masterType == AcwMasterType.RateGrandMaster;
    }

    /// <summary>
    /// Validates the specified Master Type is of type 'Rate OR BPM'
    /// </summary>
    public static bool IsTypeOfSpeedMaster(this AcwMasterType masterType)
    {
      // True for BPMMaster or either rate kind; for example, RateGrandMaster fails the BPM test
      // but passes IsTypeOfRateMaster, so it returns true.
      return masterType == AcwMasterType.BPMMaster || IsTypeOfRateMaster(masterType);
    }
  }
}
