/*
 * Groups AcwMasterType values into overlapping families by plain comparison. Rate and size each
 * pair the indexed master with its grand master, speed adds BPM to rate, and scaleable adds size
 * to speed.
 */
namespace Weltezo.Acw.Titan
{
   public static class MasterTypeExtensions
   {
      public static bool IsTypeOfIntensityMaster(this AcwMasterType master)
      {
         // There are five intensity types. ABMaster, VideoMaster, LocalMaster and None belong to
         // no family here.
         return (master == AcwMasterType.FlashMaster || master == AcwMasterType.GrandMaster || master == AcwMasterType.PlaybackMaster || master == AcwMasterType.PresetMaster || master == AcwMasterType.SwopMaster);
      }

      public static bool IsTypeOfSizeMaster(this AcwMasterType masterType)
      {
         return (masterType == AcwMasterType.SizeMaster || masterType == AcwMasterType.SizeGrandMaster);
      }

      public static bool IsTypeOfRateMaster(this AcwMasterType masterType)
      {
         return (masterType == AcwMasterType.RateMaster || masterType == AcwMasterType.RateGrandMaster);
      }

      public static bool IsTypeOfSpeedMaster(this AcwMasterType masterType)
      {
         // Unlike AcwMaster.IsMasterSpeedSource, this counts RateGrandMaster but not None or
         // LocalMaster.
         return (masterType == AcwMasterType.BPMMaster || masterType.IsTypeOfRateMaster());
      }

      public static bool IsTypeOfScaleableMaster(this AcwMasterType masterType)
      {
         return (masterType == AcwMasterType.BPMMaster || masterType.IsTypeOfRateMaster() || masterType.IsTypeOfSizeMaster());
      }
   }
}
