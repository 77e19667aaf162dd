/*
 * Handle for one fixture displayed from an unfolded fixture-group playback step. Its path is the
 * base fixture path with "UnfoldFixture" appended, and it has its own XML node name. When a source
 * handle is assigned, this handle subscribes to that source's selection changes and copies its
 * Selected state, so selecting the source selects the unfolded fixture too.
 */
using System;
using System.Linq;
using Weltezo.Acw.Controllers;
using Weltezo.General;

using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Singletons;


namespace Weltezo.Titan.Controllers.Handles.Custom
{
    /// <summary>
    /// This class provides a object path and label for a single diplayed fixture from an unfolded fixture group playback step.
    /// </summary>
    public class FixtureUnfoldHandle : FixtureHandle, IUnfoldHandle
    {
        const string handleName = "UnfoldFixture";
        /// <summary>
        /// Hides the inherited XmlNodeName; VirtualXmlNodeName returns this value so lists store it
        /// under its own node.
        /// </summary>
        public new const string XmlNodeName = "unfoldFixtureHandle";

        #region Properties

        private Handle sourceHandle;
        #endregion

        #region Constructors

        protected FixtureUnfoldHandle()
        {
        }

        public FixtureUnfoldHandle(string group, Int32 page, Int32 index, Int32 cueId)
            : base(group, page, index, cueId)
        {
        }

        public FixtureUnfoldHandle(HandleGroup group, Int32 index, Int32 cueId)
            : base(group, index, cueId)
        {
        }

        #endregion

        #region Methods

        #region Overriden methods

        public override string HandleName
        {
            get { return handleName; }
        }

        protected override string BuildHandlePath()
        {
            // Appends the handle name to the inherited path, e.g. a base path "P" becomes
            // "P.UnfoldFixture".
            return string.Format("{0}.{1}", base.BuildHandlePath(), handleName);
        }

        #endregion

        #region Virtual Node Information

        /// <summary>
        /// Gets the name of the XML node storing this hanlde within a handle list.
        /// </summary>
        public override string VirtualXmlNodeName
        {
            get
            {
                return XmlNodeName;
            }
        }

        #endregion

        public Handle SourceHandle
        {
            get
            {
                return sourceHandle;
            }
            set
            {
                // Reassigning the same instance is skipped, which avoids subscribing to the same
                // source twice.
                if (!Object.ReferenceEquals(this.sourceHandle, value))
                {
                    if (this.sourceHandle != null)
                    {
                        // Unsubscribes from the previous source so it no longer changes this
                        // handle's selection.
                        this.sourceHandle.SelectedChanged -= new EventHandler(sourceHandle_SelectedChanged);
                    }
                    this.sourceHandle = value;
                    if (this.sourceHandle != null)
                    {
                        this.sourceHandle.SelectedChanged += new EventHandler(sourceHandle_SelectedChanged);
                    }
                }
            }
        }

        void sourceHandle_SelectedChanged(object sender, EventArgs e)
        {
            // Called on each source selection change; it copies the source's current Selected
            // value.
            this.Selected = this.SourceHandle.Selected;
        }

        #endregion
    }
}
