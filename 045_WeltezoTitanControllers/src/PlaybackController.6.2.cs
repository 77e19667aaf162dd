/*
 * Handles the playback-options part of the playback controller. It turns menu option changes into
 * playback and cue property writes in the cue library, maps master handles onto speed and size
 * sources, and looks up cues by number. Each option property reads and writes the Value of a
 * backing field. Its MenuPropertyChanged handler then forwards the new value through
 * UpdatePlaybackProperty, but only for ActionParameterChangedEventArgs whose Author is not the
 * Owner credential. The edit state shared by these handlers is PlaybackOptionsEditHandle and
 * PlaybackOptionsCueNumber. Cue writes are routed to the current programmer when the target cue is
 * the programmer's own cue.
 */
using System;
using Weltezo.Menus;
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Personality.CustomAttributes;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Handling;
using Weltezo.Titan.Controllers.Handles.Handlers;
using Weltezo.Acw;
using Weltezo.Acw.Actions;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.General.Utilities.Caching;
using Weltezo.Titan.Controllers.Handles.Handlers.Handlers;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Info.Cue;
using Weltezo.Titan.Controllers.Info.Cue.SubInformation;
using Weltezo.Titan.Cues;
using Weltezo.Titan.Printing;
using PowerCollections;
using DMXChannel=Weltezo.Acw.DMXChannel;
using Session = Weltezo.Titan.Sessions.Session;
using FaultException = System.ServiceModel.FaultException;
using Weltezo.Titan.Controllers.Handles.Custom.Factory;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Exceptions;
using Weltezo.Titan.OpenStageController;
using Weltezo.Titan.Recording;
using Weltezo.Titan.Recording.Data;
using Weltezo.Titan.Recording.Data.Streams;
using Weltezo.Titan.Recording.Data.Values;
using Weltezo.Titan.Timing;
using Weltezo.Acw.Titan.Http;
using System.Linq;
using Weltezo.Titan.Services;
using Weltezo.Titan.Tokens;

namespace Weltezo.Titan.Controllers
{
	public partial class PlaybackController : DistributedController, IHandleFunctionProvider
	{
		/// <summary>
		/// Nothing happens unless the handle is a ChaseHandle whose library playback is
		/// PlaybackChaseInformation. In that case the chase's TemporyBpm is written as its BPM
		/// property under a fresh session token.
		/// </summary>
		[MenuAction("PlaybackOptions.UpdateSpeedWithTemporarySpeed", "Update Chase Speed", false)]
		public void UpdateSpeedWithTemporarySpeed(Handle handle)	// don't use temporarySpeed in the name!
		{
			var handleTemp = handle as ChaseHandle;

			if (handleTemp != null)
			{
				var info = TitanCueLibrary.GetPlayback(handleTemp.PlaybackId) as PlaybackChaseInformation;
				if (info != null)
				{
					UpdatePlaybackProperty(Session.CreateToken(), handleTemp.PlaybackId, new TitanProperty<PlaybackProperties>(PlaybackProperties.BPM, info.TemporyBpm));
				}
			}
		}

		/// <summary>
		/// Only ScaleableMasterHandle is accepted; any other handle raises a menu error report.
		/// Speed sources are offset by master index: MasterSpeed index 0 gives source value 1.
		/// MasterButtonSpeed is offset by 5, so index 2 gives 7. A master of any other type leaves
		/// SpeedSource unchanged.
		/// </summary>
		[MenuAction("PlaybackOptions.AssignSpeedSourceFromHandle", typeof(ItemHandleHandler), null, false)]
		public void AssignSpeedSourceFromHandle(Handle handle)
		{
			var scaleableMasterHandle = handle as ScaleableMasterHandle;
			if (scaleableMasterHandle == null)
			{
				throw new ObvolinMenuErrorReportException("Selected handle is not a speed master!");
			}
			var masterHandle = scaleableMasterHandle.Master;
			switch (masterHandle.Type)
			{
				case AcwMasterType.MasterSpeed:
					// Relies on the AcwSpeedSource underlying values lining up with master index
					// plus one for speed masters.
					SpeedSource = (AcwSpeedSource)(scaleableMasterHandle.Master.Index + 1);
					break;
				case AcwMasterType.MasterButtonSpeed:
					SpeedSource = (AcwSpeedSource)(scaleableMasterHandle.Master.Index + 5);
					break;
			}
		}

