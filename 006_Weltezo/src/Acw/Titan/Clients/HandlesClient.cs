/*
 * Wraps a duplex service channel for handle and show-section operations and turns the service's
 * callbacks into ordinary .NET events. Outgoing calls go straight through base.Channel with their
 * arguments unchanged, so every result, and any exception the channel throws, reaches the caller
 * as is. Incoming notifications enter through the explicitly implemented IHandlesNotifications
 * methods. Each one builds an event-args object, raises the matching event and passes any handler
 * exception to RaiseUnhandledException rather than letting it flow back into the callback. Claim
 * and release notifications run their handlers on a pool thread, while every other notification
 * runs its handlers on the thread that delivered the callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;

using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;

namespace Weltezo.Acw.Titan.Clients
{
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these thin forwarding members. Callbacks
    /// use ConcurrencyMode.Multiple with no synchronization context, so notifications can arrive on
    /// several threads at once and are not marshalled to a UI thread. Subscribers that touch UI or
    /// shared state must do their own dispatching and locking.
    /// </summary>
    [DebuggerStepThrough()]
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class HandlesClient : AcwSessionDuplexClientBase<IHandles>, IHandles, IShowSections, IHandlesNotificationsEvents, IHandlesNotifications
    {
        /// <summary>
        /// Only records the binding and address on the inherited ChannelBinding and Endpoint
        /// properties; the constructor itself makes no channel call.
        /// </summary>
        public HandlesClient(System.ServiceModel.Channels.Binding binding, EndpointAddress endpoint)
        {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }

        /// <summary>
        /// Leaves binding and endpoint to whatever the base class sets up by default.
        /// </summary>
        public HandlesClient()
            : base()
        {
        }

        #region INotifyEvents Members

        /// <summary>
        /// Raised from a pool thread started by OnHandleClaimed. Its handlers may therefore run
        /// after handlers for later notifications, such as HandlesMoved, that are raised
        /// synchronously.
        /// </summary>
        public event EventHandler<HandleClaimedEventArgs> HandleClaimed;

        /// <summary>
        /// Raised from a pool thread started by OnHandleReleased, not from the callback thread
        /// itself.
        /// </summary>
        public event EventHandler<HandleReleasedEventArgs> HandleReleased;

        /// <summary>
        /// Raised synchronously on the callback thread that delivered the move, unlike the claim
        /// and release events.
        /// </summary>
        public event EventHandler<HandlesMovedEventArgs> HandlesMoved;

        /// <summary>
        /// Carries EventArgs.Empty, so any state a subscriber needs after a reset has to be fetched
        /// again through the query methods.
        /// </summary>
        public event EventHandler HandlesReset;

        public event EventHandler<PageIndexChangedEventArgs> PageIndexChanged;

        public event EventHandler<PageLegendChangedEventArgs> PageLegendChanged;

        public event EventHandler<PropertyChangedEventArgs> PropertyChanged;

        public event EventHandler<HandleWorldPropertyChangedEventArgs> HandleWorldPropertyChanged;

        public event EventHandler<HandleWorldDeletedEventArgs> HandleWorldDeleted;

        #endregion

        #region IHandles Members

        /// <summary>
        /// Each call here is a blocking round trip through base.Channel. Nothing is cached in this
        /// class, so repeated calls repeat the round trip.
        /// </summary>
        public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.Handles.AcwHandle> GetShowSectionHandles(string showSectionId)
        {
            return base.Channel.GetShowSectionHandles(showSectionId);
        }

        public virtual System.Collections.Generic.IEnumerable<Weltezo.Acw.Titan.Handles.AcwHandle> GetShowSectionHandlesFromShow(string showName, string showSectionId)
        {
            return base.Channel.GetShowSectionHandlesFromShow(showName, showSectionId);
        }

        /// <summary>
        /// Returns the service's bool unchanged. This wrapper adds no retry or checks of its own,
        /// so callers must handle a false result themselves.
        /// </summary>
        public virtual bool TryClaimHandle(Weltezo.Acw.AcwTransactionToken token, Weltezo.Acw.Titan.Handles.AcwHandle handle, string showSectionId, Weltezo.Acw.Titan.AcwClientId clientId)
        {
            return base.Channel.TryClaimHandle(token, handle, showSectionId, clientId);
        }

        public virtual bool TryReleaseHandle(Weltezo.Acw.AcwTransactionToken token, Weltezo.Acw.Titan.Handles.AcwHandleLocation location, string showSectionId, Weltezo.Acw.Titan.AcwClientId clientId, bool delete)
        {
            return base.Channel.TryReleaseHandle(token, location, showSectionId, clientId, delete);
        }

        public virtual bool TryMoveHandle(Weltezo.Acw.AcwTransactionToken token, Weltezo.Acw.Titan.Handles.AcwHandleLocation fromLocation, Weltezo.Acw.Titan.Handles.AcwHandleLocation toLocation, string showSectionId, Weltezo.Acw.Titan.AcwClientId clientId, bool swapIfRequired)
        {
            return base.Channel.TryMoveHandle(token, fromLocation, toLocation, showSectionId, clientId, swapIfRequired);
        }

        public virtual void SetPropertyValue(Weltezo.Acw.AcwTransactionToken token, string showSectionId, Weltezo.Acw.Titan.AcwClientId clientId, Weltezo.Acw.Titan.Handles.AcwHandleLocation handle, string propertyKey, string propertyValue)
        {
            base.Channel.SetPropertyValue(token, showSectionId, clientId, handle, propertyKey, propertyValue);
        }

        /// <summary>
        /// Unlike most other writes here, SetPageIndex takes no transaction token; setShared is
        /// forwarded exactly as given.
        /// </summary>
        public virtual void SetPageIndex(string group, int index, string showSectionId, Weltezo.Acw.Titan.AcwClientId clientId, bool setShared)
        {
            base.Channel.SetPageIndex(group, index, showSectionId, clientId, setShared);
        }

        public virtual void SetPageLegend(Weltezo.Acw.AcwTransactionToken token, string group, int index, string legend, string showSectionId, Weltezo.Acw.Titan.AcwClientId clientId)
        {
            base.Channel.SetPageLegend(token, group, index, legend, showSectionId, clientId);
        }

        public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.Handles.AcwHandleGroupInformation> GetGroupInformation(string showSectionId, Weltezo.Acw.Titan.AcwClientId clientId, bool getShared)
        {
            return base.Channel.GetGroupInformation(showSectionId, clientId, getShared);
        }

        public virtual void SetHandleWorldLegend(Weltezo.Acw.AcwTransactionToken token, string sectionId, string legend)
        {
            base.Channel.SetHandleWorldLegend(token, sectionId, legend);
        }

        public virtual string GetHandleWorldLegend(string sectionId)
        {
            return base.Channel.GetHandleWorldLegend(sectionId);
        }

        public virtual void CopyHandleWorld(Weltezo.Acw.AcwTransactionToken token, string sourceSectionId, string destinationSectionId)
        {
            base.Channel.CopyHandleWorld(token, sourceSectionId, destinationSectionId);
        }

        public virtual bool DeleteHandleWorld(Weltezo.Acw.AcwTransactionToken token, string showSectionId)
        {
            return base.Channel.DeleteHandleWorld(token, showSectionId);
        }

        #endregion

        #region IShowSections Members

        /// <summary>
        /// The IShowSections members use the same base.Channel as the IHandles members above rather
        /// than a separate connection.
        /// </summary>
        public virtual bool CreateShowSection(Weltezo.Acw.AcwTransactionToken token, string showSectionId)
        {
            return base.Channel.CreateShowSection(token, showSectionId);
        }

        public virtual bool CopyShowSection(Weltezo.Acw.AcwTransactionToken token, string sourceShowSectionId, string newShowSectionId, Weltezo.Acw.Titan.AcwClientId clientId)
        {
            return base.Channel.CopyShowSection(token, sourceShowSectionId, newShowSectionId, clientId);
        }

        public virtual bool DoesShowSectionExist(string showSectionId)
        {
            return base.Channel.DoesShowSectionExist(showSectionId);
        }

        public virtual bool SubscribeToShowSection(string showSectionId, Weltezo.Acw.Titan.AcwClientId clientId)
        {
            return base.Channel.SubscribeToShowSection(showSectionId, clientId);
        }

        public virtual void UnsubscribeToShowSection(string showSectionId, Weltezo.Acw.Titan.AcwClientId clientId)
        {
            base.Channel.UnsubscribeToShowSection(showSectionId, clientId);
        }

        public virtual System.Collections.Generic.List<string> GetShowSectionIds()
        {
            return base.Channel.GetShowSectionIds();
        }

        #endregion

        #region IHandlesNotifications Members

        /// <summary>
        /// The lambda runs on a pool thread via Task.Run, and its try/catch keeps handler
        /// exceptions out of the returned Task, so the Task completes without a fault even when a
        /// subscriber throws. If one subscriber throws, later subscribers in the invocation list
        /// are not called for that notification.
        /// </summary>
        Task IHandlesNotifications.OnHandleClaimed(AcwHandle handle, string showSection, AcwClientId clientId)
        {
            return Task.Run(() =>
            {
                try
                {
                    // The null check avoids building args when nobody has subscribed.
                    if (HandleClaimed != null)
                    {
                        HandleClaimedEventArgs args = new HandleClaimedEventArgs();
                        args.Handle = handle;
                        args.ShowSection = showSection;
                        args.ClientId = clientId;
                        this.HandleClaimed(this, args);
                    }
                }
                catch (Exception ex)
                {
                    // The exception is handed to the inherited RaiseUnhandledException rather than
                    // rethrown, so the callback that delivered the notification never sees handler
                    // failures.
                    this.RaiseUnhandledException(ex);
                }
            });        
        }

        /// <summary>
        /// Same pattern as OnHandleClaimed, with the deleted flag added to the args. The returned
        /// Task finishes once every subscriber has run or one has thrown.
        /// </summary>
        Task IHandlesNotifications.OnHandleReleased(AcwHandle handle, string showSection, AcwClientId clientId, bool deleted)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (HandleReleased != null)
                    {
                        HandleReleasedEventArgs args = new HandleReleasedEventArgs();
                        args.Handle = handle;
                        args.ShowSection = showSection;
                        args.ClientId = clientId;
                        args.Deleted = deleted;
                        this.HandleReleased(this, args);
                    }
                }
                catch (Exception ex)
                {
                    this.RaiseUnhandledException(ex);
                }
            });
        }

        /// <summary>
        /// Runs handlers synchronously, so this callback does not return until every subscriber has
        /// finished or one has thrown. A slow handler therefore holds the callback thread for that
        /// whole time.
        /// </summary>
        void IHandlesNotifications.OnHandlesMoved(AcwHandleLocation source, AcwHandleLocation destination, bool isSwap, string showSection, AcwClientId clientId)
        {
            try
            {
                if (HandlesMoved != null)
                {
                    HandlesMovedEventArgs args = new HandlesMovedEventArgs();
                    args.Source = source;
                    args.Destination = destination;
                    args.IsSwap = isSwap;
                    args.ShowSection = showSection;
                    args.ClientId = clientId;
                    this.HandlesMoved(this, args);
                }
            }
            catch (Exception ex)
            {
                this.RaiseUnhandledException(ex);
            }
        }

        /// <summary>
        /// Raises HandlesReset with EventArgs.Empty. As in the other synchronous callbacks, a
        /// throwing subscriber stops the remaining ones, and its exception goes to
        /// RaiseUnhandledException.
        /// </summary>
        void Weltezo.Acw.Titan.Handles.IHandlesNotifications.OnHandlesReset()
        {
            try
            {
                if (HandlesReset != null)
                {
                    this.HandlesReset(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                this.RaiseUnhandledException(ex);
            }
        }

        /// <summary>
        /// index and shared are copied into the args without range checks, so subscribers see
        /// exactly the values the service sent.
        /// </summary>
        void IHandlesNotifications.OnPageIndexChanged(string group, int index, string showSection, AcwClientId clientId, bool shared)
        {
            try
            {
                if (PageIndexChanged != null)
                {
                    PageIndexChangedEventArgs args = new PageIndexChangedEventArgs();
                    args.Group = group;
                    args.Index = index;
                    args.ShowSection = showSection;
                    args.ClientId = clientId;
                    args.Shared = shared;
                    this.PageIndexChanged(this, args);
                }
            }
            catch (Exception ex)
            {
                this.RaiseUnhandledException(ex);
            }
        }

        void IHandlesNotifications.OnPageLegendChanged(string group, int index, string legend, string showSection, AcwClientId clientId)
        {
            try
            {
                if (PageLegendChanged != null)
                {
                    PageLegendChangedEventArgs args = new PageLegendChangedEventArgs();
                    args.Group = group;
                    args.Index = index;
                    args.Legend = legend;
                    args.ShowSection = showSection;
                    args.ClientId = clientId;
                    this.PageLegendChanged(this, args);
                }
            }
            catch (Exception ex)
            {
                this.RaiseUnhandledException(ex);
            }
        }

        /// <summary>
        /// propertyId and newValue arrive as strings and are passed on unparsed; any conversion is
        /// left to subscribers.
        /// </summary>
        void IHandlesNotifications.OnPropertyChanged(AcwHandleLocation location, string propertyId, string newValue, string showSection, AcwClientId clientId)
        {
            try
            {
                if (PropertyChanged != null)
                {
                    PropertyChangedEventArgs args = new PropertyChangedEventArgs();
                    args.Location = location;
                    args.PropertyId = propertyId;
                    args.NewValue = newValue;
                    args.ShowSection = showSection;
                    args.ClientId = clientId;
                    this.PropertyChanged(this, args);
                }
            }
            catch (Exception ex)
            {
                this.RaiseUnhandledException(ex);
            }
        }

        /// <summary>
        /// Unlike the per-handle notifications, this one carries no location or client id, only the
        /// property change and the show section it applies to.
        /// </summary>
        void IHandlesNotifications.OnHandleWorldPropertyChanged(string propertyId, string newValue, string showSection)
        {
            try
            {
                if (HandleWorldPropertyChanged != null)
                {
                    HandleWorldPropertyChangedEventArgs args = new HandleWorldPropertyChangedEventArgs();
                    args.PropertyId = propertyId;
                    args.NewValue = newValue;
                    args.ShowSection = showSection;
                    this.HandleWorldPropertyChanged(this, args);
                }
            }
            catch (Exception ex)
            {
                this.RaiseUnhandledException(ex);
            }
        }

        /// <summary>
        /// Only the show section id reaches subscribers.
        /// </summary>
        void IHandlesNotifications.OnHandleWorldDeleted(string showSection)
        {
            try
            {
                if (HandleWorldDeleted != null)
                {
                    HandleWorldDeletedEventArgs args = new HandleWorldDeletedEventArgs();
                    args.ShowSection = showSection;
                    this.HandleWorldDeleted(this, args);
                }
            }
            catch (Exception ex)
            {
                this.RaiseUnhandledException(ex);
            }
        }
        #endregion
    }
}
