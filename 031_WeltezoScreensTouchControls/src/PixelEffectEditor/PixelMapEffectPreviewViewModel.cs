/*
 * Backs the preview of a pixel-map effect. It reads the effect's state info from the wrapped
 * element, mirrors the effect's pixel width and height, and points the grid model at the group the
 * effect uses. PreviewViewModel calls Fill whenever ElementViewModel is assigned; Fill fetches the
 * PixelMapEffectStateInfo and records whether the effect holds a video effect. Assigning that
 * state info subscribes to its Updated event, and each update re-reads size and group on the
 * dispatcher thread. Groups must be set before state info with effect info arrives, because the
 * group handle is looked up through it.
 */
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.TextInput;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using System;
using System.Linq;
using Weltezo.Screens.Touch.Controls.LayoutEditor;
using System.Windows.Input;
using Weltezo.Titan.PixelMapper;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    internal class PixelMapEffectPreviewViewModel : PreviewViewModel
    {
        internal PixelMapEffectPreviewViewModel()
        {

        }
        public override string TypeId
        {
            get { return "Effect"; }
        }

        /// <summary>
        /// The grid view model that generates the pixel matrix
        /// </summary>
        public GridViewModel GridModel
        {
            get { return gridModel; }
            set
            {
                if (gridModel != value)
                {
                    gridModel = value;
                    OnPropertyChanged("GridModel");
                }
            }
        }

        /// <summary>
        /// The icon controlller which should have the icon info map
        /// </summary>
        public IconController IconController
        {
            get { return iconController; }
            set
            {
                if (iconController != value)
                {
                    iconController = value;
                    OnPropertyChanged("IconController");
                }
            }
        }

        /// <summary>
        /// The pixel width
        /// </summary>
        public int MappedWidth
        {
            get { return mappedWidth; }
            set
            {
                if (mappedWidth != value)
                {
                    mappedWidth = value;
                    OnPropertyChanged("MappedWidth");
                }
            }
        }

        /// <summary>
        /// The pixel height
        /// </summary>
        public int MappedHeight
        {
            get { return mappedHeight; }
            set
            {
                if (mappedHeight != value)
                {
                    mappedHeight = value;
                    OnPropertyChanged("MappedHeight");
                }
            }
        }

        public bool HasVideoElement
        {
            get { return hasVideoElement; }
            set
            {
                if (hasVideoElement != value)
                {
                    hasVideoElement = value;
                    OnPropertyChanged("HasVideoElement");
                }
            }
        }

        protected override void OnDispose()
        {
            try
            {
                // The grid is disposed first; if it throws, the finally block still disposes the
                // base, which also clears the element.
                this.GridModel.Dispose();
            }
            finally
            {
                base.OnDispose();
            }
        }

        /// <summary>
        /// The groups collection
        /// </summary>
        public GroupController Groups { get; set; }

        /// <summary>
        /// The fixtures collection
        /// </summary>
        public FixtureController Fixtures
        {
            // Write-only: the fixtures go straight into the grid model and are not kept here.
            set { this.GridModel.Fixtures = value; }
        }

        /// <summary>
        /// The wrapped element
        /// </summary>
        protected EffectViewModel PixelMapElementViewModel
        {
            get { return ElementViewModel as EffectViewModel; }
        }



        public PixelMapEffectStateInfo PMStateInfo
        {
            get { return effectStateInfo; }
            set
            {
                if (this.effectStateInfo != value)
                {
                    //Unsubscribe update on old state info
                    if (this.effectStateInfo != null)
                    {
                        this.effectStateInfo.Updated -= this.effectStateInfo_Updated;
                    }

                    this.effectStateInfo = value;

                    //Subscribe update on new state info
                    if (this.effectStateInfo != null)
                    {
                        this.effectStateInfo.Updated += this.effectStateInfo_Updated;
                    }

                    // Runs even when the new state info is null, so the grid handle is cleared in
                    // that case.
                    this.OnEffectInfoChanged();
                }
            }
        }

        private void effectStateInfo_Updated(object sender, System.EventArgs e)
        {
            // The refresh runs inline when already on the dispatcher thread and is posted to the
            // dispatcher otherwise.
            if (Dispatcher.CheckAccess())
            {
                this.OnEffectInfoChanged();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(this.OnEffectInfoChanged));
            }
        }

        private void OnEffectInfoChanged()
        {
            if (this.PMStateInfo != null && this.PMStateInfo.EffectInfo != null)
            {

                this.MappedWidth = this.PMStateInfo.EffectInfo.PixelWidth;
                this.MappedHeight = this.PMStateInfo.EffectInfo.PixelHeight;
                // Only the first group id is used, and with no ids its default value is looked up;
                // a handle that is not a GroupHandle becomes null.
                this.GridModel.Handle = this.Groups.GetHandleFromId(
                    this.PMStateInfo.EffectInfo.GroupIds.FirstOrDefault())
                        as Weltezo.Titan.Controllers.Handles.Custom.GroupHandle;
            }
            else
            {
                // With no effect info the grid loses its handle but the last width and height are
                // kept.
                this.GridModel.Handle = null;

            }
        }

        protected override void Fill()
        {
            base.Fill();
            if (this.ElementViewModel != null)
            {
                // State info of any other type becomes null, which clears the grid handle through
                // the PMStateInfo setter.
                this.PMStateInfo = this.PixelMapElementViewModel.StateInfo as PixelMapEffectStateInfo;
                if (
                    this.PMStateInfo != null &&
                    this.PMStateInfo.EffectInfo != null &&
                    this.PMStateInfo.EffectInfo.Effect != null)
                {
                    // HasVideoElement is true only when the effect reports a video effect.
                    this.HasVideoElement = this.PMStateInfo.EffectInfo.Effect.GetVideoEffect() != null;
                }
                else
                {
                    this.HasVideoElement = false;
                }
            }
            else
            {
                this.PMStateInfo = null;
                HasVideoElement = false;
            }
        }

        private GridViewModel gridModel = new GridViewModel();
        private IconController iconController;
        /// <summary>
        /// Width and height start at 1 until effect info supplies real sizes.
        /// </summary>
        private int mappedWidth = 1;
        private int mappedHeight = 1;
        private bool hasVideoElement = false;
        private Titan.Controllers.Info.PixelMapEffectStateInfo effectStateInfo;
    }
}