		/// <summary>
		/// Works like AssignSpeedSourceFromHandle, but only ExecutiveSize masters are mapped, with
		/// index 0 becoming size source 1. Any other master type leaves SizeSource as it was.
		/// </summary>
		[MenuAction("PlaybackOptions.AssignSizeSourceFromHandle", typeof(ItemHandleHandler), null, false)]
		public void AssignSizeSourceFromHandle(Handle handle)
		{
			var scaleableMasterHandle = handle as ScaleableMasterHandle;
			if (scaleableMasterHandle == null)
			{
				throw new ObvolinMenuErrorReportException("Selected handle is not a size master!");
			}
			var masterHandle = scaleableMasterHandle.Master;
			switch (masterHandle.Type)
			{
				case AcwMasterType.ExecutiveSize:
					SizeSource = (AcwSizeSource)(scaleableMasterHandle.Master.Index + 1);
					break;
			}
		}

		#region ShapeSizeControl
		public AcwShapeSizePlaybackOption ShapeSizeControl
		{
			get { return shapeSizeControl.Value; }
			set { shapeSizeControl.Value = value; }
		}

		/// <summary>
		/// Applies only to memory or cue list handles. It sends the enum as its int value under a
		/// plain session token, not the per-property edit token that the handle overload of
		/// UpdatePlaybackProperty creates.
		/// </summary>
		[MenuPropertyChanged("PlaybackOptions.ShapeSizeControl", "Set Shape Size on Fader")]
		protected void ShapeSizeControl_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs eventArgs = args as ActionParameterChangedEventArgs;

			// If the args are not ActionParameterChangedEventArgs, or the change was authored
			// under the Owner credential, the value is kept only in the menu property and not
			// written to the library. The same guard opens every handler below except that
			// PlayOrder does work before it.
			if (eventArgs != null
				&& eventArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
			{
				if (PlaybackOptionsEditHandle != null)
				{
					if (PlaybackOptionsEditHandle is MemoryHandle || PlaybackOptionsEditHandle is CueListHandle)
					{
						UpdatePlaybackProperty(Session.CreateToken(),
						                       PlaybackOptionsEditHandle.PlaybackId,
						                       new TitanProperty<PlaybackProperties>(PlaybackProperties.ControlShapeSize,
						                                                             (int) ShapeSizeControl));
					}
				}
			}
		}
		#endregion ShapeSizeControl

		#region ShapeSpeedControl
		public bool ShapeSpeedControl
		{
			get { return shapeSpeedControl.Value; }
			set { shapeSpeedControl.Value = value; }
		}

		/// <summary>
		/// Same flow as the shape size handler, restricted to memory and cue list handles, but the
		/// bool is sent as is rather than cast to int.
		/// </summary>
		[MenuPropertyChanged("PlaybackOptions.ShapeSpeedControl", "Set Shape Speed on Fader")]
		protected void ShapeSpeedControl_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs eventArgs = args as ActionParameterChangedEventArgs;

			if (eventArgs != null
				&& eventArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
			{
				if (PlaybackOptionsEditHandle != null)
				{
					if (PlaybackOptionsEditHandle is MemoryHandle || PlaybackOptionsEditHandle is CueListHandle)
					{
						UpdatePlaybackProperty(Session.CreateToken(),
						                       PlaybackOptionsEditHandle.PlaybackId,
						                       new TitanProperty<PlaybackProperties>(PlaybackProperties.ControlShapeSpeed,
						                                                             ShapeSpeedControl));
					}
				}
			}
		}
		#endregion ShapeSpeedControl

