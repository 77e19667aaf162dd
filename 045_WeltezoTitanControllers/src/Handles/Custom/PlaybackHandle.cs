/*
 * Base for playback handles. It tracks flash, timed flash, swop, play and latch flags plus a match
 * flag, and recomputes the inherited Active flag whenever Playing, Flashed, Swopped, TimedFlashed
 * or StreamStateChange is set. It stores the Titan id as a cueId XML attribute, reads Blind and
 * ABLoaded from the state info's PlaybackInfo, and has subclasses create like handles through
 * NewMatchingPlaybackHandle.
 */
using System;
using System.Xml;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.General.Utilities;
using Weltezo.Menus.Maths;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public abstract class PlaybackHandle : TitanItemHandle<PlaybackHandle, PlaybackStateInfo>, ILevelMatchHandle, ITitanPlaybackItemHandle, ITitanItemHandle, ITitanItemHandle<int>
  {
    protected bool isMatched;
    private bool flashed;
    private bool timedFlashed;
    private bool swopped;
    private bool latched;
    public bool playing;
    private const string defaultAssignGroup = "Playbacks";
    private const string handleName = "Playback";
    public const string XmlNodeName = "playbackHandle";

    /// <summary>
    /// Each subclass returns a new handle of its own concrete type at the given position, so code
    /// holding only a PlaybackHandle can still make a matching one.
    /// </summary>
    public abstract PlaybackHandle NewMatchingPlaybackHandle(
      string group,
      int page,
      int index,
      int cueId);

    public int PlaybackId => this.TitanId;

    public bool IsMatched
    {
      get => this.isMatched;
      set => this.isMatched = value;
    }

    public bool Flashed
    {
      get => this.flashed;
      set
      {
        this.flashed = value;
        // Because != binds tighter than |, Active is true when any of the four flags is set or the
        // stream state is anything but Remote. For example, all flags false with stream Remote
        // gives false, and setting Flashed alone gives true. Latched and ABPlaying play no part in
        // this rule.
        this.Active = this.Playing | this.Flashed | this.Swopped | this.TimedFlashed | this.StreamStateChange != AcwOutputStream.Remote;
      }
    }

    public bool TimedFlashed
    {
      get => this.timedFlashed;
      set
      {
        this.timedFlashed = value;
        this.Active = this.Playing | this.Flashed | this.Swopped | this.TimedFlashed | this.StreamStateChange != AcwOutputStream.Remote;
      }
    }

    public bool Swopped
    {
      get => this.swopped;
      set
      {
        this.swopped = value;
        this.Active = this.Playing | this.Flashed | this.Swopped | this.TimedFlashed | this.StreamStateChange != AcwOutputStream.Remote;
      }
    }

    public bool Latched
    {
      get => this.latched;
      set => this.latched = value;
    }

    public bool Playing
    {
      get => this.playing;
      set
      {
        this.playing = value;
        this.Active = this.Playing | this.Flashed | this.Swopped | this.TimedFlashed | this.StreamStateChange != AcwOutputStream.Remote;
      }
    }

    public bool ABPlaying { get; set; }

    public override AcwOutputStream StreamStateChange
    {
      get => base.StreamStateChange;
      set
      {
        base.StreamStateChange = value;
        this.Active = this.Playing | this.Flashed | this.Swopped | this.TimedFlashed | this.StreamStateChange != AcwOutputStream.Remote;
      }
    }

    /// <summary>
    /// False whenever Info or its PlaybackInfo is missing.
    /// </summary>
    public virtual bool Blind => this.Info != null && this.Info.PlaybackInfo != null && this.Info.PlaybackInfo.Blind;

    public virtual bool ABLoaded => this.Info != null && this.Info.PlaybackInfo != null && this.Info.PlaybackInfo.ABLoaded;

    /// <summary>
    /// Leaving the page clears the match unless the group holds this index, so held handles keep
    /// their match state.
    /// </summary>
    internal override void LeavingCurrentPage()
    {
      if (!this.Controller.Group(this.Group).IsHeld(this.Index))
        this.IsMatched = false;
      base.LeavingCurrentPage();
    }

    protected PlaybackHandle()
    {
    }

    public PlaybackHandle(string group, int page, int index, int playbackId)
      : base(group, page, index, playbackId)
    {
    }

    public PlaybackHandle(HandleGroup group, int index, int playbackId)
      : base(group, index, playbackId)
    {
    }

    public PlaybackHandle(HandleController handleController, XmlNode node)
      : base(handleController, node)
    {
    }

    public PlaybackHandle(PlaybackHandle handle)
      : base(handle)
    {
    }

    public PlaybackHandle(AcwHandle handle, HandleController controller)
      : base(handle, controller)
    {
    }

    public override string DefaultAssignGroup => "Playbacks";

    public override string HandleName => "Playback";

    protected override string BuildHandlePath() => string.Format("{0}.{1}", base.BuildHandlePath(), "Playback");

    public override string VirtualXmlNodeName => "playbackHandle";

    protected override void SaveAttributes(XmlWriter writer)
    {
      base.SaveAttributes(writer);
      // Written after the base attributes, and read back by LoadAttributes as the Titan id.
      writer.WriteAttributeString("cueId", this.TitanId.ToString());
    }

    /// <summary>
    /// Reads cueId before the base attributes. If the attribute is missing, SelectSingleNode
    /// returns null and the Value access throws; a non-numeric value makes int.Parse throw.
    /// </summary>
    protected override void LoadAttributes(XmlNode node)
    {
      this.TitanId = int.Parse(node.SelectSingleNode("@cueId").Value);
      base.LoadAttributes(node);
    }

    /// <summary>
    /// Does nothing when no state info is attached.
    /// </summary>
    public void SetContextStream(AcwOutputStream programmerStream)
    {
      if (this.Info == null)
        return;
      this.Info.SetContextStream(programmerStream);
    }
  }
}
