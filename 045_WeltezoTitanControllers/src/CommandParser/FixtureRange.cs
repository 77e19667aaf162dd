using System;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.CommandParser
{
    /// <summary>
    /// Defines a range of fixtures to select
    /// </summary>
    public abstract class FixtureRange
    {
        /// <summary>
        /// End point type for the start of the range
        /// </summary>
        public FixtureRangeEndStop StartType
        {
            // The start and end stop types together decide which Is* property holds. The factory
            // methods below are the only combinations those properties recognise.
            get;
            set;
        }

        /// <summary>
        /// End point type for the end of the range
        /// </summary>
        public FixtureRangeEndStop EndType
        {
            get;
            set;
        }

        /// <summary>
        /// Determines if the entire list of fixtures should be selected
        /// </summary>
        public Boolean IsAll
        {
            get
            {
                // First through Last means the whole list, whatever indexes are stored.
                return StartType == FixtureRangeEndStop.First &&
                    EndType == FixtureRangeEndStop.Last;
            }
        }

        /// <summary>
        /// Determines if a range of fixture indexes is specified
        /// </summary>
        public Boolean IsRange
        {
            get
            {
                // A Single range also counts as a range, so IsSingle and IsRange are both true for
                // it. Callers that need to tell them apart must test IsSingle first.
                return StartType == FixtureRangeEndStop.Single || (StartType == FixtureRangeEndStop.Index && EndType == FixtureRangeEndStop.Index);
            }
        }

        /// <summary>
        /// Determines if a range of indexes is specified, from the first in the list
        /// </summary>
        public Boolean IsRangeFromStart
        {
            get
            {
                return StartType == FixtureRangeEndStop.First && EndType == FixtureRangeEndStop.Index;
            }
        }

        /// <summary>
        /// Determines if a range of indexes is specified, till the last fixture on the list
        /// </summary>
        public Boolean IsRangeToLast
        {
            get
            {
                return StartType == FixtureRangeEndStop.Index && EndType == FixtureRangeEndStop.Last;
            }
        }

        /// <summary>
        /// Determines if only one fixture is specified by the index
        /// </summary>
        public Boolean IsSingle
        {
            get
            {
                // Only StartType is tested, so a single range's EndType is ignored.
                return StartType == FixtureRangeEndStop.Single;
            }
        }

        /// <summary>
        /// Selects all the fixtures
        /// </summary>
        /// <returns></returns>
        public static FixtureRange<T> All<T>()
        {
            // Creates the generic subclass, so callers get StartIndex and EndIndex alongside the
            // stop types.
            return new FixtureRange<T>()
                {
                    StartType = FixtureRangeEndStop.First,
                    EndType = FixtureRangeEndStop.Last
                };
        }

        /// <summary>
        /// Selects a single fixture based on the index specified
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static FixtureRange<T> Single<T>(T index)
        {
            // EndType is left at its default. EndIndex is still set to the same index so that both
            // ends read the same.
            return new FixtureRange<T>()
                {
                    StartType = FixtureRangeEndStop.Single,
                    StartIndex = index,
                    EndIndex = index
                };
        }

        /// <summary>
        /// Selects a range of fixtures starting at the first fixture on the list
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static FixtureRange<T> FromFirst<T>(T index)
        {
            // StartIndex keeps default(T). Only EndIndex is meaningful here.
            return new FixtureRange<T>()
                {
                    StartType = FixtureRangeEndStop.First,
                    EndType = FixtureRangeEndStop.Index,
                    EndIndex = index
                };
        }
        
        /// <summary>
        /// Selects a range of fixtures ending at the last fixture on the list
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static FixtureRange<T> ToLast<T>(T index)
        {
            // EndIndex keeps default(T). Only StartIndex is meaningful here.
            return new FixtureRange<T>()
                {
                    StartType = FixtureRangeEndStop.Index,
                    StartIndex = index,
                    EndType = FixtureRangeEndStop.Last
                };
        }
        
        /// <summary>
        /// Selects a range of fixture indexes
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static FixtureRange<T> Range<T>(T start, T end)
        {
            // Start and end are stored as given, not ordered, so start may be greater than end.
            return new FixtureRange<T>()
                {
                    StartType = FixtureRangeEndStop.Index,
                    StartIndex = start,
                    EndType = FixtureRangeEndStop.Index,
                    EndIndex = end
                };
        }
    }

    /// <summary>
    /// Defines a range of fixtures to select
    /// </summary>
    public class FixtureRange<T> : FixtureRange
    {
        /// <summary>
        /// Starting fixture index - if (StartEndStop == FixtureRangeEndStop.Single) then this is the only index
        /// </summary>
        public T StartIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Ending fixture index - not applicable if (StartEndStop == FixtureRangeEndStop.Single)
        /// </summary>
        public T EndIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the range of fixture indexes specified
        /// </summary>
        public void GetRange(out T start, out T end)
        {
            // Ranges bounded by First or Last have no concrete index on that side, so they throw
            // here rather than return default(T).
            if (!IsRange)
                throw new InvalidOperationException("No range available");

            if (StartType == FixtureRangeEndStop.Single)
            {
                // A single range reports its one index as both ends.
                start = StartIndex;
                end = StartIndex;
                return;
            }

            start = StartIndex;
            end = EndIndex;
        }

        /// <summary>
        /// Pretty dirty business to dig out if a user number is contained in the fixture range.
        /// </summary>
        /// <param name="fixtureRange"></param>
        /// <param name="acwUserNumber"></param>
        /// <returns>True if contained in range. False otherwise.</returns>
        public static Boolean ContainsUserNumber(FixtureRange<Int32> fixtureRange, AcwUserNumber acwUserNumber)
        {
            // This code is pretty fragile - but is mirroring the programmer.SelectFixturesFromUserNumber()
            // while still reusing fixture range logic. So it's not going to be pretty!
            if (acwUserNumber.Length < 2)
                return false;

            // The order of these checks matters: IsSingle must come before IsRange because single
            // ranges also satisfy IsRange. Only element 1 of the user number is compared.
            if (fixtureRange.IsAll)
                return true;

            if (fixtureRange.IsSingle)
                return acwUserNumber[1] == fixtureRange.StartIndex;

            if (fixtureRange.IsRangeFromStart)
                return acwUserNumber[1] <= fixtureRange.EndIndex;

            if (fixtureRange.IsRangeToLast)
                return acwUserNumber[1] >= fixtureRange.StartIndex;

            if (fixtureRange.IsRange)
            {
                // Min and Max make a reversed range match too. For example, 8 THRO 3 contains 3, 5
                // and 8.
                return acwUserNumber[1] >= Math.Min(fixtureRange.StartIndex, fixtureRange.EndIndex)
                       && acwUserNumber[1] <= Math.Max(fixtureRange.StartIndex, fixtureRange.EndIndex);
            }

            // Reached for any pairing of end stops the factory methods do not produce, such as
            // First with Single.
            throw new IndexOutOfRangeException("Can't parse fixture range");
        }
    }
}
