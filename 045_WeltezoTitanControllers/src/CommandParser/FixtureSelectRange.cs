using Weltezo.Acw.Titan;
using System;

namespace Weltezo.Titan.Controllers.CommandParser
{
    /// <summary>
    /// Contains methods for describing the range of fixtures to select. For instance
    /// from start to first, from index 2 to 5, etc.
    /// </summary>
    public abstract class FixtureRange
    {
        /// <summary>
        /// The type of the start of the range. Can range from start of selection,
        /// to a given fixture to the last fixture
        /// </summary>
        public FixtureRangeEndStop StartType { get; set; }
        /// <summary>
        /// Similar to <see cref="StartType"/>, but for the end of the range
        /// </summary>
        public FixtureRangeEndStop EndType { get; set; }
        /// <summary>
        /// Returns true if the range describes all fixtures
        /// </summary>
        public bool IsAll { get => this.StartType == FixtureRangeEndStop.First && this.EndType == FixtureRangeEndStop.Last; }

        /// <summary>
        /// Returns true if the range describes a single fixture, or a range. 
        /// Probably useful for checking wether or not a single index can be derived
        /// </summary>
        public bool IsRange { get => this.StartType == FixtureRangeEndStop.Single || (this.StartType == FixtureRangeEndStop.Index && this.EndType == FixtureRangeEndStop.Index); }
        
        /// <summary>
        ///  Returns true if the range describes a range from start.
        /// </summary>
        public bool IsRangeFromStart { get => this.StartType == FixtureRangeEndStop.First && this.EndType == FixtureRangeEndStop.Index; }

        /// <summary>
        /// Similar to <see cref="IsRangeFromStart"/>
        /// </summary>
        public bool IsRangeToLast { get => this.StartType == FixtureRangeEndStop.Index && this.EndType == FixtureRangeEndStop.Last; }

        /// <summary>
        /// Returns true if the range describes a single index.
        /// </summary>
        public bool IsSingle { get => StartType == FixtureRangeEndStop.Single; }

        /// <summary>
        /// Returns a fixture range that describes selection of all fixtures
        /// or subfixtures. See <see cref="FixtureSelectNode"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static FixtureRange<T> All<T>()
        {
            // IsAll is true only for this First/Last pair. StartIndex and EndIndex keep
            // default(T).
            return new FixtureRange<T>() { StartType = FixtureRangeEndStop.First, EndType = FixtureRangeEndStop.Last };
        }

        /// <summary>
        /// Returns a fixture range that selects a single index from the selection
        /// or subfixture.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="index"></param>
        /// <returns></returns>
        public static FixtureRange<T> Single<T>(T index)
        {
            // EndType is left at the enum default. Callers should test IsSingle rather than
            // EndType.
            return new FixtureRange<T>()
            {
                StartType = FixtureRangeEndStop.Single,
                StartIndex = index,
                EndIndex = index
            };
        }

        /// <summary>
        /// Returns a fixture range that selects everyting from the start of
        /// selection, to the end of the range. See <see cref="FixturePlusSelectNode"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="index"></param>
        /// <returns></returns>
        public static FixtureRange<T> FromFirst<T>(T index)
        {
            // StartIndex keeps default(T) and is not meaningful for this range.
            return new FixtureRange<T>()
            {
                StartType = FixtureRangeEndStop.First,
                EndType = FixtureRangeEndStop.Index,
                EndIndex = index
            };
        } 

        /// <summary>
        /// Returns a fixture range that selects everything from a given index
        /// to the last index. See <see cref="FixtureToAllNode"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="index"></param>
        /// <returns></returns>
        public static FixtureRange<T> ToLast<T>(T index)
        {
           return new FixtureRange<T>()
            {
                StartType = FixtureRangeEndStop.Index,
                StartIndex = index,
                EndType = FixtureRangeEndStop.Last
            };
        }
        
        /// <summary>
        /// Returns a fixture range that covers a specific range. For instance
        /// index 2 thro index 5. See <see cref="FixtureRangeNode"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static FixtureRange<T> Range<T>(T start, T end)
        {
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
    /// Generic version of <see cref="FixtureRange"/>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class FixtureRange<T> : FixtureRange
    {
        /// <summary>
        /// The start index for the range. Not always used.
        /// </summary>
        public T StartIndex { get; set; }

        /// <summary>
        /// The end index for the range. Not always used.
        /// </summary>
        public T EndIndex { get; set; }

        /// <summary>
        /// Retrieves the range if <see cref="IsRange"/> is true
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public void GetRange(out T start, out T end)
        {
            // Throws for All, FromFirst and ToLast ranges, because they have an open end.
            if (!IsRange)
            {
                throw new InvalidOperationException("No range available");
            }
            // For a single range the start index is used for both ends.
            if (StartType == FixtureRangeEndStop.Single)
            {
                start = StartIndex;
                end = StartIndex;
                return;
            }
            start = StartIndex;
            end = EndIndex;
        }


        /// <summary>
        /// Static on the generic class but always takes a FixtureRange&lt;int&gt;. Only the second
        /// part of the user number is compared, so numbers with fewer than two parts never match,
        /// even against All.
        /// </summary>
        public static bool ContainsUserNumber(FixtureRange<int> fixtureRange, AcwUserNumber acwUserNumber)
        {
            if (acwUserNumber.Length < 2)
            {
                return false;
            }

            if (fixtureRange.IsAll)
            {
                return true;
            }

            // Must be tested before IsRange, which is also true for single ranges.
            if (fixtureRange.IsSingle)
            {
                return acwUserNumber[1] == fixtureRange.StartIndex;
            }

            if (fixtureRange.IsRangeFromStart)
            {
                return acwUserNumber[1] <= fixtureRange.EndIndex;
            }

            if (fixtureRange.IsRangeToLast)
            {
                return acwUserNumber[1] >= fixtureRange.StartIndex;
            }

            if (fixtureRange.IsRange)
            {
                // Both bounds are inclusive and order-independent. Range(5, 2) with second part 3
                // gives 3 >= 2 and not 3 > 5, so it matches.
                return (acwUserNumber[1] >= Math.Min(fixtureRange.StartIndex, fixtureRange.EndIndex)) && (!(acwUserNumber[1] > Math.Max(fixtureRange.StartIndex, fixtureRange.EndIndex)));
            }
            // Reached for any start/end type combination that none of the checks above covers.
            throw new IndexOutOfRangeException("Can't parse fixture range");
        }
    }


    /// <summary>
    /// Holds a type (<see cref="SelectionSource"/> and ranges (<see cref="FixtureRange"/>)
    /// of a fixture selection
    /// </summary>
    internal class FixtureSelectionCommand
    {
        
        /// <summary>
        /// Holds source for fixture selection <see cref="SelectionSource"/>
        /// </summary>
        public SelectionSource FixtureSource { get; set; }
        /// <summary>
        /// Range of selected fixtures
        /// </summary>
        public FixtureRange<int> FixtureSelection { get; set; }
        /// <summary>
        /// Range of subfixture selections
        /// </summary>
        public FixtureRange<int> SubFixtureSelection { get; set; }
        /// <summary>
        /// Two part range of main and sub fixture selections
        /// </summary>
        public FixtureRange<MajorMinorValue> TwoPartFixtureSelection { get; set; }
    }
}
