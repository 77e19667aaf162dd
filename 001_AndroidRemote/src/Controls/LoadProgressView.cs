/*
 * Shows the progress of a show load as a line of text and a progress bar. The ShowController comes
 * from the host's properties, and the view subscribes to its progress event. Each report except
 * show-saved ones is posted to the UI thread to update the text and the bar. Attaching to and
 * detaching from the window add and remove that subscription, so a detached view gets no updates.
 */
namespace AndroidRemote.Controls
{
    using System;
    using Weltezo.AndroidLib;
    using Android.Content;
    using Android.Util;
    using Weltezo.Titan.Controllers;
    using Weltezo.Menus;
    using Weltezo.General.Utilities;
    using Android.Graphics;
    using Android.Views;
    using Weltezo.Screens.Droid.Layout;
    using Android.Widget;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Acw.Titan.Show;

    public class LoadProgressView : ScreenControl
    {
        public const string ControlId = "LoadingShowControl";

        TextView StatusText;
        ProgressBar Progress;

        public LoadProgressView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.Initialize();
        }

        public LoadProgressView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            this.Initialize();
        }

        /// <summary>
        /// Unsubscribes from the old controller before subscribing to the new one, so the view
        /// never listens to two controllers.
        /// </summary>
        ShowController Show
        {
            get
            {
                return show;
            }
            set
            {
                if (value != show)
                {
                    if (show != null)
                    {
                        show.LoadSaveShowProgressReceived -= Show_LoadSaveShowProgressReceived;
                    }
                    show = value;
                    if (show != null)
                    {
                        show.LoadSaveShowProgressReceived += Show_LoadSaveShowProgressReceived;
                    }
                }
            }
        }

        void Show_LoadSaveShowProgressReceived(object sender, Weltezo.Titan.Controllers.Handles.EventArgs<Weltezo.Acw.Titan.Show.LoadShowProgressInformation> e)
        {
            var data = e.Data;
            // Show-saved reports are ignored. Other reports are handed to Post so the text and bar
            // are changed on the UI thread.
            if (data.InfoType != AcwLoadShowProgressType.ShowSaved)
            {
                Post(() =>
                {
                    UpdateProgressBar(data);
                });
            }
        }

        void Initialize()
        {
            Inflate(Context, Resource.Layout.LoadProgressControl, this);

            this.StatusText = FindViewById<TextView>(Resource.Id.changingShowProgressText);
            this.Progress = FindViewById<ProgressBar>(Resource.Id.changingShowProgress);
        }

        protected override void PropertiesChanged()
        {
            base.PropertiesChanged();
            ActionParameter prop;
            if (Properties != null
                && Properties.TryGetValue("ShowController", out prop))
            {
                // Direct cast, so a value of another type throws instead of clearing Show.
                this.Show = (ShowController)prop.Value;
            }
        }

        void UpdateProgressBar(LoadShowProgressInformation info)
        {
            // info.Value is a fraction. For 0.426, val is 42.6, the text shows "43%" and the bar
            // is set to 42 because the int cast truncates.
            float val = Convert.ToSingle(info.Value * 100.0f);
            this.StatusText.Text = String.Format("{0}: {1:##}% Complete.", StringEnum.GetDescription(info.InfoType), val);
            this.Progress.Indeterminate = false;
            this.Progress.Progress = (int)val;
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // Removing before adding leaves one subscription even if the view is attached again
            // while still subscribed.
            if (show != null)
            {
                show.LoadSaveShowProgressReceived -= Show_LoadSaveShowProgressReceived;
                show.LoadSaveShowProgressReceived += Show_LoadSaveShowProgressReceived;
            }
        }

        protected override void OnDetachedFromWindow()
        {
            if (show != null)
            {
                show.LoadSaveShowProgressReceived -= Show_LoadSaveShowProgressReceived;
            }
            base.OnDetachedFromWindow();
        }

        ShowController show;
    }
}
