using System;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Menus;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers
{
    /// <summary>
    /// Display the state if a Handle Group on hardware.
    /// </summary>
    public abstract class HardwareHandleGroupView : HandleGroupView
    {
        public HardwareHandleGroupView(HandleController controller, HandleGroup group, int page, bool followCurrentPage, int startIndex, HardwareGroup.InputSocket outputRenderSocket)
            : base(controller, group, page, followCurrentPage, startIndex)
        {
            OutputRenderSocket = outputRenderSocket;
        }

        #region Properties
        private HardwareGroup.InputSocket outputRenderSocket;

        public HardwareGroup.InputSocket OutputRenderSocket
        {
            get { return outputRenderSocket; }
            set { outputRenderSocket = value; }
        }
            
        /// <summary>
        /// <see cref="RendererDescription"/>
        /// </summary>
        private HardwareRendererDescription rendererDescription;

        /// <summary>
        /// The renderer to use for the panel to generate the views for the handles.
        /// </summary>
        public HardwareRendererDescription RendererDescription
        {
            get { return rendererDescription; }
            set { rendererDescription = value; }
        }

        /// <summary>
        /// <see cref="Properties"/>
        /// </summary>
        private ActionParameterDictionary properties;

        /// <summary>
        /// Setting a new dictionary moves the change subscription to it and disposes the old one,
        /// so this view owns whatever is assigned here. Assigning the same instance does nothing.
        /// </summary>
        public ActionParameterDictionary Properties
        {
            get
            {
                return properties;
            }
            set
            {
                if (properties != value)
                {
                    if (properties != null)
                    {
                        properties.ChildValueChanged -= new EventHandler<ActionParameterChangedEventArgs>(properties_ChildValueChanged);
                        properties.Dispose();
                    }

                    properties = value;

                    if (properties != null)
                    {
                        properties.ChildValueChanged += new EventHandler<ActionParameterChangedEventArgs>(properties_ChildValueChanged);
                    }

                    // Runs for null as well, including during Dispose, so overrides must cope with
                    // a null Properties.
                    OnPropertiesChanged();
                }
            }
        }
        #endregion

        #region Events
        protected void properties_ChildValueChanged(object sender, ActionParameterChangedEventArgs e)
        {
            OnPropertiesChildChanged(e);
        }

        protected abstract void OnPropertiesChildChanged(ActionParameterChangedEventArgs e);

        /// <summary>
        /// Called when the Properties object has been changed.
        /// </summary>
        protected abstract void OnPropertiesChanged();
        #endregion

        /// <summary>
        /// Creates all the views this handle group handles access to.
        /// </summary>
        /// <param name="handlesAcrossWidth">The number of handles that fit across a single HandleView. Used to work out how many views we need to create.</param>
        internal abstract void CreateAllViews(int handlesAcrossWidth);

        /// <summary>
        /// Queues an update on every view that is a HardwareHandleView. Other view types and a null
        /// view list are skipped.
        /// </summary>
        protected void InvalidateViews()
        {
            if ( HandleViews != null )
            {
                foreach( var view in HandleViews )
                {
                    var hardwareView = view as HardwareHandleView;

                    if (hardwareView != null)
                    {
                        hardwareView.AsyncUpdate(AcwClientId.Empty);
                    }
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// base.Dispose runs even if releasing the properties throws.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                Properties = null;
            }
            finally
            {
                base.Dispose();
            }
        }
        #endregion
    }
}
