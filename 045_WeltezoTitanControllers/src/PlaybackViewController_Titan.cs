/*
 * Connects the controller to the Titan entity store. New filters are built as PlaybackViewFilter
 * entities and added to the store, which returns their ids. Lookups go through GetInfoItem and the
 * base handle list. Property writes are passed to the store under the controller's EntityId and
 * are skipped when no store is attached.
 */
using System.Collections.Generic;
using System.Linq;

using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers
{
    public partial class PlaybackViewController
    {
        #region Public Methods

        public int CreateFilter(AcwTransactionToken token, string name, List<string> columns)
        {
            // Filters created through the public overload always have the factory type None.
            return CreateFilter(token, name, columns, PlaybackViewFilterFactoryType.None);
        }

        /// <summary>
        /// Only SynchroniseHandlesWithTitan passes a factory type, which is how the All and Times
        /// filters get tagged.
        /// </summary>
        private int CreateFilter(AcwTransactionToken token, string name, List<string> columns, PlaybackViewFilterFactoryType factoryFilterType)
        {
            var filter = new PlaybackViewFilter(name, columns, factoryFilterType);
            return AddItemToTitanEntityStore(token, filter);
        }

        public virtual PlaybackViewFilterStateInfo GetFilter(int filterId)
        {
            // Returns null for -1, and also when the info item is not a
            // PlaybackViewFilterStateInfo.
            return GetInfoItem(filterId) as PlaybackViewFilterStateInfo;
        }

        public IEnumerable<PlaybackViewFilterHandle> GetAllFilters()
        {
            return GetAllHandles(typeof(PlaybackViewFilterHandle), true).Cast<PlaybackViewFilterHandle>();
        }

        public IEnumerable<PlaybackViewFilterHandle> GetAllFiltersOrdered()
        {
            return GetAllFilters().OrderBy(f => f.Info.PlaybackViewFilterInfo);
        }

        /// <summary>
        /// Without a store the write is silently dropped.
        /// </summary>
        public void SetFilterProperty(AcwTransactionToken token, int filterId, string propertyId, object propertyValue)
        {
            if (Store != null)
            {
                Store.SetProperty(token, this.EntityId, filterId, propertyId, propertyValue);
            }
        }

        #endregion

    }
}