		#region ForwardTracking
		public bool ForwardTracking
		{
			get { return forwardTracking.Value; }
			set { forwardTracking.Value = value; }
		}

		[MenuPropertyChanged("PlaybackOptions.ForwardTracking", "Set Forward Tracking {0}")]
		protected void ForwardTracking_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs eventArgs = args as ActionParameterChangedEventArgs;

			if (eventArgs != null
				&& eventArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
			{
				// Annotates the action context with On or Off before the update, matching the {0}
				// slot in this property's description text.
				ActionScript.AnnotateContextDescription(ForwardTracking ? "On" : "Off");
				// Goes through the handle overload, which does nothing for a null edit handle and
				// applies to every handle type, and which builds a property edit token keyed by
				// playback id and property id.
				UpdatePlaybackProperty(PlaybackOptionsEditHandle, new TitanProperty<PlaybackProperties>(PlaybackProperties.ForwardTrack, ForwardTracking));
			}
		}
		#endregion ForwardTracking

		#region EffectTracking
		public AcwPlaybackEffectTracking EffectTracking
		{
			get { return effectTracking.Value; }
			set { effectTracking.Value = value; }
		}

		[MenuPropertyChanged("PlaybackOptions.EffectTracking", "Set Effect Tracking")]
		protected void EffectTracking_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs eventArgs = args as ActionParameterChangedEventArgs;

			if (eventArgs != null
				&& eventArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
			{
				// The enum value is passed without an int cast, unlike most other enum options
				// here.
				UpdatePlaybackProperty(PlaybackOptionsEditHandle, new TitanProperty<PlaybackProperties>(PlaybackProperties.EffectTracking, EffectTracking));
			}
		}
		#endregion EffectTracking

		#region Priority
		public AcwDefaultPlaybackPriorities Priority
		{
			get { return priority.Value; }
			set { priority.Value = value; }
		}

		[MenuPropertyChanged("PlaybackOptions.Priority", "Set Playback Priority {0}")]
		protected void Priority_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs eventArgs = args as ActionParameterChangedEventArgs;

			if (eventArgs != null
				&& eventArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
			{
				// The enum name is turned from PascalCase into spaced words for the annotation,
				// e.g. a member named HighPriority would read as "High Priority".
				ActionScript.AnnotateContextDescription(Priority.ToString().PascalCaseToNatural());
				UpdatePlaybackProperty(PlaybackOptionsEditHandle, new TitanProperty<PlaybackProperties>(PlaybackProperties.Priority, (int)Priority));
			}
		}
		#endregion Priority

		#region OptionsBlind
		public bool OptionsBlind
		{
			get { return optionsBlind.Value; }
			set { optionsBlind.Value = value; }
		}

		[MenuPropertyChanged("PlaybackOptions.Blind", "Set Playback Blind")]
		protected void OptionsBlind_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs eventArgs = args as ActionParameterChangedEventArgs;

			if (eventArgs != null
				&& eventArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
			{
				// The bool picks an output stream rather than being sent directly: true selects
				// External and false selects Table.
				UpdatePlaybackProperty(PlaybackOptionsEditHandle, new TitanProperty<PlaybackProperties>(PlaybackProperties.OutputStreamExternal, OptionsBlind ? AcwOutputStream.External : AcwOutputStream.Table));
			}
		}
		#endregion OptionsBlind

		#region OptionsStartupPlayback
		public bool OptionsStartupPlayback
		{
			get { return optionsStartupPlayback.Value; }
			set { optionsStartupPlayback.Value = value; }
		}

		[MenuPropertyChanged("PlaybackOptions.StartupPlayback", "Set Playback StartupPlayback")]
		protected void OptionsStartupPlayback_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs eventArgs = args as ActionParameterChangedEventArgs;

