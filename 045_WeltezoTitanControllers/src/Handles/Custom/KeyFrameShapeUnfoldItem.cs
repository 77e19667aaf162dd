/*
 * Keeps a handle-group unfold in step with the key frames of one shape. Setting ShapeHandle swaps
 * the Updated subscription on the shape's state info. Each update queues
 * SynchroniseKeyFramesWithEditor, which rebuilds UnfoldItems from the shape's key frame ids and
 * then queues UpdateHandles. UpdateHandles unfolds, refreshes or exits the unfold on HandleGroups
 * according to Visible. Both steps run through workQueue under keys 1 and 2, and Visible changes
 * also queue key 2.
 */
using System;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Shapes;
using System.Collections.Generic;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
  public class KeyFrameShapeUnfoldItem : HandleGroupUnfoldItem, IDisposable
  {
    private readonly HandleController Handles;
    private readonly KeyFrameShapeController KeyFrameShapes;
    private ShapeStateInfo keyFrameStateInfo;
    private InvokeQueue workQueue = new InvokeQueue();
    private bool visible = true;

    public KeyFrameShapeUnfoldItem(
      KeyFrameShapeHandle handle,
      HandleController handles,
      KeyFrameShapeController keyFrameShapes,
      List<string> handleGroups)
      : base(handle.TitanId)
    {
      // These members are assigned before ShapeHandle because its setter starts the sync chain
      // that reads them.
      this.Handles = handles;
      this.KeyFrameShapes = keyFrameShapes;
      this.HandleGroups = handleGroups;
      this.ShapeHandle = handle;
      this.HideHeldHandles = true;
    }

    public KeyFrameShapeHandle ShapeHandle
    {
      private get => (KeyFrameShapeHandle) this.SourceHandle;
      set
      {
        if (this.SourceHandle == value)
          return;
        this.SourceHandle = value;
        if (value != null)
          this.KeyFrameStateInfo = value.Info;
        else
          this.KeyFrameStateInfo = null;
      }
    }

    private ShapeStateInfo KeyFrameStateInfo
    {
      get => this.keyFrameStateInfo;
      set
      {
        if (this.keyFrameStateInfo == value)
          return;
        if (this.keyFrameStateInfo != null)
          this.keyFrameStateInfo.Updated -= new EventHandler(this.OnKeyFrameStateInfoUpdated);
        this.keyFrameStateInfo = value;
        if (this.keyFrameStateInfo != null)
          this.keyFrameStateInfo.Updated += new EventHandler(this.OnKeyFrameStateInfoUpdated);
        // Runs once on every real change, including a change to null, so UnfoldItems is rebuilt
        // for the new state info right away.
        this.OnKeyFrameStateInfoUpdated(this, EventArgs.Empty);
      }
    }

    private void OnKeyFrameStateInfoUpdated(object sender, EventArgs e) => this.workQueue.UniqueInvoke(1, new Action(this.SynchroniseKeyFramesWithEditor), Array.Empty<object>());

    private void SynchroniseKeyFramesWithEditor()
    {
      int keyFrameCount = 0;
      if (this.ShapeHandle != null)
      {
        foreach (int keyFrameId in this.ShapeHandle.GetKeyFrameIds())
        {
          // Reuses list slots by position and appends only past the end. For example, three items
          // and two key frame ids replace slots 0 and 1, and the trim below removes slot 2.
          if (keyFrameCount >= this.UnfoldItems.Count)
            this.UnfoldItems.Add(this.KeyFrameShapes.GetKeyFrameHandle(keyFrameId));
          else
            this.UnfoldItems[keyFrameCount] = this.KeyFrameShapes.GetKeyFrameHandle(keyFrameId);
          ++keyFrameCount;
        }
      }
      // Removes leftover items from the tail. With no ShapeHandle the count stays 0, so the list
      // is emptied.
      while (this.UnfoldItems.Count > keyFrameCount)
        this.UnfoldItems.RemoveAt(this.UnfoldItems.Count - 1);
      this.workQueue.UniqueInvoke(2, new Action(this.UpdateHandles), Array.Empty<object>());
    }

    private void UpdateHandles()
    {
      // HandleGroups must hold at least one name because First throws on an empty list. The first
      // group decides whether this item is already the one unfolded.
      if (this.Handles.Group(this.HandleGroups.First<string>()).UnfoldItem == this)
      {
        if (!this.Visible)
          this.Handles.ExitUnfold(this.HandleGroups, (AcwTransactionToken) null);
        else
          this.Handles.RefreshUnfold((HandleGroupUnfoldItem) this, (AcwTransactionToken) null);
      }
      else
      {
        if (!this.Visible)
          return;
        this.Handles.Unfold(this.HandleGroups, (HandleGroupUnfoldItem) this, (AcwTransactionToken) null);
      }
    }

    public void Dispose()
    {
      // Hiding first queues an exit from the unfold. Clearing ShapeHandle then drops the Updated
      // subscription and queues a sync that empties UnfoldItems.
      this.Visible = false;
      this.ShapeHandle = null;
    }

    public bool Visible
    {
      get => this.visible;
      set
      {
        // Setting the same value again queues nothing.
        if (value == this.visible)
          return;
        this.visible = value;
        this.workQueue.UniqueInvoke(2, new Action(this.UpdateHandles), Array.Empty<object>());
      }
    }
  }
}
