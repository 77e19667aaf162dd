/*
 * Holds a page's number and name for binding, taking the name from the current track handle's
 * Description. Setting TrackHandle also sets TrackInfo to that handle's Info, which moves the
 * Updated subscription and refreshes PageName; each later Updated event refreshes it again.
 * Disposing clears the handle, which removes the subscription.
 */
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls
{
    public class PageViewModel : ViewModelBase
    {
        string pageNumber;
        public string PageNumber
        {
            get { return this.pageNumber; }
            set
            {
                // Raises PropertyChanged only when the value actually differs.
                if ( this.pageNumber != value )
                {
                    this.pageNumber = value;
                    this.OnPropertyChanged("PageNumber");
                }
            }
        }

        string pageName;
        public string PageName
        {
            get { return this.pageName; }
            set
            {
                if ( this.pageName != value )
                {
                    this.pageName = value;
                    this.OnPropertyChanged("PageName");
                }
            }
        }

        private TrackHandle setListTrack = null;
        public TrackHandle TrackHandle
		{
			get
			{
				return setListTrack;
			}
			set
			{
				if (setListTrack != value)
				{
					// Assigned before TrackInfo so that OnTrackInfoChanged reads this new handle's
					// Description; a null handle gives a null TrackInfo.
					setListTrack = value;
					TrackInfo = setListTrack?.Info;
				}
			}
		}

        private TrackStateInfo trackInfo;
        public TrackStateInfo TrackInfo
        {
            get
            {
                return trackInfo;
            }
            set
            {
                if (trackInfo != value)
                {
                    // Unsubscribing from the old info stops it from raising updates into this
                    // model after it is replaced.
                    if (trackInfo != null)
                    {
                        this.trackInfo.Updated -= this.trackInfo_Updated;
                    }
                    this.trackInfo = value;
                    if (trackInfo != null)
                    {
                        this.trackInfo.Updated += this.trackInfo_Updated;
                    }
                    this.OnTrackInfoChanged();
                }
            }
        }

        private void trackInfo_Updated(object sender, System.EventArgs e)
        {
            this.OnTrackInfoChanged();
        }

        private void OnTrackInfoChanged()
        {
            // The name comes from the handle, not from TrackInfo; with no handle it becomes empty.
            PageName = ( this.TrackHandle != null ) ? this.TrackHandle.Description : string.Empty;
        }

        protected override void OnDispose()
        {
            // Runs the setter chain above, which unsubscribes Updated and sets PageName to empty.
            this.TrackHandle = null;
            base.OnDispose();
        }
    }
}