			if (eventArgs != null
				&& eventArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
			{
				// Applies to any non-null edit handle, since the handle overload does no type
				// check.
				UpdatePlaybackProperty(PlaybackOptionsEditHandle, new TitanProperty<PlaybackProperties>(PlaybackProperties.StartupPlayback, OptionsStartupPlayback));
			}
		}
		#endregion OptionsStartupPlayback

		#region SpeedSource
		public AcwSpeedSource SpeedSource
		{
			get { return speedSource.Value; }
			set { speedSource.Value = value; }
		}

		[MenuPropertyChanged("PlaybackOptions.SpeedSource", "Set Playback Speed Source")]
		protected void SpeedSource_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs eventArgs = args as ActionParameterChangedEventArgs;

			if (eventArgs != null
				&& eventArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
			{
				// The speed source is cast to AcwMaster, so the value sent is whichever AcwMaster
				// member shares its underlying number.
				UpdatePlaybackProperty(PlaybackOptionsEditHandle, new TitanProperty<PlaybackProperties>(PlaybackProperties.SpeedSource, (AcwMaster)SpeedSource));
			}
		}
		#endregion SpeedSource

		#region SizeSource
		public AcwSizeSource SizeSource
		{
			get { return sizeSource.Value; }
			set { sizeSource.Value = value; }
		}

		[MenuPropertyChanged("PlaybackOptions.SizeSource", "Set Playback Size Source")]
		protected void SizeSource_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs eventArgs = args as ActionParameterChangedEventArgs;

			if (eventArgs != null
				&& eventArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
			{
				// The size source is sent as its int value, the same numbering
				// AssignSizeSourceFromHandle builds from master index plus one.
				UpdatePlaybackProperty(PlaybackOptionsEditHandle, new TitanProperty<PlaybackProperties>(PlaybackProperties.SizeSource, (int)SizeSource));
			}
		}
		#endregion SizeSource

		#region MoveInDark
		public AcwMoveInDarkMode MoveInDark
		{
			get { return moveInDark.Value; }
			set { moveInDark.Value = value; }
		}

		[MenuPropertyChanged("PlaybackOptions.MoveInDark", "Set Playback Move In Dark")]
		protected void MoveInDark_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs eventArgs = args as ActionParameterChangedEventArgs;

			if (eventArgs != null
				&& eventArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
			{
				// Move in dark is written only for cue list handles; other handle types ignore the
				// change.
				if (PlaybackOptionsEditHandle != null && PlaybackOptionsEditHandle is CueListHandle)
				{
					UpdatePlaybackProperty(Session.CreateToken(),
					                       PlaybackOptionsEditHandle.PlaybackId,
					                       new TitanProperty<PlaybackProperties>(PlaybackProperties.MoveInDark,
					                                                             (int) MoveInDark));
				}
			}
		}
		#endregion MoveInDark

		#region CurveName
		/// <summary>
		/// No change handler is defined for this option here, so setting it writes nothing to the
		/// library.
		/// </summary>
		public String CurveName
		{
			get { return curveName.Value; }
			set { curveName.Value = value; }
		}
		#endregion CurveName
		
		#region PlayOrder
		public AcwChasePlayOrder PlayOrder
		{
			get { return playOrder.Value; }
			set { playOrder.Value = value; }
		}

