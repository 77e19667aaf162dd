/*
 * Holds a named set of triggers keyed by their Key and routes each stimulus to one of them.
 * Enabled drives arming: turning it on arms every trigger and turning it off disarms them. Adding
 * or loading triggers arms them only while enabled, and replacing or removing one disarms it.
 * Changes to name, notes or enabled state raise PropertyChanged, and adding or deleting a trigger
 * raises TriggersChanged. The mapping saves to and loads from a triggerMapping element holding its
 * attributes, notes and trigger elements.
 */
namespace Weltezo.Menus.Triggers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.XPath;

    public class TriggerMapping
    {
        public static TriggerMappingComparer DefaultComparer = new TriggerMappingComparer();

        public const string XmlNodeName = "triggerMapping";

        private string name;
        private bool enabled;
        private string notes;

        /// <summary>
        /// Starts disabled, with Id 0 and no name, notes or triggers.
        /// </summary>
        public TriggerMapping()
        {
            Triggers = new Dictionary<string, Trigger>();
        }

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged();
                }
            }
        }

        public int Id
        {
            get;
            set;
        }

        public bool Factory
        {
            get;
            set;
        }

        /// <summary>
        /// Assigning the current value does nothing; a real change arms or disarms every trigger
        /// before PropertyChanged is raised.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return enabled;
            }

            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    ArmOrDisarmTriggers();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Follows the current Enabled value for each trigger, so calling it while enabled calls
        /// Arm again on triggers already armed.
        /// </summary>
        public void ArmOrDisarmTriggers()
        {
            foreach (var trigger in Triggers.Values)
            {
                if (Enabled)
                {
                    trigger.Arm();
                }
                else
                {
                    trigger.Disarm();
                }
            }
        }

        public string Notes
        {
            get
            {
                return notes;
            }

            set
            {
                if (notes != value)
                {
                    notes = value;
                    OnPropertyChanged();
                }
            }
        }

        public event EventHandler PropertyChanged;

        protected void OnPropertyChanged()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, System.EventArgs.Empty);
            }
        }

        public event EventHandler TriggersChanged;

        protected void OnTriggersChanged()
        {
            if (TriggersChanged != null)
            {
                TriggersChanged(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Keyed by each trigger's Key; AddTrigger and LoadTriggers store each trigger under its
        /// own Key.
        /// </summary>
        private Dictionary<string, Trigger> Triggers
        {
            get;
            set;
        }

        /// <summary>
        /// Tries the stimulus keys in order and fires only the first one that has a trigger: with
        /// keys a and b both mapped, only a's trigger fires.
        /// </summary>
        public void Fire(Stimulus stimulus)
        {
            foreach (var key in stimulus.Keys)
            {
                if (Triggers.TryGetValue(key, out Trigger trigger))
                {
                    trigger.Fire(stimulus);

                    return;
                }
            }
        }

        /// <summary>
        /// Overwrites the given trigger's Key. A different trigger already under that key is
        /// disarmed before it is replaced, and the new one is armed only while the mapping is
        /// enabled.
        /// </summary>
        public void AddTrigger(string key, Trigger trigger)
        {
            trigger.Key = key;
            if (Triggers.TryGetValue(key, out Trigger replaced) && replaced != trigger)
            {
                replaced.Disarm();
            }

            Triggers[key] = trigger;
            if (Enabled)
            {
                trigger.Arm();
            }

            OnTriggersChanged();
        }

        /// <summary>
        /// Writes id, factory, name and enabled as attributes, notes as a child element, then each
        /// trigger in dictionary order.
        /// </summary>
        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNodeName);
            writer.WriteAttributeString("id", Id.ToString());
            writer.WriteAttributeString("factory", Factory.ToString());
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("enabled", Enabled.ToString());
            writer.WriteElementString("notes", Notes);
            SaveTriggers(writer);
            writer.WriteEndElement();
        }

        public void SaveTriggers(XmlWriter writer)
        {
            foreach (var trigger in Triggers)
            {
                trigger.Value.Save(writer);
            }
        }

        /// <summary>
        /// Throws ApplicationException when the node is null, is not a triggerMapping element, or
        /// lacks a parseable id.
        /// </summary>
        public void Load(XPathNavigator node)
        {
            if (node == null || node.Name != XmlNodeName)
            {
                throw new ApplicationException("Attempt to load a TriggerPatch from a node that isn't a triggerMapping");
            }

            XPathNavigator attributeNode = null;

            // id is required
            int id = 0;
            attributeNode = node.SelectSingleNode("@id");
            if (attributeNode != null && int.TryParse(attributeNode.Value, out id))
            {
                Id = id;
            }
            else
            {
                throw new ApplicationException("Couldn't load a TriggerPatch - it has no id");
            }

            // load enabled status.
            var enabled = true;
            // A missing or unparsable enabled attribute leaves Enabled as it was. A parsed value
            // goes through the setter, so existing triggers are armed or disarmed before the new
            // set is loaded.
            attributeNode = node.SelectSingleNode("@enabled");
            if ((attributeNode != null) && bool.TryParse(attributeNode.Value, out enabled))
            {
                Enabled = enabled;
            }

            // name
            attributeNode = node.SelectSingleNode("@name");
            // An empty name or empty notes leave the current value unchanged.
            if ((attributeNode != null) && !string.IsNullOrEmpty(attributeNode.Value))
            {
                Name = attributeNode.Value;
            }

            // notes
            attributeNode = node.SelectSingleNode("notes/text()");
            if ((attributeNode != null) && !string.IsNullOrEmpty(attributeNode.Value))
            {
                Notes = attributeNode.Value;
            }

            // load the triggers
            LoadTriggers(node);
        }

        /// <summary>
        /// Reads levelTrigger, then binaryTrigger, then actionTrigger child elements. A trigger
        /// already held under a key is reused and reloaded in place and keeps its own class; only
        /// keys not yet held get a new object of the element's class.
        /// </summary>
        public void LoadTriggers(XPathNavigator node)
        {
            // keep track of the loaded triggers while loading. Any key that is found,
            // removed from keysNotLoaded. At the end, all keys not loaded will be deleted.
            var keysNotLoaded = this.Triggers.Keys.ToList();

            foreach (XPathNavigator levelTriggerNode in node.Select(LevelTrigger.XmlNodeName))
            {
                var key = levelTriggerNode.SelectSingleNode("@key").Value;
                if (!Triggers.TryGetValue(key, out Trigger trigger))
                {
                    trigger = new LevelTrigger();
                }
                else
                {
                    keysNotLoaded.Remove(key);
                }

                trigger.Load(levelTriggerNode);

                // add or update the trigger
                Triggers[trigger.Key] = trigger;
            }

            foreach (XPathNavigator triggerNode in node.Select(BinaryTrigger.XmlNodeName))
            {
                var key = triggerNode.SelectSingleNode("@key").Value;
                if (!Triggers.TryGetValue(key, out Trigger trigger))
                {
                    trigger = new BinaryTrigger();
                }
                else
                {
                    keysNotLoaded.Remove(key);
                }

                trigger.Load(triggerNode);

                // add or update the trigger
                Triggers[trigger.Key] = trigger;
            }

            foreach (XPathNavigator triggerNode in node.Select(ActionTrigger.XmlNodeName))
            {
                var key = triggerNode.SelectSingleNode("@key").Value;
                if (!Triggers.TryGetValue(key, out Trigger trigger))
                {
                    trigger = new ActionTrigger();
                }
                else
                {
                    keysNotLoaded.Remove(key);
                }

                trigger.Load(triggerNode);

                // add or update the trigger
                Triggers[trigger.Key] = trigger;
            }

            // For example, holding a and b and loading only a disarms and drops b.
            foreach (var key in keysNotLoaded)
            {
                Triggers[key].Disarm();
                Triggers.Remove(key);
            }

            // Loaded triggers carry new adaptors, so an enabled mapping arms them here, as AddTrigger arms one.
            if (Enabled)
            {
                ArmOrDisarmTriggers();
            }
        }

        /// <summary>
        /// Adds a clone of each source trigger under the same key; Dictionary.Add throws if this
        /// mapping already holds one of those keys.
        /// </summary>
        public void Copy(TriggerMapping sourceMapping)
        {
            foreach (var trigger in sourceMapping.Triggers)
            {
                Triggers.Add(trigger.Key, trigger.Value.Clone());
            }
        }

        /// <summary>
        /// Returns the dictionary's live value collection, so it reflects later changes and must
        /// not be enumerated while triggers are added or removed.
        /// </summary>
        public IEnumerable<Trigger> GetTriggers()
        {
            return Triggers.Values;
        }

        /// <summary>
        /// Trigger does not override Equals, so this checks for the same instance by scanning every
        /// value.
        /// </summary>
        public bool Contains(Trigger trigger)
        {
            return Triggers.ContainsValue(trigger);
        }

        /// <summary>
        /// Removes by the trigger's Key. When nothing is stored under that key, no trigger is
        /// disarmed and no event is raised.
        /// </summary>
        public void DeleteTrigger(Trigger trigger)
        {
            if (Triggers.Remove(trigger.Key))
            {
                trigger.Disarm();
                OnTriggersChanged();
            }
        }

        /// <summary>
        /// Each trigger is disarmed first. TriggersChanged is not raised here, unlike in AddTrigger
        /// and DeleteTrigger.
        /// </summary>
        public void ClearTriggers()
        {
            foreach (var trigger in Triggers.Values)
            {
                trigger.Disarm();
            }

            Triggers.Clear();
        }

        public class TriggerMappingComparer :
            IComparer<TriggerMapping>
        {
            /// <summary>
            /// Factory mappings sort first because true.CompareTo(false) is 1 and is negated to -1.
            /// Ties fall back to Name, then Id, so two non-factory mappings with the same name are
            /// ordered by Id.
            /// </summary>
            public int Compare(TriggerMapping x, TriggerMapping y)
            {
                // factory mappings before non-factory
                int result = x.Factory.CompareTo(y.Factory) * -1;
                if (result == 0)
                {
                    result = x.Name.CompareTo(y.Name);
                }

                if (result == 0)
                {
                    result = x.Id.CompareTo(y.Id);
                }

                return result;
            }
        }
    }
}
