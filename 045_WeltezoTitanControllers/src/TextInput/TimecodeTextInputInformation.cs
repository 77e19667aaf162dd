/*
 * Timecode editor whose cursor and selection move by section (hours, minutes, seconds, frames)
 * rather than by character. Typed characters collect in an insert buffer. Each accepted change
 * splits the buffer with one of six regexes, chosen by the active section and by whether frames
 * need three digits at 240 fps. The numbers are written into Time's sections so that the last one
 * lands on the active section. SyncCursorPosToActiveSection turns the active section into a cursor
 * position and selection in the text. PendingReplace is stored as SelectionLength: while a section
 * is selected, the next input replaces the buffer.
 */
using System;
using System.Text.RegularExpressions;
using Weltezo.Acw.Titan;
using Weltezo.Menus.TextInput;
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.TextInput
{
	public class TimecodeTextInputInformation : BaseTextInputInformation
	{
		public enum TimecodeSections { Hours, Minutes, Seconds, Frames }

		/// <summary>
		/// Each pattern reads up to four digit runs separated by '.' or ':' up to the end of the
		/// text. The FromHours forms take the first run greedily and the others lazily; the
		/// FromFrames forms match a bare '.' before the last run. The ThreeDigit forms allow three
		/// frame digits. The optional "(\.ff)" group also captures its dot, and that text fails
		/// int.TryParse, so only the inner digits are counted.
		/// </summary>
		private static Regex splitSectionsFromHours = new Regex(@"(\d{0,})[\.:]?(\d{0,2}?)[\.:]?(\d{0,2}?)(\.(\d{0,2}?))?$");
		private static Regex splitSections = new Regex(@"(\d{0,}?)[\.:]?(\d{0,2}?)[\.:]?(\d{0,2}?)(\.(\d{0,2}?))?$");
		private static Regex splitSectionsFromFrames = new Regex(@"(\d{0,}?)[\.:]?(\d{0,2}?)[\.:]?(\d{0,2}?)\.?(\d{0,2}?)$");

		private static Regex splitSectionsFromHoursThreeDigitFrameRate = new Regex(@"(\d{0,})[\.:]?(\d{0,2}?)[\.:]?(\d{0,2}?)(\.(\d{0,3}?))?$");
		private static Regex splitSectionsThreeDigitFrameRate = new Regex(@"(\d{0,}?)[\.:]?(\d{0,2}?)[\.:]?(\d{0,2}?)(\.(\d{0,3}?))?$");
		private static Regex splitSectionsFromFramesThreeDigitFrameRate = new Regex(@"(\d{0,}?)[\.:]?(\d{0,2}?)[\.:]?(\d{0,2}?)\.?(\d{0,3}?)$");

		private TimecodeSections activeSection;
		private TimecodeTime time = TimecodeTime.Zero;
		private string insertBuffer = string.Empty;

		/// <summary>
		/// The mask admits only digits, '.' and ':'; InsertBuffer refuses any value that does not
		/// match it.
		/// </summary>
		public TimecodeTextInputInformation()
			: base(@"^[0-9\.:]*$", true, true)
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
			get { return time; }
		}

		protected bool IsThreeDigitFrameRate
		{
			// Only 240 fps switches the cursor width and regex choice to three frame digits.
			get { return Time.FrameRate == AcwFrameRate.Fps240; }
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
					SyncCursorPosToActiveSection(SelectionLength, true);
				}
			}
		}

		/// <summary>
		/// Walks from the active section back to hours through goto case, adding each section's
		/// width plus one separator, which gives the end of the active section. The cursor is
		/// placed at that end minus the selection length. Example: Seconds of 01:02:03 gives 3 + 3
		/// + 2 = 8; with selection 2 the cursor is 6, covering "03".
		/// </summary>
		private void SyncCursorPosToActiveSection(int selectionLength, bool updateSelectionLength)
		{
			int pos = 0;

			// Any positive selection becomes the whole section: 2 characters, or 3 for three-digit
			// frames.
			if (selectionLength > 0) selectionLength = 2;

			switch (ActiveSection)
			{
				case TimecodeSections.Frames:
					pos++; // the '.'
					if (IsThreeDigitFrameRate)
					{
						pos += 3;
						if (selectionLength > 0) selectionLength = 3;
					}
					else
					{
						// D2 only pads, so values of 100 or more widen the section; hours of 123
						// add 3 rather than 2.
						pos += string.Format("{0:D2}", Time.Frames).Length;
					}
					goto case TimecodeSections.Seconds;
				case TimecodeSections.Seconds:
					pos++; // the ':'  or '.'
					pos += string.Format("{0:D2}", Time.Seconds).Length;
					goto case TimecodeSections.Minutes;
				case TimecodeSections.Minutes:
					pos++; // the ':' or '.'
					pos += string.Format("{0:D2}", Time.Minutes).Length;
					goto case TimecodeSections.Hours;
				case TimecodeSections.Hours:
					pos += string.Format("{0:D2}", Time.Hours).Length;
					break;
				default:
					throw new ObvolinExpertPanelException("Unknown active section type");
			}

			CursorPos = pos - selectionLength;

			if (updateSelectionLength) SelectionLength = selectionLength;
		}

		/// <summary>
		/// Setting true selects the whole active section and empties the buffer; setting false
		/// collapses the selection to zero at the end of the section.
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
					int selectionSize = 0;
					
					if(value)
						selectionSize = ActiveSection == TimecodeSections.Frames && IsThreeDigitFrameRate ? 3 : 2;

					SyncCursorPosToActiveSection(selectionSize, false);
					SelectionLength = selectionSize;

					if (value) insertBuffer = string.Empty;
				}
			}
		}

		/// <summary>
		/// At the first or last section nothing happens; otherwise the neighbouring section becomes
		/// active, the buffer is emptied and the section is selected so typing replaces it.
		/// </summary>
		public override void MoveCursorLeft()
		{
			if (ActiveSection != TimecodeSections.Hours)
			{
				ActiveSection--;
				insertBuffer = string.Empty;
				PendingReplace = true;
			}
		}

		public override void MoveCursorRight()
		{
			if (ActiveSection != TimecodeSections.Frames)
			{
				ActiveSection = ActiveSection + 1;
				insertBuffer = string.Empty;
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
		/// Both paths go through the InsertBuffer setter, so masking and reapplying to the time
		/// happen either way.
		/// </summary>
		public override void InsertText(string insertText)
		{
			if (PendingReplace)
			{
				ReplaceText(insertText);
				return;
			}
			InsertBuffer += insertText;
		}

		public override void ReplaceText(string newText)
		{
			InsertBuffer = newText;
		}

		/// <summary>
		/// Zeroes the active section only while it is selected; with no selection nothing changes.
		/// </summary>
		public override void DeleteLeft()
		{
			if (PendingReplace)
			{
				SetActiveSectionValue(0);
			}
		}

		/// <summary>
		/// Zeroes all four sections, returns to Seconds and leaves it selected with an empty
		/// buffer.
		/// </summary>
		public override void Clear()
		{
			SetSectionValue(TimecodeSections.Hours, 0);
			SetSectionValue(TimecodeSections.Minutes, 0);
			SetSectionValue(TimecodeSections.Seconds, 0);
			SetSectionValue(TimecodeSections.Frames, 0);

			ActiveSection = TimecodeSections.Seconds;

			SyncCursorPosToActiveSection(SelectionLength, false);

			insertBuffer = string.Empty;
			PendingReplace = true;
		}

		protected string InsertBuffer
		{
			get
			{
				return insertBuffer;
			}
			// Unchanged or mask-failing values are dropped with no side effects; an accepted value
			// ends replace mode, restarts the replace timer and reapplies the buffer to the time.
			set
			{
				if (insertBuffer != value && MaskRegex.IsMatch(value))
				{
					insertBuffer = value;
					PendingReplace = false;

					ResetReplaceTimer();

					OnInsertBufferChanged();
				}
			}
		}

		/// <summary>
		/// A trailing '.' gets a "0" so the frames run is present. The parsed numbers are placed
		/// right-aligned on the active section. Example: with Seconds active, "1:2" yields [1, 2],
		/// so minutes become 1 and seconds 2. With Hours active, "1:2:3" yields three numbers; the
		/// start shifts to Seconds and then steps back two, giving hours 1, minutes 2 and seconds
		/// 3.
		/// </summary>
		private void OnInsertBufferChanged()
		{
			var workingSection = ActiveSection;

			List<int> counts = new List<int>();

			string workingBuffer = InsertBuffer;

			if(workingBuffer.EndsWith("."))
				workingBuffer = workingBuffer + "0";

			Regex workingRegex = null;

			switch (ActiveSection)
			{
				case TimecodeSections.Hours:
					workingRegex = IsThreeDigitFrameRate ? splitSectionsFromHoursThreeDigitFrameRate : splitSectionsFromHours;
					break;
				case TimecodeSections.Frames:
					workingRegex = IsThreeDigitFrameRate ? splitSectionsFromFramesThreeDigitFrameRate : splitSectionsFromFrames;
					break;
				default:
					workingRegex = IsThreeDigitFrameRate ? splitSectionsThreeDigitFrameRate : splitSections;
					break;
			}

			var mt = workingRegex.Match(workingBuffer);

			int mtCount = mt.Groups.Count;
			for (int i = 1; i < mtCount; i++) // Note: we start at 1, because 0 just returns the entire match, which we don't want
			{
				var group = mt.Groups[i];

				if (group.Success)
				{
					if (group.Length > 0)
					{
						int res;
						if (int.TryParse(group.Value, out res))
						{
							counts.Add(res);
						}
					}
				}
			}


			// When more numbers were typed than there are sections up to the active one, the end
			// point moves right so the first number still lands on hours.
			if(counts.Count > ((int)workingSection + 1))
			{
				int cnt = (counts.Count - ((int)workingSection + 1));
				workingSection += cnt;
			}

			workingSection -= (counts.Count - 1);

			for (int i = 0; i < counts.Count; i++ )
			{
				SetSectionValue(workingSection, counts[i]);
				workingSection++;
			}

			SyncCursorPosToActiveSection(SelectionLength, false);
			OnUpdated();
		}

		private void SetSectionValue(TimecodeSections workingSection, int value)
		{
			// Assigns through the Time property, so a subclass that overrides Time edits the
			// object that property returns.
			switch (workingSection)
			{
				case TimecodeSections.Hours:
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
					throw new ObvolinExpertPanelException("Error in software, unkown time section value " + (int)workingSection);
			}
		}

		private void SetActiveSectionValue(int value)
		{
			SetSectionValue(ActiveSection, value);

			SyncCursorPosToActiveSection(SelectionLength, false);
		}
	}
}
