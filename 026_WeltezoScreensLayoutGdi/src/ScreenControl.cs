using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Drawing;
using Weltezo.Menus;

namespace Weltezo.Screens.Layout.Gdi
{
    /// <summary>
    /// ScreenControl is a UserControl derived class that acts as a base for all the sub classes
    /// that display the various screen control items.  It contains the iScreenControl implementation
    /// that handles passing unhandled commands to the ContextExecutor as well as providing font and graphic
    /// smoothing properties.
    /// </summary>
    public class ScreenControl : UserControl, IScreenControl
    {
        /// <summary>
        /// The Sync context for the UI thread where all the painting and control creation is handled.
        /// </summary>
        protected SynchronizationContext uiThread;

        /// <summary>
        /// The properties defining this screen control
        /// </summary>
        private ActionParameterDictionary properties;

        /// <summary>
        /// The context menu executor to handle unhandled key commands
        /// </summary>
        private ContextExecutor executor;

        /// <summary>
        /// The menu caption for this screen control
        /// </summary>
        private MenuCaption menuCaption;

        /// <summary>
        /// Creates the handle for the  screen control;
        /// </summary>
        public ScreenControl()
            : base()
        {
            InitializeComponent();
            // The context captured is that of the constructing thread, so controls must be
            // constructed on the UI thread.
            CreateHandle();
            uiThread = SynchronizationContext.Current;
        }



        public void InvokeOnUiSynchronizationContext(Action action)
        {
            if (uiThread != null)
            {
                // Send blocks until the action has run. If no context was captured, the action is
                // dropped without error.
                uiThread.Send((o) => { action(); }, null);
            }
        }

        public void BeginInvokeOnUiSynchronizationContext(Action action)
        {
            if (uiThread != null)
            {
                // Post returns at once. As with Send, the action is dropped when no context was
                // captured.
                uiThread.Post((o) => { action(); }, null);
            }
        }

        #region iScreenControl Implementation

        public ActionParameterDictionary Properties
        {
            get
            {
                return properties;
            }
            set
            {
                // Assigning the same dictionary again does nothing and raises no change calls.
                if (properties != value)
                {
                    if (properties != null)
                    {
                        // Unhooks from the old dictionary so its changes no longer reach this
                        // control.
                        properties.ChildValueChanged -= properties_ChildValueChanged;
                    }
                    properties = value;
                    if (properties != null)
                    {
                        properties.ChildValueChanged += properties_ChildValueChanged;
                        // Each existing parameter is reported through OnPropertyChanged before
                        // OnPropertiesChanged. Setting null raises only OnPropertiesChanged.
                        foreach (ActionParameter p in properties.Values)
                        {
                            OnPropertyChanged(p.Id);
                        }
                    }
                    OnPropertiesChanged();
                }
            }
        }

        public ContextExecutor ContextExecutor
        {
            get
            {
                return executor;
            }
            set
            {
                executor = value;
            }
        }

        void properties_ChildValueChanged(object sender, ActionParameterChangedEventArgs e)
        {
            // Order here is the reverse of the setter: OnPropertiesChanged first, then
            // OnPropertyChanged for the changed id.
            OnPropertiesChanged();
            OnPropertyChanged(e.PropertyId);
        }

        /// <summary>
        /// Called when an action's properties are first assigned to allow
        /// for the supported properties to be retrieved.
        /// </summary>
        protected virtual void OnPropertiesChanged() { }

        /// <summary>
        /// Called whenever a PropertyChanged event is raised by a ActionParameter in the current
        /// action.
        /// </summary>
        /// <param name="propertyId">The id of the property changed</param>
        protected virtual void OnPropertyChanged(string propertyId) { }


