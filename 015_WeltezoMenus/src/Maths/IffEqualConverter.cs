/*
 * Tests whether the first value equals either a second value or true, and returns one of two
 * results, which default to true and false. With an even count the second item is the comparand.
 * The next two items, when present, are the results for a match and a mismatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Menus.Maths
{
    /// <summary>
    /// A multi-converter that evaluates equality of multiple items to a single item.
    /// </summary>
    public class IffEqualConverter : Converters.IMultiPropertyConverter
    {
        /// <inheritdoc />
        public string Id { get; set; }


        /// <summary>
        /// Evaluates the boolean and value of multiple properties.
        /// </summary>
        /// <returns></returns>
        public object Convert(IEnumerable<ActionParameter> values, object parameter)
        {
            var valueArray = values.ToArray();

            if (valueArray.Length == 0)
            {
                // An empty list has nothing to compare, so it is rejected instead of yielding a
                // default.
                throw new ArgumentException("IffEqualConverter must have at least one property.");
            }

            object equalValue = valueArray[0].Value;
            object againstValue = (bool)true;

            int nextParam = 1;

            // With four values [a, b, x, y] the result is x when a equals b, else y. With three
            // values [a, x, y], a is tested against true.
            if (valueArray.Length > 1 && valueArray.Length % 2 == 0)
            {
                againstValue = valueArray[1].Value;
                nextParam++;
            }


            object returnValue = true;
            object returnValueIfNot = false;

            if (valueArray.Length > nextParam+1)
            {
                returnValue = valueArray[nextParam].Value;
                returnValueIfNot = valueArray[nextParam + 1].Value;
            }

            // A null first value matches only a null comparand, so Equals is never called on null.
            if (equalValue == null)
            {
                if (againstValue != null)
                {
                    return returnValueIfNot;
                }
                else
                {
                    return returnValue;
                }
            }

            

            if (!equalValue.Equals(againstValue))
            {
                return returnValueIfNot;
            }

            return returnValue;



        }
    }
}
