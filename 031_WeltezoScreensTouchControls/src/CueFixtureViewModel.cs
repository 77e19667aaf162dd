/*
 * Keeps one fixture's row in a cue view in step with its PlaybackCueFixtureStateInfo. It
 * subscribes to that object's update and control-map events and re-posts them onto the dispatcher
 * thread. From there it refreshes selection, order and fixture tracking, and raises
 * ControlsChanged. The cue's tracking and the fixture's own tracking are combined into the
 * TrackingDisplay text and the TrackingDifferent flag. Controls are built as CueControlViewModels
 * whose handles come from CueFixtureController. Display option changes are pushed to every
 * control, and the controls are rebuilt only when a compared setting differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Screens.Touch.Controls {
	public class CueFixtureViewModel : FixtureViewModelBase {
		private Titan.Controllers.Info.PlaybackCueFixtureStateInfo playbackFixtureInfo;
		private string trackingDisplay = string.Empty;

		private bool showingParentsInfo;

		/// <summary>
		/// Neither value is known at first. UpdateTrackingColumn treats this value like NotSet, so
		/// the column stays empty until fixture tracking arrives.
		/// </summary>
		private Acw.Titan.AcwTrackingType fixtureTracking = (Acw.Titan.AcwTrackingType)255;
		/// <summary>
		/// Starts true; the first UpdateTrackingColumn run sets it to the computed value.
		/// </summary>
		private bool trackingDifferent = true;
		private Titan.Controllers.Info.PlaybackCueStateInfo playbackCueInfo;
		private Titan.Controllers.PlaybackCueFixtureController playbackCueFixtureController;
		/// <summary>
		/// Starts at the same 255 value as fixtureTracking. Neither switch in UpdateTrackingColumn
		/// matches it, so the column stays empty until cue tracking is set.
		/// </summary>
		private Acw.Titan.AcwTrackingType cueTracking = (Acw.Titan.AcwTrackingType)255;

		public CueFixtureViewModel() {
		}

		/// <summary>
		/// Left empty: this row gets its updates through PlaybackFixtureInfo events rather than
		/// per-handle client registration.
		/// </summary>
		protected override void RegisterInfoClient(Titan.Controllers.Handles.Custom.FixtureHandle handle) {
		}

		protected override void DeregisterInfoClient(Titan.Controllers.Handles.Custom.FixtureHandle handle) {
		}

		public Titan.Controllers.Info.PlaybackCueFixtureStateInfo PlaybackFixtureInfo {
			get {
				return playbackFixtureInfo;
			}
			// Handlers are taken off the old object before the field changes and added to the new
			// one. Setting null therefore detaches, and OnPlaybackFixtureInfoUpdated resets order
			// and tracking.
			set {
				if (playbackFixtureInfo != value) {
					RemovePlaybackFixtureInfoEventHandlers();
					playbackFixtureInfo = value;
					if (playbackFixtureInfo != null) {
						playbackFixtureInfo.SelfUpdated += playbackFixtureInfo_SelfUpdated;
						playbackFixtureInfo.ControlMap.ItemAdded += playbackFixtureInfo_ControMap_ItemAdded;
						playbackFixtureInfo.ControlMap.ItemRemoved += playbackFixtureInfo_ControMap_ItemRemoved;
					}
					OnPlaybackFixtureInfoUpdated();
				}
			}
		}

		void RemovePlaybackFixtureInfoEventHandlers() {
			if (playbackFixtureInfo != null) {
				playbackFixtureInfo.SelfUpdated -= playbackFixtureInfo_SelfUpdated;
				playbackFixtureInfo.ControlMap.ItemAdded -= playbackFixtureInfo_ControMap_ItemAdded;
				playbackFixtureInfo.ControlMap.ItemRemoved -= playbackFixtureInfo_ControMap_ItemRemoved;
			}
		}

		/// <summary>
		/// May be raised off the UI thread; it then re-posts itself with the same items through
		/// BeginInvoke, so RaiseControlsChanged always runs on the dispatcher thread, possibly
		/// later.
		/// </summary>
		private void playbackFixtureInfo_ControMap_ItemAdded(IDictionary<int, Titan.Controllers.Info.PlaybackCueControlStateInfo> items) {
			if (Dispatcher.CheckAccess()) {
				RaiseControlsChanged(true);
			} else {
				Dispatcher.BeginInvoke(new Action<IDictionary<int, Titan.Controllers.Info.PlaybackCueControlStateInfo>>(playbackFixtureInfo_ControMap_ItemAdded), items);
			}
		}

		private void playbackFixtureInfo_ControMap_ItemRemoved(IDictionary<int, Titan.Controllers.Info.PlaybackCueControlStateInfo> items) {
			if (Dispatcher.CheckAccess()) {
				RaiseControlsChanged(false);
			} else {
				Dispatcher.BeginInvoke(new Action<IDictionary<int, Titan.Controllers.Info.PlaybackCueControlStateInfo>>(playbackFixtureInfo_ControMap_ItemRemoved), items);
			}
		}

		/// <summary>
		/// The bool argument is true for controls added and false for controls removed.
		/// </summary>
		public event EventHandler<Titan.Controllers.Handles.EventArgs<bool>> ControlsChanged;

		void RaiseControlsChanged(bool added) {
			if (ControlsChanged != null) {
				ControlsChanged(this, new Titan.Controllers.Handles.EventArgs<bool>(added));
			}
		}

		private void playbackFixtureInfo_SelfUpdated(object sender, EventArgs e) {
			if (Dispatcher.CheckAccess()) {
				OnPlaybackFixtureInfoUpdated();
			} else {
				Dispatcher.BeginInvoke(new Menus.VoidHandler(OnPlaybackFixtureInfoUpdated));
			}
		}

		/// <summary>
		/// ShowingParentsInfo becomes true only when the fixture's SuperId is positive and the
		/// cue's Fixtures has no entry for this FixtureId. It is left unchanged when either
		/// PlaybackCueInfo or FixtureInfo is null.
		/// </summary>
		protected void OnPlaybackFixtureInfoUpdated() {
			if (PlaybackFixtureInfo != null) {
				IsSelected = PlaybackFixtureInfo.Selected;
				FixtureOrder = PlaybackFixtureInfo.Order;
				FixtureTracking = PlaybackFixtureInfo.FixtureTracking;
				if (PlaybackCueInfo != null && FixtureInfo != null) {
					ShowingParentsInfo = (FixtureInfo.FixtureInfo.SuperId > 0) && !PlaybackCueInfo.Fixtures.ContainsKey(FixtureInfo.FixtureId);
				}
			} else {
				FixtureOrder = null;
				FixtureTracking = Acw.Titan.AcwTrackingType.Mixed;
			}
			OnFixtureInfoChanged();
		}

		/// <summary>
		/// Raises no change notification; GetFixtureControls reads it to filter controls.
		/// </summary>
		public bool ShowingParentsInfo {
			get {
				return showingParentsInfo;
			}
			set {
				if (value != showingParentsInfo) {
					showingParentsInfo = value;
				}
			}
		}

		public string TrackingDisplay {
			get {
				return trackingDisplay;
			}
			set {
				if (trackingDisplay != value) {
					trackingDisplay = value;
					OnPropertyChanged(nameof(TrackingDisplay));
				}
			}
		}

		public Acw.Titan.AcwTrackingType FixtureTracking {
			get {
				return fixtureTracking;
			}
			set {
				if (fixtureTracking != value) {
					fixtureTracking = value;
					UpdateTrackingColumn();
				}
			}
		}

		public bool TrackingDifferent {
			get {
				return trackingDifferent;
			}
			set {
				if (value != trackingDifferent) {
					trackingDifferent = value;
					OnPropertyChanged(nameof(TrackingDifferent));
				}
			}
		}

		public Acw.Titan.AcwTrackingType CueTracking {
			get {
				return cueTracking;
			}
			set {
				if (cueTracking != value) {
					cueTracking = value;
					UpdateTrackingColumn();
				}
			}
		}

		/// <summary>
		/// Cue tracking wins unless it is Track or NotSet. In those two cases the fixture's own
		/// tracking is shown and flagged different, if it is known and not NotSet; otherwise the
		/// column is blanked. Examples: cue Track with fixture Block gives "Block" and
		/// TrackingDifferent true, cue Block gives "Block" and false, and cue Track with fixture
		/// NotSet gives empty text and false.
		/// </summary>
		private void UpdateTrackingColumn() {
			string tracking = string.Empty;
			bool different = false;
			// This local starts from the cue's tracking and hides the field of the same name for
			// the rest of the method.
			Acw.Titan.AcwTrackingType fixtureTracking = CueTracking;
			switch (fixtureTracking) {
				case Acw.Titan.AcwTrackingType.Track:
				case Acw.Titan.AcwTrackingType.NotSet:
					if (FixtureTracking != (Acw.Titan.AcwTrackingType)255 && FixtureTracking != Acw.Titan.AcwTrackingType.NotSet) {
						fixtureTracking = FixtureTracking;
						different = true;
					} else {
						TrackingDisplay = string.Empty;
						TrackingDifferent = false;
						return;
					}
					break;
			}

			// A value with no case here, such as the initial 255, leaves the text empty.
			switch (fixtureTracking) {
				case Acw.Titan.AcwTrackingType.Track:
					tracking = "Tracked";

					break;
				case Acw.Titan.AcwTrackingType.Block:
					tracking = "Block";
					break;
				case Acw.Titan.AcwTrackingType.SoloIndex:
					tracking = "Solo Excluding Shapes";
					break;
				case Acw.Titan.AcwTrackingType.CueOnly:
					tracking = "Cue Only";
					break;
				case Acw.Titan.AcwTrackingType.Mixed:
					tracking = "Mixed";
					break;
				case Acw.Titan.AcwTrackingType.Solo:
					tracking = "Solo";
					break;
				case Acw.Titan.AcwTrackingType.BlockShape:
					tracking = "Block Shapes";
					break;
			}
			TrackingDisplay = tracking;
			TrackingDifferent = different;
		}


		public Titan.Controllers.Info.PlaybackCueStateInfo PlaybackCueInfo {
			get {
				return playbackCueInfo;
			}

			set {
				if (playbackCueInfo != value) {
					playbackCueInfo = value;
					OnPlaybackCueInfoUpdated();
				}
			}
		}

		/// <summary>
		/// With no cue, tracking falls back to Mixed, which the tracking column shows as "Mixed".
		/// </summary>
		public void OnPlaybackCueInfoUpdated() {
			if (PlaybackCueInfo != null) {
				CueTracking = PlaybackCueInfo.Cue.Tracking;
			} else {
				CueTracking = Acw.Titan.AcwTrackingType.Mixed;
			}
			OnFixtureInfoChanged();
		}

		/// <summary>
		/// The finally block makes sure base.OnDispose runs even if detaching throws.
		/// </summary>
		protected override void OnDispose() {
			try {
				RemovePlaybackFixtureInfoEventHandlers();
				playbackFixtureInfo = null;
				playbackCueInfo = null;
			} finally {
				base.OnDispose();
			}
		}

		protected override ControlViewModelBase CreateControlViewModel() {
			// New controls inherit this row's time code display mode.
			return new CueControlViewModel() { TimeCodeDisplayMode = this.TimeCodeDisplayMode };
		}

		/// <summary>
		/// When showing parent info, only controls whose ids also exist in FixtureInfo's ControlMap
		/// are returned, in PlaybackFixtureInfo ControlMap key order. Otherwise a snapshot array of
		/// all controls is returned, or an empty sequence when there is no fixture info.
		/// </summary>
		protected override IEnumerable<Titan.Controllers.Info.IControlStateInfo> GetFixtureControls() {
			if (PlaybackFixtureInfo != null) {
				if ((FixtureInfo != null) && ShowingParentsInfo) {
					List<Titan.Controllers.Info.IControlStateInfo> controls = new List<Titan.Controllers.Info.IControlStateInfo>();
					foreach (int controlId in PlaybackFixtureInfo.ControlMap.Keys) {
						if (FixtureInfo.ControlMap.ContainsKey(controlId)) {
							controls.Add(PlaybackFixtureInfo.ControlMap[controlId]);
						}
					}
					return controls;
				} else {
					return PlaybackFixtureInfo.Controls.ToArray();
				}
			}
			return Enumerable.Empty<Titan.Controllers.Info.IControlStateInfo>();
		}

		public Titan.Controllers.PlaybackCueFixtureController CueFixtureController {
			get {
				return playbackCueFixtureController;
			}
			set {
				if (playbackCueFixtureController != value) {
					playbackCueFixtureController = value;
				}
			}
		}

		/// <summary>
		/// A non-null controlInfo needs both CueFixtureController and PlaybackFixtureInfo set. The
		/// handle is keyed by cue id, fixture id and control id; a null controlInfo clears the
		/// handle.
		/// </summary>
		protected override void SetControlViewModelProperties(ControlViewModelBase controlModel, Titan.Controllers.Info.IControlStateInfo controlInfo) {
			if (controlInfo != null) {
				controlModel.ControlHandle = CueFixtureController.CueControlController.GetHandle(PlaybackFixtureInfo.CueId, PlaybackFixtureInfo.FixtureId, controlInfo.ControlInfo.Id);
			} else {
				controlModel.ControlHandle = null;
			}
			base.SetControlViewModelProperties(controlModel, controlInfo);
		}

		/// <summary>
		/// The casts require the control to come from CreateControlViewModel and DisplayOption to
		/// be a CueViewDisplayOption.
		/// </summary>
		protected override void TransferDisplayProperties(ControlViewModelBase controlModel) {
			base.TransferDisplayProperties(controlModel);
			((CueControlViewModel)controlModel).ViewTrackingOption = ((CueViewDisplayOption)DisplayOption).ViewTracking;
		}

		/// <summary>
		/// The old option is compared before it is replaced. A rebuild is skipped only when a
		/// previous option exists and style, palettes, number style, time code mode and
		/// ViewTracking all match; the new settings still reach every control.
		/// </summary>
		public override void SetControlDisplayOptions(ChannelGridDisplayOptions viewProperties) {
			bool refresh = true;

			// don't really need to refresh all controls when changing display settings //
			if (DisplayOption != null && DisplayOption.Style == viewProperties.Style && DisplayOption.ViewPalettes == viewProperties.ViewPalettes && viewProperties.NumberStyle == DisplayOption.NumberStyle && viewProperties.TimeCodeDisplayMode == DisplayOption.TimeCodeDisplayMode && ((CueViewDisplayOption)DisplayOption).ViewTracking == ((CueViewDisplayOption)viewProperties).ViewTracking) {
				refresh = false;
			}

			DisplayOption = new CueViewDisplayOption(viewProperties);

			foreach (ControlViewModelBase control in Controls.Values) {
				TransferDisplayProperties(control);
			}

			if (refresh) {
				FillControls();
			}
		}
	}
}
