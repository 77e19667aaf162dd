/*
 * Pairs a string of playback types with a column id, to be passed as a converter parameter. Both
 * values can be changed after construction.
 */
using Weltezo.Titan.Controllers;

namespace Weltezo.Screens.Touch.Controls
{
    public class PlaybackOfTypeAndColumnFilterConverterParameter
    {
        public PlaybackOfTypeAndColumnFilterConverterParameter(string types, PlaybackViewColumnIds columnId)
        {
            VisibleForTypes = types;
            ColumnId = columnId;
        }

        public string VisibleForTypes { get; set; }
        public PlaybackViewColumnIds ColumnId { get; set; }
    }
}
