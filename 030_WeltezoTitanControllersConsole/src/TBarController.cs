/*
 * Keeps the virtual T-Bar's view and the handle it shows in step through two menu properties. The
 * C# setters write as the Owner author; a CurrentView change made by anyone else resolves the
 * handle for that view. Any Handle change sets CurrentView to match, and a handle type other than
 * ABMasterHandle or null throws. Handle release and world change events from the HandleController
 * re-resolve the handle for the current view, and InitialiseShow selects the AB master.
 */
using System;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Acw.Titan;
using Weltezo.Menus.Property;

namespace Weltezo.Titan.Controllers.Console
{
    /// <summary>
    /// The model behind the virtual T-Bar
    /// </summary>
    [MenuProvider("TBar")]
    public class TBarController : Controller
    {
        #region Public Properties
        
        /// <summary>
        /// Which T-Bar View is currently showing on the Pad
        /// </summary>
        /// <remarks>Normally shows the current <see cref="AcwMaster"/> for the Console timed Masters</remarks>
        public TBarViews CurrentView
        {
            get
            {
                return currentView.Value;
            }
            set
            {
                currentView.SetValue(value, MenuPropertyAuthorCredentials.Owner);
            }
        }
        
        [MenuPropertyChanged("CurrentView")]
        private void OnCurrentViewChanged(object sender, ActionParameterChangedEventArgs e)
        {
            // Owner changes are skipped to stop a loop: a menu sets ABMaster, UpdateCurrentHandle
            // sets Handle, OnHandleChanged sets CurrentView as Owner, and that change is ignored
            // here.
            if (e.Author != MenuPropertyAuthorCredentials.Owner)
            {
                UpdateCurrentHandle((TBarViews)e.NewValue);
            }
        }
        
        /// <summary>
        /// Enumerates the different views for the T-Bar
        /// </summary>
        public enum TBarViews
        {
            None,
            ABMaster
        }
        
        /// <summary>
        /// The Handle which the T-Bar is currently showing
        /// </summary>
        /// <remarks>Normally shows the current <see cref="AcwMaster"/> for the Console timed Masters</remarks>
        public Handle Handle
        {
            get
            {
                return handle.Value;
            }
            set
            {
                handle.SetValue(value, MenuPropertyAuthorCredentials.Owner);
            }
        }
        
        [MenuPropertyChanged("Handle")]
        private void OnHandleChanged(object sender, ActionParameterChangedEventArgs e)
        {
            // This handler has no author check, so it runs for owner and menu edits alike and
            // always derives the view from the handle type.
            if (e.NewValue is ABMasterHandle)
            {
                CurrentView = TBarViews.ABMaster;
            }
            else if (e.NewValue == null)
            {
                CurrentView = TBarViews.None;
            }
            else
            {
                throw new InvalidOperationException(string.Format("Attempted to assign handle of type '{0}' to the T-Bar. This is not supported.", e.NewValue.GetType()));
            }
        }
        #endregion
        
        [MenuProperty("CurrentView")]
        readonly MenuProperty<TBarViews> currentView = new MenuProperty<TBarViews>(TBarViews.None);
        
        [MenuProperty("Handle")]
        readonly MenuProperty<Handle> handle = new MenuProperty<Handle>(null);

        public TBarController(HandleController handles, MastersController masters)
        {
            Handles = handles;
            Masters = masters;
            
            RegisterInterfaces();
        }
        
        #region Private Properties

        private HandleController handles;
        private HandleController Handles
        {
            get { return handles; }
            set
            {
                // Assigning the same instance does nothing, so handlers are never attached twice;
                // the old controller is detached before the new one is attached.
                if (value != handles)
                {
                    if (handles != null)
                    {
                        handles.HandleReleased -= Handles_HandleReleased;
                        handles.CurrentWorldChanged -= Handles_CurrentWorldChanged;
                    }
                    
                    handles = value;
                    
                    if (handles != null)
                    {
                        handles.HandleReleased += Handles_HandleReleased;
                        handles.CurrentWorldChanged += Handles_CurrentWorldChanged;
                    }
                }
            }
        }
        
        /// <summary>
        /// May be null; UpdateCurrentHandle then gets a null handle, which sets the view to None.
        /// </summary>
        private readonly MastersController Masters;
        #endregion
        
        #region Controller implementation
        public override string XmlNodeName
        {
            get { return "tBarController"; }
        }
        
        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
        }
        
        public override void Dispose(bool disposing)
        {
            try
            {
                // Setting Handles to null detaches both event handlers; the finally block makes
                // base.Dispose run even if that throws.
                Handles = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override void InitialiseShow()
        {
            base.InitialiseShow();
            // Only the handle is set here; CurrentView becomes ABMaster, or None if no handle is
            // found, through OnHandleChanged.
            UpdateCurrentHandle(TBarViews.ABMaster);
        }
        #endregion
        
        #region Private Methods
        private void Handles_HandleReleased(object sender, HandleReleasedEventArgs e)
        {
            // Only a release that is not a move of the handle shown now counts. Example: the AB
            // master handle is released, the view stays ABMaster and a fresh handle is fetched,
            // and a null result switches the view to None.
            if (!e.IsMove && e.Handle == Handle)
            {
                UpdateCurrentHandle(CurrentView);
            }
        }
        
        private void Handles_CurrentWorldChanged(object sender, EventArgs<string> e)
        {
            // Any change of current world re-resolves the handle for the current view.
            UpdateCurrentHandle(CurrentView);
        }
        
        private void UpdateCurrentHandle(TBarViews view)
        {
            switch(view)
            {
                case TBarViews.ABMaster :
                    Handle = Masters?.GetMasterHandle(AcwMaster.ABMaster);
                    break;
                // None and any other value clear the handle, and OnHandleChanged then sets the
                // view to None.
                default:
                    Handle = null;
                    break;
            }
        }
        #endregion
    }
}
