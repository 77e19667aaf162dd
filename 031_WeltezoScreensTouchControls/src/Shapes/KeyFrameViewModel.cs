/*
 * View model for one key frame that shows a legend taken from a KeyFrameInfo and an image taken
 * from a WpfIconStateInfo. Assigning Info moves the ElementChanged and PropertyChanged
 * subscriptions to the new object and refreshes the legend; assigning Icon moves the Updated
 * subscription and refreshes the same way. IconImage changes only when the icon raises Updated.
 * While Info is null the legend is empty and any icon assigned is dropped again, so set Info
 * before Icon. Dispose detaches both sources before the base disposal runs.
 */
using System;

using System.Windows.Media;

using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;

namespace Weltezo.Screens.Touch.Controls.Shapes
{
    /// <summary>
    /// View model for a KeyFrameInfo.
    /// </summary>
    internal class KeyFrameViewModel : ViewModelBase
    {
        #region ctr.
        /// <summary>
        /// Default constructor.
        /// </summary>
        public KeyFrameViewModel()
        {
           
        }
        #endregion

        #region Fields
        private string legend;
        private ImageSource iconImage;
        private WpfIconStateInfo icon;
        private KeyFrameInfo info;
        #endregion

        #region Properties
        /// <summary>
        /// The legend.
        /// </summary>
        public string Legend
        {
            get
            {
                return this.legend;
            }

            set
            {
                if (this.legend != value)
                {
                    this.legend = value;
                    this.OnPropertyChanged("Legend");
                }
            }
        }

        /// <summary>
        /// The icon image.
        /// </summary>
        public ImageSource IconImage
        {
            get
            {
                return this.iconImage;
            }

            set
            {
                if (this.iconImage != value)
                {
                    this.iconImage = value;
                    this.OnPropertyChanged("IconImage");
                }
            }
        }

        /// <summary>
        /// The key frame info.
        /// </summary>
        internal KeyFrameInfo Info
        {
            get
            {
                return this.info;
            }

            set
            {
                if (this.info != value)
                {
                    if (this.info != null)
                    {
                        // Unhooks the old info first so its later events no longer refresh this
                        // model.
                        this.info.ElementChanged -= this.OnInfoElementChanged;
                        this.info.PropertyChanged -= this.OnInfoPropertyChanged;
                    }

                    this.info = value;

                    if (this.info != null)
                    {
                        this.info.ElementChanged += this.OnInfoElementChanged;
                        this.info.PropertyChanged += this.OnInfoPropertyChanged;
                    }

                    // Runs after the subscriptions are moved; with a null value it clears the
                    // legend and also drops the icon.
                    this.UpdateProperties();
                }
            }
        }

        /// <summary>
        /// The Icon state info.
        /// </summary>
        internal WpfIconStateInfo Icon
        {
            get
            {
                return this.icon;
            }

            set
            {
                if (this.icon != value)
                {
                    if (this.icon != null)
                    {
                        this.icon.Updated -= this.OnIconUpdated;
                    }

                    this.icon = value;
                    // Refreshes before subscribing. With Info null, UpdateProperties sets Icon
                    // back to null through this setter, so the outer call ends with no icon held
                    // and no Updated subscription.
                    this.UpdateProperties();

                    if (this.icon != null)
                    {
                        this.icon.Updated += this.OnIconUpdated;
                    }
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Releases the icon and the key frame info.
        /// </summary>
        protected override void OnDispose()
        {
            try
            {
                // The icon is cleared first; clearing Info then calls UpdateProperties, whose Icon
                // = null is a no-op. The finally block makes base disposal run even if detaching
                // throws.
                this.Icon = null;
                this.Info = null;
            }
            finally
            {
                base.OnDispose();
            }
        }

        private void OnIconUpdated(object sender, EventArgs e)
        {
            // Takes the image from the icon's current data on each Updated event; assigning a new
            // icon does not set IconImage by itself.
            this.IconImage = this.Icon.IconData.ImageSource;
        }

        private void OnInfoPropertyChanged(object sender, EventArgs e)
        {
            this.UpdateProperties();
        }

        private void OnInfoElementChanged(object sender, EventArgs e)
        {
            this.UpdateProperties();
        }

        private void UpdateProperties()
        {
            if (this.Info == null)
            {
                this.Legend = string.Empty;
                this.Icon = null;
                return;
            }
            // With an Info present only the legend is refreshed, from its TypeId; the icon is left
            // as it is.
            this.Legend = this.Info.TypeId;
        }
        #endregion
    }
}