		[MenuPropertyChanged("PlaybackOptions.PlayOrder", "Set Chase Play Order {0}")]
		protected void PlayOrder_ValueChanged(object sender, EventArgs args)
		{
			// Chases.ChaseDirection is updated before the author check, so it follows every
			// change, owner-authored ones included. The library write below happens only for
			// non-owner changes on a ChaseHandle.
			Chases.ChaseDirection = PlayOrder;

			ActionParameterChangedEventArgs eventArgs = args as ActionParameterChangedEventArgs;

			if (eventArgs != null
				&& eventArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
			{
				// The enum value itself is passed as the annotation, filling the {0} in the play
				// order description.
				ActionScript.AnnotateContextDescription(PlayOrder);
				if (PlaybackOptionsEditHandle != null && PlaybackOptionsEditHandle is ChaseHandle)
				{
					UpdatePlaybackProperty(Session.CreateToken(),
						                       PlaybackOptionsEditHandle.PlaybackId,
						                       new TitanProperty<PlaybackProperties>(PlaybackProperties.PlayOrder,
						                                                             (int) PlayOrder));
				}
			}
		}
		#endregion PlayOrder

		#region StopOnFinalStep
		public bool StopOnFinalStep
		{
			get { return stopOnFinalStep.Value; }
			set { stopOnFinalStep.Value = value; }
		}

		[MenuPropertyChanged("PlaybackOptions.StopOnFinalStep", "Set Chase Stop On Final Step")]
		protected void StopOnFinalStep_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs eventArgs = args as ActionParameterChangedEventArgs;

			if (eventArgs != null
				&& eventArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
			{
				// Stop on final step is a chase-only option, so other handle types are skipped.
				if (PlaybackOptionsEditHandle != null && PlaybackOptionsEditHandle is ChaseHandle)
				{
					UpdatePlaybackProperty(Session.CreateToken(),
						                       PlaybackOptionsEditHandle.PlaybackId,
						                       new TitanProperty<PlaybackProperties>(PlaybackProperties.StopOnFinalStep, StopOnFinalStep));
				}
			}
		}
		#endregion StopOnFinalStep

		#region PlaybackOptionsCueListFaderMode
		public AcwCueListFaderControl PlaybackOptionsCueListFaderMode
		{
			get { return playbackOptionsCueListFaderMode.Value; }
			set { playbackOptionsCueListFaderMode.Value = value; }
		}

		[MenuPropertyChanged("PlaybackOptions.CueListFaderMode", "Set Cue List Fader Mode")]
		protected void PlaybackOptionsCueListFaderMode_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs eventArgs = args as ActionParameterChangedEventArgs;

			if (eventArgs != null
				&& eventArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
			{
				if (PlaybackOptionsEditHandle != null && PlaybackOptionsEditHandle is CueListHandle)
				{
					// Unlike its neighbours, this handler uses a property edit token named
					// "FaderControl" for the playback, with null as the third argument, instead of
					// a plain session token.
					UpdatePlaybackProperty(Session.CreatePropertyEditToken(PlaybackOptionsEditHandle.PlaybackId,"FaderControl", null),
										   PlaybackOptionsEditHandle.PlaybackId,
					                       new TitanProperty<PlaybackProperties>(PlaybackProperties.FaderControl, (int) PlaybackOptionsCueListFaderMode));
				}
			}
		}
		#endregion PlaybackOptionsCueListFaderMode

		#region GoOnFire
		public bool GoOnFire
		{
			get { return goOnFire.Value; }
			set { goOnFire.Value = value; }
		}

		[MenuPropertyChanged("PlaybackOptions.GoOnFire", "Set Playback Go On Fire")]
		protected void GoOnFire_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs eventArgs = args as ActionParameterChangedEventArgs;

			if (eventArgs != null
				&& eventArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
			{
				// Go on fire is sent only for cue list handles.
				if (PlaybackOptionsEditHandle != null && PlaybackOptionsEditHandle is CueListHandle)
				{
					UpdatePlaybackProperty(Session.CreateToken(),
					                       PlaybackOptionsEditHandle.PlaybackId,
					                       new TitanProperty<PlaybackProperties>(PlaybackProperties.GoOnFire, GoOnFire));
				}
			}
		}
		#endregion GoOnFire

		#region ReleaseBetweenCues
		public bool ReleaseBetweenCues
		{
			get { return releaseBetweenCues.Value; }
			set { releaseBetweenCues.Value = value; }
		}

		[MenuPropertyChanged("PlaybackOptions.ReleaseBetweenCues", "Set Playback Release Between Cues")]
		protected void ReleaseBetweenCues_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs eventArgs = args as ActionParameterChangedEventArgs;

			if (eventArgs != null
				&& eventArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
			{
				if (PlaybackOptionsEditHandle != null)
				{
					// Release between cues applies to both chases and cue lists, the widest handle
					// filter among the typed handlers here.
					if (PlaybackOptionsEditHandle is ChaseHandle || PlaybackOptionsEditHandle is CueListHandle)
					{
						UpdatePlaybackProperty(Session.CreateToken(),
						                       PlaybackOptionsEditHandle.PlaybackId,
						                       new TitanProperty<PlaybackProperties>(PlaybackProperties.ReleaseBetweenCues,
						                                                             ReleaseBetweenCues));
					}
				}
			}
		}
		#endregion ReleaseBetweenCues

		#region ShapeLTP
		public AcwShapeLTPType ShapeLTP
		{
			get { return shapeLTP.Value; }
			set { shapeLTP.Value = value; }
		}

		[MenuPropertyChanged("PlaybackOptions.ShapeLTP", "Set Playback Shape LTP")]
		protected void ShapeLTP_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs eventArgs = args as ActionParameterChangedEventArgs;

			if (eventArgs != null
				&& eventArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
			{
				// Shape LTP goes through the handle overload, so any non-null edit handle receives
				// it.
				UpdatePlaybackProperty(PlaybackOptionsEditHandle, new TitanProperty<PlaybackProperties>(PlaybackProperties.ShapeLTP, (int) ShapeLTP));
			}
		}
		#endregion ShapeLTP

		/// <summary>
		/// Steps the options cue number to the next or, with reverse, the previous cue. It acts
		/// only when the options edit handle is a cue list. A negative result from
		/// FindNextCueNumber leaves PlaybackOptionsCueNumber unchanged.
		/// </summary>
		private void SelectNextPlaybackOptionsCue(bool reverse)
		{
		    if (PlaybackOptionsEditHandle as CueListHandle != null)
		    {
		        var newCue = FindNextCueNumber(PlaybackOptionsEditHandle as SteppedPlaybackHandle, PlaybackOptionsCueNumber, reverse);
                if (newCue >= 0)
                {
                    PlaybackOptionsCueNumber = newCue;
                }
		    }
		}

		/// <summary>
		/// Resolves the cue id for the time editor's handle and cue number; -1 when nothing is
		/// found.
		/// </summary>
		int GetTimeEditCueId()
		{
			return GetPlaybackCueId(TimeEditHandle, TimeEditCueNumber);
		}

		int GetPlaybackOptionsCueId()
		{
			return GetPlaybackCueId(PlaybackOptionsEditHandle, PlaybackOptionsCueNumber);
		}

		/// <summary>
		/// Stepped playbacks look the cue up by number. Any other playback uses its first cue and
		/// ignores cueNumber. A null handle, null Info or no matching cue returns -1.
		/// </summary>
		public int GetPlaybackCueId(PlaybackHandle handle, float cueNumber)
		{
			PlaybackCueInformation cue = null;

			if (handle != null && handle.Info != null)
			{
			    if (handle is SteppedPlaybackHandle)
			    {
			        cue = handle.Info.GetCueByNumber(cueNumber);
                }
			    else
			    {
			        cue = handle.Info.Cues.FirstOrDefault();
			    }
			}

			if (cue != null)
				return ((cue).Id);
			else
				return -1;
		}

		/// <summary>
		/// Returns null unless the handle is a PlaybackHandle whose resolved cue id is above zero.
		/// Both the -1 not-found result and an id of 0 therefore give null.
		/// </summary>
		[MenuAction("GetPlaybackCueHandle", typeof(Func<Handle, float, PlaybackCueHandle>))]
		public PlaybackCueHandle GetPlaybackCueHandle(Handle handle, float cueNumber)
		{
			if (handle is PlaybackHandle)
			{
				int cueId = GetPlaybackCueId(handle as PlaybackHandle, cueNumber);

				if (cueId > 0)
				{
					return CueController.GetHandle((handle as PlaybackHandle).TitanId, cueId);
				}
			}

			return null;
		}

		/// <summary>
		/// Dereferences the handle to unpack its cue and playback ids, so the handle must not be
		/// null.
		/// </summary>
		public void UpdateCueControlSource(AcwTransactionToken token, string property, AcwControlSource value, PlaybackCueHandle handle, bool addFlag)
		{
			UpdateCueControlSource(token, property, value, handle.CueId, handle.PlaybackId, addFlag);
		}

		/// <summary>
		/// A cue id of zero or less writes nothing. Any exception from the library call is logged
		/// at Error level and swallowed, so callers never see a failure. The three catch blocks
		/// differ only in the type they match.
		/// </summary>
		void UpdateCueControlSource(AcwTransactionToken token, string property, AcwControlSource value, int cueId, int playbackId, bool addFlag)
		{
			try
			{
				if (cueId > 0)
				{
					// The control source enum is sent as an int, and addFlag is passed straight
					// through to the time-source alteration.
					TitanCueLibrary.AlterCuePropertyTimeSource(token, new AcwProgrammerIdPair(playbackId, cueId), new TitanProperty<PlaybackCueProperties>(property, (int)value), addFlag);
				}
			}
			catch (FaultException<TitanPlaybackNotFoundException> e)
			{
				ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Error);
			}
			catch (FaultException<TitanException> ex)
			{
				ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
			}
			catch (Exception ex)
			{
				ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
			}
		}

