/*
 * Describes one timeline track as an effect info node holding two child lists, triggers and
 * trigger groups, plus Enabled, Locked and Solo flags. Children join through the Add methods,
 * which give each a path under this track's Path and raise a change notification. Loading, saving,
 * syncing, walking and path updates each handle the base children first, then triggers, then
 * trigger groups; FindChild instead tries triggers, then groups, then the base.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Weltezo.Titan.PixelMapper.Info;

using Weltezo.Menus;
using Weltezo.Menus.Language;
using System.Xml.XPath;

namespace Weltezo.Acw.Titan.Timeline
{
	public class TimelineTrackInfo : EffectInfoBase
	{
		public const string ItemTypeId = "TimelineTrack";

		/// <summary>
		/// These element names are shared by LoadChildren and SaveChildren and must stay in step
		/// between them.
		/// </summary>
		private const string triggersXmlNodeName = "Triggers";
		private const string triggerGroupsXmlNodeName = "TriggerGroups";

		public override string TypeId
		{
			get
			{
				return ItemTypeId;
			}
		}

		/// <summary>
		/// Child lists are reconciled only when the source is also a track; the base part is synced
		/// for any source.
		/// </summary>
		public override void Sync(EffectInfoBase source, Func<string, EffectInfoBase> objectFactory)
		{
			base.Sync(source, objectFactory);

			if (source is TimelineTrackInfo sourceAsTrack)
			{
				SyncChildren(
					Triggers,
					sourceAsTrack.Triggers,
					AddTrigger,
					DeleteTrigger,
					objectFactory);

				SyncChildren(
					TriggerGroups,
					sourceAsTrack.TriggerGroups,
					AddTriggerGroup,
					DeleteTriggerGroup,
					objectFactory);
			}
		}

		/// <summary>
		/// This method raises two change notifications, one per list, even when both lists in the
		/// XML are empty.
		/// </summary>
		protected override void LoadChildren(XPathNavigator node, MenuLanguage language, Func<string, EffectInfoBase> objectFactory)
		{
			base.LoadChildren(node, language, objectFactory);

			AddTriggers(LoadChildren<TimelineTriggerInfo>(node, language, triggersXmlNodeName, Path, objectFactory));
			AddTriggerGroups(LoadChildren<TimelineTriggerGroupInfo>(node, language, triggerGroupsXmlNodeName, Path, objectFactory));
		}

		protected override void SaveChildren(XmlWriter writer)
		{
			base.SaveChildren(writer);

			SaveChildren(writer, triggersXmlNodeName, Triggers);
			SaveChildren(writer, triggerGroupsXmlNodeName, TriggerGroups);
		}

		/// <summary>
		/// A single change is raised after the loop, also for an empty sequence; each trigger's
		/// path is this track's Path with its type id and Id pushed on.
		/// </summary>
		public void AddTriggers(IEnumerable<TimelineTriggerInfo> triggers)
		{
			foreach (var trigger in triggers)
			{
				Triggers.Add(trigger);
				trigger.Path = Path.PushHead(trigger.TypeId, trigger.Id);
			}

			RaiseElementChanged();
		}

		public void AddTrigger(TimelineTriggerInfo trigger)
		{
			Triggers.Add(trigger);
			trigger.Path = Path.PushHead(trigger.TypeId, trigger.Id);

			RaiseElementChanged();
		}

		/// <summary>
		/// Raises a change even when the trigger was not in the list; the removed trigger's path is
		/// left as it was.
		/// </summary>
		public void DeleteTrigger(TimelineTriggerInfo trigger)
		{
			Triggers.Remove(trigger);

			RaiseElementChanged();
		}

		public void AddTriggerGroups(IEnumerable<TimelineTriggerGroupInfo> triggerGroups)
		{
			foreach (var triggerGroup in triggerGroups)
			{
				TriggerGroups.Add(triggerGroup);
				triggerGroup.Path = Path.PushHead(triggerGroup.TypeId, triggerGroup.Id);
			}

			RaiseElementChanged();
		}

		public void AddTriggerGroup(TimelineTriggerGroupInfo triggerGroup)
		{
			TriggerGroups.Add(triggerGroup);
			triggerGroup.Path = Path.PushHead(triggerGroup.TypeId, triggerGroup.Id);

			RaiseElementChanged();
		}

		public void DeleteTriggerGroup(TimelineTriggerGroupInfo triggerGroup)
		{
			TriggerGroups.Remove(triggerGroup);

			RaiseElementChanged();
		}

		public override void WalkTree(Action<EffectInfoBase> action)
		{
			base.WalkTree(action);

			foreach (var trigger in Triggers)
			{
				trigger.WalkTree(action);
			}

			foreach (var triggerGroup in TriggerGroups)
			{
				triggerGroup.WalkTree(action);
			}
		}

		/// <summary>
		/// The first non-null result wins, so a trigger is returned before a trigger group or a
		/// base child with the same type and id.
		/// </summary>
		protected override EffectInfoBase FindChild(string type, int id)
		{
			var trigger = FindChild(Triggers, type, id);
			if (trigger is object)
			{
				return trigger;
			}

			var triggerGroup = FindChild(TriggerGroups, type, id);
			if (triggerGroup is object)
			{
				return triggerGroup;
			}

			return base.FindChild(type, id);
		}

		protected override void UpdateChildPaths(EffectPath path)
		{
			base.UpdateChildPaths(path);

			UpdateChildPaths(Triggers, path);
			UpdateChildPaths(TriggerGroups, path);
		}

        [MenuProperty("Enabled")]
        private readonly MenuProperty<bool> enabled = new MenuProperty<bool>(true);

        [MenuProperty("Locked")]
        private readonly MenuProperty<bool> locked = new MenuProperty<bool>(false);

        [MenuProperty("Solo")]
        private readonly MenuProperty<bool> soloProperty = new MenuProperty<bool>(false);

        public bool Enabled
		{
			get => enabled.Value;
			set => enabled.Value = value;
		}

		public bool Locked
		{
			get => locked.Value;
			set => locked.Value = value;
		}

		public bool Solo
		{
			get => soloProperty.Value;
			set => soloProperty.Value = value;
		}

		private IList<TimelineTriggerInfo> triggers = new List<TimelineTriggerInfo>();

		/// <summary>
		/// Replacing the list raises a change only for a different instance and does not re-path
		/// the triggers in it; TriggerGroups behaves the same way.
		/// </summary>
		public IList<TimelineTriggerInfo> Triggers
		{
			get
			{
				return triggers;
			}
			set
			{
				if (value != triggers)
				{
					triggers = value;

					RaiseElementChanged();
				}
			}
		}

		private IList<TimelineTriggerGroupInfo> triggerGroups = new List<TimelineTriggerGroupInfo>();

		public IList<TimelineTriggerGroupInfo> TriggerGroups
		{
			get
			{
				return triggerGroups;
			}
			set
			{
				if (value != triggerGroups)
				{
					triggerGroups = value;

					RaiseElementChanged();
				}
			}
		}
	}
}
