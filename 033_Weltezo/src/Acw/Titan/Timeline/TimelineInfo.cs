/*
 * Describes a timeline as an effect info node whose children are an ordered list of tracks, next
 * to menu-bound settings such as times, stream, loop, fader level and preload. Tracks join through
 * AddTrack or AddTracks, which give each one a path under this timeline's Path and raise a change
 * notification; loading and syncing go through them. Overrides run the base version before
 * handling tracks, except FindChild, which searches tracks first.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

using Weltezo.Titan.PixelMapper.Info;

using Weltezo.Menus;
using Weltezo.Menus.Language;

namespace Weltezo.Acw.Titan.Timeline
{
	public class TimelineInfo : EffectInfoBase
	{
		public const string ItemTypeId = "Timeline";

		/// <summary>
		/// Element name used by both LoadChildren and SaveChildren, so tracks saved under one name
		/// are only found again if loading uses the same name.
		/// </summary>
		private const string tracksXmlNodeName = "tracks";

		public override string TypeId
		{
			get
			{
				return ItemTypeId;
			}
		}

		/// <summary>
		/// The base part is synced for any source; tracks are reconciled only when the source is
		/// also a timeline, through AddTrack and DeleteTrack so added tracks get a path and each
		/// change is raised.
		/// </summary>
		public override void Sync(EffectInfoBase source, Func<string, EffectInfoBase> objectFactory)
		{
			base.Sync(source, objectFactory);

			if (source is TimelineInfo sourceAsTimeline)
			{
				SyncChildren(
					Tracks,
					sourceAsTimeline.Tracks,
					AddTrack,
					DeleteTrack,
					objectFactory);
			}
		}

		/// <summary>
		/// Tracks are read after the base children and passed through AddTracks, which sets their
		/// paths under this timeline and raises a single change for the whole batch.
		/// </summary>
		protected override void LoadChildren(XPathNavigator node, MenuLanguage language, Func<string, EffectInfoBase> objectFactory)
		{
			base.LoadChildren(node, language, objectFactory);

			AddTracks(LoadChildren<TimelineTrackInfo>(node, language, tracksXmlNodeName, Path, objectFactory));
		}

		protected override void SaveChildren(XmlWriter writer)
		{
			base.SaveChildren(writer);

			SaveChildren(writer, tracksXmlNodeName, Tracks);
		}

		/// <summary>
		/// One change is raised after the loop, even when the sequence is empty. A track with Id 3
		/// gets Path.PushHead("TimelineTrack", 3) as its own path.
		/// </summary>
		public void AddTracks(IEnumerable<TimelineTrackInfo> tracks)
		{
			foreach (var track in tracks)
			{
				Tracks.Add(track);
				track.Path = Path.PushHead(track.TypeId, track.Id);
			}

			RaiseElementChanged();
		}

		public void AddTrack(TimelineTrackInfo track)
		{
			Tracks.Add(track);
			track.Path = Path.PushHead(track.TypeId, track.Id);

			RaiseElementChanged();
		}

		/// <summary>
		/// The result of Remove is ignored, so a change is raised even if the track was not in the
		/// list; the removed track keeps its path.
		/// </summary>
		public void DeleteTrack(TimelineTrackInfo track)
		{
			Tracks.Remove(track);

			RaiseElementChanged();
		}

		public override void WalkTree(Action<EffectInfoBase> action)
		{
			base.WalkTree(action);

			foreach (var track in Tracks)
			{
				track.WalkTree(action);
			}
		}

		/// <summary>
		/// Tracks are searched before the base children, so a match among tracks is returned
		/// without consulting the base.
		/// </summary>
		protected override EffectInfoBase FindChild(string type, int id)
		{
			var track = FindChild(Tracks, type, id);
			if (track is object)
			{
				return track;
			}
			return base.FindChild(type, id);
		}

		protected override void UpdateChildPaths(EffectPath path)
		{
			base.UpdateChildPaths(path);

			UpdateChildPaths(Tracks, path);
		}

        /// <summary>
        /// Each setting is a MenuProperty registered under its attribute id, with the initializer
        /// argument as default; the public properties below forward its Value.
        /// </summary>
        [MenuProperty("Legend")]
        private readonly MenuProperty<string> legend = new MenuProperty<string>(string.Empty);

        [MenuProperty("IconId")]
        private readonly MenuProperty<int> iconId = new MenuProperty<int>(default(int));

        [MenuProperty("Halo")]
        private readonly MenuProperty<AcwColour> halo = new MenuProperty<AcwColour>(AcwColour.Empty);

        [MenuProperty("StartTime")]
        private readonly MenuProperty<TimeSpan> startTime = new MenuProperty<TimeSpan>(TimeSpan.Zero);

        [MenuProperty("EndTime")]
        private readonly MenuProperty<TimeSpan> endTime = new MenuProperty<TimeSpan>(TimeSpan.Zero);

        [MenuProperty("Stream")]
        private readonly MenuProperty<AcwOutputStream> streamProperty = new MenuProperty<AcwOutputStream>(AcwOutputStream.Live);

        [MenuProperty("Loop")]
        private readonly MenuProperty<bool> loopProperty = new MenuProperty<bool>(false);

        [MenuProperty("TimecodeId")]
        private readonly MenuProperty<int> timecodeIdProperty = new MenuProperty<int>(default(int));

        [MenuProperty("FaderLevel")]
        private readonly MenuProperty<float> faderLevelProperty = new MenuProperty<float>(default(float));

        public const string FaderLevelSetByPropertyId = "FaderLevelSetBy";
        /// <summary>
        /// Persist is set to false here only, unlike every other property of this class.
        /// </summary>
        [MenuProperty(FaderLevelSetByPropertyId)]
        private readonly MenuProperty<AcwClientId> faderLevelSetByProperty = new MenuProperty<AcwClientId>(AcwClientId.Empty) { Persist = false };

        [MenuProperty("Enabled")]
        private readonly MenuProperty<bool> enabled = new MenuProperty<bool>(true);

        /// <summary>
        /// The attribute id "Preloaded" and the display name "Preload" differ for this property.
        /// </summary>
        [MenuProperty("Preloaded")]
        private readonly MenuProperty<bool> preloadProperty = new MenuProperty<bool>(false) { DisplayName = "Preload" };

        [MenuProperty("PreloadFade")]
        protected readonly MenuProperty<TimeSpan> preloadFadeProperty = new MenuProperty<TimeSpan>(default(TimeSpan)) { DisplayName = "PreloadFade" };

        [MenuProperty("PreloadDelayOut")]
        protected readonly MenuProperty<TimeSpan> preloadDelayOutProperty = new MenuProperty<TimeSpan>(default(TimeSpan)) { DisplayName = "PreloadDelayOut" };

        public const string UserNumberPropertyId = "UserNumber";
        [MenuProperty(UserNumberPropertyId)]
        protected readonly MenuProperty<AcwUserNumber> userNumberProperty = new MenuProperty<AcwUserNumber>(AcwUserNumber.Empty) { DisplayName = UserNumberPropertyId };

        public string Legend
		{
			get => legend.Value;
			set => legend.Value = value;
		}

		public int IconId
		{
			get => iconId.Value;
			set => iconId.Value = value;
		}

		public AcwColour Halo
		{
			get => halo.Value;
			set => halo.Value = value;
		}

		public TimeSpan StartTime
		{
			get => startTime.Value;
			set => startTime.Value = value;
		}

		public TimeSpan EndTime
		{
			get => endTime.Value;
			set => endTime.Value = value;
		}

		public AcwOutputStream Stream
		{
			get => streamProperty.Value;
			set => streamProperty.Value = value;
		}

		public bool Loop
		{
			get => loopProperty.Value;
			set => loopProperty.Value = value;
		}

		public int TimecodeId
		{
			get => timecodeIdProperty.Value;
			set => timecodeIdProperty.Value = value;
		}

		public float FaderLevel
		{
			get => faderLevelProperty.Value;
			set => faderLevelProperty.Value = value;
		}

		public AcwClientId FaderLevelSetBy
		{
			get => faderLevelSetByProperty.Value;
			set => faderLevelSetByProperty.Value = value;
		}
		
		public bool Enabled
		{
			get => enabled.Value;
			set => enabled.Value = value;
		}

		public bool Preload
		{
			get => preloadProperty.Value;
			set => preloadProperty.Value = value;
		}

		/// <summary>
		/// Hands out the MenuProperty object itself rather than its value, as also done for
		/// PreloadDelayOut and UserNumber.
		/// </summary>
		public MenuProperty<TimeSpan> PreloadFadeProperty => preloadFadeProperty;
		public TimeSpan PreloadFade
		{
			get => preloadFadeProperty.Value;
			set => preloadFadeProperty.Value = value;
		}

		public MenuProperty<TimeSpan> PreloadDelayOutProperty => preloadDelayOutProperty;
		public TimeSpan PreloadDelayOut
		{
			get => preloadDelayOutProperty.Value;
			set => preloadDelayOutProperty.Value = value;
		}

		public MenuProperty<AcwUserNumber> UserNumberProperty => userNumberProperty;
		public AcwUserNumber UserNumber
		{
			get => userNumberProperty.Value;
			set => userNumberProperty.Value = value;
		}

		private IList<TimelineTrackInfo> tracks = new List<TimelineTrackInfo>();
		/// <summary>
		/// Assigning a different list raises a change but, unlike AddTrack, does not set the paths
		/// of the tracks it holds; assigning the same instance does nothing.
		/// </summary>
		public IList<TimelineTrackInfo> Tracks
		{
			get
			{
				return tracks;
			}
			set
			{
				if (value != tracks)
				{
					tracks = value;

					RaiseElementChanged();
				}
			}
		}

		public TimelineInfo()
		{
		}
	}
}
