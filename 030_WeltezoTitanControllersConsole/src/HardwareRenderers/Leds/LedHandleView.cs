/*
 * Shows the handles of a handle group on LED hardware. For each handle it builds a renderer chosen
 * by the Type of the group view's renderer description, with a separate choice for handles shown
 * in place of a held handle. It also adds level-change subscriptions on top of the handle events
 * the base class attaches. The ProgrammerController given at construction is passed on only to
 * LedHandleRenderer.
 */
using System;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Leds
{
    /// <summary>
    /// <see cref="HandleView"/>
    /// Displays a HandleGroup/Page on LEDs
    /// </summary>
    public class LedHandleView : Console.LedView.HardwareHandleView
    {
        #region Constructor
        public LedHandleView(HardwareHandleGroupView group, int page, int index, bool followCurrentPage, ProgrammerController programmers)
            : base(group, page, index, followCurrentPage)
        {
            this.programmers = programmers;
        }
        #endregion

        /// <summary>
        /// Reference to the CommandLine for renderers requiring this as an input.
        /// </summary>
        protected ProgrammerController programmers
        {
            get;
            set;
        }

        /// <summary>
        /// <see cref="CreateHandleRenderer"/>
        /// Creates the Renderer object for the ColourLedGroupView.
        /// <see cref="RendererDescription"/>
        /// </summary>
        protected override Weltezo.Titan.Controllers.HandleObserver.IHandleRenderer CreateHandleRenderer(Weltezo.Titan.Controllers.HandleObserver.HandleGroupView group, Weltezo.Titan.Controllers.Handles.Handle handle, Weltezo.Titan.Controllers.Console.LedView.HardwareOutputConnection renderer)
        {
            // Type is matched exactly and is case-sensitive; an unlisted name throws here rather
            // than falling back to a default renderer.
            switch (GroupView.RendererDescription.Type)
            {
                case "BarGraphHandleRenderer":
                    return new BarGraphHandleRenderer(group, handle, Location, renderer);
                case "LedHandleRenderer":
                    return new LedHandleRenderer(group, handle, Location, renderer, programmers);
                default:
                    throw new InvalidOperationException("The LED render type " + GroupView.RendererDescription.Type + " is not know. Please check the type is spelt correctly and that your type has been added to CreateHandleRenderer in LedHandleView.");
            }
        }

        /// <summary>
        /// For held handles the bar graph shows only the held handle, while the LED renderer
        /// receives both the real and the held handle.
        /// </summary>
        protected override Weltezo.Titan.Controllers.HandleObserver.IHandleRenderer CreateHeldHandleRenderer(Weltezo.Titan.Controllers.HandleObserver.HandleGroupView group, Weltezo.Titan.Controllers.Handles.Handle realHandle, Weltezo.Titan.Controllers.Handles.Handle heldHandle, Weltezo.Titan.Controllers.Console.LedView.HardwareOutputConnection renderer)
        {
            switch (GroupView.RendererDescription.Type)
            {
                case "BarGraphHandleRenderer":
                    return new BarGraphHandleRenderer(group, heldHandle, Location, renderer);
                case "LedHandleRenderer":
                    return new LedHeldHandleRenderer(group, renderer, realHandle, heldHandle, Location);
                // Same rule as CreateHandleRenderer: an unknown type throws
                // InvalidOperationException.
                default:
                    throw new InvalidOperationException($"The LED render type {GroupView.RendererDescription.Type} is not know. Please check the type is spelt correctly and that your type has been added to CreateHandleRenderer in LedHandleView.");
            }

        }

        protected override void AttachHandleEvents(Weltezo.Titan.Controllers.Handles.Handle handle)
        {
            base.AttachHandleEvents(handle);

            // This runs after the base call and under handleViewLock, the same lock
            // DetachHandleEvents takes, so subscribing and unsubscribing for a handle cannot
            // interleave.
            lock (handleViewLock)
            {
                if (handle != null)
                {
                    StateInfo info = null;
                    // A LevelChanged subscription is made only when the handle already has a
                    // StateInfo in attachedInfoObjects and that info implements
                    // ILevelChangedStateInfo; other handles are skipped without error.
                    if (attachedInfoObjects.TryGetValue(handle, out info))
                    {
                        if (info is ILevelChangedStateInfo)
                        {
                            ((ILevelChangedStateInfo)info).LevelChanged += handleUpdatedHandler;
                        }
                    }
                }
            }
        }

        protected override void DetachHandleEvents(Weltezo.Titan.Controllers.Handles.Handle handle)
        {
            // Unsubscribes before calling base.DetachHandleEvents, the reverse of the attach
            // order, so the StateInfo lookup happens before the base class detaches the handle.
            lock (handleViewLock)
            {
                if (handle != null)
                {
                    // A handle with no entry, or whose info has no level events, goes straight on
                    // to the base call.
                    StateInfo info = null;
                    if (attachedInfoObjects.TryGetValue(handle, out info))
                    {
                        if (info is ILevelChangedStateInfo)
                        {
                            ((ILevelChangedStateInfo)info).LevelChanged -= handleUpdatedHandler;
                        }
                    }
                }
            }

            base.DetachHandleEvents(handle);
        }
    }
}
