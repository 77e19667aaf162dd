using System;
using System.Diagnostics.CodeAnalysis;
using Weltezo.Personality.Converters;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Personality.Validation;

namespace Weltezo.Personality
{
    /// <summary>
    /// Various static settings and functions used across the personality file manager.
    /// </summary>
    public static class PersonalityHelper
    {
        public enum DMXInputTypes
        {
            DecimalAny,
            Decimal8,
            Percentage,
            Hex
        }

        public enum StartupTypes
        {
            Empty,

            CreateNew,

            LoadLast,

            Wizard
        }

        public static DMXInputTypes DMXInputType = DMXInputTypes.DecimalAny;
        public static StartupTypes StartupType = StartupTypes.LoadLast;

        public static bool SaveWheelMapping = false;
        public static bool SaveWindowPosition = false;

        public static string DebugApplication = null;

        /// <summary>
        /// Calculates a decimal DMX value proportional to the specified input
        /// </summary>
        /// <param name="StartDmx">The DMX start of the range</param>
        /// <param name="EndDmx">The DMX end of the range</param>
        /// <param name="StartRange">The range start in arbitrary units</param>
        /// <param name="EndRange">The range end in arbitrary units</param>
        /// <param name="Percentage">The percentage to scale to in arbitrary units</param>
        /// <param name="MaxResolution">The maximum resolution of the output DMX value</param>
        /// <param name="ConvertTo8Bit">True to always return an 8 bit result and false to return the original maximum resolution</param>
        [CLSCompliant(false)]
        public static int FindDMX(int StartDmx, int EndDmx, int StartRange, int EndRange, int Percentage, ResolutionValues MaxResolution, bool ConvertTo8Bit)
        {
            int Result = 0;

            // A percentage of -1 or an empty input range has no proportion to scale by, so the
            // midpoint of the DMX range is used instead; for example 0 and 255 give 127.
            if (Percentage == -1 || StartRange == EndRange)
            {
                Result = StartDmx + ((EndDmx - StartDmx) >> 1);
            }
            else
            {
                if (StartRange < EndRange)
                {
                    // Clamping keeps the result inside the DMX range even when the input falls
                    // outside the range.
                    Percentage = Math.Max(Math.Min(Percentage, EndRange), StartRange);
                }
                else
                {
                    // Descending ranges are clamped with the bounds swapped, so reversed ranges
                    // still work.
                    Percentage = Math.Max(Math.Min(Percentage, StartRange), EndRange);
                }

                // The product is worked out in long so wide DMX spans times range offsets cannot
                // overflow int. For example DMX 0..255 with range 0..100 and a percentage of 50
                // gives 255*50/100 = 127, because integer division truncates.
                Result = (int)((((long)(EndDmx - StartDmx) * (Percentage - StartRange)) / (EndRange - StartRange)) + StartDmx);
            }

            if (ConvertTo8Bit)
            {
                // Scaling to 8 bit happens after interpolation, so the clamping and midpoint rules
                // apply at full resolution.
                Result = ResolutionConverter.ScaleResolution(Result, MaxResolution, ResolutionValues._8_Bit);
            }

            return Result;
        }

        /// <summary>
        /// Calculates a decimal DMX value proportional to the specified input
        /// </summary>
        public static int FindDMX(Function function, int percentage, bool convertTo8bit)
        {
            // Only functions whose parent is an Attribute have a MaxResolution to scale with;
            // anything else gives 0.
            if (function == null || !(function.Parent is Attribute)) return 0;

            // Range values are cast to int, so any fractional part of the range bounds is dropped
            // before scaling.
            return FindDMX(function.DMXStart, function.DMXEnd, (int)function.RangeStart, (int)function.RangeEnd, percentage, ((Attribute)function.Parent).MaxResolution, convertTo8bit);
        }

