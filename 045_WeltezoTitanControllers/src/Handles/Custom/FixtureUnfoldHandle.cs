/*
 * Fixture handle inside an unfolded group that mirrors the selection of the handle it came from.
 * Assigning SourceHandle moves a SelectedChanged subscription from the old source to the new one,
 * and each later change copies the source's Selected onto this handle.
 */
using System;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public class FixtureUnfoldHandle : FixtureHandle, IUnfoldHandle
  {
    private const string handleName = "UnfoldFixture";
    public const string XmlNodeName = "unfoldFixtureHandle";
    private Handle sourceHandle;

    protected FixtureUnfoldHandle()
    {
    }

    public FixtureUnfoldHandle(string group, int page, int index, int cueId)
      : base(group, page, index, cueId)
    {
    }

    /// <summary>
    /// Copies SourceHandle through the property rather than the field, so the copy also subscribes
    /// to the same source.
    /// </summary>
    public FixtureUnfoldHandle(FixtureUnfoldHandle handle)
      : base((FixtureHandle) handle)
    {
      this.SourceHandle = handle.SourceHandle;
    }

    public FixtureUnfoldHandle(AcwHandle handle, HandleController controller)
      : base(handle, controller)
    {
    }

    public FixtureUnfoldHandle(HandleGroup group, int index, int cueId)
      : base(group, index, cueId)
    {
    }

    public override string HandleName => "UnfoldFixture";

    protected override string BuildHandlePath() => string.Format("{0}.{1}", base.BuildHandlePath(), "UnfoldFixture");

    public override string VirtualXmlNodeName => "unfoldFixtureHandle";

    public Handle SourceHandle
    {
      get => this.sourceHandle;
      // Assigning the same handle again is ignored, and null detaches without subscribing.
      // Selected is not copied at assignment; it is copied only when the source raises
      // SelectedChanged afterwards.
      set
      {
        if (this.sourceHandle == value)
          return;
        if (this.sourceHandle != null)
          this.sourceHandle.SelectedChanged -= new EventHandler(this.sourceHandle_SelectedChanged);
        this.sourceHandle = value;
        if (this.sourceHandle == null)
          return;
        this.sourceHandle.SelectedChanged += new EventHandler(this.sourceHandle_SelectedChanged);
      }
    }

    private void sourceHandle_SelectedChanged(object sender, EventArgs e) => this.Selected = this.SourceHandle.Selected;
  }
}
