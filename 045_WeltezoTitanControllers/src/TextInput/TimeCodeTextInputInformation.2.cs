/*
 * Edits a timecode of hours, minutes, seconds and frames one section at a time. Typed digits and
 * dots build up an insert buffer. On each change, a regex chosen for the active section splits the
 * buffer into up to four numbers, which are written into the time. The last number lands in the
 * active section and earlier numbers fill the sections to its left. A pending replace is modelled
 * as a two-character selection, and the cursor is recomputed from the active section after each
 * change.
 */
using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Menus.TextInput;
using System.Text.RegularExpressions;
using Weltezo.Menus.ActionItems;

namespace Weltezo.Titan.Controllers.TextInput
{
    /// <summary>
    /// Used for Timecode parameters
    /// </summary>
    public class TimecodeTextInputInformation : BaseTextInputInformation
    {
        public enum TimecodeSections
        {
            /// <summary>
            /// The values 0 to 3 order the sections left to right. The cursor arithmetic and the
            /// section shifting in OnInsertBufferChanged depend on this order.
            /// </summary>
            Hours=0, Minutes=1, Seconds=2, Frames=3
        }

        private TimecodeSections activeSection;
        private TimecodeTime time = TimecodeTime.Zero;
        private string insertBuffer = string.Empty;

        /// <summary>
        /// Only the Hours pattern has a greedy first group, so from Hours all leading digits stay
        /// one hours value ("123" gives 123). The lazy patterns let later groups take up to two
        /// digits each.
        /// </summary>
        private Regex splitSectionsFromHours = new Regex(@"(\d{0,})\.{0,1}(\d{0,2}?)\.{0,1}(\d{0,2}?)(\.(\d{0,2}?))?$");
        private Regex splitSections = new Regex(@"(\d{0,}?)\.{0,1}(\d{0,2}?)\.{0,1}(\d{0,2}?)(\.(\d{0,2}?))?$");
        private Regex splitSectionsFromFrames = new Regex(@"(\d{0,}?)\.{0,1}(\d{0,2}?)\.{0,1}(\d{0,2}?)\.{0,1}(\d{0,2}?)$");

        public TimecodeTextInputInformation()
            : base(@"^[0-9\.]*$", true, true)
        {
            ActiveSection = TimecodeSections.Seconds;
        }

        public override void OnFocus()
        {
            ActiveSection = TimecodeSections.Seconds;
            base.OnFocus();
        }

        public virtual TimecodeTime Time
        {
            get
            {
                return time;
            }
        }

        public override string Text
        {
            get
            {
                return Time.ToString();
            }
            set
            {
                time = TimecodeTime.Parse(value, Time.FrameRate);
            }
        }

        public TimecodeSections ActiveSection
        {
            get
            {
                return activeSection;
            }
            set
            {
                if (activeSection != value)
                {
                    activeSection = value;
                    SyncCursorPosToActiveSection();
                }
            }
        }

        /// <summary>
        /// The position is the end of the active section: the hours digits, plus one separator and
        /// the digits (at least two, from D2) of each later section up to the active one. With
        /// Seconds active and two-digit values this gives 2+3+3 = 8. A pending replace moves back
        /// two so the selection covers that section.
        /// </summary>
        private void SyncCursorPosToActiveSection()
        {
            int pos = 0;

            if (ActiveSection < TimecodeSections.Hours || ActiveSection > TimecodeSections.Frames)
            {
                throw new ObvolinExpertPanelException("Unknown active section type");
            }

            if (ActiveSection >= TimecodeSections.Frames)
            {
                pos++;
                pos += Time.Frames.ToString("D2").Length;
            }

            if (ActiveSection >= TimecodeSections.Seconds)
            {
                pos++;
                pos += Time.Seconds.ToString("D2").Length;
            }

            if (ActiveSection >= TimecodeSections.Minutes)
            {
                pos++;
                pos += Time.Minutes.ToString("D2").Length;
            }

            pos += Time.Hours.ToString("D2").Length;

                CursorPos = PendingReplace ? pos - 2 : pos;
        }

        /// <summary>
        /// The value is not stored separately. It is true whenever a selection exists, and setting
        /// it selects two characters or none and re-places the cursor.
        /// </summary>
        public override bool PendingReplace
        {
            get
            {
                return SelectionLength > 0;
            }
            set
            {
                if (value != PendingReplace)
                {
                    SelectionLength = value ? 2 : 0;
                    SyncCursorPosToActiveSection();
                }
            }
        }

        public override void MoveCursorLeft()
        {
            if (ActiveSection != TimecodeSections.Hours)
            {
                ActiveSection--;
                InsertBuffer = string.Empty;
                // Emptying the buffer drops the digits typed for the previous section before the
                // new section is selected for replacement.
                PendingReplace = true;
            }
        }

        public override void MoveCursorRight()
        {
            if (ActiveSection != TimecodeSections.Frames)
            {
                ActiveSection++;
                InsertBuffer = string.Empty;
                PendingReplace = true;
            }
        }

