/*
 * Exposes a generic entity state item's Info as a PlaybackViewFilter, or null when it holds some
 * other type.
 */
namespace Weltezo.Titan.Controllers.Info
{
    public class PlaybackViewFilterStateInfo : GenericEntityStateInfo
    {
        public PlaybackViewFilter PlaybackViewFilterInfo
        {
            get { return this.Info as PlaybackViewFilter; }
        }
    }
}