        /// <summary>
        /// Splits text into tokens separated by spaces or tabs. Text inside double quotes, square
        /// brackets or single quotes becomes one token. A quote left unclosed runs to the end of
        /// the string. Returns null when no token is found.
        /// </summary>
        public static string[] EnclosedString(string Value)
        {
            string[] Result = null;

            int Start = 0;
            int Pointer = 0;
            char[] Search = new char[] { '\"', '[', '\'', ' ', '\t' };

            // Only spaces are trimmed here, so leading tabs are left to the tab case of the loop.
            Value = Value.Trim(' ');

            Pointer = Value.IndexOfAny(Search, 0);
            Result = new string[1];

            // Any text before the first delimiter becomes the first token. The array always keeps
            // one spare slot at the end for the token being built.
            if (Pointer != 0 & Pointer != -1)
            {
                Result[0] = Value.Substring(0, Pointer);
                Array.Resize(ref Result, Result.Length + 1);
            }
            else if (Pointer == -1 && Value.Length > 0)
            {
                Result[0] = Value;
                Array.Resize(ref Result, Result.Length + 1);
            }

            // Each pass leaves Pointer on the next character to examine, or -1 once nothing is
            // left.
            while (Pointer != -1 && Pointer < Value.Length)
            {
                switch (Value.Substring(Pointer, 1))
                {
                    case "\"":
                        Start = Pointer + 1;
                        Pointer = Value.IndexOf(char.ConvertFromUtf32(34), Start);

                        if (Pointer == -1)
                        {
                            Result[Result.Length - 1] = Value.Substring(Start);
                        }
                        else
                        {
                            Result[Result.Length - 1] = Value.Substring(Start, Pointer - Start);
                            // This steps past the closing quote so the next pass starts after it.
                            Pointer++;
                        }
                        break;

                    case "[":
                        Start = Pointer + 1;
                        Pointer = Value.IndexOf("]", Start);

                        if (Pointer == -1)
                        {
                            Result[Result.Length - 1] = Value.Substring(Start);
                        }
                        else
                        {
                            Result[Result.Length - 1] = Value.Substring(Start, Pointer - Start);
                            Pointer++;
                        }

                        break;

                    case "'":
                        Start = Pointer + 1;
                        Pointer = Value.IndexOf("'", Start);

                        if (Pointer == -1)
                        {
                            Result[Result.Length - 1] = Value.Substring(Start);
                        }
                        else
                        {
                            Result[Result.Length - 1] = Value.Substring(Start, Pointer - Start);
                            Pointer++;
                        }

                        break;

                    case " ":
                        // A run of spaces is skipped without producing a token.
                        do
                        {
                            Pointer++;

                            if (Pointer >= Value.Length) break;
                        }
                        while (Value.Substring(Pointer, 1) == " ");

                        break;

                    case "\t":
                        do
                        {
                            Pointer++;

                            if (Pointer >= Value.Length) break;
                        }
                        while (Value.Substring(Pointer, 1) == char.ConvertFromUtf32(9));

                        break;

                    default:
                        // A plain word runs up to the next delimiter, so a quote directly after a
                        // word starts a new token.
                        Start = Pointer;
                        Pointer = Value.IndexOfAny(Search, Start);

                        if (Pointer == -1)
                        {
                            Result[Result.Length - 1] = Value.Substring(Start);
                        }
                        else
                        {
                            Result[Result.Length - 1] = Value.Substring(Start, Pointer - Start);
                        }

                        break;
                }

                // The spare slot grows only when a non-empty token was written, so empty quotes
                // such as "" produce no token.
                if (!string.IsNullOrEmpty(Result[Result.Length - 1])) Array.Resize(ref Result, Result.Length + 1);
            }

            // A single slot means only the empty spare slot exists, which is why empty or
            // all-space input returns null.
            if (Result.Length == 1)
                return null;

            // The trailing spare slot is dropped.
            Array.Resize(ref Result, Result.Length - 1);

            return Result;
        }

        /// <summary>
        /// Searches a sequence of Attribute objects for one with an ID that
        /// matches the specified ID. If a match is found, the target ID is modified to
        /// make it unique and returned as the new ID.
        /// </summary>
        /// <param name="elements">The sequence of elements to search</param>
        /// <param name="id">The target ID</param>
        /// <returns>The allocated unique ID</returns>
        public static string AllocateAttributeId(IEnumerable<Attribute> elements, string id)
        {
            int Increment = 1;
            string uniqueId = id;

            // Suffixes count up from 1, so when "Dim" and "Dim1" are both taken the result is
            // "Dim2". The comparison is case-sensitive, and elements is enumerated again on every
            // try.
            while (elements.Any(item => item.Id == uniqueId))
            {
                uniqueId = id + Increment;
                Increment++;
            }

            return uniqueId;
        }
    }
}
