/*
 * Describes one trigger on a timeline track: a time, an enabled flag, a group id, a halo colour, a
 * control source and an optional action object. The action is not a MenuProperty; it is handled by
 * hand in Sync, LoadChildren and SaveChildren, where at most one action is read or written under
 * the TimelineAction element.
 */
using System;
using System.Linq;
using System.Xml;

using Weltezo.Titan.PixelMapper.Info;

using Weltezo.Menus;
using Weltezo.Menus.Language;
using System.Xml.XPath;

namespace Weltezo.Acw.Titan.Timeline
{
	public class TimelineTriggerInfo : EffectInfoBase
	{
		public const string ItemTypeId = "TimelineTrigger";

		private const string actionXmlNodeName = "TimelineAction";

		public override string TypeId
		{
			get
			{
				return ItemTypeId;
			}
		}

		/// <summary>
		/// Unlike the other Sync overrides, the source is cast directly, so a source of another
		/// type throws InvalidCastException after the base sync has already run.
		/// </summary>
		public override void Sync(EffectInfoBase source, Func<string, EffectInfoBase> objectFactory)
		{
			base.Sync(source, objectFactory);

			var sourceAsTimelineTrigger = (TimelineTriggerInfo)source;

			if (sourceAsTimelineTrigger.Action is null)
			{
				Action = null;
			}
			else
			{
				// The existing Action is updated in place rather than replaced by the source's
				// instance; a new one is made only when there is none or it is of another kind.
				if (Action is null || Action.TypeId != sourceAsTimelineTrigger.Action.TypeId)
				{
					// The factory builds an action of the source's type id; if it returns
					// something that is not a TimelineActionInfo the cast throws.
					Action = (TimelineActionInfo)objectFactory(sourceAsTimelineTrigger.Action.TypeId);
				}
				Action.Sync(sourceAsTimelineTrigger.Action);
			}
		}

		protected override void LoadChildren(XPathNavigator node, MenuLanguage language, Func<string, EffectInfoBase> objectFactory)
		{
			base.LoadChildren(node, language, objectFactory);

			// Only the first action found is kept; with none, Action becomes null.
			Action = LoadChildren<TimelineActionInfo>(node, language, actionXmlNodeName, Path, objectFactory).FirstOrDefault();
		}

		protected override void SaveChildren(XmlWriter writer)
		{
			base.SaveChildren(writer);

			if (Action is object)
			{
				// The single action is wrapped in a one-item sequence to reuse the list-based
				// SaveChildren; with no action nothing is written.
				SaveChildren(writer, actionXmlNodeName, Enumerable.Repeat(Action, 1));
			}
		}

		[MenuProperty("Time")]
        private readonly MenuProperty<TimeSpan> time = new MenuProperty<TimeSpan>(default(TimeSpan));

        public const string SourceTriggerIdPropertyId = "SourceTriggerId";
        [MenuProperty(SourceTriggerIdPropertyId)]
        private readonly MenuProperty<int> sourceTriggerId = new MenuProperty<int>(default(int)) { Visible = VisibilityMode.Hidden };

        [MenuProperty("Enabled")]
        private readonly MenuProperty<bool> enabled = new MenuProperty<bool>(true);

        [MenuProperty("TriggerGroupId")]
        private readonly MenuProperty<int> triggerGroupId = new MenuProperty<int>(default(int));

        public const string HaloPropertyId = "Halo";
        [MenuProperty(HaloPropertyId)]
        protected readonly MenuProperty<AcwColour> haloProperty = new MenuProperty<AcwColour>(AcwColour.Empty) { DisplayName = HaloPropertyId };

        [MenuProperty("Source")]
        protected readonly MenuProperty<AcwControlSource> sourceProperty = new MenuProperty<AcwControlSource>(AcwControlSource.SourceEmptyValue) { DisplayName = "Source" };

        public TimeSpan Time
		{
			get => time.Value;
			set => time.Value = value;
		}

		public int SourceTriggerId
		{
			get => sourceTriggerId.Value;
			set => sourceTriggerId.Value = value;
		}

		/// <summary>
		/// Setting Action directly neither sets its path nor raises a change notification.
		/// </summary>
		public TimelineActionInfo Action { get; set; }

		public bool Enabled
		{
			get => enabled.Value;
			set => enabled.Value = value;
		}

		public int TriggerGroupId
		{
			get => triggerGroupId.Value;
			set => triggerGroupId.Value = value;
		}

		public MenuProperty<AcwColour> HaloProperty => haloProperty;
		public AcwColour Halo
		{
			get => haloProperty.Value;
			set => haloProperty.Value = value;
		}

		public AcwControlSource Source
		{
			get => sourceProperty.Value;
			set => sourceProperty.Value = value;
		}

		/// <summary>
		/// HasFlag with a combined mask is true only when both flags are set: a Source carrying
		/// only SourceForwardTrack gives false.
		/// </summary>
		public bool IsRepeat => Source.HasFlag(AcwControlSource.SourceForwardTrack | AcwControlSource.SourceTemp);
	}
}