        public override void MoveCursorToStart()
        {
            ActiveSection = TimecodeSections.Hours;
        }

        public override void MoveCursorToEnd()
        {
            ActiveSection = TimecodeSections.Frames;
        }

        /// <summary>
        /// With a pending replace, the typed text starts a new buffer. Otherwise it is appended to
        /// the existing buffer.
        /// </summary>
        public override void InsertText(string insertText)
        {
            if (PendingReplace)
            {
                ReplaceText(insertText);
            }
            else
            {
                InsertBuffer += insertText;
            }
        }

        public override void ReplaceText(string newText)
        {
            InsertBuffer = newText;
        }

        /// <summary>
        /// Only a pending replace is acted on, by zeroing the active section. Otherwise the key has
        /// no effect.
        /// </summary>
        public override void DeleteLeft()
        {
            if (PendingReplace)
            {
                SetActiveSectionValue(0);
            }
        }

        /// <summary>
        /// Zeroing every section, then emptying the buffer and re-selecting Seconds, leaves Seconds
        /// ready to be replaced by the next key.
        /// </summary>
        public override void Clear()
        {
            SetSectionValue(TimecodeSections.Hours, 0);
            SetSectionValue(TimecodeSections.Minutes, 0);
            SetSectionValue(TimecodeSections.Seconds, 0);
            SetSectionValue(TimecodeSections.Frames, 0);

            ActiveSection = TimecodeSections.Seconds;
            SyncCursorPosToActiveSection();
            
            InsertBuffer = string.Empty;
            PendingReplace = true;
        }

        protected string InsertBuffer
        {
            get
            {
                return insertBuffer;
            }
            set
            {
                // Text that fails the mask, such as a letter, is ignored and the buffer stays as
                // it was. An accepted change ends the pending replace, restarts the replace timer
                // and re-applies the whole buffer to the time.
                if (insertBuffer != value && MaskRegex.IsMatch(value))
                {
                    insertBuffer = value;
                    PendingReplace = false;
       base.ResetReplaceTimer();
                    OnInsertBufferChanged();
                }
            }
        }

        private void OnInsertBufferChanged()
        {
            var workingSection = ActiveSection;

            List<int> values = new List<int>();

            Match m;

            

            var workingBuffer = InsertBuffer;

            // A trailing dot is completed with 0 so that it opens a new section. With Seconds
            // active, "12." becomes "12.0" and is read as minutes 12, seconds 0, instead of
            // seconds 12.
            if (workingBuffer.EndsWith("."))
                workingBuffer += "0";

            switch (ActiveSection)
            {
                case TimecodeSections.Hours:
                    m = splitSectionsFromHours.Match(workingBuffer);
                    break;
                case TimecodeSections.Frames:
                    m = splitSectionsFromFrames.Match(workingBuffer);
                    break;
                default:
                    m = splitSections.Match(workingBuffer);
                    break;
            }

            var groups = m.Groups;

            int qty = groups.Count;

            int intValue = 0;

            // Group 0 is the whole match and is skipped. Failed or empty groups, and the dotted
            // outer group (which does not parse as an integer), add nothing.
            for (int i = 1; i < qty; i++)
            {
                var group = groups[i];
                if (group.Success && group.Length > 0 && Int32.TryParse(group.Value, out intValue ))
                {
                    values.Add(intValue);
                }
            }

            // When there are more numbers than sections up to the active one, the end point moves
            // right so that the first number still starts at Hours. For example, four numbers with
            // Seconds active fill Hours through Frames.
            if (values.Count > (int)ActiveSection + 1)
            {
                workingSection += values.Count - ((int)ActiveSection + 1);
            }

            // Steps back so the numbers end on the target section. With Seconds active, "123"
            // yields 1 and 23, giving minutes 1 and seconds 23.
            workingSection -= values.Count - 1;

            for (int i = 0; i < values.Count; i++)
            {
                SetSectionValue(workingSection, values[i]);

                int tempInt = (int)workingSection;
                tempInt++;
                workingSection = (TimecodeSections)tempInt;
            }

            SyncCursorPosToActiveSection();

            OnUpdated();
        }

        private void SetSectionValue(TimecodeSections workingSection, int value)
        {
            switch (workingSection)
            {
                case TimecodeSections.Hours:
                    // Writes go through the Time property, so in a subclass that overrides Time
                    // they land on the object it returns.
                    Time.Hours = value;
                    break;
                case TimecodeSections.Minutes:
                    Time.Minutes = value;
                    break;
                case TimecodeSections.Seconds:
                    Time.Seconds = value;
                    break;
                case TimecodeSections.Frames:
                    Time.Frames = value;
                    break;
                default:
                    throw new ObvolinExpertPanelException("Error in software, unkown time section value " + workingSection);
            }
        }

        private void SetActiveSectionValue(int value)
        {
            SetSectionValue(ActiveSection, value);
            SyncCursorPosToActiveSection();
        }
    }
}
