/*
 * Extensions on ModeAttribute sequences that find an attribute by channel offset or Id and compute
 * a sort key for DMX ordering. GetAttributeSortIndex recurses along a chain of attributes linked
 * through Function Update lists and uses a per-thread set to cut cycles.
 */
namespace Weltezo.Personality
{
    using System.Collections.Generic;
    using System.Linq;

    public static class ModeAttributeExtensions
    {
        /// <summary>
        /// Holds the attributes on the current recursion path of GetAttributeSortIndex. It is
        /// thread-static, so callers on different threads keep separate paths.
        /// </summary>
        [System.ThreadStatic]
        private static HashSet<ModeAttribute> attributesInChain;
        /// <summary>
        /// Matches any channel the attribute occupies, not just its first.
        /// </summary>
        public static ModeAttribute ItemByOffset(this IEnumerable<ModeAttribute> list, int offset)
        {
            return list.FirstOrDefault(attribute => attribute.AllChannelOffsets.Any(item => item == offset));
        }

        public static ModeAttribute LookupId(this IEnumerable<ModeAttribute> list, string id)
        {
            return list.FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// Get the attribute sort index for dmx ordering in the fixture editor.
        /// </summary>
        public static int GetAttributeSortIndex(this ModeAttribute attribute)
        {
            if(attribute == null)
            {
                return 0;
            }

            // Placed attributes sort by offset × 10, which leaves gaps for unplaced ones.
            if(attribute.FirstChannelOffset > -1)
            {
                return attribute.FirstChannelOffset * 10;
            }

            var mode = attribute.Parent as Mode;
            if(mode == null)
            {
                return 0;
            }

            // An unplaced attribute takes its position from the first Id in the Update list of its
            // root attribute's first function. Any missing link yields 0.
            var rootAttribute = attribute.RootAttribute;
            if(rootAttribute == null)
            {
                return 0;
            }

            var primaryFunction = rootAttribute.Functions.FirstOrDefault();
            if(primaryFunction == null)
            {
                return 0;
            }

            var priorAttributeId = primaryFunction.GetUpdateAttributeIds().FirstOrDefault();
            if(string.IsNullOrEmpty(priorAttributeId))
            {
                return 0;
            }

            var priorAttribute = mode.LookupAttribute(priorAttributeId, true);
            // Stops the recursion when the chain leads back to an attribute already on the chain.
            if(priorAttribute == null || priorAttribute == attribute
                || (attributesInChain != null && attributesInChain.Contains(priorAttribute)))
            {
                return 0;
            }

            if(attributesInChain == null)
            {
                attributesInChain = new HashSet<ModeAttribute>();
            }

            // Each link sorts one below the attribute it follows. Example: X at offset 3 scores
            // 30, Y following X scores 29, and Z following Y scores 28. In a cycle A→B→A, B stops
            // at 0 and A gets -1.
            attributesInChain.Add(attribute);
            try
            {
                return priorAttribute.GetAttributeSortIndex() - 1;
            }
            finally
            {
                // Removed in finally so an exception does not leave the attribute blocking later
                // calls on this thread.
                attributesInChain.Remove(attribute);
            }
        }
    }
}
