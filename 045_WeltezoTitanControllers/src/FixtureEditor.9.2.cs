/*
 * Spreads an ordered sequence of items over a number of parts and gives each item a fraction from
 * 0.0 to 1.0 for where it sits inside its part. Also declares the delegate types that attribute,
 * control, limit, increment, wheel and menu callbacks use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Weltezo.Acw;
using Weltezo.Acw.Groups;
using Weltezo.Acw.MagicSheets;
using Weltezo.Acw.Movements;
using Weltezo.Acw.Presets;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities.Events;
using Weltezo.Menus;
using Weltezo.Personality;
using Weltezo.Personality.Clients;
using Weltezo.Titan.Controllers.Undo;
using Weltezo.Titan.UserFiles;

namespace Weltezo.Titan.Controllers
{
    public partial class FixtureEditor : ProgrammerEditorItem, IUndoController, IDistributedMenuProperties
    {

        /// <summary>
        /// Returns the items in order, each paired with its relative position between the start and end of the part it
        /// falls in. The items are split as evenly as possible over the parts; the first item of a part is at 0.0 and the
        /// last at 1.0, and an item alone in its part is at 0.5.
        /// </summary>
        private static IEnumerable<KeyValuePair<T, double>> GetRelativePositions<T>(IEnumerable<T> orderedItems, int partCount)
        {
            // The sequence is enumerated twice, here and in the loop below, so it must yield the
            // same items in the same order both times.
            int itemCount = orderedItems.Count();
            // Gives the whole items per part and the remainder left over; for example, 7 items
            // over 3 parts gives itemsPerPart 2 and extras 1.
            int itemsPerPart = (int)Math.Floor((double)((float)itemCount / (float)partCount));
            int extras = itemCount - itemsPerPart * partCount;
            int indexInPart = 0;
            int part = 0;
            // The current part's size is its base share plus whatever CalculateExtrasInPart
            // returns for that part index; it is set for part 0 before the loop and recomputed
            // each time a part fills.
            int itemsInPart = CalculateExtrasInPart(part, partCount, extras) + itemsPerPart;

            foreach (T item in orderedItems)
            {
                // Spreads indexes evenly over 0.0 to 1.0, so a part of 3 items gets 0.0, 0.5 and
                // 1.0; a lone item would divide by zero and is given 0.5 instead.
                double position = itemsInPart == 1 ? 0.5 : (double)indexInPart / (double)(itemsInPart - 1);
                yield return new KeyValuePair<T, double>(item, position);

                indexInPart++;
                // Once the current part is full, the index restarts and the size of the next part
                // is taken.
                if (indexInPart >= itemsInPart)
                {
                    indexInPart = 0;
                    part++;
                    itemsInPart = CalculateExtrasInPart(part, partCount, extras) + itemsPerPart;
                }
            }
        }

        public delegate void AttribStringStringHandler(AttributeBankNames groupValue, string stringValue1, string stringValue2);
        private delegate void AttributeListHandler(List<IFixtureAttribute> attributes);

        public delegate void ControlIdValueSetHandler(int controlId, int functionId, float value, bool programmer);
        public delegate void ControlValueSetHandler(IFixtureAttribute control, int functionId, float value, bool programmer);

        public delegate void FixtureControlLimitHandler(List<int> fixtures, int control, float value, bool upper);
        public delegate void FixtureControlPropertyHandler(List<int> fixtures, int control, bool value);
        private delegate void IncrementAttributeHandler(float value, double timeDelta, bool shiftEnabled);
        private delegate void IncrementAttributeIdHandler(int controlId, float value, double timeDelta, bool shiftEnabled);

        public delegate List<MenuItem> MenuItemsBolleanHandler(bool boolValue);

        private delegate bool TestIntHandler(int index);

        public delegate void WheelMoveHandler(int index, float value, double timeDelta);
    }
}
