/*
 * Carries the eight fixture controls found by MidiTimeControlAttributeModule.MatchControls through
 * to CreateViewModel, with one plain get/set property per control. Every field starts null and is
 * filled only when its id is matched, so a property may be null unless the option came from a full
 * match.
 */
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.MediaServer
{
    /// <summary>
    /// Class to hold the controls matched by the time control attribute module
    /// </summary>
    public class TimeControlForAiEditorOption : AttributeEditorOption
	{
		#region Mtc
		
		/// <summary>
		/// The four time fields hold the hour, minute, second and frame controls that
		/// CreateViewModel copies into the view model.
		/// </summary>
		FixtureControlStateInfo mtc_Hour = null;
		public FixtureControlStateInfo MTC_Hour
		{
			get { return mtc_Hour; }
			set { mtc_Hour = value; }
		}
		FixtureControlStateInfo mtc_Minute = null;
		public FixtureControlStateInfo MTC_Minute
		{
			get { return mtc_Minute; }
			set { mtc_Minute = value; }
		}
		FixtureControlStateInfo mtc_Second = null;
		public FixtureControlStateInfo MTC_Second
		{
			get { return mtc_Second; }
			set { mtc_Second = value; }
		}
		FixtureControlStateInfo mtc_Frame = null;
		public FixtureControlStateInfo MTC_Frame
		{
			get { return mtc_Frame; }
			set { mtc_Frame = value; }
		}

		FixtureControlStateInfo in_Point = null;
		public FixtureControlStateInfo In_Point
		{
			get { return in_Point; }
			set { in_Point = value; }
		}
		FixtureControlStateInfo out_Point = null;
		public FixtureControlStateInfo Out_Point
		{
			get { return out_Point; }
			set { out_Point = value; }
		}
		FixtureControlStateInfo play_Mode = null;
		public FixtureControlStateInfo Play_Mode
		{
			get { return play_Mode; }
			set { play_Mode = value; }
		}
		FixtureControlStateInfo play_Speed = null;
		public FixtureControlStateInfo Play_Speed
		{
			get { return play_Speed; }
			set { play_Speed = value; }
		}

        #endregion Mtc
    }
}
