/*
 * Base Android control that follows two sources, a parameter dictionary and a menu caption, by
 * subscribing to their change events and calling virtual hooks for subclasses. Change events
 * raised off the main looper are posted to the view, and posted work is skipped once the control
 * is disposed. Assigning Properties or MenuCaption swaps the subscription and pushes the current
 * values at once, so a subclass sees the state without waiting for a change. Dispose, also reached
 * through Detach, marks the control disposed and clears both sources to unhook the handlers.
 */
using System;
using Weltezo.Menus;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Weltezo.Screens.Layout;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Screens.Droid.Layout
{
	public class ScreenControl : FrameLayout, IScreenControl, IDetachable
	{
		private ActionParameterDictionary properties;
		private ContextExecutor executor;
		private MenuCaption menuCaption;
		private EventHandler captionWatcher;

		public ScreenControl(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public ScreenControl (Context context, IAttributeSet attrs, int defStyle)	: base (context, attrs, defStyle)
		{
			Initialize ();
		}

		private void Initialize()
		{
		}

		public ActionParameterDictionary Properties
		{
			get
			{
				return properties;
			}
			// A same-reference assignment does nothing. Otherwise the old dictionary is unhooked,
			// the new one hooked, OnPropertyChanged runs on the calling thread for each parameter,
			// then OnPropertiesChanged, which does nothing when the new value is null.
			set
			{
				if (properties != value)
				{
					if (properties != null)
					{
						properties.ChildValueChanged -= properties_ChildValueChanged;
					}

					properties = value;

					if (properties != null)
					{
						properties.ChildValueChanged += properties_ChildValueChanged;

						foreach (ActionParameter child in properties.Values)
						{
							OnPropertyChanged(child.Id);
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

		/// <summary>
		/// Runs on whichever thread changed the value. OnPropertiesChanged marshals itself; the
		/// per-property hook is posted here when off the main looper, with the id copied to a local
		/// for the callback.
		/// </summary>
		private void properties_ChildValueChanged(object sender, ActionParameterChangedEventArgs e)
		{
			OnPropertiesChanged();
			if (Looper.MyLooper() != Looper.MainLooper)
			{
				if (!IsDisposed)
				{
					string propertyId = e.PropertyId;
					this.Post(() =>
					{
						// Disposal can happen between Post and execution, so the check is repeated
						// inside the callback.
						if (!IsDisposed)
						{
							OnPropertyChanged(propertyId);
						}
					});
				}
			}
			else
			{
				OnPropertyChanged(e.PropertyId);
			}
		}

		/// <summary>
		/// Skipped without a dictionary or after disposal; otherwise PropertiesChanged runs on the
		/// main looper, posted when called from another thread.
		/// </summary>
		private void OnPropertiesChanged()
		{
			if (Properties != null && !IsDisposed)
			{
				if (Looper.MyLooper() != Looper.MainLooper)
				{
					this.Post(() =>
					{
						if (!IsDisposed)
						{
							PropertiesChanged();
						}
					});
				}
				else
				{
					PropertiesChanged();
				}
			}
		}
		
		protected virtual void PropertiesChanged()
		{
		}
		
		protected virtual void OnPropertyChanged(string propertyId)
		{
		}
		
		/// <summary>
		/// Succeeds only when the id exists and the value is already a string; nothing is
		/// converted, and value is null on failure.
		/// </summary>
		protected bool TryGetPropertyString(string id, out string value)
		{
			ActionParameter param;

			if (Properties != null && Properties.TryGetValue(id, out param) && param.Value is string)
			{
				value = (string)param.Value;

				return true;
			}

			value = null;

			return false;
		}
	
		protected bool TryGetPropertyBoolean(string id, out bool value)
		{
			ActionParameter param;

			if (Properties != null && Properties.TryGetValue(id, out param) && param.Value is bool)
			{
				value = (bool)param.Value;

				return true;
			}

			value = false;

			return false;
		}
		
		/// <summary>
		/// Unlike the string and boolean variants, the stored value is converted: an int 3 yields
		/// 3f, a null value yields 0 and still returns true, and a value Convert.ToSingle cannot
		/// convert throws.
		/// </summary>
		protected bool TryGetPropertyFloat(string id, out float value)
		{
			ActionParameter param;

			if (Properties != null && Properties.TryGetValue(id, out param))
			{
				value = Convert.ToSingle(param.Value);

				return true;
			}

			value = 0;

			return false;
		}
		
		/// <summary>
		/// Only an existing parameter is updated; an unknown id is not added and yields false.
		/// </summary>
		protected bool SetProperty(string id, object value)
		{
			ActionParameter param;

			if (Properties != null && Properties.TryGetValue(id, out param))
			{
				Properties[id].Value = value;

				return true;
			}

			return false;
		}

		
        /// <summary>
        /// Gets or sets the font family to use for all text written into this control.
        /// </summary>
        /// <value>
        /// The font family.
        /// </value>
        public string FontFamily { get; set; }

        /// <summary>
        /// Gets or sets the menu caption that the control should watch for changes on.
        /// </summary>
        /// <value>
        /// The menu caption.
        /// </value>
        public MenuCaption MenuCaption
        {
            get { return menuCaption; }
            // No equality check, so the same caption is unhooked and rehooked. A non-null caption
            // is read at once so Caption reflects it immediately.
            set 
            {
                if (menuCaption != null)
                {
                    menuCaption.CaptionChanged -= CaptionWatcher;
                }

                menuCaption = value;

                if (menuCaption != null)
                {
                    menuCaption.CaptionChanged += CaptionWatcher;

                    caption_CaptionChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Created once and cached, so the same delegate instance is used to subscribe and
        /// unsubscribe.
        /// </summary>
        private EventHandler CaptionWatcher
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

        /// <summary>
        /// Handles the CaptionChanged event of the caption control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void caption_CaptionChanged(object sender, EventArgs e)
        {
            // Both the explicit null check and any NullReferenceException from reading CaptionText
            // land here: the caption becomes empty and the error is logged, not propagated.
            try
            {
                if (MenuCaption == null)
                {
                    throw new NullReferenceException(string.Format(
                        "Reference to MenuCaption in ScreenControl is null. SkinableScreenControl Type: {0}",
                        GetType()));
                }
                Caption = MenuCaption.CaptionText;
            }
            catch (NullReferenceException exc)
            {
                Caption = string.Empty;
                ExceptionManager.LogException(exc, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Gets or sets the caption.
        /// </summary>
        /// <value>
        /// The caption.
        /// </value>
        /// <remarks>
        /// This will trigger a Invalidate call on the control. If running within a BackgroundWorkeThread make sure the
        /// call from the background thread is marshalled to the UI thread.
        /// </remarks>
        public string Caption
        {
            get { return caption; }
            // The value is stored on the calling thread, but OnCaptionChanged runs on the main
            // looper; an unchanged value skips the hook.
            set
            {
                if (caption != value)
                {
                    caption = value;

                    if (Looper.MyLooper() != Looper.MainLooper)
                    {
                        this.Post(() =>
						{
							if (!IsDisposed)
							{
								OnCaptionChanged();
							}
						});
                    }
                    else
                    {
						OnCaptionChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Called when Caption has changed.
        /// Useful for updating the content to be painted on the control. 
        /// </summary>
        protected virtual void OnCaptionChanged()
        {
        }
		
		protected bool IsDisposed { get; set; }
		
		private string caption;

		/// <summary>
		/// IsDisposed is set first so already posted callbacks skip; clearing MenuCaption and
		/// Properties removes this control's handlers from both sources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			IsDisposed = true;
			
			MenuCaption = null;

			Properties = null;
			
			base.Dispose(disposing);
		}

		/// <summary>
		/// Passes false to Dispose; ScreenPanel calls this when tearing down its cells.
		/// </summary>
		public void Detach()
		{
			Dispose(false);
		}
    }
}
