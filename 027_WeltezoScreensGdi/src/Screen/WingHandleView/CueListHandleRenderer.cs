/*
 * Shows the previous, live and next cue of a cue list handle in text rows 1 to 3, under a one-row
 * legend. UpdateStateInfo looks up the live and next cue ids in the state info's id map. It takes
 * the previous cue from the cue list by step index. Each cue is stored as a description string,
 * which DoDrawing draws before the base legend and outline.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Gdi.Screen.WingHandleView
{
	/// <summary>
	/// Renders cue list handles with their previous, live and next cues.
	/// </summary>
	class CueListHandleRenderer : HandleRenderer
	{
		Rectangle previousCueRectangle;
		Rectangle liveCueRectangle;
		Rectangle nextCueRectangle;
		string previousCue = string.Empty;
		string liveCue = string.Empty;
		string nextCue = string.Empty;

		public CueListHandleRenderer(Handle handle, AcwHandleLocation location, Control parentControl) :
			base(handle, location, parentControl)
		{
		}

		public CueListStateInfo Info
		{
			get { return base.Info as CueListStateInfo; }
		}

		public override void UpdateStateInfo()
		{
			// With no state or playback info, all three strings are cleared. With a null id map,
			// they keep their earlier values.
			if (Info == null || Info.LivePlaybackInfo == null)
			{
				previousCue = string.Empty;
				liveCue = string.Empty;
				nextCue = string.Empty;
			}
			else
			{
				LivePlaybackInformation liveInfo = Info.LivePlaybackInfo;
				Dictionary<int, PlaybackCueInformation> cueIdMap = Info.CueIdMap;

				if (cueIdMap != null)
				{
					PlaybackCueInformation cue;
					// The previous cue is worked out only when the live cue id is found in the
					// map; otherwise the live and previous strings are both cleared.
					if (cueIdMap.TryGetValue(liveInfo.LiveCue, out cue))
					{
						liveCue = cue.GetDescription();

						List<PlaybackCueInformation> cues = Info.Cues;
						// The previous cue is the one before the current step, wrapping to the
						// last. Step 0 of 5 cues gives index 4, and step 3 gives 2. An empty list
						// gives -1, which fails the range check and clears the text.
						int previousIndex = Info.CurrentStepIndex;
						previousIndex--;
						if (previousIndex < 0)
						{
							previousIndex = cues.Count() - 1;
						}

						if (previousIndex >= 0 && previousIndex < cues.Count)
						{
							previousCue = cues[previousIndex].GetDescription();
						}
						else
						{
							previousCue = string.Empty;
						}
					}
					else
					{
						liveCue = string.Empty;
						previousCue = string.Empty;
					}

					// The next cue is looked up on its own, so it can show even when the live cue
					// is missing from the map.
					if (cueIdMap.TryGetValue(liveInfo.NextCue, out cue))
					{
						nextCue = cue.GetDescription();
					}
					else
					{
						nextCue = string.Empty;
					}
				}
			}
			base.UpdateStateInfo();
		}

		#region Drawing

		public override void SetClientRectangle(RectangleF ClientRectangle)
		{
			base.SetClientRectangle(ClientRectangle);
			// Each of these rows is one unit high. On slots under 35 px high only the legend's row
			// 0 keeps space, and these three are empty.
			previousCueRectangle = GetTextBounds(FullRectangle, 1, 1);
			liveCueRectangle = GetTextBounds(FullRectangle, 2, 1);
			nextCueRectangle = GetTextBounds(FullRectangle, 3, 1);
		}

		protected override void SetLegendRectangle(Rectangle bounds)
		{
			legendRectangle = GetTextBounds(bounds, 0, 1);
		}

		protected override void DoDrawing(Graphics graphics)
		{
			DrawText(graphics, liveCueRectangle, liveCue);
			DrawText(graphics, nextCueRectangle, nextCue);
			DrawText(graphics, previousCueRectangle, previousCue);
			base.DoDrawing(graphics);
		}

		protected virtual void DrawText(Graphics graphics, Rectangle rect, string value)
		{
			if (rect.Height > 0)
			{
				graphics.DrawString(value, textFont, textBrush, rect, textFormat);
			}
		}
		#endregion
	}
}
