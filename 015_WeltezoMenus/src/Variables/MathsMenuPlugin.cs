/*
 * Exposes arithmetic, comparison, casting, list and delegate-calling operations as named menu
 * actions, each tagged with a MenuAction attribute that gives its action name and often a delegate
 * type for its signature. The void operations that take a result name (Add, Subtract, Max, Min and
 * the void Equal, NotEqual and GreaterThan) do not return their value; they hand it to the
 * ActionProvider's SetProperty under that name. The other actions return their value directly to
 * the caller. OnRegister replaces the provider, so SetProperty calls go to the provider created
 * there once registration has run. A block of readonly converter instances, each tagged with a
 * MenuPropertyConverter name, is also held here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections;
using System.Xml;
using Weltezo.Menus.Debugger.CustomDebuggers;
using Weltezo.Menus.Language;
using Weltezo.Menus.Maths;
using Weltezo.Menus.Providers;

namespace Weltezo.Menus.Variables
{
    [MenuProvider("Math")]
    public class MathsMenuPlugin : IMenuPlugin
    {
        /// <summary>
        /// Fixed identifier string for this plugin, independent of any instance.
        /// </summary>
        public static string PluginId
        {
            get { return "Weltezo.Menus.Maths"; }
        }

        /// <summary>
        /// Created with the plugin, then disposed and replaced when OnRegister assigns a fresh
        /// provider through the Provider setter.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();
        protected ActionProvider Provider
        {
            get
            {
                return this.actionProvider;
            }
            set
            {
                // The outgoing provider is disposed before the new one is stored, so only the
                // current instance stays live; a null previous value is skipped.
                if (this.actionProvider != null)
                {
                    this.actionProvider.Dispose();
                }

                this.actionProvider = value;
            }
        }

        public void OnRegister(MenuManager menuManager)
        {
            // Assigning through the setter disposes the field-initialised provider; the new one is
            // then given this plugin under the name Math.
            this.Provider = new ActionProvider();
            this.Provider.RegisterProvider(this, "Math");            
        }

        /// <summary>
        /// The plugin reads nothing from the menu XML: these loader members do nothing or return
        /// null, and no schema is supplied.
        /// </summary>
        public void LoadXmlDocument(XmlDocument xmlDoc, MenuLanguage language)
        {
        }

        public IMenuExtension LoadMenuXml(Menu menu, XmlNode node, MenuLanguage language)
        {
            return null;
        }

        public IMenuExtension LoadActionXml(ActionEventsBase item, XmlNode node, MenuLanguage language)
        {
            return null;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Never blocks a menu from being pushed.
        /// </summary>
        public bool CanPushMenu(MenuStack stack, string menuId)
        {
            return true;
        }


        /// <summary>
        /// Signature shared by the result-writing actions: the name of the property to write, then
        /// the two operands.
        /// </summary>
        public delegate void MathsHandler(string result, object x, object y);

        [MenuAction("Add", typeof(MathsHandler))]
        [MenuDebug(typeof(MathOperationDebugger))]
        public void Add(string result, object x, object y)
        {
            // A branch runs only when both operands are boxed as exactly the same type, so an int
            // paired with a double, a long, or a null matches nothing and no property is written;
            // for example int 2 and int 3 write 5.
            if (x is int && y is int)
            {
                this.Provider.SetProperty(result, ((int)x) + ((int)y));
            }
            if (x is float && y is float)
            {
                this.Provider.SetProperty(result, ((float)x) + ((float)y));
            }
            if (x is double && y is double)
            {
                this.Provider.SetProperty(result, ((double)x) + ((double)y));
            }
        }

        [MenuAction("Subtract", typeof(MathsHandler))]
        [MenuDebug(typeof(MathOperationDebugger))]
        public void Subtract(string result, object x, object y)
        {
            if (x is int && y is int)
            {
                // Same type matching as Add; int 10 and int 4 write 6.
                this.Provider.SetProperty(result, ((int)x) - ((int)y));
            }
            if (x is float && y is float)
            {
                this.Provider.SetProperty(result, ((float)x) - ((float)y));
            }
            if (x is double && y is double)
            {
                this.Provider.SetProperty(result, ((double)x) - ((double)y));
            }
        }

        [MenuAction("Max", typeof(MathsHandler))]
        [MenuDebug(typeof(MathOperationDebugger))]
        public void Max(string result, object x, object y)
        {
            if (x is int && y is int)
            {
                // Ints use an inline comparison, so 3 and 7 write 7; floats and doubles go through
                // System.Math.Max.
                this.Provider.SetProperty(result, ((int)x) > ((int)y) ? ((int)x) : ((int)y));
            }
            if (x is float && y is float)
            {
                this.Provider.SetProperty(result, System.Math.Max((float)x, (float)y));
            }
            if (x is double && y is double)
            {
                this.Provider.SetProperty(result, System.Math.Max((double)x, (double)y));
            }
        }

        [MenuAction("Min", typeof(MathsHandler))]
        [MenuDebug(typeof(MathOperationDebugger))]
        public void Min(string result, object x, object y)
        {
            if (x is int && y is int)
            {
                // With equal operands such as 5 and 5, either side of the comparison gives 5.
                this.Provider.SetProperty(result, ((int)x) <= ((int)y) ? ((int)x) : ((int)y));
            }
            if (x is float && y is float)
            {
                this.Provider.SetProperty(result, System.Math.Min((float)x, (float)y));
            }
            if (x is double && y is double)
            {
                this.Provider.SetProperty(result, System.Math.Min((double)x, (double)y));
            }
        }


        [MenuAction("Equal", typeof(MathsHandler))]
        [MenuDebug(typeof(MathOperationDebugger))]
        public void Equal(string result, object x, object y)
        {
            // Writes a bool rather than a number, and unlike the arithmetic actions also accepts
            // two bools. Floating values are compared exactly, so for doubles 0.1 + 0.2 against
            // 0.3 writes false.
            if (x is int && y is int)
            {
                this.Provider.SetProperty(result, ((int)x) == ((int)y));
            }
            if (x is float && y is float)
            {
                this.Provider.SetProperty(result, ((float)x) == ((float)y));
            }
            if (x is double && y is double)
            {
                this.Provider.SetProperty(result, ((double)x) == ((double)y));
            }
            if (x is bool && y is bool)
            {
                this.Provider.SetProperty(result, ((bool)x) == ((bool)y));
            }
        }

        [MenuAction("NotEqual", typeof(MathsHandler))]
        [MenuDebug(typeof(MathOperationDebugger))]
        public void NotEqual(string result, object x, object y)
        {
            if (x is int && y is int)
            {
                // The negation of the void Equal with the same type rules; mismatched types write
                // nothing at all rather than true.
                this.Provider.SetProperty(result, !(((int)x) == ((int)y)));
            }
            if (x is float && y is float)
            {
                this.Provider.SetProperty(result, !(((float)x) == ((float)y)));
            }
            if (x is double && y is double)
            {
                this.Provider.SetProperty(result, !(((double)x) == ((double)y)));
            }
            if (x is bool && y is bool)
            {
                this.Provider.SetProperty(result, !(((bool)x) == ((bool)y)));
            }
        }

        [MenuAction("GreaterThan", typeof(MathsHandler))]
        [MenuDebug(typeof(MathOperationDebugger))]
        public void GreaterThan(string result, object x, object y)
        {
            // Writes a bool; there is no bool branch here, so two bools write nothing.
            if (x is int && y is int)
            {
                this.Provider.SetProperty(result, ((int)x) > ((int)y));
            }
            if (x is float && y is float)
            {
                this.Provider.SetProperty(result, ((float)x) > ((float)y));
            }
            if (x is double && y is double)
            {
                this.Provider.SetProperty(result, ((double)x) > ((double)y));
            }
        }

        [MenuAction("SplitStringList", typeof(Func<string,List<string>>))]
        public List<string> SplitStringList(string list)
        {
            // The splitting rules live in ActionParameter.SplitStringList; this action only
            // forwards the string with the flag set to true.
            return ActionParameter.SplitStringList(list, true);
        }

        /// <summary>
        /// Two operands returning a bool; reused by IsLessThan, IsGreaterThan, IsNotEqual and
        /// ListContains.
        /// </summary>
        public delegate bool IsEqualHandler(object x, object y);

        /// <summary>
        /// This overload returns its answer instead of writing a property, and uses the runtime
        /// type's Equals, so any type can be compared but boxed values of different types differ:
        /// int 1 against double 1.0 gives false.
        /// </summary>
        [MenuAction("IsEqual", typeof(IsEqualHandler))]
        [MenuDebug(typeof(MathOperationDebugger))]
        public bool Equal(object x, object y)
        {
            if (x != null)
            {
                return x.Equals(y);
            }
            else
            {
                // Two nulls count as equal; null against a non-null value does not.
                return y == null;
            }
        }

        [MenuAction("IsLessThan", typeof(IsEqualHandler))]
        [MenuDebug(typeof(MathOperationDebugger))]
        public bool LessThan(object x, object y)
        {
            // Operands must be boxed as the same numeric type for a branch to match.
            if (x is int && y is int)
            {
                return ((int)x) < ((int)y);
            }

            if (x is float && y is float)
            {
                return ((float)x) < ((float)y);
            }

            if (x is double && y is double)
            {
                return ((double)x) < ((double)y);
            }

            // Reached for mismatched or unsupported types and for nulls, for example an int
            // compared with a float.
            throw new ArgumentException("Arguments must be int, float or double for IsLessThan()");            
        }

        [MenuAction("IsGreaterThan", typeof(IsEqualHandler))]
        [MenuDebug(typeof(MathOperationDebugger))]
        public bool GreaterThan(object x, object y)
        {
            // Mirrors LessThan with the comparison reversed, throwing for the same inputs.
            if (x is int && y is int)
            {
                return ((int)x) > ((int)y);
            }

            if (x is float && y is float)
            {
                return ((float)x) > ((float)y);
            }

            if (x is double && y is double)
            {
                return ((double)x) > ((double)y);
            }

            throw new ArgumentException("Arguments must be int, float or double for IsGreaterThan()");            
        }

        [MenuAction("String.StartsWith", typeof(Func<string, string,bool>))]
        public bool StartsWith(string x, string y)
        {
            // A null x gives false without calling StartsWith; the match uses the current culture,
            // as string.StartsWith(string) does.
            return x != null && x.StartsWith(y);
        }

        [MenuAction("String.EndsWith", typeof(Func<string, string, bool>))]
        public bool EndsWith(string x, string y)
        {
            // Same null handling and culture rules as StartsWith.
            return x != null && x.EndsWith(y);
        }

        public delegate bool IsEqualAndEqualHandler(object x1, object y1, object x2, object y2);

        [MenuAction("IsEqualAndIsEqual", typeof(IsEqualAndEqualHandler))]
        [MenuDebug(typeof(MathOperationDebugger))]
        public bool EqualAndEqual(object x1, object y1, object x2, object y2)
        {
            // Both pairs use the object overload of Equal; because of && the second pair is not
            // compared when the first pair differs.
            return (this.Equal(x1, y1) && this.Equal(x2, y2));
        }

        [MenuAction("IsNotEqual", typeof(IsEqualHandler))]
        [MenuDebug(typeof(MathOperationDebugger))]
        public bool NotEqual(object x, object y)
        {
            // The exact negation of IsEqual: null against null gives false, null against a value
            // gives true.
            if (x == null)
            {
                return y != null;
            }
            else
            {
                return !x.Equals(y);
            }
        }

        /// <summary>
        /// Two operands plus a precision, the number of decimal places used when comparing floating
        /// values.
        /// </summary>
        public delegate bool IsEqualFloatHandler(object x, object y, object precision);

        [MenuAction("IsNotEqual.Float", typeof(IsEqualFloatHandler))]
        [MenuDebug(typeof(MathOperationDebuggerWithPrecision))]
        public bool NotEqualFloat(object x, object y, object precision)
        {
            // Only an int precision is accepted. Any other precision, or operands of differing or
            // other types, gives false, meaning the values count as equal.
            if (precision is int)
            {
                // Ints are compared exactly and the precision is ignored.
                if (x is int && y is int)
                {
                    if (x == null)
                    {
                        return y != null;
                    }
                    else
                    {
                        return !x.Equals(y);
                    }
                }
                else
                if (x is float && y is float)
                {
                    if (x == null)
                    {
                        return y != null;
                    }
                    else
                    {
                        // Both floats are rounded to precision decimal places, midpoints away from
                        // zero, before comparing: precision 2 turns 1.234 and 1.2349 into 1.23 and
                        // 1.23, so the result is false. Math.Round has no float overload, so the
                        // values are rounded as doubles and cast back, and a precision outside 0
                        // to 15 makes Math.Round throw ArgumentOutOfRangeException.
                        return !((float)System.Math.Round((float)x, (int)precision, MidpointRounding.AwayFromZero)).Equals((float)System.Math.Round((float)y, (int)precision, MidpointRounding.AwayFromZero));
                    }
                }
                else
                if (x is double && y is double)
                {
                    if (x == null)
                    {
                        return y != null;
                    }
                    else
                    {
                        // Same rounding for doubles: with precision 0, 2.5 rounds away from zero
                        // to 3, so 2.5 and 3.0 count as equal and the result is false.
                        return !((double)System.Math.Round((double)x, (int)precision, MidpointRounding.AwayFromZero)).Equals((double)System.Math.Round((double)y, (int)precision, MidpointRounding.AwayFromZero));
                    }
                }

                // Reached when precision is an int but the operands are not a matching pair of
                // int, float or double.
                return false;
            }

            return false;
        }

        public delegate bool IsEnumEqualHandler(object x, string enumValue);

        [MenuAction("IsEnumEqual", typeof(IsEnumEqualHandler))]
        [MenuDebug(typeof(MathEnumDebugger))]
        public bool EnumEqual(object x, string enumValue)
        {
            if (x == null)
            {
                // A null x matches a null or empty name or the literal text null.
                return string.IsNullOrEmpty(enumValue) || enumValue == "null";
            }
            else
            {
                // Compares the enum's ToString name ordinally and case-sensitively, so a value Red
                // matches "Red" but not "red"; a value that is not an enum is compared through its
                // own ToString the same way.
                return x.ToString() == enumValue;
            }
        }

        [MenuAction("IsEnumNotEqual", typeof(IsEnumEqualHandler))]
        [MenuDebug(typeof(MathEnumDebugger))]
        public bool EnumNotEqual(object x, string enumValue)
        {
            // Plain negation, so a null x against "Red" gives true.
            return !this.EnumEqual(x, enumValue);
        }

        /// <summary>
        /// Each converter is built once with the plugin and kept in a readonly field tagged with
        /// the name given in its MenuPropertyConverter attribute.
        /// </summary>
        [MenuPropertyConverter("NotConverter")]
        private readonly NotConverter overlapConverter = new NotConverter();

        [MenuPropertyConverter("PercentageConverter")]
        private readonly PercentageConverter percentageConverter = new PercentageConverter();

        [MenuPropertyConverter("IsNullConverter")]
        private readonly IsNullConverter isNullConverter = new IsNullConverter();

        [MenuPropertyConverter("EqualityConverter")]
        private readonly EqualityConverter equalityConverter = new EqualityConverter();

        [MenuPropertyConverter("EnumAsStringEqualityConverter")]
        private readonly EnumAsStringEqualityConverter stringEqualityConverter = new EnumAsStringEqualityConverter();

        [MenuPropertyConverter("AllConverter")]
        private readonly AllConverter allConverter = new AllConverter();

        [MenuPropertyConverter("IffEqualConverter")]
        private readonly IffEqualConverter iffEqualConverter = new IffEqualConverter();

        [MenuPropertyConverter("DisplayNameConverter")]
        private readonly MenuPropertyDisplayNameConverter displayNameConverter = new MenuPropertyDisplayNameConverter();

        [MenuPropertyConverter("LevelAbsoluteConverter")]
        private readonly LevelAdjustAbsoluteConverter levelAbsoluteConverter = new LevelAdjustAbsoluteConverter();

        [MenuPropertyConverter("LevelDeltaConverter")]
        private readonly LevelAdjustDeltaConverter levelDeltaConverter = new LevelAdjustDeltaConverter();

        [MenuPropertyConverter("LevelMatchConverter")]
        private readonly LevelAdjustMatchConverter levelMatchConverter = new LevelAdjustMatchConverter();

        [MenuPropertyConverter("EnumConverter")]
        private readonly EnumConverter enumConverter = new EnumConverter();

        [MenuAction("ListContains", typeof(IsEqualHandler))]
        [MenuDebug(typeof(MathListContainsDebugger))]
        public bool ListContains(object x, object y)
        {
            // An IList is checked through its own Contains. Other enumerables are walked with
            // object.Equals, which tolerates null elements, and anything else, including a null x,
            // gives false. A string x is enumerable, so it is searched character by character and
            // y must be a char to match.
            IList list = x as IList;
            if (list != null)
            {
                return list.Contains(y);
            }

            IEnumerable enumerable = x as IEnumerable;
            if (enumerable != null)
            {
                foreach (var element in enumerable)
                {
                    if (object.Equals(element, y))
                    {
                        return true;
                    }
                }

                return false;
            }

            return false;
        }

        [MenuAction("ToString", typeof(Func<object, string>))]
        [MenuDebug(typeof(VoidDebugger))]
        public string ToString(object value)
        {
            return value.ToString();
        }

        [MenuAction("Size.GetWidth")]
        public int SizeGetWidth(Size size)
        {
            // Reads the width of a System.Drawing.Size passed by value.
            return size.Width;
        }

        [MenuAction("Size.GetHeight")]
        public int SizeGetHeight(Size size)
        {
            return size.Height;
        }

        [MenuAction("Cast.ToInteger")]
        [MenuDebug(typeof(VoidDebugger))]
        public int ToInteger(object value)
        {
            // Convert.ToInt32 rounds fractional values to the nearest even number, so 2.5 gives 2
            // and 3.5 gives 4. A null gives 0, strings are parsed, and values out of int range
            // throw OverflowException.
            return System.Convert.ToInt32(value);
        }

        [MenuAction("Cast.ToString")]
        [MenuDebug(typeof(VoidDebugger))]
        public string CastToString(object value)
        {
            // A direct cast, not a conversion: a null passes through as null and any non-string
            // value throws InvalidCastException; the ToString action is the converting form.
            return (string)value;
        }

        [MenuAction("Cast.ToSingle")]
        [MenuDebug(typeof(VoidDebugger))]
        public float CastToFloat(object value)
        {
            // Converts through Convert.ToSingle, so a null gives 0 and numeric strings are parsed.
            return System.Convert.ToSingle(value);
        }

        [MenuAction("Cast.ToDouble")]
        [MenuDebug(typeof(VoidDebugger))]
        public double CastToDouble(object value)
        {
            return System.Convert.ToDouble(value);
        }

        [MenuAction("ToIntegerList", "Convert a comma seperated string to a list of integers.")]
        public List<int> ToIntegerList(string argList)
        {
            // Splits on commas without trimming, but int.TryParse accepts surrounding spaces, so
            // "1, 2,x,3" gives 1, 2 and 3 and the x is dropped silently; an empty string yields an
            // empty list.
            string[] parts = argList.Split(',');
            var intList = new List<int>();

            int i;
            foreach (string part in parts)
            {
                if (int.TryParse(part, out i))
                {
                    intList.Add(i);
                }
            }

            return intList;
        }

        [MenuAction("ToEnum", typeof(Func<string, string, string, Enum>))]
        public Enum ToEnum(string assemblyName, string typeName, string value)
        {
            // Parsing goes through ActionParameter.ParseValue with a throwaway id and the given
            // type and assembly names; the parsed Value is then cast to Enum, so a non-enum result
            // throws InvalidCastException.
            return (Enum)ActionParameter.ParseValue("temp", value, null, typeName, assemblyName).Value;
        }

        [MenuAction("InvokeStringDelegate", typeof(Action<Action<string>, string>))]
        public void InvokeStringDelegate(Action<string> command, string parameterValue)
        {
            // A null command is skipped silently; the other Invoke actions follow the same pattern
            // and differ only in the arguments they forward.
            if (command != null)
            {
                command(parameterValue);
            }
        }

        [MenuAction("InvokeDoubleDelegate", typeof(Action<Action<double>, double>))]
        public void InvokeDoubleDelegate(Action<double> command, double parameterValue)
        {
            if (command != null)
            {
                command(parameterValue);
            }
        }

        [MenuAction("InvokeIntegerDelegate", typeof(Action<Action<int>, int>))]
        public void InvokeIntegerDelegate(Action<int> command, int parameterValue)
        {
            if (command != null)
            {
                command(parameterValue);
            }
        }

        [MenuAction("InvokeWheelDoubleDelegate")]
        public void InvokeWheelDoubleDelegate(Action<double, int, bool, double> command, double parameterValue, int wheelIndex, bool shiftEnabled, double timeDelta)
        {
            if (command != null)
            {
                // Forwards all four values to the command in the order they were received.
                command(parameterValue, wheelIndex, shiftEnabled, timeDelta);
            }
        }

        [MenuAction("InvokeWheelIntegerDelegate", typeof(Action<Action<int,int>, int, int>))]
        public void InvokeWheelIntegerDelegate(Action<int, int> command, int parameterValue, int wheelIndex)
        {
            if (command != null)
            {
                command(parameterValue, wheelIndex);
            }
        }

        [MenuAction("InvokeDelegate", typeof(Action<Action>))]
        public void InvokeDelegate(Action command)
        {
            if (command != null)
            {
                command();
            }
        }

        [MenuAction("DeltaAdjust", typeof(Func<float, float, bool, LevelAdjust>))]
        public LevelAdjust DeltaAdjust(float delta, float speed, bool scaleLevel)
        {
            // The speed scales the delta before LevelAdjust.Delta sees it: delta 0.5 with speed 4
            // passes 2.0, and scaleLevel is passed through unchanged.
            return LevelAdjust.Delta(delta * speed, scaleLevel);
        }

        [MenuAction("LevelMatchAdjust", typeof(Func<float?, float, LevelAdjust>))]
        public LevelAdjust LevelMatchAdjust(float? lastLevel, float newLevel)
        {
            // The last level may be null and is passed through as is.
            return LevelAdjust.LevelMatch(lastLevel, newLevel);
        }

        [MenuAction("AbsoluteAdjust", typeof(Func<float, LevelAdjust>))]
        public LevelAdjust AbsoluteAdjust(float newLevel)
        {
            return LevelAdjust.Absolute(newLevel);
        }

        [MenuAction("GetCurrentTimeStamp")]
        public DateTime GetCurrentTimeStamp()
        {
            // Returns local time, so the value carries DateTimeKind.Local.
            return DateTime.Now;
        }
   }
}
