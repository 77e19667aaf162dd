/*
 * Maps each integer position to a boolean from a short list of flags. The list can be shifted by
 * Offset, repeated or shown once, and flipped by Inverted. OffsetPattern moves the pattern across
 * a region of a given length and wraps or resets it at the ends. Enumerator reads positions 0, 1,
 * 2… in turn. The filter types and the Zip-based overload keep only the source items whose
 * position maps to true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Titan.Controllers
{
	public class SelectionPattern
    {
        List<bool> pattern;
        int offset;
        bool inverted;
        /// <summary>
        /// Returned for positions outside a non-repeating pattern; Inverted does not apply to it.
        /// </summary>
        bool outOfPatternValue;
        bool repeat = true;

        public SelectionPattern()
        {
            Pattern = new List<bool>();
            Pattern.Add(true);
        }
        public SelectionPattern(params bool[] list)
        {
            Pattern = new List<bool>(list);
        }

        public SelectionPattern(IEnumerable<bool> pattern)
        {
            Pattern = new List<bool>(pattern);
        }

        /// <summary>
        /// Copies the list, so later edits to either pattern's elements do not reach the other.
        /// </summary>
        public SelectionPattern(SelectionPattern pattern)
        {
            Inverted = pattern.Inverted;
            Offset = pattern.Offset;
            OutOfPatternValue = pattern.OutOfPatternValue;
            Pattern = new List<bool>(pattern.Pattern);
            Repeat = pattern.Repeat;
        }

        /// <summary>
        /// The getter exposes the live list, so any change to it affects indexing at once.
        /// </summary>
        public List<bool> Pattern
        {
            get { return pattern; }
            protected set { pattern = value; }
        }
        
        public bool Repeat
        {
            get { return repeat; }
            set { repeat = value; }
        }

        public int Offset
        {
            get { return offset; }
            set { offset = value; }
        }
        
        public int Length
        {
            get
            {
                if (Pattern == null)
                    return 0;
                return Pattern.Count; 
            }
        }
        
        public bool this [int index]
        {
            get
            {
                if (Pattern.Count > 0)
                {
                    if (Repeat)
                    {
                        // With one element every slot is the same, so the offset is skipped.
                        if (Pattern.Count == 1)
                            return Pattern[0] ^ Inverted;
                        int location = index - offset;
                        // C# % keeps the sign of the dividend: for count 3, offset 1 and index 0,
                        // location -1 gives -1, and the correction below turns that into 2.
                        int element = location % Pattern.Count;
                        if (element < 0)
                            element += Pattern.Count;
                        return Pattern[element] ^ Inverted;
                    }
                    else
                    {
                        // Without repeat, the pattern covers only positions offset .. offset +
                        // Count - 1.
                        int element = index - offset;
                        if (element >= 0 && element < Pattern.Count)
                            return Pattern[element] ^ Inverted;
                        return OutOfPatternValue;
                    }
                }
                // An empty list throws for any index, and this also reaches Enumerator.Value and
                // both filters.
                throw new IndexOutOfRangeException("Index out of range - Empty pattern");
            }
        }

        public bool Inverted 
        { 
            get { return inverted; }
            set { inverted = value; }
        }
        
        public void Invert()
        {
            Inverted = !Inverted;
        }

        public bool OutOfPatternValue
        {
            get { return outOfPatternValue; }
            set { outOfPatternValue = value; }
        }

        public void OffsetPattern(int delta, bool resetAtEnds, int patternRegionLength)
        {
            Offset += delta;
            // Wraps once the start has passed the region's end. With repeat it moves back by a
            // whole number of pattern lengths: length 3 and region 10 give 3 * floor(10/3) = 9, so
            // offset 10 becomes 1.
            if (Offset >= patternRegionLength)
            {
                if (Repeat)
                    Offset -= Length * (int)Math.Floor((double)patternRegionLength / (double)Length);
                else if (resetAtEnds)
                    Offset = 0;
                else
                    Offset = 1 - Length;
            }
            else if (Offset <= -Length)
            {
                if (Repeat)
                    Offset += Length * (int)Math.Floor((double)patternRegionLength / (double)Length);
                else if (resetAtEnds)
                    Offset += Length * (int)Math.Floor((double)patternRegionLength / (double)Length + 0.999);
                else
                    Offset = patternRegionLength - 1;
            }
        }

        public Enumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        public IEnumerable<T> GetFilteredEnumerable<T>(IEnumerable<T> source)
        {
            // Lazy: each enumeration gets a new FilterEnumerator that starts again at slot 0.
            return new FilterItterator<T> { Source = source, Pattern = this };
        }

        /// <summary>
        /// Each source item is checked against the pattern slot at its position; positions run in
        /// step with source. With no positions the items take slots 0, 1, 2...
        /// </summary>
        public IEnumerable<T> GetFilteredEnumerable<T>(IEnumerable<T> source, IEnumerable<int> positions)
        {
            if (positions == null)
            {
                return GetFilteredEnumerable(source);
            }
            // Zip stops at the shorter sequence, so extra items or extra positions are dropped.
            return source.Zip(positions, (item, position) => new { item, position }).Where(p => this[p.position]).Select(p => p.item);
        }

        public class Enumerator
        {
            SelectionPattern pattern;
            int offset;
            public Enumerator(SelectionPattern pattern)
            {
                Pattern = pattern;
                Index = 0;
            }

            protected SelectionPattern Pattern
            {
                get { return pattern; }
                set { pattern = value; }
            }

            protected int Index
            {
                get { return offset; }
                set { offset = value; }
            }

            public bool Value
            {
                get
                {
                    // Reads positions 0, 1, 2… in turn, with the pattern's Offset, Repeat and
                    // Inverted applied by the indexer.
                    bool retVal = Pattern[Index];
                    Index++;
                    return retVal;
                }
            }
        }

        protected class FilterItterator<T> : IEnumerable<T>
        {
            public IEnumerable<T> Source
            {
                get;
                set;
            }

            public SelectionPattern Pattern
            {
                get;
                set;
            }

            public IEnumerator<T> GetEnumerator()
            {
                return new FilterEnumerator<T> { SourceEnumerator = Source.GetEnumerator(), Pattern = this.Pattern };
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        protected class FilterEnumerator<T> : IEnumerator<T>
        {
            public IEnumerator<T> SourceEnumerator
            {
                get;
                set;
            }

            public SelectionPattern Pattern
            {
                get;
                set;
            }

            public T Current
            {
                get { return SourceEnumerator.Current; }
            }

            public void Dispose()
            {
                SourceEnumerator = null;
                Pattern = null;
            }

            object System.Collections.IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                bool retVal = true;
                do
                {
                    // Advances source and position together and skips items whose slot is false.
                    // Because the loop condition tests retVal first, no slot is read once the
                    // source is exhausted.
                    retVal = SourceEnumerator.MoveNext();
                    index++;

                } while (retVal && !Pattern[index]);
                return retVal;
            }

            public void Reset()
            {
                SourceEnumerator.Reset();
                // Set to -1 so that the first MoveNext tests slot 0.
                index = -1;
            }

            int index = -1;
        }
	}
}
