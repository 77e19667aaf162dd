/*
 * Exposes playback-view column filters to the menu system, keeping each filter as a generic entity
 * in the Titan entity store. Menu actions let a user pick a filter, toggle its columns, save the
 * result as a new filter, or write the columns back onto a highlighted source filter. Selecting a
 * filter copies its columns into SelectedFilterColumns and the semicolon-joined
 * SelectedFilterColumnsText. Editing a column resets the selection to -1 under Owner credentials,
 * so the change handler leaves the edit alone. SynchroniseHandlesWithTitan, run from
 * InitialiseShow under a shared-read lock, makes sure an All and a Times factory filter exist. It
 * does this by adopting tagged filters, then untagged ones with the default legends, then creating
 * any still missing, and finally selects the All filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.DistributedProperties;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.DistributedProperties;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw;
using Weltezo.Titan.Controllers.Entities;

using StringExtensions = Weltezo.General.Utilities.StringExtensions;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("PlaybackView")]
    public partial class PlaybackViewController : EntityStoreBackedController<PlaybackViewFilter, PlaybackViewFilterHandle, PlaybackViewFilterStateInfo>
    {
        #region Public Declarations
        /// <summary>
        /// Raised when UpdateFilter writes to a source filter and whenever the base class reports a
        /// handle map change.
        /// </summary>
        public event EventHandler FiltersChanged;

        #endregion

        #region Private Declarations

        /// <summary>
        /// Every name of PlaybackViewColumnIds, filled in by the constructor. It serves as the All
        /// filter's column list and as the set of choices in the column menu.
        /// </summary>
        private readonly string[] allColumnsIds;
        /// <summary>
        /// Id of the All factory filter, found or created by SynchroniseHandlesWithTitan, which
        /// selects it at the end of each full pass.
        /// </summary>
        private int FactoryAllFilterId;
        private const string DefaultAllFilterLegend = "Show All";
        private const string DefaultTimesFilterLegend = "Times";
        /// <summary>
        /// Ids of the factory filters found or created during the last full synchronise. The set is
        /// cleared when that pass starts, and each id is refreshed with UpdateInfoItem when it
        /// ends.
        /// </summary>
        private HashSet<int> FactoryFilterIds;
        private DistributedPropertiesController distributedProperties;
        /// <summary>
        /// Columns given to a newly created Times factory filter, turned into strings with
        /// ToString. An existing Times filter keeps its stored columns, because only the All
        /// filter's columns are rewritten on synchronise.
        /// </summary>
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

        /// <summary>
        /// -1 means no filter is selected, and the change handler skips it.
        /// </summary>
        [MenuProperty(nameof(SelectedFilterId), false)]
        private readonly MenuProperty<int> selectedFilterId = new MenuProperty<int>(-1);

        public int SelectedFilterId
        {
            get => selectedFilterId.Value;
            set => selectedFilterId.Value = value;
        }

        /// <summary>
        /// Loads the chosen filter's columns into the editing state. Changes authored with Owner
        /// credentials, such as the reset in ColumnSelected, are ignored, and so is -1.
        /// </summary>
        [MenuPropertyChanged(nameof(SelectedFilterId))]
        private void SelectedFilterId_ValueChanged(object sender, EventArgs eventArgs)
        {
            var args = (ActionParameterChangedEventArgs)eventArgs;

            if (!ReferenceEquals(args.Author, MenuPropertyAuthorCredentials.Owner) && (SelectedFilterId != -1))
            {
                // GetFilter yields null for -1 or an id with no state info. Columns returns a
                // copy, so later toggles do not alter the stored filter until UpdateFilter writes
                // the text back.
                var SelectedFilter = GetFilter(SelectedFilterId);

                if (SelectedFilter != null)
                {
                    if (SelectedFilter.Info is PlaybackViewFilter filter)
                    {
                        SelectedFilterColumns = filter.Columns;
                        // Columns Legend and FadeIn give the text "Legend;FadeIn".
                        SelectedFilterColumnsText = string.Join(";", SelectedFilterColumns);
                    }
                }
            }

        }

        [MenuProperty(nameof(SelectedFilterColumnsText), false)]
        private readonly DistributedProperty<string> selectedFilterColumnsText = new DistributedProperty<string>(string.Empty);

        /// <summary>
        /// Null until a filter is selected: the column menu then highlights no column, and
        /// ColumnSelected needs it assigned.
        /// </summary>
        public List<string> SelectedFilterColumns { get; set; }

        public string SelectedFilterColumnsText
        {
            get => selectedFilterColumnsText.Value;
            set => selectedFilterColumnsText.Value = value;
        }

        /// <summary>
        /// One item per column name. An item is highlighted when the current edit list contains it,
        /// so with no filter selected nothing is highlighted.
        /// </summary>
        [MenuAction(nameof(GetFilterColumnsVisibility), false)]
        public List<MenuItem> GetFilterColumnsVisibility()
        {
            var items = new List<MenuItem>();
            foreach (var columnId in allColumnsIds)
            {
                var item = new MenuItem(columnId, columnId, StringExtensions.PascalCaseToNatural(columnId))
                {
                    Highlight = (SelectedFilterColumns != null) && SelectedFilterColumns.Contains(columnId)
                };

                items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// Toggles a single column: a highlighted item is removed from the list, any other is
        /// added, then the highlight flips and the text is rebuilt. The selection is first reset to
        /// -1 with Owner credentials, which marks the list as no longer matching a saved filter
        /// without running the change handler.
        /// </summary>
        [MenuAction(nameof(ColumnSelected), false)]
        public void ColumnSelected(MenuItem menuItem)
        {
            selectedFilterId.SetValue(-1, MenuPropertyAuthorCredentials.Owner);

            if (menuItem.Highlight)
            {
                SelectedFilterColumns.Remove(menuItem.Id);
            }
            else
            {
                SelectedFilterColumns.Add(menuItem.Id);
            }

            menuItem.Highlight = !menuItem.Highlight;

            SelectedFilterColumnsText = string.Join(";", SelectedFilterColumns);
        }


        /// <summary>
        /// Saves the current column list as a new non-factory filter and selects it. A null or
        /// empty legend becomes "Filter".
        /// </summary>
        [MenuAction(nameof(AddFilter), MenuItemTitle = "Add Playback Column Filter")]
        public void AddFilter(string legend)
        {
            SelectedFilterId = CreateFilter(this.Session.CreateToken(), String.IsNullOrEmpty(legend) ? "Filter" : legend, SelectedFilterColumns);
        }

        /// <summary>
        /// Writes the edited column text onto the source filter, reselects that filter and raises
        /// FiltersChanged. The FilterReplaced provider event fires whether or not a source filter
        /// is set.
        /// </summary>
        [MenuAction(nameof(UpdateFilter), MenuItemTitle = "Update Playback Column Filter")]
        public void UpdateFilter()
        {
            if ((SourceFilter != null) && (SourceFilter.FilterId != -1))
            {
                SetProperty(SourceFilter.FilterId, PlaybackViewFilter.ColumnsPropertyId, SelectedFilterColumnsText);
                SelectedFilterId = SourceFilter.FilterId;
                FiltersChanged?.Invoke(this, EventArgs.Empty);
            }
            Provider.BeginFireEvent("PlaybackView.FilterReplaced");
        }

        /// <summary>
        /// A handle with id -1 counts as empty, while a null handle does not.
        /// </summary>
        [MenuAction(nameof(IsEmptyFilterHandle), false)]
        public bool IsEmptyFilterHandle(PlaybackViewFilterHandle handle)
        {
            return (handle != null) && (handle.FilterId == -1);
        }

        /// <summary>
        /// The filter that UpdateFilter overwrites. It is chosen through SetSourceFilter, which
        /// also highlights its handle.
        /// </summary>
        public PlaybackViewFilterHandle SourceFilter
        {
            get => SourceFilterProperty.Value;
            set => SourceFilterProperty.Value = value;
        }

        [MenuProperty(nameof(SourceFilter), false)]
        private readonly MenuProperty<PlaybackViewFilterHandle> SourceFilterProperty = new MenuProperty<PlaybackViewFilterHandle>(null);

        /// <summary>
        /// Returns None for a null handle, an empty handle, or a handle whose info is not loaded.
        /// Otherwise it returns the factory type stored on the filter.
        /// </summary>
        [MenuAction(nameof(GetFilterFactoryType), false)]
        public PlaybackViewFilterFactoryType GetFilterFactoryType(PlaybackViewFilterHandle handle)
        {
            if ((handle == null) ||
                (handle.FilterId == -1) ||
                (handle.Info == null) ||
                (handle.Info.PlaybackViewFilterInfo == null))
            {
                return PlaybackViewFilterFactoryType.None;
            }

            return handle.Info.PlaybackViewFilterInfo.FactoryFilterType;
        }

        /// <summary>
        /// Moves the highlight from the previous source filter to the new one. Null or empty
        /// handles leave the source filter and the highlights unchanged.
        /// </summary>
        [MenuAction(nameof(SetSourceFilter), false)]
        public void SetSourceFilter(PlaybackViewFilterHandle handle)
        {
            if ((handle != null) && (handle.FilterId != -1))
            {
                if (SourceFilter != null)
                {
                    this.handleController.SetHandleHighlight(SourceFilter, false);
                }

                SourceFilter = handle;
                this.handleController.SetHandleHighlight(handle, true);
            }
        }

        /// <summary>
        /// Both conditions must hold: the handle is highlighted and its id equals the source
        /// filter's id.
        /// </summary>
        [MenuAction(nameof(IsSourceFilter), false)]
        public bool IsSourceFilter(PlaybackViewFilterHandle handle)
        {
            return (handle != null) && handle.Highlighted && (handle.FilterId == SourceFilter.FilterId);
        }

        /// <summary>
        /// Removes the highlight first, while SourceFilter still refers to the handle, then clears
        /// it.
        /// </summary>
        [MenuAction(nameof(ClearSourceFilter), false)]
        public void ClearSourceFilter()
        {
            this.handleController.SetHandleHighlight(SourceFilter, false);

            SourceFilter = null;
        }

        /// <summary>
        /// Empty handles are ignored. A real id goes through the SelectedFilterId setter and the
        /// change handler, which then loads that filter's columns.
        /// </summary>
        [MenuAction(nameof(SelectColumnFilter), false)]
        public void SelectColumnFilter(PlaybackViewFilterHandle handle)
        {
            if (handle.FilterId != -1)
            {
                SelectedFilterId = handle.FilterId;
            }
        }


        #endregion

        #region Protected Overrides

        protected override void HandleMap_HandleMapChanged(object sender, EventArgs e)
        {
            FiltersChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override PlaybackViewFilter CreateLocalEntity(AcwGenericEntity info)
        {
            return new PlaybackViewFilter(info);
        }

        protected override void FillData(PlaybackViewFilter entity, AcwGenericEntity info)
        {
            entity.Data = info;
        }

        protected override void LinkInfoItemWithEntity(PlaybackViewFilterStateInfo profileStateInfo, PlaybackViewFilter localEntity)
        {
            profileStateInfo.Info = localEntity;
        }

        #endregion

        #region Public Constructors

        /// <summary>
        /// The column names are built before RegisterInterfaces and RefreshProperties run.
        /// </summary>
        public PlaybackViewController(HandleController handleController, DistributedPropertiesController distributedPropertiesController) : base("PlaybackView", handleController)
        {
            this.distributedProperties = distributedPropertiesController;

            this.allColumnsIds = Enum.GetNames(typeof(PlaybackViewColumnIds)).ToArray();

            this.FactoryFilterIds = new HashSet<int>();

            RegisterInterfaces();
            RefreshProperties();
        }


        #endregion

        #region Public Methods

        public override void InitialiseShow()
        {
            base.InitialiseShow();

            // Make sure the open filter is selected
            SynchroniseHandlesWithTitan(null);
        }

        #endregion

        #region Public Virtual Methods

        /// <summary>
        /// Only a null handleType runs the factory-filter pass; any other value just takes and
        /// releases the lock. If the lock is not obtained, nothing is changed.
        /// </summary>
        public override void SynchroniseHandlesWithTitan(Type handleType)
        {
            var token = this.Session.CreateScriptToken("Synchronise Playback View"); //This is a script dependant controller, so we call in such as such.
            token.System = true;

            using (var lck = distributedProperties.TryGetLock(token, "PlaybackView.SyncroniseWithTitan", true, AcwLockState.SharedRead, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(45)))
            {
                if (lck.Succeeded)
                {
                    if ((handleType == null) && (Store != null))
                    {
                        FactoryFilterIds.Clear();
                        var generics = Store.GetItemsInformation(EntityId);

                        // An empty store gets both factory filters created from their defaults,
                        // and the All filter's id is recorded.
                        if (generics.Count == 0)
                        {
                            FactoryFilterIds.Add(FactoryAllFilterId = CreateFilter(token, DefaultAllFilterLegend, allColumnsIds.ToList(), PlaybackViewFilterFactoryType.All));
                            FactoryFilterIds.Add(CreateFilter(token, DefaultTimesFilterLegend, timesColumnsIds.Select(item => item.ToString()).ToList(), PlaybackViewFilterFactoryType.Times));
                        }
                        else
                        {
                            // Flag set of the factory types found so far. Comparing it with
                            // AllTypes decides whether the legend-based adoption pass is needed.
                            var factoryAll = PlaybackViewFilterFactoryType.None;
                            foreach (var filter in generics)
                            {
                                var handle = GetHandle(filter.Id);
                                var filterType = PlaybackViewFilterFactoryType.None;
                                // A filter that lacks the type property, or whose value does not
                                // parse, stays None and is skipped. If several filters are tagged
                                // All, each one is added to FactoryFilterIds and the last one
                                // becomes FactoryAllFilterId.
                                if (filter.Properties.ContainsKey(PlaybackViewFilter.FactoryFilterTypePropertyId))
                                {
                                    if (Enum.TryParse((string)filter.Properties[PlaybackViewFilter.FactoryFilterTypePropertyId], out filterType))
                                    {
                                        switch (filterType)
                                        {
                                            case PlaybackViewFilterFactoryType.None:
                                                break;
                                            case PlaybackViewFilterFactoryType.All:
                                                SetFilterProperty(token, filter.Id, PlaybackViewFilter.ColumnsPropertyId, string.Join(";", allColumnsIds.ToArray())); //The latest release contains a new column, which is not present on the server. If the user has kept this, it will need to be added.
                                                factoryAll |= PlaybackViewFilterFactoryType.All;
                                                FactoryAllFilterId = filter.Id;
                                                FactoryFilterIds.Add(filter.Id);
                                                break;
                                            case PlaybackViewFilterFactoryType.Times:
                                                factoryAll |= PlaybackViewFilterFactoryType.Times;
                                                FactoryFilterIds.Add(filter.Id);
                                                break;
                                        }
                                    }
                                }
                            }

                            // Adopts untagged filters that carry the default legends, one per
                            // type, because the type bit is set after the first match. For
                            // example, an untagged "Show All" plus a tagged Times filter gets the
                            // full column list and the All tag written, leaving factoryAll = All |
                            // Times.
                            if (factoryAll != PlaybackViewFilterFactoryType.AllTypes)
                            {
                                foreach (var filter in generics)
                                {
                                    switch (filter.Legend)
                                    {
                                        case DefaultAllFilterLegend:
                                            if ((factoryAll & PlaybackViewFilterFactoryType.All) == 0)
                                            {
                                                //Update the properties
                                                SetFilterProperty(token, filter.Id,
                                                    PlaybackViewFilter.ColumnsPropertyId,
                                                    string.Join(";", allColumnsIds.ToArray()));
                                                SetFilterProperty(token, filter.Id,
                                                    PlaybackViewFilter.FactoryFilterTypePropertyId,
                                                    PlaybackViewFilterFactoryType.All.ToString());
                                                factoryAll |= PlaybackViewFilterFactoryType.All;
                                                FactoryAllFilterId = filter.Id;
                                                FactoryFilterIds.Add(filter.Id);
                                            }

                                            break;
                                        // Adopting a Times filter writes only its tag, so its
                                        // existing columns are kept.
                                        case DefaultTimesFilterLegend:
                                            if ((factoryAll & PlaybackViewFilterFactoryType.Times) == 0)
                                            {
                                                //Update the properties
                                                SetFilterProperty(token, filter.Id,
                                                    PlaybackViewFilter.FactoryFilterTypePropertyId,
                                                    PlaybackViewFilterFactoryType.Times.ToString());
                                                factoryAll |= PlaybackViewFilterFactoryType.Times;
                                                FactoryFilterIds.Add(filter.Id);
                                            }

                                            break;
                                    }
                                }
                            }

                            // Any type still missing after both passes is created from its default
                            // legend and columns.
                            if ((factoryAll & PlaybackViewFilterFactoryType.All) == 0)
                            {
                                FactoryFilterIds.Add(FactoryAllFilterId = CreateFilter(token, DefaultAllFilterLegend, allColumnsIds.ToList(), PlaybackViewFilterFactoryType.All));
                            }

                            if ((factoryAll & PlaybackViewFilterFactoryType.Times) == 0)
                            {
                                FactoryFilterIds.Add(CreateFilter(token, DefaultTimesFilterLegend, timesColumnsIds.Select(item => item.ToString()).ToList(), PlaybackViewFilterFactoryType.Times));
                            }
                        }

                        foreach (var item in FactoryFilterIds)
                        {
                            UpdateInfoItem(item);
                        }

                        // Ends each full pass with the All filter selected.
                        SelectedFilterId = FactoryAllFilterId;
                    }
                }
            }
        }

        protected override PlaybackViewFilterHandle CreateHandle(int filterId)
        {
            return new PlaybackViewFilterHandle(filterId);
        }

        protected override PlaybackViewFilterHandle CreateHandle(int filterId, string group, int page, int index)
        {
            return new PlaybackViewFilterHandle(filterId, group, page, index);
        }

        /// <summary>
        /// -1 yields null without a store lookup. Other ids use
        /// GetOnStaleDoesNotTriggerAsyncUpdate.
        /// </summary>
        protected override StateInfo GetInfoItem(int id)
        {
            if(id == -1)
            {
                return null;
            }
            return base.GetInfoItem(id, GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate);
        }

        /// <summary>
        /// Filters do not take part in copy, move or user numbering. These overrides throw
        /// NotSupportedException or return fixed values: -1, false, Empty or null.
        /// </summary>
        public override void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
        {
            throw new NotSupportedException();
        }

        public override void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            throw new NotSupportedException();
        }

        public override AcwUserNumber GetUserNumber(Handle handle)
        {
            // The same -1 value that PlaybackViewFilter.UserNumber reports.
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

        public override void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
            throw new NotSupportedException();
        }

        public override void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            throw new NotSupportedException();
        }

        public override Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            throw new NotSupportedException();
        }

        public override Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            throw new NotSupportedException();
        }

        public override Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            return null;
        }

        #endregion

        public override string XmlNodeName => "PlaybackViewController";
    }
}
