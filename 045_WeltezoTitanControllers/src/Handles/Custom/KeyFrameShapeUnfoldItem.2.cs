/*
 * Unfold source that mirrors a key-frame shape's key frames into its UnfoldItems list. A change to
 * the shape's state info queues a resync under key 1 of a private InvokeQueue. The resync rebuilds
 * the handle list, then queues UpdateHandles under key 2. UpdateHandles enters, refreshes or exits
 * the unfold on the first listed handle group, depending on Visible and on whether this item is
 * that group's current unfold. Dispose hides the item and detaches it from the shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Filing;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Shapes;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class KeyFrameShapeUnfoldItem : HandleGroupUnfoldItem, IDisposable
    {
        readonly HandleController Handles;
        readonly KeyFrameShapeController KeyFrameShapes;
        ShapeStateInfo keyFrameStateInfo;
        InvokeQueue workQueue = new InvokeQueue();

        /// <summary>
        /// The unfold id is the shape handle's TitanId. Handles, KeyFrameShapes and HandleGroups
        /// are assigned before ShapeHandle, because setting it starts the synchronisation that
        /// reads them.
        /// </summary>
        public KeyFrameShapeUnfoldItem(KeyFrameShapeHandle handle, HandleController handles, KeyFrameShapeController keyFrameShapes, List<string> handleGroups)
            : base(handle.TitanId)
        {
            Handles = handles;
            KeyFrameShapes = keyFrameShapes;
            HandleGroups = handleGroups;
            ShapeHandle = handle;
            HideHeldHandles = true;
        }

        public KeyFrameShapeHandle ShapeHandle
        {
            private get { return (KeyFrameShapeHandle)SourceHandle; }
            set 
            {
                // Setting the base SourceHandle also lets the base class track the handle's Info.
                // The shape info is then tracked here separately so its updates drive the resync.
                if(SourceHandle != value)
                {
                    SourceHandle = value;
                    if (value != null)
                    {
                        KeyFrameStateInfo = value.Info;
                    }
                    else
                    {
                        KeyFrameStateInfo = null;
                    }
                }
            }
        }

        ShapeStateInfo KeyFrameStateInfo
        {
            get { return keyFrameStateInfo; }
            set 
            {
                // Unsubscribes from the old info before subscribing to the new one, so at most one
                // info raises updates into this item. The handler is then called directly so the
                // list follows the new info at once.
                if (keyFrameStateInfo != value)
                {
                    if(keyFrameStateInfo != null)
                    {
                        keyFrameStateInfo.Updated -= new System.EventHandler(OnKeyFrameStateInfoUpdated);
                    }
                    keyFrameStateInfo = value;
                    if(keyFrameStateInfo != null)
                    {
                        keyFrameStateInfo.Updated += new System.EventHandler(OnKeyFrameStateInfoUpdated);
                    }
                    OnKeyFrameStateInfoUpdated(this, System.EventArgs.Empty);
                }
            }
        }

        void OnKeyFrameStateInfoUpdated(object sender, System.EventArgs e)
        {
            workQueue.UniqueInvoke(1, new System.Action(SynchroniseKeyFramesWithEditor));
        }

        /// <summary>
        /// Reuses list slots by position: each slot is overwritten, extra ids are appended, and
        /// surplus slots are trimmed from the end. For 5 current items and 3 ids, slots 0 to 2 are
        /// replaced and 3 and 4 are removed. With no shape handle the list empties.
        /// </summary>
        void SynchroniseKeyFramesWithEditor()
        {
            int index = 0;
            var shapeHandle = ShapeHandle;
            if(shapeHandle != null)
            {
                foreach(var id in shapeHandle.GetKeyFrameIds())
                {
                    if(index >= UnfoldItems.Count) UnfoldItems.Add(KeyFrameShapes.GetKeyFrameHandle(id));
                    else UnfoldItems[index] = KeyFrameShapes.GetKeyFrameHandle(id);
                    ++index;
                }
            }

            while(UnfoldItems.Count > index) UnfoldItems.RemoveAt(UnfoldItems.Count - 1);

            workQueue.UniqueInvoke(2, new System.Action(UpdateHandles));
        }

        private void UpdateHandles()
        {
            // HandleGroups must hold at least one name, because First throws on an empty list.
            var owner = Handles.Group(HandleGroups.First());
            // Four cases: current and hidden exits the unfold, current and visible refreshes it,
            // not current and visible unfolds it, and not current and hidden does nothing.
            if(owner.UnfoldItem == this)
            {
                if (!Visible)
                {
                    Handles.ExitUnfold(HandleGroups);
                }
                else
                {
                    Handles.RefreshUnfold(this);
                }
            }
            else
            {
                //not part of the current unfold so invoke events necessary to make it so.
                if (Visible)
                {
                    Handles.Unfold(HandleGroups, this);
                }
            }
        }

        /// <summary>
        /// Hiding first queues the exit. Clearing ShapeHandle then drops both event subscriptions
        /// and queues a resync that empties UnfoldItems.
        /// </summary>
        public void Dispose()
        {
            Visible = false;
            ShapeHandle = null;
        }

        /// <summary>
        /// Starts visible. Only a real change queues UpdateHandles.
        /// </summary>
        bool visible = true;
        public bool Visible
        {
            get { return visible; }
            set 
            {
                if (value != visible)
                {
                    visible = value;
                    workQueue.UniqueInvoke(2, new System.Action(UpdateHandles));
                }
            }
        }
    }
}