		/// <summary>
		/// Builds an edit token for this playback and property id before writing. A null handle is
		/// silently ignored.
		/// </summary>
		public void UpdatePlaybackProperty(PlaybackHandle playbackHandle, TitanProperty<PlaybackProperties> property)
		{
			if (playbackHandle != null)
			{
				UpdatePlaybackProperty(Session.CreatePropertyEditToken(playbackHandle.PlaybackId, property.PropertyId), playbackHandle.PlaybackId, property);
			}
		}
		
		/// <summary>
		/// Skips playback ids of zero or less. Only a playback-not-found fault is caught and
		/// logged. Other exceptions reach the caller, unlike UpdateCueControlSource, which swallows
		/// all of them.
		/// </summary>
		void UpdatePlaybackProperty(AcwTransactionToken token, int playbackId, TitanProperty<PlaybackProperties> property)
		{
			try
			{
				if (playbackId > 0)
				{
					TitanCueLibrary.SetPlaybackPropertyValue(token, playbackId, property);
				}
			}
			catch (FaultException<TitanPlaybackNotFoundException> e)
			{
				ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Error);
			}
		}

		/// <summary>
		/// Null cue handles are ignored; otherwise the handle's playback and cue ids are forwarded.
		/// </summary>
		public void UpdatePlaybackCueProperty(AcwTransactionToken token, PlaybackCueHandle playbackCueHandle, TitanProperty<PlaybackCueProperties> property)
		{
			if (playbackCueHandle != null)
			{
				UpdatePlaybackCueProperty(token, playbackCueHandle.PlaybackId, playbackCueHandle.CueId, property);
			}
		}
		
