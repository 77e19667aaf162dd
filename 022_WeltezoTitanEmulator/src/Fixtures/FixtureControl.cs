/*
 * Holds one control of a fixture: LoadFromPersonality builds its functions from a personality
 * attribute, then its default values from those functions, then three levels from the power-on
 * default. SetValue and IncrementValue change only LiveLevel and then post a record holding copies
 * of all three levels through EmulatorHub.NotificationManager, which is static, so a hub must have
 * been started first. Clone and the ControlValue Clone extension give callers copies that share no
 * level or range object with the control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.Personality;

namespace Weltezo.TitanEmulator.Fixtures
{
    class FixtureControl : FixtureControlInformation
    {
        public int ParentFixtureId { get; set; }

        /// <summary>
        /// Set only by LoadFromPersonality; a control built through Load keeps it null, and
        /// GetDefaultValues then returns null.
        /// </summary>
        ControlDefaultValues defaultValues;
        List<FixtureControlFunction> functions = new List<FixtureControlFunction>();

        public FixtureControl()
        {
            // Gives each of the three level slots its own ControlValue so none start out shared.
            for (int i = 0; i < 3; i++)
                Levels[i] = new ControlValue();
        }

        /// <summary>
        /// Only LiveLevel is written, whatever programmer says. The scaled value is taken; the
        /// display value follows from it on the control's own range.
        /// </summary>
        internal void SetValue(ControlValue value, bool programmer)
        {

            LiveLevel.FunctionId = value.FunctionId;
            LiveLevel.RangeValue.ScaledValue = value.RangeValue.ScaledValue;
            PostControlChanged();
        }



        void PostControlChanged()
        {
            // The levels are cloned so later changes to this control do not alter a record already
            // posted.
            FixtureControlData data = new FixtureControlData(ChangeType.StaticValueChange, ParentFixtureId, Id, new ControlValue[] { this.LiveLevel.Clone(), this.BlindLevel.Clone(), this.ABLevel.Clone() },
                                                           new AcwPlaybackIdPair(this.ActivePlayback, ActiveCue),
                                                           unchecked((AcwTrackingType)(-1)), 0);

            EmulatorHub.NotificationManager.PostControlChanged(data);
        }
        /// <summary>
        /// Sets only Name, from the id attribute, and Id, from that name; functions, defaults,
        /// Group and levels are left as they are.
        /// </summary>
        internal void Load(XPathNavigator controlNode, IdManager idManager)
        {
            var idpath = controlNode.SelectSingleNode("@id");
            this.Name = idpath.Value;
            this.Id = idManager.StringToId(Name);
        }

        internal void LoadFromPersonality(ModeAttribute attribute, IdManager idManager)
        {
            Id = idManager.StringToId(attribute.Id);
            Name = attribute.Name;

            // Each letter found anywhere in the string adds its flag, e.g. IC gives Intensity plus
            // Colour; the search is case-sensitive and other letters add nothing.
            this.Group = ConvertStringToAttributeGroupInTerribleWay(attribute.RootAttribute.Group);
            Wheel = ModeAttribute.BuildWheelIndex(attribute.Page, attribute.Bank, attribute.Wheel);

            foreach (Function pff in attribute.RootAttribute.Functions)
            {
                var ff = new FixtureControlFunction() { ControlId = Id };
                ff.LoadFromPersonality(pff);
                functions.Add(ff);
            }

            // Functions are loaded first because every default is looked up among them; a default
            // naming a function id that is neither -1 nor in the list throws
            // IndexOutOfRangeException.
            this.defaultValues = new ControlDefaultValues()
            {
                ControlId = Id,
                PowerOn = this.GetControlValueFromFunctionAndRange(attribute.RootAttribute.PowerOn, attribute.RootAttribute.PowerOnAt),
                Locate = this.GetControlValueFromFunctionAndRange(attribute.RootAttribute.Locate, attribute.RootAttribute.LocateAt),
                Lowlight = this.GetControlValueFromFunctionAndRange(attribute.RootAttribute.Lowlight, attribute.RootAttribute.LowlightAt),
                Hilight = this.GetControlValueFromFunctionAndRange(attribute.RootAttribute.Highlight, attribute.RootAttribute.HighlightAt),
                Clear = this.GetControlValueFromFunctionAndRange(attribute.RootAttribute.Clear, attribute.RootAttribute.ClearAt)
            };

            // All three levels start from separate copies of the power-on value, so changing one
            // does not change the others; with no power-on value they start at zero.
            var powerOn = defaultValues.PowerOn ?? new ControlValue(0, new AcwRangeValue());
            Levels = new ControlValue[] { powerOn.Clone(), powerOn.Clone(), powerOn.Clone() };
        }

        private ControlValue GetControlValueFromFunctionAndRange(int functionId, float rangeValue)
        {
            // -1 marks a default the personality does not give, and yields null.
            if (functionId == -1)
                return null;
            FixtureControlFunction function = GetFunction(functionId);

            if (function == null)
            {
                throw new IndexOutOfRangeException("Request for unkown function id");
            }

            // rangeValue is on the function's display range; an inverted function runs from its
            // max down to its min.
            var range = function.Invert
                ? new AcwRangeValue { StartValue = function.MaxValue, EndValue = function.MinValue }
                : new AcwRangeValue { StartValue = function.MinValue, EndValue = function.MaxValue };
            if (range.EndValue != range.StartValue)
            {
                // E.g. a function from 0 to 100 with rangeValue 25 gives (25 - 0) / (100 - 0) =
                // 0.25; if inverted, start 100 and end 0 give (25 - 100) / (0 - 100) = 0.75. Equal
                // ends would divide by zero, so ScaledValue is then left unset.
                range.ScaledValue = (rangeValue - range.StartValue) / (range.EndValue - range.StartValue);
            }
            return new ControlValue(functionId, range);
        }

        FixtureControlFunction GetFunction(int functionId)
        {
            // First function with that id, or null when none matches.
            var q = from f in functions
                    where f.Id == functionId
                    select f;
            return q.FirstOrDefault();
        }

        AcwRecordMask ConvertStringToAttributeGroupInTerribleWay(string strGroup)
        {
            int mask = 0;
            if (strGroup.IndexOf("I") >= 0)
                mask |= (int)AcwRecordMask.Intensity;
            if (strGroup.IndexOf("P") >= 0)
                mask |= (int)AcwRecordMask.Position;
            if (strGroup.IndexOf("C") >= 0)
                mask |= (int)AcwRecordMask.Colour;
            if (strGroup.IndexOf("G") >= 0)
                mask |= (int)AcwRecordMask.Gobo;
            if (strGroup.IndexOf("B") >= 0)
                mask |= (int)AcwRecordMask.Beam;
            if (strGroup.IndexOf("E") >= 0)
                mask |= (int)AcwRecordMask.Effect;
            if (strGroup.IndexOf("S") >= 0)
                mask |= (int)AcwRecordMask.Special;
            return (AcwRecordMask)mask;
        }

        internal FixtureControlFunctionsList GetFunctions(bool useCurrentControlCondition)
        {
            // The list is new on each call but holds this control's own function objects, so a
            // change to one reaches the control.
            var functionsList = new FixtureControlFunctionsList()
                                    {
                                        ControlId = this.Id,
                                        Functions = new List<FixtureControlFunctionInformation>(from f in functions select f as FixtureControlFunctionInformation)
                                    };
            return functionsList;
        }

        internal ControlDefaultValues GetDefaultValues()
        {
            // Returns the stored object itself, not a copy.
            return defaultValues;
        }

        public FixtureControlInformation Clone()
        {
            // Levels go through the ControlValue Clone extension and ChannelOffsets into a new
            // list; the functions and default values are not carried over.
            FixtureControlInformation clone = new FixtureControlInformation()
            {
                Id = Id,
                Wheel = Wheel,
                Name = Name,
                Levels = new ControlValue[] { this.LiveLevel.Clone(), this.BlindLevel.Clone(), this.ABLevel.Clone() },
                Group = Group,
                Inverted = Inverted,
                Frozen = Frozen,
                ActiveCue = ActiveCue,
                ActivePlayback = ActivePlayback,
                ChannelOffsets = new List<int>(ChannelOffsets)
            };

            return clone;
        }

        internal void IncrementValue(float value, double timeDelta)
        {
            // The value is read as a percentage of the scaled range, e.g. 10 adds 0.1; the sum is
            // not bounded here.
            this.LiveLevel.RangeValue.ScaledValue += value / 100.0f;
            PostControlChanged();
        }
    }

    public static class ControlValueExtensions
    {
        /// <summary>
        /// Copies the function id and the range's start, end and scaled value into a fresh
        /// AcwRangeValue.
        /// </summary>
        public static ControlValue Clone(this ControlValue source)
        {
            var range = source.RangeValue;
            return new ControlValue(source.FunctionId, new AcwRangeValue { ScaledValue = range.ScaledValue, StartValue = range.StartValue, EndValue = range.EndValue });
        }
    }
}
