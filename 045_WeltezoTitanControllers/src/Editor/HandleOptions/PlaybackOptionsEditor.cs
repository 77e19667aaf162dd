/*
 * Edits the shared playback options of the selected playback handles through a menu provider. Each
 * option is a MenuProperty field with a wrapper property and a change handler; when a user edits a
 * value, the handler adds a context description and writes one named playback property through the
 * base class's SetPlaybackProperty. FillUnlinkedOptions loads the release mask and the speed and
 * size source labels from the context playback using Owner credentials, which the handlers ignore.
 * FilterUnlinkedOptions marks the release mask text as clashing when the selected playbacks
 * disagree. Menu actions build the speed and size source pickers, assign a source from a picked
 * item or a master handle, and write the release mask to every filtered playback in a queued
 * action.
 */
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers.Editor.HandleOptions
{
  /// <summary>
  /// The provider name given to the attribute is the same constant that Name returns, and each
  /// property id constant below starts with it.
  /// </summary>
  [MenuProvider(ProviderName)]
  public class PlaybackOptionsEditor : BasePlaybackOptionsEditor<PlaybackHandle, PlaybackStateInfo>
  {
    private const string ProviderName = "HandleOptions.Playbacks";

    protected override string Name { get { return ProviderName; } }

    public PlaybackOptionsEditor(PlaybackController playbackController, HandleController handleController)
      : base(playbackController, handleController)
    {
      // RegisterInterfaces runs only after the base constructor has finished with both
      // controllers.
      RegisterInterfaces();
    }

    #region Blind
    /// <summary>
    /// The string passed to MenuProperty is the key that ties the field to its MenuPropertyChanged
    /// handler below.
    /// </summary>
    public const string BlindPropertyId = "HandleOptions.Playbacks.Blind";
    [MenuProperty("Blind")]
    private readonly MenuProperty<bool> blindProperty = new MenuProperty<bool>(false) { DisplayName = "Blind" };

    public bool Blind
    {
      get { return blindProperty.Value; }
      set { blindProperty.Value = value; }
    }

    [MenuPropertyChanged("Blind", "Set Playback to {0} Output")]
    protected void Blind_ValueChanged(object sender, ActionParameterChangedEventArgs args)
    {
      // Values set with Owner credentials, as FillUnlinkedOptions does when loading state, stop
      // here and are not written back to the playbacks, while the User-credential assignments
      // further down pass this check. A null args also skips the write.
      if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
      {
        ActionScript.AnnotateContextDescription(Blind ? "Blind" : "Live");

        // The bool is turned into an AcwOutputStream value, true giving Blind and false giving
        // Live, and written as the "OutputStream" playback property.
        SetPlaybackProperty(
          "OutputStream",
          blindProperty,
          Blind ? AcwOutputStream.Blind : AcwOutputStream.Live);
      }
    }
    #endregion Blind

    #region Priority
    public const string PriorityPropertyId = "HandleOptions.Playbacks.Priority";
    [MenuProperty("Priority")]
    private readonly MenuProperty<AcwDefaultPlaybackPriorities> priorityProperty = new MenuProperty<AcwDefaultPlaybackPriorities>(AcwDefaultPlaybackPriorities.NoPriority) { DisplayName = "Priority" };

    public AcwDefaultPlaybackPriorities Priority
    {
      get { return priorityProperty.Value; }
      set { priorityProperty.Value = value; }
    }

    [MenuPropertyChanged("Priority", "Set Playback to {0}")]
    protected void Priority_ValueChanged(object sender, ActionParameterChangedEventArgs args)
    {
      if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
      {
        ActionScript.AnnotateContextDescription(Priority.ToString().PascalCaseToNatural());
        // The priority enum is written as its integer value rather than as the enum itself.
        SetPlaybackProperty(
          "Priority",
          priorityProperty,
          (int)Priority);
      }
    }
    #endregion Priority

    #region RunOnStartup

    public const string RunOnStartupPropertyId = "HandleOptions.Playbacks.RunOnStartup";
    [MenuProperty("RunOnStartup")]
    private readonly MenuProperty<bool> runOnStartupProperty = new MenuProperty<bool>(false) { DisplayName = "Run On Startup" };

    public bool RunOnStartup
    {
      get { return runOnStartupProperty.Value; }
      set { runOnStartupProperty.Value = value; }
    }

    [MenuPropertyChanged("RunOnStartup", "Set Playback to {0}Run On Startup")]
    protected void RunOnStartup_ValueChanged(object sender, ActionParameterChangedEventArgs args)
    {
      if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
      {
        // The annotation is either empty or "not ", which suits the attribute text "{0}Run On
        // Startup" having no space before "Run".
        ActionScript.AnnotateContextDescription(RunOnStartup ? string.Empty : "not ");

        // The bool is written unchanged as the "StartupPlayback" property.
        SetPlaybackProperty(
          "StartupPlayback",
          runOnStartupProperty,
          RunOnStartup);
      }
    }

    #endregion RunOnStartup

    #region Speed
    public const string SpeedPropertyId = "HandleOptions.Playbacks.Speed";
    /// <summary>
    /// The coerce callback clamps to the same 0 to 3600 range as MinValue and MaxValue, so 4000
    /// becomes 3600 and -5 becomes 0. With the "0.#" format, 60 shows as "60" and 62.54 as "62.5".
    /// </summary>
    [MenuProperty("Speed")]
    private readonly MenuProperty<float> speedProperty = new MenuProperty<float>(60)
    {
      DisplayName = "Speed",
      FormatString = "0.#",
      DefaultValue = 60,
      MinValue = 0,
      MaxValue = 3600,
      CoerceCallback = (v) => { return System.Math.Max(0, System.Math.Min(3600, v)); }
    };

    public float Speed
    {
      get { return speedProperty.Value; }
      set { speedProperty.Value = value; }
    }

    [MenuPropertyChanged("Speed", "Set Playback Speed")]
    protected void Speed_ValueChanged(object sender, ActionParameterChangedEventArgs args)
    {
      if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
      {
        // The speed is written under the playback property name "BPM".
        SetPlaybackProperty(
          "BPM",
          speedProperty,
          Speed);
      }
    }

    #endregion Speed

    #region FlashFadeInTime

    public const string FlashFadeInTimePropertyId = "HandleOptions.Playbacks.FlashFadeInTime";
    /// <summary>
    /// Both the starting value and the default are AcwTimeSpan.AsIn, and the out time below uses
    /// the same pair.
    /// </summary>
    [MenuProperty("FlashFadeInTime")]
    private readonly MenuProperty<AcwTimeSpan> flashFadeInTimeProperty = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.AsIn) { DisplayName = "Flash In Time", DefaultValue = AcwTimeSpan.AsIn };

    public AcwTimeSpan FlashFadeInTime
    {
      get { return flashFadeInTimeProperty.Value; }
      set { flashFadeInTimeProperty.Value = value; }
    }

    [MenuPropertyChanged("FlashFadeInTime", "Set Playback Flash Fade In Time")]
    protected void FlashFadeInTime_ValueChanged(object sender, ActionParameterChangedEventArgs args)
    {
      if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
      {
        // The time span value is written unchanged as "FlashInTime"; the out time handler writes
        // "FlashOutTime" the same way.
        SetPlaybackProperty(
          "FlashInTime",
          flashFadeInTimeProperty,
          FlashFadeInTime);
      }
    }

    #endregion FlashFadeInTime

    #region FlashFadeOutTime

    public const string FlashFadeOutTimePropertyId = "HandleOptions.Playbacks.FlashFadeOutTime";
    [MenuProperty("FlashFadeOutTime")]
    private readonly MenuProperty<AcwTimeSpan> flashFadeOutTimeProperty = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.AsIn) { DisplayName = "Flash Out Time", DefaultValue = AcwTimeSpan.AsIn };

    public AcwTimeSpan FlashFadeOutTime
    {
      get { return flashFadeOutTimeProperty.Value; }
      set { flashFadeOutTimeProperty.Value = value; }
    }

    [MenuPropertyChanged("FlashFadeOutTime", "Set Playback Flash Fade Out Time")]
    protected void FlashFadeOutTime_ValueChanged(object sender, ActionParameterChangedEventArgs args)
    {
      if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
      {
        SetPlaybackProperty(
          "FlashOutTime",
          flashFadeOutTimeProperty,
          FlashFadeOutTime);
      }
    }

    #endregion FlashFadeOutTime

    #region XFadeHTP

    public const string XFadeHTPPropertyId = "HandleOptions.Playbacks.XFadeHTP";
    [MenuProperty("XFadeHTP")]
    private readonly MenuProperty<bool> xFadeHTPProperty = new MenuProperty<bool>(false) { DisplayName = "Cross Fade HTP" };

    public bool XFadeHTP
    {
      get { return xFadeHTPProperty.Value; }
      set { xFadeHTPProperty.Value = value; }
    }

    [MenuPropertyChanged("XFadeHTP", "Set Playback HTP Cross Fade")]
    protected void XFadeHTP_ValueChanged(object sender, ActionParameterChangedEventArgs args)
    {
      if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
      {
        // The bool is written unchanged under the same name it has in the menu, "XFadeHTP".
        SetPlaybackProperty("XFadeHTP", xFadeHTPProperty, XFadeHTP);
      }
    }

    #endregion XFadeHTP

    #region ShapeLTP

    public const string ShapeBehaviourPropertyId = "HandleOptions.Playbacks.ShapeBehaviour";
    [MenuProperty("ShapeBehaviour")]
    private readonly MenuProperty<AcwShapeLTPType> shapeBehaviourProperty = new MenuProperty<AcwShapeLTPType>(AcwShapeLTPType.On) { DisplayName = "Shape Behaviour" };

    public AcwShapeLTPType ShapeBehaviour
    {
      get { return shapeBehaviourProperty.Value; }
      set { shapeBehaviourProperty.Value = value; }
    }

    [MenuPropertyChanged("ShapeBehaviour", "Set Playback Shape LTP")]
    protected void ShapeBehaviour_ValueChanged(object sender, ActionParameterChangedEventArgs args)
    {
      if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
      {
        // The menu name is ShapeBehaviour, but the playback property written is "ShapeLTP".
        SetPlaybackProperty("ShapeLTP", shapeBehaviourProperty, ShapeBehaviour);
      }
    }
    #endregion ShapeLTP

    #region SpeedSource

    public const string SpeedSourcePropertyId = "HandleOptions.Playbacks.SpeedSource";
    /// <summary>
    /// The convert callback accepts either a boxed int or a boxed AcwSpeedSource, so a stored
    /// integer is cast back to the enum.
    /// </summary>
    [MenuProperty("SpeedSource")]
    private readonly MenuProperty<AcwSpeedSource> speedSourceProperty = new MenuProperty<AcwSpeedSource>(AcwSpeedSource.FreeRun)
    {
      DisplayName = "Speed Source",
      ConvertCallback = (value) => (value is int) ? (AcwSpeedSource)(int)value : (AcwSpeedSource)value
    };

    /// <summary>
    /// There is no setter, so the value changes only through speedSourceProperty.SetValue, as the
    /// two AssignSpeedSource actions do.
    /// </summary>
    public AcwSpeedSource SpeedSource
    {
      get { return speedSourceProperty.Value; }
    }

    [MenuPropertyChanged("SpeedSource", "Set Playback Speed Source")]
    protected void SpeedSource_ValueChanged(object sender, ActionParameterChangedEventArgs args)
    {
      if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
      {
        // The speed source is cast to AcwMaster before it is written, whereas the size source
        // handler writes its value as an int.
        SetPlaybackProperty("SpeedSource", speedSourceProperty, (AcwMaster)SpeedSource);
      }
    }
    #endregion SpeedSource

    #region SpeedSourceText

    [MenuProperty("SpeedSourceText")]
    private readonly MenuProperty<string> speedSourceTextProperty = new MenuProperty<string>(string.Empty);

    public string SpeedSourceText
    {
      get { return speedSourceTextProperty.Value; }
      set { speedSourceTextProperty.Value = value; }
    }

    /// <summary>
    /// The same text is used for the SpeedSourceText label and for each picker item's caption. Any
    /// value not listed gives an empty string.
    /// </summary>
    private string GetSpeedSourceText(AcwSpeedSource source)
    {
      switch (source)
      {
        case AcwSpeedSource.FreeRun:
          return "Free Run";
        case AcwSpeedSource.LocalClock:
          return "Local Clock";
        case AcwSpeedSource.Rate1:
        case AcwSpeedSource.Rate2:
        case AcwSpeedSource.Rate3:
        case AcwSpeedSource.Rate4:
          // For example, Rate3 gives 3 - 1 + 1 = 3, which reads "Rate Master 3".
          return string.Format("Rate Master {0}", source - AcwSpeedSource.Rate1 + 1);
        case AcwSpeedSource.BPM1:
        case AcwSpeedSource.BPM2:
        case AcwSpeedSource.BPM3:
        case AcwSpeedSource.BPM4:
          // For example, BPM2 gives 2 - 1 + 1 = 2, which reads "BPM Master 2".
          return string.Format("BPM Master {0}", source - AcwSpeedSource.BPM1 + 1);
        case AcwSpeedSource.BPM5:
        case AcwSpeedSource.BPM6:
        case AcwSpeedSource.BPM7:
        case AcwSpeedSource.BPM8:
          // TCNET masters are labelled as BPM Masters numbered on from the four real ones, so
          // BPM5 reads "BPM Master 5" and BPM8 reads "BPM Master 8".
          return string.Format("BPM Master {0}", source - AcwSpeedSource.BPM5 + 5);
        default:
          return string.Empty;
      }
    }

    #endregion SpeedSourceText

    #region SizeSource

    public const string SizeSourcePropertyId = "HandleOptions.Playbacks.SizeSource";
    [MenuProperty("SizeSource")]
    private readonly MenuProperty<AcwSizeSource> sizeSourceProperty = new MenuProperty<AcwSizeSource>(AcwSizeSource.Local) { DisplayName = "Size Source" };

    public AcwSizeSource SizeSource
    {
      get { return sizeSourceProperty.Value; }
    }

    [MenuPropertyChanged("SizeSource", "Set Playback Size Source")]
    protected void SizeSource_ValueChanged(object sender, ActionParameterChangedEventArgs args)
    {
      if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
      {
        SetPlaybackProperty("SizeSource", sizeSourceProperty, (int)SizeSource);
      }
    }

    #endregion SizeSource

    #region SizeSourceText

    [MenuProperty("SizeSourceText")]
    private readonly MenuProperty<string> sizeSourceTextProperty = new MenuProperty<string>(string.Empty);

    public string SizeSourceText
    {
      get { return sizeSourceTextProperty.Value; }
      set { sizeSourceTextProperty.Value = value; }
    }

    private string GetSizeSourceText(AcwSizeSource source)
    {
      switch (source)
      {
        case AcwSizeSource.Local:
          return "Local";
        case AcwSizeSource.Size1:
        case AcwSizeSource.Size2:
        case AcwSizeSource.Size3:
        case AcwSizeSource.Size4:
          // For example, Size3 gives 3 - 1 + 1 = 3, which reads "Size Master 3". Any unlisted
          // value gives an empty string.
          return string.Format("Size Master {0}", source - AcwSizeSource.Size1 + 1);
        default:
          return string.Empty;
      }
    }

    #endregion SizeSourceText

    #region ReleaseMask

    public const string ReleaseMaskLocalPropertyId = "HandleOptions.Playbacks.ReleaseMaskLocal";
    /// <summary>
    /// The local flag has no DisplayName; it is shown through the release mask text instead.
    /// </summary>
    [MenuProperty("ReleaseMaskLocal")]
    private readonly MenuProperty<bool> releaseMaskLocalProperty = new MenuProperty<bool>(false);

    public bool ReleaseMaskLocal
    {
      get { return releaseMaskLocalProperty.Value; }
      set { releaseMaskLocalProperty.Value = value; }
    }

    [MenuPropertyChanged("ReleaseMaskLocal", "Set Playback Release Mask")]
    protected void ReleaseMaskLocal_ValueChanged(object sender, ActionParameterChangedEventArgs args)
    {
      if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
      {
        // Rather than writing one property, this writes both the mask value and the local flag for
        // every filtered playback.
        SaveReleaseMask();
      }
    }

    [MenuProperty("ReleaseMaskText")]
    private readonly MenuProperty<string> releaseMaskTextProperty = new MenuProperty<string>(string.Empty) { DisplayName = "Release Mask", MixedValuesHidesMenuItemHighlight = false };

    public string ReleaseMaskText
    {
      get { return releaseMaskTextProperty.Value; }
      set { releaseMaskTextProperty.Value = value; }
    }
    #endregion ReleaseMask

    #region ReleaseTime

    public const string ReleaseTimePropertyId = "HandleOptions.Playbacks.ReleaseTime";
    /// <summary>
    /// The release time starts at and defaults to AcwTimeSpan.Global.
    /// </summary>
    [MenuProperty("ReleaseTime")]
    private readonly MenuProperty<AcwTimeSpan> releaseTimeProperty = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.Global) { DisplayName = "Release Time", DefaultValue = AcwTimeSpan.Global };

    public AcwTimeSpan ReleaseTime
    {
      get { return releaseTimeProperty.Value; }
      set { releaseTimeProperty.Value = value; }
    }

    [MenuPropertyChanged("ReleaseTime", "Set Playback Release Time")]
    protected void ReleaseTime_ValueChanged(object sender, ActionParameterChangedEventArgs args)
    {
      if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
      {
        SetPlaybackProperty("ReleaseTime", releaseTimeProperty, ReleaseTime);
      }
    }

    #endregion ReleaseTime

    #region EffectSpeedMultiplier

    public const string EffectSpeedMultiplierPropertyId = "HandleOptions.Playbacks.EffectSpeedMultiplier";
    /// <summary>
    /// The coerce callback clamps to 0 to 2, so 2.5 becomes 2. With the "0.0%" format, 1.0 shows as
    /// "100.0%".
    /// </summary>
    [MenuProperty("EffectSpeedMultiplier")]
    private readonly MenuProperty<float> effectSpeedMultiplierProperty = new MenuProperty<float>(1.0f)
    {
      DisplayName = "Effect Speed Multiplier",
      FormatString = "0.0%",
      MinValue = 0,
      MaxValue = 2,
      CoerceCallback = (v) => { return System.Math.Max(0, System.Math.Min(2, v)); }
    };

    public float EffectSpeedMultiplier
    {
      get { return effectSpeedMultiplierProperty.Value; }
      set { effectSpeedMultiplierProperty.Value = value; }
    }

    [MenuPropertyChanged("EffectSpeedMultiplier", "Set Playback Effect Speed Multiplier")]
    protected void EffectSpeedMultiplier_ValueChanged(object sender, ActionParameterChangedEventArgs args)
    {
      if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
      {
        // The multiplier is written as "PlaybackEffectSpeedMultiplier".
        SetPlaybackProperty("PlaybackEffectSpeedMultiplier", effectSpeedMultiplierProperty, EffectSpeedMultiplier);
      }
    }

    #endregion EffectSpeedMultiplier

    protected override void FillFilteredHandles()
    {
      // Only PlaybackHandle instances are kept from the current selection.
      FilteredHandles = this.GetHandlesOfType<PlaybackHandle>(AllSelectedHandles);
    }

    /// <summary>
    /// Loads the options that are not plain per-property values from ContextInfo, always with Owner
    /// credentials so that the change handlers do not write them back.
    /// </summary>
    protected override void FillUnlinkedOptions()
    {
      // Release Mask local flag
      releaseMaskLocalProperty.SetValue(ContextInfo.ReleaseMaskLocal, MenuPropertyAuthorCredentials.Owner);

      // Release Mask value
      Playbacks.ReleaseMask.SetAttributeMask(ContextInfo.PlaybackInfo.ReleaseMask, MenuPropertyAuthorCredentials.Owner);

      // Release Mask
      if (ContextInfo.ReleaseMaskLocal)
      {
        // The text is formatted from Playbacks.ReleaseMask, so the mask has to be loaded into it
        // before this line. When the mask is not local, the text is the fixed word "Global".
        releaseMaskTextProperty.SetValue(IpcgbesMask.FormatAttributeMaskToText(Playbacks.ReleaseMask.SelectionMode, Playbacks.ReleaseMask.AttributeMaskState, false), MenuPropertyAuthorCredentials.Owner, true);
      }
      else
      {
        releaseMaskTextProperty.SetValue("Global", MenuPropertyAuthorCredentials.Owner, true);
      }

      // update speed source text
      SpeedSourceText = GetSpeedSourceText(SpeedSource);

      // update size source text
      SizeSourceText = GetSizeSourceText(SizeSource);
    }

    /// <summary>
    /// Adds the release mask text id to propertiesInValueClash when the selection disagrees with
    /// the context playback about its release mask.
    /// </summary>
    public override void FilterUnlinkedOptions()
    {
      // A clash occurs when a playback's local flag differs from the context's, for example one
      // local and one global. It also occurs when a playback is local and its mask differs. Two
      // global playbacks with different stored masks do not clash, because masks are compared only
      // for local playbacks.
      if (FilteredItems.Any((playback) => playback.ReleaseMaskLocal ^ ContextInfo.ReleaseMaskLocal ||
                                          (playback.ReleaseMaskLocal && playback.PlaybackInfo.ReleaseMask != ContextInfo.PlaybackInfo.ReleaseMask)))
      {
        propertiesInValueClash.Add(releaseMaskTextProperty.Id);
      }
    }

    [MenuAction]
    public List<MenuItem> GetSpeedSourceMenuItems(bool grouped)
    {
      List<MenuItem> items = new List<MenuItem>();
      int sort = 0;
      items.Add(CreateSpeedSourceItem(AcwSpeedSource.FreeRun, ref sort, "row1", grouped));
      items.Add(CreateSpeedSourceItem(AcwSpeedSource.LocalClock, ref sort, "row1", grouped));
      // Incrementing the enum in these loops depends on each range being made of consecutive
      // values.
      for (AcwSpeedSource input = AcwSpeedSource.Rate1; input <= AcwSpeedSource.Rate4; input++)
        items.Add(CreateSpeedSourceItem(input, ref sort, "row2", grouped));
      for (AcwSpeedSource input = AcwSpeedSource.BPM1; input <= AcwSpeedSource.BPM4; input++)
        items.Add(CreateSpeedSourceItem(input, ref sort, "row3", grouped));
      for (AcwSpeedSource input = AcwSpeedSource.BPM5; input <= AcwSpeedSource.BPM8; input++)
        items.Add(CreateSpeedSourceItem(input, ref sort, "row4", grouped));
      return items;
    }

    /// <summary>
    /// Because sort is passed by ref, each call takes the next index and advances it for the
    /// following item.
    /// </summary>
    private MenuItem CreateSpeedSourceItem(AcwSpeedSource source, ref int sort, string groupId, bool grouped)
    {
      MenuItem item = new MenuItem(source.ToString(), "", GetSpeedSourceText(source));
      item.Tag = source;
      item.SortIndex = sort++;
      // When the selection holds mixed values, no item is highlighted. Otherwise only the item
      // equal to the current source is highlighted.
      item.Highlight = !speedSourceProperty.MixedValues && source == SpeedSource;
      // A GroupId is set only when grouping is asked for, so an ungrouped picker leaves it unset.
      if (grouped) item.GroupId = groupId;
      return item;
    }

    [MenuAction]
    public void AssignSpeedSourceFromItem(MenuItem item)
    {
      // An item whose tag is not an AcwSpeedSource is ignored without any error.
      if (!(item.Tag is AcwSpeedSource))
        return;
      AcwSpeedSource source = (AcwSpeedSource)item.Tag;
      // The value is set with User credentials, so the SpeedSource change handler passes its guard
      // and writes the new source.
      speedSourceProperty.SetValue(source, MenuPropertyAuthorCredentials.User, speedSourceProperty.MixedValues);
    }

    [MenuAction]
    public void AssignSpeedSourceFromHandle(Handle handle)
    {
      // This throws for any handle that is not a ScaleableMasterHandle, and again below for a
      // master of any type other than rate or BPM.
      if (!(handle is ScaleableMasterHandle) )
          throw new ObvolinMenuErrorReportException("Selected handle is not a speed master!");

      ScaleableMasterHandle scaleableHandle = handle as ScaleableMasterHandle;
      if (scaleableHandle.Master.Type == AcwMasterType.RateMaster)
      {
        // Rate master index 0 becomes value 1 and BPM master index 0 becomes value 5, so both
        // casts depend on the numeric layout of AcwSpeedSource.
        speedSourceProperty.SetValue((AcwSpeedSource)(scaleableHandle.Master.Index + 1), MenuPropertyAuthorCredentials.User, speedSourceProperty.MixedValues);
      }
      else if (scaleableHandle.Master.Type == AcwMasterType.BPMMaster)
      {
        speedSourceProperty.SetValue((AcwSpeedSource)(scaleableHandle.Master.Index + 5), MenuPropertyAuthorCredentials.User, speedSourceProperty.MixedValues);
      }
      else
        throw new ObvolinMenuErrorReportException("Selected handle is not a speed master!");

    }

    [MenuAction]
    public List<MenuItem> GetSizeSourceMenuItems(bool grouped)
    {
      List<MenuItem> items = new List<MenuItem>();
      int sort = 0;
      items.Add(CreateSizeSourceItem(AcwSizeSource.Local, ref sort, "row1", grouped));
      for (AcwSizeSource input = AcwSizeSource.Size1; input <= AcwSizeSource.Size4; input++)
        items.Add(CreateSizeSourceItem(input, ref sort, "row2", grouped));
      return items;
    }

    private MenuItem CreateSizeSourceItem(AcwSizeSource source, ref int sort, string groupId, bool grouped)
    {
      MenuItem item = new MenuItem(source.ToString(), "", GetSizeSourceText(source));
      item.Tag = source;
      item.SortIndex = sort++;
      // As with the speed picker, nothing is highlighted while the selection holds mixed values.
      item.Highlight = !sizeSourceProperty.MixedValues && source == SizeSource;
      if (grouped) item.GroupId = groupId;
      return item;
    }

    [MenuAction]
    public void AssignSizeSourceFromItem(MenuItem item)
    {
      // An item whose tag is not an AcwSizeSource is ignored without any error.
      if (!(item.Tag is AcwSizeSource))
        return;
      AcwSizeSource source = (AcwSizeSource)item.Tag;
      sizeSourceProperty.SetValue(source, MenuPropertyAuthorCredentials.User, sizeSourceProperty.MixedValues);
    }

    [MenuAction]
    public void AssignSizeSourceFromHandle(Handle handle)
    {
      // The same error is thrown for a non-master handle and for a master that is not a size
      // master.
      if (!(handle is ScaleableMasterHandle))
        throw new ObvolinMenuErrorReportException("Selected handle is not a size master!");

      ScaleableMasterHandle scaleableMasterHandle = handle as ScaleableMasterHandle;
      if (scaleableMasterHandle.Master.Type == AcwMasterType.SizeMaster)
      {
        // Size master index 0 becomes value 1, which relies on Size1 to Size4 holding
        // values 1 to 4 in AcwSizeSource.
        sizeSourceProperty.SetValue((AcwSizeSource)(scaleableMasterHandle.Master.Index + 1), MenuPropertyAuthorCredentials.User, sizeSourceProperty.MixedValues);
      }
      else
        throw new ObvolinMenuErrorReportException("Selected handle is not a size master!");
    }

    [MenuAction]
    public void SaveReleaseMask()
    {
      // The token is created before the action is queued and captured by it, so all the writes
      // made in the queued action share it.
      AcwTransactionToken scriptToken = Playbacks.Session.CreateScriptToken("Set Playback Release Mask", false);

      QueueAction(() =>
      {
        // For each playback, the mask value is written first and then the local or global flag,
        // using the same token.
        foreach (PlaybackStateInfo playback in FilteredItems)
        {
          // Release Mask
          CueLibrary.SetPlaybackPropertyValue(scriptToken, playback.PlaybackInfo.Id, new TitanProperty<PlaybackProperties>((PlaybackProperties)"ReleaseAttributeMask", Playbacks.ReleaseMask.MaskValue));

          // Release Mask local/global
          CueLibrary.SetPlaybackPropertyValue(scriptToken, playback.PlaybackInfo.Id, new TitanProperty<PlaybackProperties>((PlaybackProperties)"Release", ReleaseMaskLocal));
        }

        // Once every filtered playback has been given the same mask and flag, both properties are
        // marked as no longer mixed.
        releaseMaskLocalProperty.MixedValues = false;
        releaseMaskTextProperty.MixedValues = false;

      });
    }

  }

}
