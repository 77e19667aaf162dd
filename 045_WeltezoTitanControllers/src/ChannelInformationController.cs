using System;
using System.Linq;

using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Provides a global point to get and receive updates to channel information.
    /// </summary>
    public class ChannelInformationController : InfoController<int, ChannelInfo>
    {
        /// <summary>
        /// Backing field for AllMode. Changes must go through the property so that the cache is
        /// rebuilt for the new mode.
        /// </summary>
        private bool allMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelInformationController" /> class.
        /// A channel information controller caches channel information for all global clients. 
        /// Each client is responsible for calling <see cref="InfoController{TIdType, TStateInfo}.RegisterInfoClient"/> to ensure 
        /// that the item's info is kept in the cache, and <see cref="Controller.Dispose()"/>  
        /// when the client is finished with the information.
        /// </summary>
        /// <param name="startThread">Whether or not to start the updating thread</param>
        public ChannelInformationController(bool startThread)
            : base(startThread)
        { }

        /// <summary>
        /// Gets or sets a value indicating whether to include values from non-parked, or unused ALL channels
        /// </summary>
        public bool AllMode
        {
            get
            {
                return allMode;
            }

            set
            {
                if (allMode != value)
                {
                    // The field is set first, then the timer is stopped so no poll runs over items
                    // that are being cleared. ClearInfo then disposes the items and queues their
                    // deregistration, and the timer restarts last so new polls see the new mode.
                    allMode = value;
                    StopPollTimer();
                    ClearInfo();
                    // StartPollTimer only creates a timer when PollRequired is true and no timer
                    // exists yet.
                    StartPollTimer();
                }
            }
        }

        /// <summary>
        /// Provides a marshalled implementation to get the channel information for the given channel number
        /// </summary>
        /// <param name="id">The channel number</param>
        /// <returns>The channel information</returns>
        public ChannelInfo GetMarshalledChannelInformation(int id)
        {
            // The cast turns the method group into a typed delegate that Invoke can take with its
            // single argument.
            return Invoke((Func<int, ChannelInfo>)GetChannelInformation, id);
        }

        /// <summary>
        /// Gets the channel information for the channel.
        /// This forwards a request to <see cref="InfoController{TIdType, TStateInfo}.GetInfoItem(TIdType, GetInfoOptions)"/>
        /// </summary>
        /// <param name="channel">The channel number</param>
        /// <returns>The channel information</returns>
        public virtual ChannelInfo GetChannelInformation(int channel)
        {
            // A missing item is created and filled before returning, or queued when
            // ForceAsyncUpdate is set. An existing stale item is returned as it is, and a refresh
            // of it is queued.
            return GetInfoItem(channel, GetInfoOptions.GetOnStaleTriggersAsyncUpdate);
        }

        /// <summary>
        /// Gets the channel information for the channel, forcing a sync
        /// update from the real data.
        /// This forwards a request to <see cref="InfoController{TIdType, TStateInfo}.GetInfoItem(TIdType, GetInfoOptions)"/>
        /// </summary>
        /// <param name="channel">The channel number</param>
        /// <returns>The channel information</returns>
        public virtual ChannelInfo GetChannelInformationWait(int channel)
        {
            // A stale existing item is refreshed on the calling thread before it is returned,
            // unless the ForceAsyncUpdate property sends the refresh to the queue instead.
            return GetInfoItem(channel, GetInfoOptions.ForceSyncUpdateOnStale);
        }

        /// <summary>
        /// Creates an info item to store channel information.
        /// </summary>
        /// <returns>Channel information</returns>
        protected override ChannelInfo CreateInfoItem()
        {
            return new ChannelInfo();
        }

        /// <summary>
        /// Creates an info item to store the channel information for a specific channel.
        /// </summary>
        /// <param name="id">The channel number</param>
        /// <returns>Channel information</returns>
        protected override ChannelInfo CreateInfoItem(int id)
        {
            // The id is not used; every channel starts from an empty ChannelInfo.
            return new ChannelInfo();
        }

        /// <summary>
        /// Updates the information for a single channel
        /// </summary>
        /// <param name="id">The channel number</param>
        /// <param name="info">The channel information</param>
        protected override void UpdateInfoItemMarshalled(int id, ChannelInfo info)
        {
        }

        /// <summary>
        /// Signals the channel information for the specific channel as being active
        /// </summary>
        /// <param name="id">The channel number</param>
        protected override void InfoItemAdded(int id)
        {
            // This runs on the work queue when the first client registers for the channel. The
            // base delegate then queues a refresh.
            if (TryGetInfoItem(id, out ChannelInfo item))
            {
                ControlChannelInformation fader = Show.Current.FaderList.Faders[id];
                fader.ActiveCount++;
                item.Active = true;
            }
        }

        /// <summary>
        /// Signals the channel information for the specific channel as being inactive
        /// </summary>
        /// <param name="id">The channel number</param>
        protected override void InfoItemRemoved(int id)
        {
            if (TryGetInfoItem(id, out ChannelInfo item))
            {
                ControlChannelInformation fader = Show.Current.FaderList.Faders[id];
                fader.ActiveCount--;
                // The clamp keeps the fader's count at zero or above when removals outnumber
                // additions.
                if (fader.ActiveCount < 0)
                {
                    fader.ActiveCount = 0;
                }
                item.Active = false;
            }
        }

        /// <summary>
        /// Updates all the channel information to store the latest state of the controls in comparison
        /// to these cached values
        /// </summary>
        /// <param name="id">The channel number to update</param>
        protected override void PollUpdateInfoItem(int id)
        {
            // Ids that are no longer in the show's fader list are skipped, for example after a new
            // show has been loaded.
            if (!Titan.Show.Current.FaderList.Faders.ContainsKey(id))
            {
                return;
            }

            if (TryGetInfoItem(id, out ChannelInfo item))
            {
                ControlChannelInformation channel = Titan.Show.Current.FaderList.Faders[id];
                // The array is reallocated only when the control count changes, so bags are reused
                // from poll to poll. Reallocation drops all earlier values.
                if (item.Controls == null || item.Controls.Length != channel.ControlCount)
                {
                    item.Controls = new ControlInformationBag[channel.ControlCount];
                }

                item.ActiveControlCount = channel.ActiveControlCount;

                Controller.EventControl.SetAllOriginalValue();

                for (int i = 0; i < item.Controls.Length; i++)
                {
                    ControlInformationBag information = item.Controls[i];
                    // Bags are created lazily, so each slot exists before its fields are written.
                    if (information == null)
                    {
                        item.Controls[i] = information = new ControlInformationBag();
                    }

                    // GetDBOControl takes a 1-based control number, so slot i maps to control i +
                    // 1.
                    IUserObject obj = channel.GetDBOControl(i + 1);
                    if (obj is BaseControlChannel baseControl)
                    {
                        information.Level = baseControl.CurrentLevel;
                        information.Direction = baseControl.LastDirection;
                        information.TrackingState = baseControl.TrackingState;
                        information.ParkBackState = baseControl.ActiveParkState;
                    }
                    else
                    {
                        information.Level = WorkingLevelState.GetNeutral();
                        information.Direction = Direction.Unset;
                        information.TrackingState = TrackingState.Set;
                        information.ParkBackState = ParkBackState.Set;
                    }
                }
            }
        }
    }
}