		/// <summary>
		/// Cue ids of zero or less are skipped. When the cue id equals the current programmer's cue
		/// id, the value goes to the programmer's cue time property, and playbackId is not used.
		/// Only playback-not-found faults are caught.
		/// </summary>
		public void UpdatePlaybackCueProperty(AcwTransactionToken token, int playbackId, int cueId, TitanProperty<PlaybackCueProperties> property)
		{
			try
			{
				if (cueId > 0)
				{
					if (cueId != Programmers.CurrentProgrammerIds.CueId)
					{
						TitanCueLibrary.SetPlaybackCuePropertyValue(token, playbackId, cueId, property);
					}
					else
					{
						TitanCueLibrary.SetProgrammerCueTimePropertyValue(token, Programmers.CurrentProgrammerIds, property);
					}
				}
			}
			catch (FaultException<TitanPlaybackNotFoundException> e)
			{
				ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Error);
			}
		}

		/// <summary>
		/// A null cue handle clears all enabled handles. A handle whose Info is null changes
		/// nothing at all. Otherwise the enabled set becomes the fixtures in the cue plus every
		/// playback, group and workspace handle, so those stay selectable alongside the cue's
		/// fixtures.
		/// </summary>
		[MenuAction("SetEnabledHandlesToFixturesInCue", typeof(PlaybackCueHandleHandler))]
		public void SetEnabledHandlesToFixturesInCue(PlaybackCueHandle cueHandle)
		{
			if (cueHandle != null)
			{
				PlaybackCueStateInfo cueInfo = cueHandle.Info;
				if (cueInfo != null)
				{
					// Fixture ids come from the cue's FixturesInThisCue locations.
					List<int> fixturesInCue = cueInfo.Cue.FixturesInThisCue.Select(loc => loc.Id).ToList();

					// Capacity covers only the fixtures. The playback, group and workspace handles
					// appended afterwards may grow the list.
					var fixtureHandles = new List<Handle>(fixturesInCue.Count);
					foreach (int fix in fixturesInCue)
					{
						FixtureHandle fixHandle = fixtureController.GetFixtureHandle(fix);
						// Fixtures without a handle in the fixture controller are skipped rather
						// than failing the whole set.
						if (fixHandle != null)
						{
							fixtureHandles.Add(fixHandle);
						}
					}
					fixtureHandles.AddRange(GetAllPlaybackHandlesAsHandles());
					fixtureHandles.AddRange(handleController.GetAllHandles(typeof(GroupHandle), false));
					fixtureHandles.AddRange(handleController.GetAllHandles(typeof(WorkspaceHandle), false));
					
					// Replaces the enabled set in one call with fixtures first, then playbacks,
					// groups and workspaces.
					handleController.SetEnabledHandles(fixtureHandles);
				}
			}
			else
			{
				handleController.ClearEnabledHandles();
			}
		}
		#region PlaybackEditHandle
		/// <summary>
		/// Reads back null whenever the stored value is not a PlaybackHandle, even if some other
		/// object was assigned.
		/// </summary>
		public PlaybackHandle PlaybackEditHandle
		{
			get { return playbackEditHandle.Value as PlaybackHandle; }
			set { playbackEditHandle.Value = value; }
		}
		
		[MenuPropertyChanged("PlaybackEdit.Handle")]
		private void PlaybackEditHandle_ValueChanged(object sender, EventArgs e)
		{
			// Clearing the edit handle resets both the step count and the name to their defaults.
			// Setting a handle refreshes only the name, leaving the step count for other code to
			// set.
			if (PlaybackEditHandle == null)
			{
				playbackEditStepCount.Reset();
				playbackEditPlaybackName.Reset();
				return;
			}

			// The name is taken from GetDescription of the handle, not from the handle itself.
			PlaybackEditPlaybackName = GetDescription(PlaybackEditHandle);
		}
		#endregion PlaybackEditHandle

		#region PlaybackEditPlaybackName
		public String PlaybackEditPlaybackName
		{
			get { return playbackEditPlaybackName.Value; }
			set	{ playbackEditPlaybackName.Value = value; }
		}
		#endregion PlaybackEditPlaybackName
		
		#region PlaybackEditStepCount
		/// <summary>
		/// Only reset by PlaybackEditHandle_ValueChanged when the edit handle is cleared; nothing
		/// in this part sets it otherwise.
		/// </summary>
		public int PlaybackEditStepCount
		{
			get { return playbackEditStepCount.Value; }
			set	{playbackEditStepCount.Value = value; }
		}
		#endregion PlaybackEditStepCount

		#region PlaybackEditCurrentStep
		public float PlaybackEditCurrentStep
		{
			get { return playbackEditCurrentStep.Value; }
			set { playbackEditCurrentStep.Value = value; }
		}
		#endregion PlaybackEditCurrentStep
	}
}
