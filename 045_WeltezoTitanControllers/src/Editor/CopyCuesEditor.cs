using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Weltezo.Menus;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers.Editor
{
    /// <summary>
    /// Editor for copying and moving cues within playbacks.
    /// </summary>
    [MenuProvider( "Playbacks.Editor.CopyCues" )]
    public class CopyCuesEditor : EditorItem
    {
        /// <summary>
        /// Resolves cue handles from ids and carries out the actual copy and move work for every
        /// entry point below.
        /// </summary>
        readonly PlaybackCueController CueController;
        /// <summary>
        /// Used for highlighting the selected cues, for the session that issues transaction tokens
        /// and for recording the error state when validation fails.
        /// </summary>
        readonly HandleController      Handles;
        /// <summary>
        /// Looked up only to read a playback's type during validation and the CopyTrackedValues
        /// setting for tokenized copies.
        /// </summary>
        readonly PlaybackController    Playbacks;

        /// <summary>
        /// Starts out holding null; the constructor replaces it with a real selection editor, so
        /// CueSelection is non-null once construction finishes.
        /// </summary>
        [ MenuProperty( "CueSelection" ) ]
        readonly MenuProperty< PlaybackCueSelectionEditor > cueSelection =
            new MenuProperty< PlaybackCueSelectionEditor >( null );

        public CopyCuesEditor( PlaybackCueController cueController, FixtureController fixtures, HandleController handles, PlaybackController playbacks )
            : base( fixtures )
        {
            CueController = cueController;
            Handles       = handles;
            Playbacks     = playbacks;

            // The selection editor is given the same menu path string as this class's MenuProvider
            // attribute.
            CueSelection  = new PlaybackCueSelectionEditor( "Playbacks.Editor.CopyCues", fixtures, CueController, null );

            // Called last, after every field and the selection have been assigned, so this
            // instance is complete when it is handed to Provider.
            RegisterInterfaces();
        }

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider( this );
        }
        /// <summary>
        /// Left empty; the only menu property is the cue selection, which is assigned directly
        /// through CueSelection.
        /// </summary>
        protected override void RefreshProperties()
        {
        }

        public PlaybackCueSelectionEditor CueSelection
        {
            get
            {
                return cueSelection.Value;
            }
            set
            {
                cueSelection.Value = value;
            }
        }

        /// <summary>
        /// Highlights the source cue(s)
        /// </summary>
        [ MenuAction( "HighlightSourceCues", typeof( VoidHandler ) ) ]
        public void HighlightSourceCues()
        {
            // Cast<Handle> converts each element as it is enumerated, so an element that is not a
            // Handle throws InvalidCastException partway through.
            Handles.HighlightHandles( CueSelection.CueSelection.Cast< Handle >() );
        }

        /// <summary>
        /// Clears the source cue(s) highlight
        /// </summary>
        [ MenuAction( "ClearSourceCuesHighlight", typeof( VoidHandler ) ) ]
        public void ClearSourceCuesHighlight()
        {
            // The foreach casts each selected element to PlaybackCueHandle, so the selection is
            // expected to contain only cue handles.
            foreach ( PlaybackCueHandle cue in CueSelection.CueSelection )
            {
                Handles.ClearHighlight( cue );
            }
        }

        /// <summary>
        /// Signature mirrors CopyMovePlaybackCues so the menu system can invoke that action through
        /// this delegate type.
        /// </summary>
        public delegate void CopyMovePlaybackCuesHandler( HandleController.HandleOperations operation, Handle destinationHandle, bool insertAfter, bool copyLegends, bool copyTrackedValues );
        /// <summary>
        /// Copy or moves cues within a playback
        /// </summary>
        /// <param name="operation">Copy or move</param>
        /// <param name="destinationHandle">Handle of the destination</param>
        /// <param name="insertAfter">Insert after the handle or not</param>
        /// <param name="copyLegends">Copy controlswithout animation (legends)</param>
        [ MenuAction( "CopyMovePlaybackCues", "{0} Playback Cues" ) ]
        public void CopyMovePlaybackCues( HandleController.HandleOperations operation, Handle destinationHandle, bool insertAfter, bool copyLegends, bool copyTrackedValues )
        {
            try
            {
                // Annotations
                string operationName = operation.ToString();
                // Capitalises the enum name for the annotation, e.g. copy becomes "Copy" and move
                // becomes "Move".
                ActionScript.AnnotateContextDescription( char.ToUpper( operationName[ 0 ] ).ToString() + operationName.Substring( 1 ) );

                PlaybackCueHandle cueHandle = null;

                // One token is created per call and passed to whichever controller operation runs,
                // so the copy or move is recorded against that single script token.
                AcwTransactionToken token = Handles.Session.CreateScriptToken( null, false );

                // Check if the destination is a playback cue
                if ( destinationHandle is UnfoldedPlaybackStepHandle unfoldedStepHandle )
                {
                    // An unfolded step is mapped back to the cue it came from, using the source
                    // playback and source cue ids rather than the step itself.
                    UnfoldedPlaybackStepInfo stepInfo = unfoldedStepHandle.Info;

                    if ( stepInfo != null && stepInfo.UnfoldInfoPair.Playback != null )
                    {
                        cueHandle = CueController.GetHandle(
                            stepInfo.UnfoldInfoPair.Playback.SourcePlaybackId, 
                            stepInfo.UnfoldInfoPair.Playback.SourceCueId );
                    }
                }
                else if ( destinationHandle is SteppedPlaybackHandle steppedPlaybackHandle )
                {
                    // A whole stepped playback as destination is turned into that playback's cue
                    // with id 0.
                    cueHandle = CueController.GetHandle( steppedPlaybackHandle.PlaybackId, 0 );
                }
                else
                {
                    // Any other handle is used only if it is a cue handle; otherwise cueHandle
                    // stays null and is passed on as null.
                    cueHandle = destinationHandle as PlaybackCueHandle;
                }

                // Select the desired operation
                switch ( operation )
                {
                    case HandleController.HandleOperations.copy:
                        // The cue number hint is fixed at 0 here; legends and tracked values
                        // follow the caller's flags.
                        CueController.CopyPlaybackCues( token, CueSelection.CueSelection, cueHandle, insertAfter, 0f, copyLegends, copyTrackedValues );
                        break;
                    case HandleController.HandleOperations.move:
                        // Move takes no legends or tracked-value flags, so copyLegends and
                        // copyTrackedValues have no effect for a move.
                        CueController.MovePlaybackCues( token, CueSelection.CueSelection, cueHandle, insertAfter, 0f );
                        break;
                    default:
                        // Any operation other than copy or move ends here; the catch below handles
                        // only ArgumentException and its subclasses.
                        throw new ObvolinMenuUpRootReportException( string.Format( "Operation not valid! Cannot {0} cues within a playback.", operation ) );
                }

            }
            catch ( ArgumentException ex )
            {
                // The exception is logged as a warning and not rethrown, so the menu action
                // returns normally.
                ExceptionManager.LogException( ex, TraceEventType.Warning );
            }

        }

        /// <summary>
        /// Signature mirrors IsValidSource so it can be bound as the handler type of that menu
        /// action.
        /// </summary>
        public delegate void IsValidSourceHandler( HandleController.HandleOperations operation, IEnumerable< Handle > handles, string errorMessage );
        /// <summary>
        /// Evaluates the selected source and raises an exception if not valid
        /// </summary>
        /// <param name="operation"></param>
        /// <param name="handles"></param>
        [ MenuAction( "IsValidSource", typeof( IsValidSourceHandler ) ) ]
        public void IsValidSource( HandleController.HandleOperations operation, IEnumerable< Handle > handles, string errorMessage )
        {
            // Stays false unless the first handle is a cue whose playback and its info can be
            // found.
            bool result = false;

            // Only the first handle decides validity; an empty sequence or a first item that is
            // not a cue handle leaves result false.
            PlaybackCueHandle cueHandle = handles.FirstOrDefault() as PlaybackCueHandle;

            if ( cueHandle != null )
            {
                PlaybackHandle playbackHandle = Playbacks.GetPlaybackHandle( cueHandle.PlaybackId, true, true );

                if ( playbackHandle != null && playbackHandle.Info != null )
                {
                    AcwPlaybackType playbackType = playbackHandle.Info.PlaybackInfo.Type;

                    // E.g. move on a Sequence cue gives true, but move on a cue of any other type
                    // gives false, while copy on that cue gives true.
                    switch ( playbackType )
                    {
                        // For sequence and palette playbacks copy and move are allowed
                        case AcwPlaybackType.Sequence:
                        case AcwPlaybackType.Palette:
                            result = true;
                            break;
                        default:
                            // For programmer playbacks, only copy is allowed
                            result = operation == HandleController.HandleOperations.copy;
                            break;
                    }
                }
            }

            // Check if copy operation is valid and rise an exception with the passed errorMessage
            if ( !result )
            {
                // The error flag and message are stored on Handles before throwing, so they remain
                // readable after the exception propagates.
                Handles.ErrorState   = true;
                Handles.ErrorMessage = errorMessage;

                throw new ObvolinMenuException( errorMessage );
            }
        }

        /// <summary>
        /// Evaluates the selected destination and raises an exception if not valid
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="errorMessage"></param>
        [ MenuAction( "IsValidDestination", typeof( ItemHandleStringHandler ) ) ]
        public void IsValidDestination( Handle handle, string errorMessage )
        {
            // The destination is checked as if it were a move source: it passes only if it is a
            // cue handle in a Sequence or Palette playback, whatever operation is being set up.
            IsValidSource( HandleController.HandleOperations.move, Enumerable.Repeat( handle, 1 ), errorMessage );
        }

        /// <summary>
        /// Handles tokenized calls, for which no input syntax is available.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="playbackId"></param>
        /// <param name="cueId"></param>
        /// <param name="cueNumberHint"></param>
        public void CopyPlaybackCues( AcwTransactionToken token, int playbackId, int cueId, float cueNumberHint, bool copyLegends )
        {
            // Resolves the target cue from raw ids for callers that have no handle to pass.
            PlaybackCueHandle handle = CueController.GetHandle( playbackId, cueId );

            // insertAfter is true when cueId is 0, the hint is negative, or the hint exceeds the
            // target's cue number; the cueId check comes first, so handle.Info is not read for cue
            // 0. E.g. target cue number 3 with hint 4.5 gives true, with hint 2 gives false.
            CueController.CopyPlaybackCues( token, CueSelection.CueSelection, handle, cueId == 0 || cueNumberHint < 0 || cueNumberHint > handle.Info.Cue.CueNumber, cueNumberHint, copyLegends, Playbacks.CopyTrackedValues );
        }

        /// <summary>
        /// Move Cue.
        /// </summary>
        public void MovePlaybackCues( AcwTransactionToken token, int playbackId, int cueId, float cueNumberHint )
        {
            PlaybackCueHandle handle = CueController.GetHandle( playbackId, cueId );

            // Uses the same insertAfter rule as CopyPlaybackCues, without the legends and
            // tracked-values options.
            CueController.MovePlaybackCues( token, CueSelection.CueSelection, handle, cueId == 0 || cueNumberHint < 0 || cueNumberHint > handle.Info.Cue.CueNumber, cueNumberHint );
        }
        /// <summary>
        /// Clears the previous highlight and draw a new one
        /// </summary>
        /// <param name="playbackId"></param>
        /// <param name="cueIds"></param>
        /// <param name="preview"></param>
        public void SetSourceAndHighlight( int playbackId, IEnumerable< int > cueIds, bool preview )
        {
            // Stops highlight 
            ClearSourceCuesHighlight();
            //Highlights the soutce for Pool->Cues
            CueSelection.SetSelection( playbackId, cueIds, preview );
            // Highlighting runs after the new selection is set, and clearing runs before it is
            // replaced, so the old cues are cleared rather than left highlighted.
            HighlightSourceCues();
        }
    }

    /// <summary>
    /// Pairs one fixture control state with a ControlTimes value; both are set only in the
    /// constructor because the setters are private.
    /// </summary>
    internal class ControlTime
    {
        public ControlTime( FixtureControlStateInfo control, ControlTimes time )
        {
            this.Control = control;
            this.Time = time;
        }

        public FixtureControlStateInfo Control { get; private set; }

        public ControlTimes Time { get; private set; }
    }
}
