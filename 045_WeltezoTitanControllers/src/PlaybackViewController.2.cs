/*
 * Manages playback view column filters, which are stored as generic Titan entities, and exposes
 * them to menus. Menu actions let the user pick a source filter and toggle columns in
 * SelectedFilterColumns. The user can then either add a new filter or write the columns back to
 * the source filter. Selecting a filter id copies that filter's columns into
 * SelectedFilterColumns, and their ';'-joined text into a distributed property. State items are
 * built as PlaybackViewFilterStateInfo and refreshed from the store, and entities that have been
 * removed are reported as deleted. Filters carry no user numbers, and handle map changes are
 * relayed through FiltersChanged.
 */
namespace Weltezo.Titan.Controllers
{
    using System.Collections.Generic;
    using System;
    using System.ServiceModel;
    using System.Linq;
    using Weltezo.Acw.Titan;
    using Weltezo.Acw.Titan.Entities;
    using Weltezo.General.ExceptionHandling;
    using Weltezo.General.Utilities;
    using Weltezo.Menus;
    using Weltezo.Menus.Property;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Info;

    using PowerCollections;

    /// <summary>
    /// The controller that manages the playback view filters
    /// </summary>
    [MenuProvider("PlaybackView")]
    public class PlaybackViewController : HandleEntityStoreController<PlaybackViewFilter, PlaybackViewFilterHandle>
    {
        private const string DefaultAllFilterLegend = "Show All";
        private const string DefaultTimesFilterLegend = "Times";
        private const string EntityId = "PlaybackView";

        /// <summary>
        /// Every PlaybackViewColumnIds name in declaration order, filled by the constructor;
        /// GetFilterColumnsVisibility builds one menu item per entry.
        /// </summary>
        private readonly string[] allColumnsIds;
        private int FactoryAllFilterId;
        private HashSet<int> FactoryFilterIds;
        private DistributedPropertiesController distributedProperties;

        private readonly PlaybackViewColumnIds[] timesColumnsIds = new[]
                                                                       {
                                                                           PlaybackViewColumnIds.Legend,
                                                                           PlaybackViewColumnIds.DelayIn, 
                                                                           PlaybackViewColumnIds.FadeIn,
                                                                           PlaybackViewColumnIds.DelayOut,
                                                                           PlaybackViewColumnIds.FadeOut,
                                                                           PlaybackViewColumnIds.Link,
                                                                           PlaybackViewColumnIds.LinkOffset,
                                                                           PlaybackViewColumnIds.MoveInDark,
                                                                           PlaybackViewColumnIds.MoveInDarkInhibit,
                                                                           PlaybackViewColumnIds.MoveInDarkDelay,
                                                                           PlaybackViewColumnIds.MoveInDarkFade,
                                                                           PlaybackViewColumnIds.Tracking,
                                                                           PlaybackViewColumnIds.ViewCue,
                                                                           PlaybackViewColumnIds.ViewShapes,
                                                                           PlaybackViewColumnIds.ViewPixelEffect,
                                                                           PlaybackViewColumnIds.Disabled
                                                                       };
        

        #region Menu Properties

        /// <summary>
        /// -1 means no filter is selected; changes made by non-owner authors load that filter's
        /// columns into the working list.
        /// </summary>
        [MenuProperty("SelectedFilterId", false)]
        private readonly MenuProperty<int> selectedFilterId = new MenuProperty<int>(-1);

        /// <summary>
        /// The ';'-joined form of SelectedFilterColumns, e.g. "Legend;FadeIn"; UpdateFilter writes
        /// this text to the source filter's Columns property.
        /// </summary>
        [MenuProperty("SelectedFilterColumnsText", false)]
        private readonly DistributedProperty<string> selectedFilterColumnsText = new DistributedProperty<string>(string.Empty);

        /// <summary>
        /// The filter being edited; its handle stays highlighted while it is the source, and null
        /// means none is chosen.
        /// </summary>
        [MenuProperty("SourceFilter", false)]
        private readonly MenuProperty<PlaybackViewFilterHandle> SourceFilterProperty = new MenuProperty<PlaybackViewFilterHandle>(null);
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaybackViewController"/> class.
        /// </summary>
        public PlaybackViewController(HandleController handleController, DistributedPropertiesController distributedPropertiesController)
            : base(EntityId, handleController)
        {
            distributedProperties = distributedPropertiesController;
            this.allColumnsIds = Enum.GetNames(typeof(PlaybackViewColumnIds)).ToArray();
            this.FactoryFilterIds = new HashSet<int>();

            RegisterInterfaces();

            RefreshProperties();
        }

