/*
 * Holds the state of one master as a data contract: which master it is, its level and scale, a
 * rate or BPM value, speed-multiplier settings with fader levels, an inversion flag and a client
 * id. Every property is a plain get/set over a field, with no validation or change notification
 * here. Most properties have a string constant equal to the property's name.
 */
using System.Runtime.Serialization;
using Weltezo.General.Utilities;

using Weltezo.Acw.Titan.Entities;

namespace Weltezo.Acw.Titan
{
   [DataContract]
   public class MasterInformation : AcwTitanEntityInformation
   {
      /// <summary>
      /// Keep each *Property constant spelled exactly like its property when renaming either one.
      /// </summary>
      public const string MasterTypeProperty      = "MasterType";
      
      [DataMember]
      public AcwMaster MasterType
      {
         get { return this.masterType; }
         set { masterType = value; }
      }

      public const string ScaleProperty = "Scale";

      [DataMember]
      public float Scale
      {
         get { return this.scale; }
         set { this.scale = value; }
      }

      public const string LevelProperty = "Level";

      private float level;

      [DataMember]
      public float Level
      {
         get { return this.level; }
         set{ this.level = value; }
      }

      public const string RateBPMProperty = "RateBPM";
      private float rateBpm;

      [DataMember]
      public float RateBPM
      {
         get { return this.rateBpm; }
         set { this.rateBpm = value; }
      }

      public const string SpeedMultiplierProperty = "SpeedMultiplier";

      [DataMember]
      public double SpeedMultiplier
      {
         get { return this.speedMultiplier; }
         set { this.speedMultiplier = value; }
      }

      public const string SpeedMultiplierScaleProperty = "SpeedMultiplierScale";

      [DataMember]
      public double SpeedMultiplierScale
      {
         get { return this.speedMultiplierScale; }
         set { this.speedMultiplierScale = value; }
      }

      public const string SpeedMultiplierFaderLevelProperty = "SpeedMultiplierFaderLevel";

      [DataMember]
      public float SpeedMultiplierFaderLevel
      {
         get { return this.speedMultiplierFaderLevel; }
         set { this.speedMultiplierFaderLevel = value; }
      }

      /// <summary>
      /// This is stored separately from SpeedMultiplierFaderLevel, with its own default of 1 and no
      /// name constant.
      /// </summary>
      [DataMember]
      public float SpeedMultiplierFaderDisplayLevel
      {
         get { return this.speedMultiplierFaderDisplayLevel; }
         set { this.speedMultiplierFaderDisplayLevel = value; }
      }

      public const string SpeedMultiplierOnFaderProperty = "SpeedMultiplierOnFader";

      private bool speedMultiplierOnFader;

      [DataMember]
      public bool SpeedMultiplierOnFader
      {
         get { return this.speedMultiplierOnFader; }
         set{ this.speedMultiplierOnFader = value; }
      }

      public const string ResetSpeedMultiplierOnSyncProperty = "ResetSpeedMultiplierOnSync";

      private bool resetSpeedMultiplierOnSync;

      [DataMember]
      public bool ResetSpeedMultiplierOnSync
      {
         get { return this.resetSpeedMultiplierOnSync; }
         set { this.resetSpeedMultiplierOnSync = value; }
      }

      private bool isInverted;

      [DataMember]
      public bool IsInverted
      {
         get { return this.isInverted; }
         set { this.isInverted = value; }
      }

      [DataMember]
      public AcwClientId LevelSetByClientId
      {
         get { return this.levelSetByClientId; }
         set { this.levelSetByClientId = value; }
      }

      /// <summary>
      /// This is an auto-property with no initializer, so it starts at 0, as Level and RateBPM do.
      /// </summary>
      [DataMember]
      public float OutputLevel { get; set; }

      /// <summary>
      /// A new instance starts with no master (Empty), scale and both multipliers at 1, and both
      /// fader levels at 1. The flags start false. If DataContractSerializer creates the instance,
      /// it skips these initializers, so members missing from the data keep their type defaults
      /// instead.
      /// </summary>
      AcwMaster masterType   = AcwMaster.Empty;
      float     scale        = 1.0f;
      double    speedMultiplier = 1.0f;
      double    speedMultiplierScale = 1.0f;
      float     speedMultiplierFaderLevel = 1.0f;
      float     speedMultiplierFaderDisplayLevel = 1.0f;

      AcwClientId levelSetByClientId = AcwClientId.Empty;
   }
}
