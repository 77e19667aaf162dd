/*
 * Drives the LED for a location that the base HeldHandleRenderer tracks with both a real handle
 * and a held handle. Every state update sets this LED pulsing, whatever the state of either
 * handle.
 */
using System;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Console.HardwareRenderers.Leds;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.Console.LedView
{
    public class LedHeldHandleRenderer : HeldHandleRenderer
    {
        #region Members

        private LedHandleGroupView handleGroupView;
        private int itemIndex = 0;
        private LedOutputConnection outputRenderer;

        public LedHandleGroupView Group
        {
            get { return handleGroupView; }
            set { handleGroupView = value; }
        }

        public int ItemIndex
        {
            get { return itemIndex; }
            set { itemIndex = value; }
        }

        public LedOutputConnection OutputRenderer
        {
            get { return outputRenderer; }
            set { outputRenderer = value; }
        }

        #endregion // Members

        #region Methods

        public LedHeldHandleRenderer(HandleGroupView groupView, HardwareOutputConnection outputRenderer, Handle realHandle, Handle heldHandle, AcwHandleLocation location)
            : base(realHandle, heldHandle, location)
        {
            // Both casts throw InvalidCastException if the group view or the output connection is
            // of another kind.
            Group = (LedHandleGroupView)groupView;
            OutputRenderer = (LedOutputConnection)outputRenderer;
        }

        public override void UpdateStateInfo()
        {
            // Without an output connection nothing is sent.
            if (OutputRenderer != null)
            {
                OutputRenderer.SetState(LedState.FlashStates.Pulsing);
            }
        }

        public override void UpdateStateInfo(Handle handle)
        {
            // The handle argument is ignored, so both overloads produce the same pulse.
            UpdateStateInfo();
        }
        #endregion // Methods
    }
}