        public override void InitialiseShow()
        {
            base.InitialiseShow();
            // The override below has an empty body, so in this class this call leaves the handles
            // as they are.
            SynchroniseHandlesWithTitan(null);
        }

        public override void SynchroniseHandlesWithTitan(Type handleType)
        {
        }
        #region TitanEntityStoreController members

        /// <summary>
        /// Both factories wrap a filter id; the second one also places the handle in a group, page
        /// and slot.
        /// </summary>
        protected override PlaybackViewFilterHandle CreateHandle(int filterId)
        {
            return new PlaybackViewFilterHandle(filterId);
        }

        protected override PlaybackViewFilterHandle CreateHandle(int filterId, string group, int page, int index)
        {
            return new PlaybackViewFilterHandle(filterId,group, page, index);
        }
        #endregion


        #region IHandleController Members

        /// <summary>
        /// Filters have no user numbers: the number is always -1, no number is free, the next free
        /// one is Empty, and no handle is found by number.
        /// </summary>
        public override AcwUserNumber GetUserNumber(Handle handle)
        {
            return (AcwUserNumber)(-1);
 
        }

        public override bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            return false;
        }

        public override AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            return AcwUserNumber.Empty;
        }

        public override Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
           return null;
        }

        protected override StateInfo GetInfoItem(int id)
        {
            // -1 is the no-filter marker used by SelectedFilterId and by empty handles, so it is
            // answered with null before any store lookup.
            if (id == -1)
            {
                return null;
            }

            // Stale items are returned as they are, without triggering an asynchronous refresh.
            return base.GetInfoItem(id, Weltezo.Titan.Controllers.GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate);
        }

        #endregion


        protected override StateInfo CreateInfoItem()
        {
            return new PlaybackViewFilterStateInfo();
        }

        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            // Cast the info item to the type that we want to update...
            try
            {
                // The cast holds because CreateInfoItem always produces a
                // PlaybackViewFilterStateInfo.
                var filterInfo = (PlaybackViewFilterStateInfo)info;

                AcwGenericEntity entity = GetEntityInformationFromStore(id);
                // An existing filter object is kept and given the new entity; the Data setter then
                // re-reads its columns and factory type.
                if (filterInfo.Info == null)
                {
                    filterInfo.Info = new PlaybackViewFilter(entity);
                }
                else
                {
                    filterInfo.Info.Data = entity;
                }

                // Runs only after a successful read; a communication failure below skips it and
                // leaves the previous data in place.
                filterInfo.OnUpdated();
            }
            catch (FaultException<TitanNotFoundException> ex)
            {
                // A not-found fault means the entity is gone, so it is logged as information and
                // the item is reported as deleted.
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);
                // Object has been removed from Titan
                InfoItemDeleted(id);
                return;
            }
            catch (CommunicationException ex)
            {
                // Other communication errors are only logged as warnings, and the item keeps its
                // previous state.
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Warning);
            }
        }

        #region ILoadOldUserSettings implemnetation
        public override string XmlNodeName
        {
            get
            {
                return "PlaybackViewController";
            }
        }

        #endregion

        /// <summary>
        /// Returns null for id -1, or when the item is not a filter state item.
        /// </summary>
        public virtual PlaybackViewFilterStateInfo GetFilter(int filterId)
        {
            return GetInfoItem(filterId) as PlaybackViewFilterStateInfo;

        }
        
        #region Controller Interface
        /// <summary>
        /// Registers the menu provider, the controller property, and the FilterReplaced event that
        /// UpdateFilter fires.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
            Provider.RegisterProperty("PlaybackView.Controller", this);
            Provider.RegisterEvent("PlaybackView.FilterReplaced");
        }

        public int CreateFilter(AcwTransactionToken token, string name, List<string> columns)
        {
            // Filters made here are user filters, so their factory type is None.
            return CreateFilter(token, name, columns, PlaybackViewFilterFactoryType.None);
        }

        private int CreateFilter(AcwTransactionToken token, string name, List<string> columns, PlaybackViewFilterFactoryType factoryFilterType)
        {
            PlaybackViewFilter filter = new PlaybackViewFilter(name, columns, factoryFilterType);
            // Adds the entity to the store and returns its new id, which AddFilter then makes the
            // selected filter.
            int id = AddToStoreEntity(token, filter);
            return id;
        }

        public IEnumerable<PlaybackViewFilterHandle> GetAllFilters()
        {
            var handles = GetAllHandles(typeof (PlaybackViewFilterHandle), true);
            // Cast throws if any returned handle is not a PlaybackViewFilterHandle.
            var mappedHandles = handles.Cast<PlaybackViewFilterHandle>(); 

            return mappedHandles;
        }

        public IEnumerable<PlaybackViewFilterHandle> GetAllFiltersOrdered()
        {
            // Sorting uses PlaybackViewFilter.CompareTo: factory filters come first, ordered by
            // factory type, then user filters by Titan id. For example, user filters with ids 9
            // and 4 come out as 4, 9 after all the factory ones.
            return GetAllFilters().OrderBy(f => f.Info.PlaybackViewFilterInfo);
        }

        public void SetFilterProperty(AcwTransactionToken token, int filterId, string propertyId, object propertyValue)
        {
            // Does nothing when no store is attached.
            if (Store != null)
            {
                this.Store.SetProperty(token, EntityId, filterId, propertyId, propertyValue);
            }
        }
        #endregion

        #region Filter Creation

        public int SelectedFilterId
        {
            get { return this.selectedFilterId.Value; }
            set { this.selectedFilterId.Value = value; }
        }

        [MenuPropertyChanged("SelectedFilterId")]
        private void SelectedFilterId_ValueChanged(object sender, EventArgs eventArgs)
        {
            var changedEventArgs = (ActionParameterChangedEventArgs)eventArgs;
            // Owner-authored changes, such as the -1 reset in ColumnSelected, are ignored so that
            // the columns being edited are not replaced.
            if (changedEventArgs.Author != MenuPropertyAuthorCredentials.Owner)
            {
                var value = this.SelectedFilterId;
                if (value != -1)
                {
                    var stateInfo = GetFilter(value);
                    if (stateInfo != null)
                    {
                        var filter = stateInfo.Info as PlaybackViewFilter;
                        if (filter != null)
                        {
                            // Columns returns a copy, so later toggles in ColumnSelected change
                            // only this working list until UpdateFilter writes it back.
                            this.SelectedFilterColumns = filter.Columns;
                            this.SelectedFilterColumnsText = string.Join(";", this.SelectedFilterColumns.ToArray());
                        }
                    }
                }
            }
        }

        public List<string> SelectedFilterColumns { get; set; }

        public string SelectedFilterColumnsText
        {
            get { return this.selectedFilterColumnsText.Value; }
            set { this.selectedFilterColumnsText.Value = value; }
        }


        [MenuAction("GetFilterColumnsVisibility")]
        public List<MenuItem> GetFilterColumnsVisibility()
        {
            var result = new List<MenuItem>();

            foreach (var columnId in this.allColumnsIds)
            {
                var menuItem = new MenuItem(columnId, columnId, columnId.PascalCaseToNatural());
                // An item is highlighted when its column is in the working list; a null list
                // leaves every item unhighlighted.
                menuItem.Highlight = this.SelectedFilterColumns != null && this.SelectedFilterColumns.Contains(columnId);
                result.Add(menuItem);
            }

            return result;
        }

        [MenuAction("ColumnSelected")]
        public void ColumnSelected(MenuItem menuItem)
        {
            // Make sure the selected filter is reset
            this.selectedFilterId.SetValue(-1, MenuPropertyAuthorCredentials.Owner);

            // Highlight still shows the state before this click: a highlighted column is removed
            // and any other is added. For example, with Legend and FadeIn selected, clicking
            // FadeIn leaves the text "Legend".
            if (menuItem.Highlight)
            {
                this.SelectedFilterColumns.Remove(menuItem.Id);
            }
            else
            {
                this.SelectedFilterColumns.Add(menuItem.Id);
            }
            // Flips the highlight to match the new membership.
            menuItem.Highlight = !menuItem.Highlight;
            this.SelectedFilterColumnsText = string.Join(";", this.SelectedFilterColumns.ToArray());
        }

        [MenuAction("AddFilter", "Add Playback Column Filter")]
        public void AddFilter(string legend)
        {
            // A null or empty legend falls back to "Filter", and the new filter's id becomes the
            // selection.
            this.SelectedFilterId = this.CreateFilter(this.Session.CreateToken(), string.IsNullOrEmpty(legend) ? "Filter" : legend,
                                this.SelectedFilterColumns);
        }

        [MenuAction("UpdateFilter", "Update Playback Column Filter")]
        public void UpdateFilter()
        {
            // Only a chosen source filter with a real id is rewritten; its columns are sent
            // through SetProperty as the ';'-joined text.
            if (this.SourceFilter != null && this.SourceFilter.FilterId != -1)
            {
                this.SetProperty(this.SourceFilter.FilterId, "Columns", this.SelectedFilterColumnsText);
                this.SelectedFilterId = this.SourceFilter.FilterId;
                if (this.FiltersChanged != null)
                {
                    FiltersChanged(this, EventArgs.Empty);
                }
            }
            // Fired whether or not a source filter was updated.
            Provider.BeginFireEvent("PlaybackView.FilterReplaced");
        }

        [MenuAction("IsEmptyFilterHandle")]
        public bool IsEmptyFilterHandle(PlaybackViewFilterHandle handle)
        {
            // True only for a non-null handle carrying the -1 id that marks an empty slot.
            return handle != null && handle.FilterId == -1;
        }

        public PlaybackViewFilterHandle SourceFilter
        {
            get { return this.SourceFilterProperty.Value; }
            set { this.SourceFilterProperty.Value = value; }
        }

        [MenuAction("GetFilterFactoryType")]
        public PlaybackViewFilterFactoryType GetFilterFactoryType(PlaybackViewFilterHandle handle)
        {
            // A missing handle, an empty id, or info that is not yet loaded all count as a user
            // filter, so None is returned.
            if (handle == null ||
                handle.FilterId == -1 ||
                handle.Info == null ||
                handle.Info.PlaybackViewFilterInfo == null)
            {
                return PlaybackViewFilterFactoryType.None;
            }

            return handle.Info.PlaybackViewFilterInfo.FactoryFilterType;
        }

        [MenuAction("SetSourceFilter")]
        public void SetSourceFilter(PlaybackViewFilterHandle handle)
        {
            // Null or empty handles are ignored, and the current source stays in place.
            if (handle != null && handle.FilterId != -1)
            {
                if (this.SourceFilter != null)
                {
                    // Only one source filter is highlighted at a time, so the previous one loses
                    // its highlight first.
                    this.handleController.SetHandleHighlight(this.SourceFilter, false);
                }
                this.SourceFilter = handle;
                this.handleController.SetHandleHighlight(handle, true);
            }
        }

        [MenuAction("IsSourceFilter")]
        public bool IsSourceFilter(PlaybackViewFilterHandle handle)
        {
            // Requires both the highlight and an id that matches the current SourceFilter.
            return handle != null && handle.Highlighted && handle.FilterId == this.SourceFilter.FilterId;
        }

        [MenuAction("ClearSourceFilter")]
        public void ClearSourceFilter()
        {
            // Removes the highlight before forgetting the handle, so no filter stays highlighted.
            this.handleController.SetHandleHighlight(this.SourceFilter, false);
            this.SourceFilter = null;
        }

        [MenuAction("SelectColumnFilter")]
        public void SelectColumnFilter(PlaybackViewFilterHandle handle)
        {
            // Empty handles leave the selection unchanged.
            if (handle.FilterId != -1)
            {
                this.SelectedFilterId = handle.FilterId;
            }
        }

        public event EventHandler FiltersChanged;

        /// <summary>
        /// Any change to the handle map is passed on as FiltersChanged, the same event that
        /// UpdateFilter raises.
        /// </summary>
        protected override void HandleMap_HandleMapChanged(object sender, EventArgs e)
        {
            if (FiltersChanged != null)
            {
                FiltersChanged(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
