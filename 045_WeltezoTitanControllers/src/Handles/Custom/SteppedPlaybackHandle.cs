/*
 * Adds fader handling for stepped playbacks. CheckLevelForManualInvert mirrors absolute levels
 * once the fader has reached an end stop and then moved off it. It passes delta adjustments to
 * ApplyManualDeltaAdjustCooloff, which swallows further positive deltas for a timed cool-off after
 * one of them takes cue progress to 1.0.
 */
using System.Timers;
using System.Xml;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.General.Utilities;
using Weltezo.Menus.Maths;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public abstract class SteppedPlaybackHandle : PlaybackHandle
  {
    private const string handleName = "SteppedPlayback";
    /// <summary>
    /// Cool-off length in milliseconds, the unit that System.Timers.Timer intervals use.
    /// </summary>
    protected readonly double DeltaCooloffTimeout = 500.0;
    protected System.Timers.Timer DeltaCooloffTimer;
    private object DeltaCooloffLock = new object();
    protected bool DeltaAdjustCooloffTriggered;
    protected bool DeltaAdjustCooloffComplete;
    protected bool ManualLevelInvert;
    protected bool PendingLevelInvert;

    protected SteppedPlaybackHandle()
    {
    }

    public SteppedPlaybackHandle(string group, int page, int index, int cueId)
      : base(group, page, index, cueId)
    {
    }

    public SteppedPlaybackHandle(HandleGroup group, int index, int cueId)
      : base(group, index, cueId)
    {
    }

    public SteppedPlaybackHandle(HandleController handleController, XmlNode node)
      : base(handleController, node)
    {
    }

    public SteppedPlaybackHandle(SteppedPlaybackHandle handle)
      : base((PlaybackHandle) handle)
    {
    }

    public SteppedPlaybackHandle(AcwHandle handle, HandleController controller)
      : base(handle, controller)
    {
    }

    public SteppedPlaybackStateInfo Info => base.Info as SteppedPlaybackStateInfo;

    public override string HandleName => "SteppedPlayback";

    protected override string BuildHandlePath() => string.Format("{0}.{1}", base.BuildHandlePath(), "SteppedPlayback");

    public LevelAdjust CheckLevelForManualInvert(LevelAdjust inputLevel)
    {
      if (inputLevel.Adjustment == AdjustmentType.Delta)
        return this.ApplyManualDeltaAdjustCooloff(inputLevel);
      SteppedPlaybackStateInfo info = this.Info;
      // A step index below 0 resets both invert flags, so a new run starts uninverted.
      if ((info != null ? (info.CurrentStepIndex < 0 ? 1 : 0) : 0) != 0)
      {
        this.PendingLevelInvert = false;
        this.ManualLevelInvert = false;
      }
      // Reaching 1.0 while uninverted, or 0.0 while inverted, only arms the flip; the flip happens
      // on the next input that leaves that stop. For example, 1.0 arms the flip and is returned as
      // 1.0, then 0.95 flips it and is returned as 0.05.
      if ((double) inputLevel.Level >= 1.0 && !this.ManualLevelInvert || (double) inputLevel.Level <= 0.0 && this.ManualLevelInvert)
        this.PendingLevelInvert = true;
      else if (this.PendingLevelInvert)
      {
        this.ManualLevelInvert = !this.ManualLevelInvert;
        this.PendingLevelInvert = false;
      }
      if (!this.ManualLevelInvert)
        return inputLevel;
      // LastLevel is mirrored together with Level, so both describe the same direction.
      inputLevel.Level = 1f - inputLevel.Level;
      inputLevel.LastLevel = 1f - inputLevel.LastLevel;
      return inputLevel;
    }

    protected LevelAdjust ApplyManualDeltaAdjustCooloff(LevelAdjust inputLevel)
    {
      lock (this.DeltaCooloffLock)
      {
        // A zero or negative delta ends any cool-off and passes through unchanged.
        if ((double) inputLevel.Level <= 0.0)
        {
          this.DeltaAdjustCooloffTriggered = false;
          return inputLevel;
        }
        if (this.DeltaAdjustCooloffTriggered)
        {
          // Until the timer fires, positive deltas become a zero delta. The first one after the
          // timer fires clears both flags and passes through.
          if (!this.DeltaAdjustCooloffComplete)
            return LevelAdjust.Delta(0.0f, false);
          this.DeltaAdjustCooloffComplete = false;
          this.DeltaAdjustCooloffTriggered = false;
        }
        else if ((double) this.Info.LivePlaybackInfo.CueProgress + (double) inputLevel.Level >= 1.0)
        {
          // The delta that reaches or passes 1.0 still passes. For example, progress 0.9 plus 0.15
          // gives 1.05, which starts the cool-off.
          this.DeltaAdjustCooloffTriggered = true;
          this.DeltaAdjustCooloffComplete = false;
          // One timer is created lazily and reused. AutoReset false makes it fire once, and Stop
          // followed by Start restarts the full 500 ms.
          if (this.DeltaCooloffTimer == null)
          {
            this.DeltaCooloffTimer = new System.Timers.Timer(this.DeltaCooloffTimeout);
            this.DeltaCooloffTimer.AutoReset = false;
            this.DeltaCooloffTimer.Elapsed += (ElapsedEventHandler) ((source, e) =>
            {
              // Elapsed may run on another thread, so the flag is set under the same lock.
              lock (this.DeltaCooloffLock)
                this.DeltaAdjustCooloffComplete = true;
            });
          }
          this.DeltaCooloffTimer.Stop();
          this.DeltaCooloffTimer.Start();
        }
      }
      return inputLevel;
    }
  }
}
