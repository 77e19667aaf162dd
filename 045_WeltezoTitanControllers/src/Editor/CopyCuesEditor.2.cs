/*
 * Menu provider for copying and moving playback cues from a source cue selection to a destination.
 * The highlight actions mark or unmark the selected source cues through the handle controller.
 * CopyMovePlaybackCues turns any supported destination handle into a target cue handle and passes
 * the selection to the cue controller under one script token. IsValidSource and IsValidDestination
 * check playback types and raise a menu error that also sets the handle controller's error state.
 * The id-based copy and move overloads work out the insert-after flag from a cue number hint.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.General;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Editor
{
	[MenuProvider("Playbacks.Editor.CopyCues")]
	public class CopyCuesEditor : EditorItem
	{
		#region Properties
		
		/// <summary>
		/// Collaborators supplied by the constructor; CueController performs the copy and move,
		/// Handles does highlighting and error state, Playbacks supplies playback handles and the
		/// tracked-values setting.
		/// </summary>
		private readonly PlaybackCueController CueController;
		private readonly HandleController Handles;
		private readonly PlaybackController Playbacks;

		/// <summary>
		/// Published to the menu system as "CueSelection"; it starts null and the constructor fills
		/// it.
		/// </summary>
		[MenuProperty("CueSelection", false)]
		private readonly MenuProperty<PlaybackCueSelectionEditor> cueSelection =
			new MenuProperty<PlaybackCueSelectionEditor>(null);
		
		#endregion

		#region Constructors

		public CopyCuesEditor(PlaybackCueController cueController, FixtureController fixtures, HandleController handles, PlaybackController playbacks)
			: base(fixtures)
		{
			this.CueController = cueController;
			this.Handles = handles;
			this.Playbacks = playbacks;

			// The selection editor shares this provider's menu path and reads cues through the
			// same cue controller.
			this.CueSelection = new PlaybackCueSelectionEditor("Playbacks.Editor.CopyCues", fixtures, CueController);

			// Runs after every field and the selection are assigned, so the provider is registered
			// with its state in place.
			this.RegisterInterfaces();
		}

		#endregion

		#region Editor methods

		public override void RegisterInterfaces()
		{
			this.Provider.RegisterProvider(this);
		}

		protected override void RefreshProperties()
		{
		}

		#endregion
		
		#region Selection Properties

		public PlaybackCueSelectionEditor CueSelection
		{
			get { return this.cueSelection.Value; }
			set { this.cueSelection.Value = value; }
		}

		#endregion

		#region Actions

		[MenuAction("HighlightSourceCues", typeof(VoidHandler))]
		public void HighlightSourceCues()
		{
			// Each selected cue handle is cast to Handle so the whole selection is highlighted in
			// one call.
			this.Handles.HighlightHandles(CueSelection.CueSelection.Cast<Handle>());
		}

		[MenuAction("ClearSourceCuesHighlight", typeof(VoidHandler))]
		public void ClearSourceCuesHighlight()
		{
			// Clears the current selection's cues one by one, so it has to run before the
			// selection changes or the old cues stay highlighted.
			foreach (PlaybackCueHandle cue in CueSelection.CueSelection)
			{
				this.Handles.ClearHighlight(cue);
			}
		}

		public delegate void CopyMovePlaybackCuesHandler(HandleController.HandleOperations operation,
			Handle destinationHandle, bool insertAfter, bool copyLegends, bool copyTrackedValues);

		[MenuAction("CopyMovePlaybackCues", "{0} Playback Cues")]
		public void CopyMovePlaybackCues(HandleController.HandleOperations operation,
			Handle destinationHandle, bool insertAfter, bool copyLegends, bool copyTrackedValues)
		{
			try
			{
				// Capitalises the first letter of the operation name for the script description,
				// e.g. move becomes "Move".
				ActionScript.AnnotateContextDescription(char.ToUpper(operation.ToString()[0]) + operation.ToString().Substring(1));

				PlaybackCueHandle targetCueHandle = null;
				// One token covers the whole copy or move call below.
				var token = this.Handles.Session.CreateScriptToken();

				UnfoldedPlaybackStepInfo unfoldedStepInfo;

				// An unfolded step resolves to the source cue it was unfolded from, a stepped
				// playback to cue id 0 of that playback, and anything else to itself when it is a
				// cue handle, otherwise null.
				if (destinationHandle is UnfoldedPlaybackStepHandle)
				{
					unfoldedStepInfo = ((UnfoldedPlaybackStepHandle) destinationHandle).Info;
					// When the unfold info or its playback is missing, targetCueHandle stays null
					// and goes to the controller as null.
					if (unfoldedStepInfo != null && unfoldedStepInfo.UnfoldInfoPair.Playback != null)
					{
						targetCueHandle = this.CueController.GetHandle(unfoldedStepInfo.UnfoldInfoPair.Playback.SourcePlaybackId,
							unfoldedStepInfo.UnfoldInfoPair.Playback.SourceCueId);
					}
				}
				else if (destinationHandle is SteppedPlaybackHandle)
				{
					targetCueHandle = this.CueController.GetHandle(((SteppedPlaybackHandle)destinationHandle).PlaybackId, 0);
				}
				else
				{
					targetCueHandle = destinationHandle as PlaybackCueHandle;
				}

				switch (operation)
				{
					case HandleController.HandleOperations.copy:
						// The cue number hint is 0 here; insertAfter and both copy flags come
						// straight from the caller.
						this.CueController.CopyPlaybackCues(token, CueSelection.CueSelection, targetCueHandle, insertAfter, 0,
							 copyLegends, copyTrackedValues);
						break;

					case HandleController.HandleOperations.move:

						this.CueController.MovePlaybackCues(token, CueSelection.CueSelection, targetCueHandle, insertAfter, 0);
						break;

					// Link, and any operation not listed, is rejected with a menu report
					// exception.
					case HandleController.HandleOperations.link:
					default:
						throw new ObvolinMenuUpRootReportException(string.Format("Operation not valid! Cannot {0} cues within a playback.", operation));
				}
			}
			catch (ArgumentException e)
			{
				// ArgumentException raised anywhere in the block is logged as a warning and not
				// rethrown.
				ExceptionManager.LogException(e, TraceEventType.Warning);
			}
		}

		public delegate void IsValidSourceHandler(HandleController.HandleOperations operation, IEnumerable<Handle> handles,
			string errorMessage);

		/// <summary>
		/// Is valid source item
		/// </summary>
		/// <param name="operation">The operation copy or move</param>
		/// <param name="handles">The source handle group</param>
		/// <param name="errorMessage">The error message</param>
		[MenuAction("IsValidSource", typeof(IsValidSourceHandler))]
		public void IsValidSource(HandleController.HandleOperations operation, IEnumerable<Handle> handles, string errorMessage)
		{
			// Only the first handle is inspected; an empty sequence or a non-cue first handle
			// leaves this false.
			bool isValid = false;
			var handle = handles.FirstOrDefault() as PlaybackCueHandle;

			if (handle != null)
			{
				var playback = this.Playbacks.GetPlaybackHandle(handle.PlaybackId);
				if (playback != null && playback.Info != null)
				{
					switch (playback.Info.PlaybackInfo.Type)
					{
						// Step and move-sequence playbacks accept any operation; every other
						// playback type accepts only copy, so moving a cue from such a playback
						// fails.
						case AcwPlaybackType.step:
						case AcwPlaybackType.movesequence:
							isValid = true;
							break;
						default:
							isValid = (operation == HandleController.HandleOperations.copy);
							break;
					}
				}
			}

			if (!isValid)
			{
				// The error state and message are set on the handle controller before throwing, so
				// they remain there after the exception.
				Handles.ErrorState = true;
				Handles.ErrorMessage = errorMessage;
				throw new ObvolinMenuException(errorMessage);
			}
		}

		[MenuAction("IsValidDestination", typeof(ItemHandleStringHandler))]
		public void IsValidDestination(Handle handle, string errorMessage)
		{
			// The destination is checked as a move source, so it must be a cue in a step or
			// move-sequence playback.
			IsValidSource(HandleController.HandleOperations.move, Enumerable.Repeat(handle, 1), errorMessage);
		}

		public void CopyPlaybackCues(AcwTransactionToken token, Int32 playbackId, Int32 cueId, float cueNumberHint, bool copyLegends)
		{
			var targetCueHandle = this.CueController.GetHandle(playbackId, cueId);
		    // Inserts after the target when cueId is 0, the hint is negative, or the hint is
		    // beyond the target's cue number. E.g. target cue 5: hint 7 gives after, hint 3 gives
		    // before, hint -1 gives after. Copying tracked values follows the playback
		    // controller's setting.
		    this.CueController.CopyPlaybackCues(token, CueSelection.CueSelection, targetCueHandle,
		        cueId == 0 || cueNumberHint < 0 || cueNumberHint > targetCueHandle.Info.Cue.CueNumber, cueNumberHint, copyLegends, this.Playbacks.CopyTrackedValues);
		}

		public void MovePlaybackCues(AcwTransactionToken token, Int32 playbackId, Int32 cueId, float cueNumberHint)
		{
			var targetCueHandle = this.CueController.GetHandle(playbackId, cueId);
		    // Same insert-after rule as the copy overload, without the legend or tracked-value
		    // options.
		    this.CueController.MovePlaybackCues(token, CueSelection.CueSelection, targetCueHandle,
		        cueId == 0 || cueNumberHint < 0 || cueNumberHint > targetCueHandle.Info.Cue.CueNumber, cueNumberHint);
		}

		public void SetSourceAndHighlight(int playbackId, IEnumerable<int> cueIds, bool preview)
        {
            // Clearing comes first because it walks the old selection; the new selection is then
            // set and highlighted.
            ClearSourceCuesHighlight();
            CueSelection.SetSelection(playbackId, cueIds, preview);
            HighlightSourceCues();
        }

		#endregion
	}
}