        /// <summary>
        /// Attempts to retrieve a string property value
        /// </summary>
        /// <param name="id">The id of the property to retrieve</param>
        /// <param name="value">out: The value of the property</param>
        /// <returns>Returns true if the property is found otherwise false</returns>
        protected bool TryGetPropertyString(string id, out string value)
        {
            ActionParameter p;
            // Succeeds only when the stored value is already a string; no conversion is tried. The
            // boolean getter follows the same rule.
            if (Properties != null &&
                Properties.TryGetValue(id, out p) &&
                p.Value is String)
            {
                value = (string)p.Value;
                return true;
            }
            else
            {
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Attempts to retrieve a boolean property value
        /// </summary>
        /// <param name="id">The id of the property to retrieve</param>
        /// <param name="value">out: The value of the property</param>
        /// <returns>Returns true if the property is found otherwise false</returns>
        protected bool TryGetPropertyBoolean(string id, out bool value)
        {
            ActionParameter p;
            if (Properties != null &&
                Properties.TryGetValue(id, out p) &&
                p.Value is bool)
            {
                value = (bool)p.Value;
                return true;
            }
            else
            {
                value = false;
                return false;
            }
        }
        /// <summary>
        /// Attempts to retrieve a float property value
        /// </summary>
        /// <param name="id">The id of the property to retrieve</param>
        /// <param name="value">out: The value of the property</param>
        /// <returns>Returns true if the property is found otherwise false</returns>
        protected bool TryGetPropertyFloat(string id, out float value)
        {
            ActionParameter p;
            if (Properties != null &&
                Properties.TryGetValue(id, out p))
            {
                // Unlike the string and boolean getters, this converts. A null value gives 0 and
                // returns true, and a value that cannot be converted throws.
                value = Convert.ToSingle(p.Value);
                return true;
            }
            else
            {
                value = 0.0f;
                return false;
            }
        }
        /// <summary>
        /// Attempts to retrieve a integer property value
        /// </summary>
        /// <param name="id">The id of the property to retrieve</param>
        /// <param name="value">out: The value of the property</param>
        /// <returns>Returns true if the property is found otherwise false</returns>
        protected bool TryGetPropertyInteger(string id, out int value)
        {
            ActionParameter p;
            if (Properties != null &&
                Properties.TryGetValue(id, out p))
            {
                // Convert.ToInt32 rounds to even: 2.5 gives 2 and 3.5 gives 4. Values outside the
                // Int32 range throw OverflowException.
                value = Convert.ToInt32(p.Value);
                return true;
            }
            else
            {
                value = 0;
                return false;
            }
        }

        /// <summary>
        /// Attempts to set the value of a property
        /// </summary>
        /// <param name="id">The id of the property to retrieve</param>
        /// <param name="value">out: The value to set the property to</param>
        /// <returns>Returns true if the property is found otherwise false</returns>
        protected bool SetProperty(string id, object value)
        {
            ActionParameter p;
            // Only an id already present is updated. Unknown ids are not added, and false is
            // returned.
            if (Properties != null &&
                Properties.TryGetValue(id, out p))
            {
                Properties[id].Value = value;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Accessor for the MenuCaption
        /// </summary>
        public MenuCaption MenuCaption
        {
            get
            {
                return menuCaption;
            }
            set
            {
                // Same pattern as Properties: the same caption does nothing, and the old caption
                // is unhooked before the new one is hooked. OnCaptionChanged also runs when the
                // caption is cleared.
                if (menuCaption != value)
                {
                    if (menuCaption != null)
                    {
                        menuCaption.CaptionChanged -= CaptionWatcher;
                    }
                    menuCaption = value;
                    if (menuCaption != null)
                    {
                        menuCaption.CaptionChanged += CaptionWatcher;
                    }
                    OnCaptionChanged();
                }
            }
        }

        private EventHandler captionWatcher;

        EventHandler CaptionWatcher
        {
            get
            {
                if (captionWatcher == null)
                {
                    captionWatcher = new EventHandler(caption_CaptionChanged);
                }
                return captionWatcher;
            }
        }

        void caption_CaptionChanged(object sender, EventArgs e)
        {
            OnCaptionChanged();
        }

        protected virtual void OnCaptionChanged() { }

        /// <summary>
        /// Render / System font changed method.  Also called by the controls hosting this control when the base  font changes.
        /// </summary>
        public string FontFamily
        {
            get
            {
                return Font.Name;
            }
            set
            {
                {
                    // Only the family changes; the current size is kept. Child controls are given
                    // the new font explicitly.
                    this.Font = new Font(value, Font.Size);
                    foreach (Control c in Controls)
                    {
                        c.Font = this.Font;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the rendering settings for the graphics context
        /// </summary>
        /// <param name="graphics">The graphics context to set the rendering settings on</param>
        protected void SetGraphicsProperties(Graphics graphics)
        {
            // Text is drawn without anti-aliasing and snapped to the pixel grid. Applied on both
            // the paint and print paths.
            graphics.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
        }
        #endregion

        #region Form Overridden Methods


        /// <summary>
        /// The paint method override that ensures that the control is rendered with the optimal text smoothing and float precision.
        /// </summary>
        /// <param name="e">The paint event arguments</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            SetGraphicsProperties(e.Graphics);
            base.OnPaint(e);
        }

        /// <summary>
        /// The print method override that ensures that the control is rendered with the optimal text smoothing and float precision.
        /// </summary>
        /// <param name="e">The paint event arguments</param>
        protected override void OnPrint(PaintEventArgs e)
        {
            SetGraphicsProperties(e.Graphics);
            base.OnPrint(e);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Clearing these unhooks their change events. It also calls OnPropertiesChanged and
            // OnCaptionChanged during disposal, including the finalizer path, so overrides must
            // cope with being called then.
            Properties = null;
            MenuCaption = null;
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion
    }
}
