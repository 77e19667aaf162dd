/*
 * View model for one column filter button. Each time the handle's info updates, FilterId is
 * refreshed from the wrapped PlaybackViewFilter's TitanId, or reset to -1 when there is no filter
 * info. SyncColumnFilters in OptionsViewControl compares this id with its selected id.
 */
using Weltezo.Titan.Controllers;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls
{
    public class PlaybackViewColumnsFilterButtonViewModel : HandleViewModel
    {
        public PlaybackViewFilterStateInfo FilterInfo
        {
            get
            {
                // A direct cast, so Info of any other non-null type throws, while a null Info
                // gives null.
                return (PlaybackViewFilterStateInfo)Info;
            }
        }

        protected override void OnInfoUpdated()
        {
            base.OnInfoUpdated();

            if (FilterInfo != null)
            {
                PlaybackViewFilter filterEntity = FilterInfo.Info as PlaybackViewFilter;
                // If the info wraps something other than a PlaybackViewFilter, FilterId keeps its
                // previous value.
                if (filterEntity != null)
                {
                    FilterId = filterEntity.TitanId;
                }
            }
            else
            {
                FilterId = -1;
            }
        }

        private int filterId;
        public int FilterId
        {
            get
            {
                return filterId;
            }
            set
            {
                // PropertyChanged is raised only on a real change, so setting -1 again raises
                // nothing.
                if (filterId != value)
                {

                    filterId = value;
                    OnPropertyChanged("FilterId");

                }
            }
        }

    }
}
