/*
 * The base view model for capture stage objects in the effect-editor tree. Assigning a handle
 * through Handle keeps it only if it is a CaptureStageObjectHandle and takes its state info. The
 * view model subscribes to that info's Updated event. Each info swap and each update calls
 * OnStageObjectInfoChanged on the UI thread, which passes the inner info to the base Update, and
 * subclasses extend that hook. Disposal clears the handle, which detaches the subscription.
 */
using System;

using Weltezo.Screens.Touch.Controls.PixelEffectEditor;

namespace Weltezo.Screens.Touch.Controls
{
    using Weltezo.Menus;
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Console.CaptureVisualiser;
    using Weltezo.Titan.PixelMapper.Info;

    public class CaptureStageObjectViewModel : EffectElementViewModel, IEffectEditorTreeItemViewModel
    {
        public CaptureStageObjectViewModel() : base(null, null)
        {
            this.Name = "Capture Stage Element";
        }

        public Handle Handle
        {
            get => this.StageHandle;
            set
            {
                // The as cast turns any other handle type into null, which clears Info.
                this.StageHandle = value as CaptureStageObjectHandle;
            }
        }

        public StateInfo StateInfo => this.Info;

        public EffectInfoBase EffectSource => this.StageObject;

        public virtual string ReuseId
        {
            get => "CaptureBoxObjectHandle";
        }

        private CaptureStageObjectHandle stageObjectHandle;

        private CaptureStageObjectHandle StageHandle
        {
            get => this.stageObjectHandle;
            set
            {
                if (this.stageObjectHandle != value)
                {
                    this.stageObjectHandle = value;

                    if (this.stageObjectHandle != null)
                    {
                        this.Info = this.stageObjectHandle.Info;
                    }
                    else
                    {
                        this.Info = null;
                    }
                }
            }
        }

        private PhysicalInformationStateInfo info;
        public PhysicalInformationStateInfo Info
        {
            get => this.info;
            set
            {
                // Unsubscribing from the old info before subscribing to the new stops stale
                // updates from reaching this object. Null is handled on either side, and
                // OnStageObjectInfoChanged runs on every swap, including a swap to null.
                if (this.info != value)
                {
                    if (this.info != null)
                    {
                        this.info.Updated -= this.effectStateInfo_Updated;
                    }

                    this.info = value;

                    if (this.info != null)
                    {
                        this.info.Updated += this.effectStateInfo_Updated;
                    }

                    this.OnStageObjectInfoChanged();
                }
            }
        }

        private void effectStateInfo_Updated(object sender, EventArgs e)
        {
            // Updates raised on another thread are posted asynchronously to the UI thread.
            if (this.Dispatcher.CheckAccess())
            {
                this.OnStageObjectInfoChanged();
            }
            else
            {
                this.Dispatcher.BeginInvoke((VoidHandler)this.OnStageObjectInfoChanged);
            }
        }

        protected virtual void OnStageObjectInfoChanged()
        {
            if (this.Info != null)
            {
                this.Update(this.Info.Info);
            }
        }

        /// <summary>
        /// A hard cast of Source, so it throws if Source is set to anything other than a
        /// CaptureStageObject.
        /// </summary>
        public CaptureStageObject StageObject => (CaptureStageObject)this.Source;

        /// <summary>
        /// Left empty, so the base class's child synchronisation does nothing for these items.
        /// </summary>
        protected override void SynchroniseChildren()
        {
        }


        protected override void OnDispose()
        {
            try
            {
                // Clearing the handle sets Info to null, which detaches the Updated handler before
                // base disposal.
                this.StageHandle = null;
            }
            finally
            {
                base.OnDispose();
            }
        }
    }
}
