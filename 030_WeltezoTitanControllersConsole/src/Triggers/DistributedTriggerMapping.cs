/*
 * Wraps a TriggerMapping as a generic server entity. Its property bag carries the factory id and
 * version, notes, the enabled clients and the triggers, with the triggers held as an XML string.
 * Fill pushes an AcwGenericEntity's header fields and each property through LoadProperty, and
 * CreateAcwEntityDescription rebuilds an entity the other way through TryGetProperty. Enabling is
 * per client: the clients set holds the client ids, and the inner mapping's Enabled flag is
 * recomputed from whether the local client is in that set. SetEnabled, AddTrigger, DeleteTrigger
 * and UpdateFactory change the inner mapping, then write only the affected property to the store
 * under the caller's transaction token.
 */
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Menus;
using Weltezo.Menus.Triggers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;


namespace Weltezo.Titan.Controllers.Console.Triggers
{
    public class DistributedTriggerMapping : IAcwGenericEntityWrapper, IAcwGenericEntityInfo
    {
        public class DistributedTriggerMappingComparer : IComparer<DistributedTriggerMapping>
        {
            /// <summary>
            /// Orders mappings in three steps: factory first, then by name, then by TitanId. The
            /// name step is skipped unless both names are non-null, so a null name falls straight
            /// through to the id comparison.
            /// </summary>
            public int Compare(DistributedTriggerMapping x, DistributedTriggerMapping y)
            {
                // Factory mapings ranked above non-factory mappings
                int result = x.Factory.CompareTo(y.Factory) * -1;

                // Then by name, if the names are different
                if (result == 0 && x.Name != null && y.Name != null)
                {
                    // String.CompareTo is culture-sensitive, so the order of names can change with
                    // the current culture.
                    result = x.Name.CompareTo(y.Name);
                }

                // Then by id
                if (result == 0)
                {
                    result = x.TitanId.CompareTo(y.TitanId);
                }

                return result;
            }
        }

        public AcwGenericEntity Data { get; set; }
        /// <summary>
        /// The inner mapping owns the id, name, notes, enabled flag and triggers; most members here
        /// delegate to it.
        /// </summary>
        private TriggerMapping mapping = new TriggerMapping();

        public const string EnabledClientsPropertyId = "EnabledClients";
        public const string FactoryIdPropertyId = "FactoryId";
        public const string FactoryVersionPropertyId = "FactoryVersion";
        public const string TriggersPropertyId = "Triggers";

        /// <summary>
        /// The keys CreateAcwEntityDescription writes, in this order; "Notes" is spelled inline
        /// here and in the two switch statements rather than through a constant.
        /// </summary>
        private static string[] allProperties = { FactoryIdPropertyId, "Notes", EnabledClientsPropertyId, TriggersPropertyId, FactoryVersionPropertyId };

        public static DistributedTriggerMappingComparer DefaultComparer = new DistributedTriggerMappingComparer();

        /// <summary>
        /// The client this instance runs for; only its membership in clients decides
        /// mapping.Enabled.
        /// </summary>
        private AcwClientId localClientId;

        /// <summary>
        /// The ids of the clients the mapping is enabled on; loading the EnabledClients property
        /// replaces the whole set, and duplicates collapse.
        /// </summary>
        private HashSet<AcwClientId> clients = new HashSet<AcwClientId>();

        public int TitanId
        {
            get
            {
                return this.mapping.Id;
            }
            set
            {
                this.mapping.Id = value;
            }
        }

        public int Id
        {
            get
            {
                return this.TitanId;
            }
        }

        public string Legend
        {
            get
            {
                return this.mapping.Name;
            }
            set
            {
                this.mapping.Name = value;
            }
        }

        public string Name
        {
            get
            {
                return this.Legend;
            }
        }

        /// <summary>
        /// IconId, Halo and UserNumber are carried only through Fill and
        /// CreateAcwEntityDescription.
        /// </summary>
        public int IconId
        {
            get; set;
        }

        public AcwColour Halo
        {
            get; set;
        }

        public AcwUserNumber UserNumber
        {
            get; set;
        }

        /// <summary>
        /// Forwards the inner mapping's PropertyChanged with the inner mapping as sender, whereas
        /// OnPropertyChanged raises it with this wrapper as sender.
        /// </summary>
        public DistributedTriggerMapping(AcwClientId localClient)
        {
            this.localClientId = localClient;
            this.mapping.PropertyChanged +=
                (object o, EventArgs e) =>
                {
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(o, e);
                    }
                };
        }

        /// <summary>
        /// Unknown keys are ignored. Every known key casts its value to string, so a non-string
        /// value throws InvalidCastException; a null Triggers value goes on to StringReader, which
        /// rejects null.
        /// </summary>
        public void LoadProperty(string key, object value)
        {
            switch (key)
            {
                case FactoryIdPropertyId:
                    this.FactoryId = (string)value;
                    break;

                case "Notes":
                    this.mapping.Notes = (string)value;
                    break;

                case EnabledClientsPropertyId:

                    if (value == null)
                    {
                        this.clients = new HashSet<AcwClientId>();
                    }
                    else
                    {
                        this.clients = new HashSet<AcwClientId>(ActionParameter.SplitStringList((string)value, true).Select(s => new AcwClientId(s)));
                    }

                    // Recomputed after the set is swapped, so the inner mapping agrees with the
                    // new client list.
                    this.mapping.Enabled = this.clients.Contains(this.localClientId);

                    break;
                case TriggersPropertyId:
                    this.LoadTriggersFromString((string)value);
                    break;

                case FactoryVersionPropertyId:
                    System.Version val;
                    // If parsing fails, including on null, val stays null and FactoryVersion
                    // becomes null rather than the initial 0.0; "1.2" gives major 1, minor 2.
                    System.Version.TryParse((string)value, out val);
                    FactoryVersion = val;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Returns true for the five known keys even when the value is null; any other key yields
        /// null and false.
        /// </summary>
        public bool TryGetProperty(string key, out object value)
        {
            switch (key)
            {
                case FactoryIdPropertyId:
                    value = this.FactoryId;
                    break;

                case "Notes":
                    value = this.mapping.Notes;
                    break;

                case EnabledClientsPropertyId:
                    // An empty set gives an empty string, not null; the order of the ids follows
                    // the HashSet and is not fixed.
                    value = string.Join(";", this.clients.Select(c => c.ToString()));
                    break;

                case TriggersPropertyId:
                    value = this.SaveTriggersToString();
                    break;

                case FactoryVersionPropertyId:
                    value = FactoryVersion?.ToString();
                    break;

                default:

                    value = null;
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The navigator starts at the root, so MoveToFirstChild steps onto the document element,
        /// which is the TriggerBlock for strings made by SaveTriggersToString. Triggers are then
        /// armed or disarmed to match the loaded state.
        /// </summary>
        void LoadTriggersFromString(string xmlString)
        {
            using (StringReader reader = new StringReader(xmlString))
            {
                XPathDocument doc = new XPathDocument(reader);
                XPathNavigator nav = doc.CreateNavigator();

                nav.MoveToFirstChild();
                this.mapping.LoadTriggers(nav);
                this.mapping.ArmOrDisarmTriggers();
            }
        }

        /// <summary>
        /// The header fields are set before the properties are replayed, and Data is assigned last,
        /// keeping a reference to the entity that was passed in.
        /// </summary>
        internal void Fill(AcwGenericEntity info)
        {
            this.Legend = info.Legend;
            this.TitanId = info.Id;
            this.UserNumber = info.UserNumber;
            this.Halo = info.Halo;
            this.IconId = info.IconId;

            foreach (var prop in info.Properties)
            {
                this.LoadProperty(prop.Key, prop.Value);
            }
            this.Data = info;
        }

        /// <summary>
        /// Snapshots the current state into a new entity and makes it the new Data. The
        /// TryGetProperty results are ignored because every key in allProperties is known.
        /// </summary>
        public AcwGenericEntity CreateAcwEntityDescription()
        {
            var desc = new AcwGenericEntity
            {
                Legend = this.Legend,
                Id = this.TitanId,
                UserNumber = this.UserNumber,
                Halo = this.Halo,
                IconId = this.IconId,
            };

            foreach (var prop in allProperties)
            {
                object value;
                this.TryGetProperty(prop, out value);
                desc.Properties.Add(prop, value);
            }

            this.Data = desc;

            return this.Data;
        }

        /// <summary>
        /// True when FactoryId is non-empty; the comparer relies on this to rank factory mappings
        /// first.
        /// </summary>
        public bool Factory
        {
            get
            {
                return !string.IsNullOrEmpty(this.FactoryId);
            }
        }

        internal bool IsEnabled(AcwClientId acwClientId)
        {
            return this.clients.Contains(acwClientId);
        }

        /// <summary>
        /// HashSet Add and Remove return false when nothing changed, so enabling an already enabled
        /// client, or disabling an absent one, writes nothing to the store.
        /// </summary>
        internal void SetEnabled(AcwClientId acwClientId, bool enable, IGenericEntityStore Store, AcwTransactionToken token)
        {
            bool result = false;
            if (enable)
            {
                result = this.clients.Add(acwClientId);
            }
            else
            {
                result = this.clients.Remove(acwClientId);
            }

            if (result)
            {
                this.mapping.Enabled = this.clients.Contains(this.localClientId);
                // Only the EnabledClients property is persisted; the triggers are not rewritten.
                this.SaveProperty(Store, token, DistributedTriggerMapping.EnabledClientsPropertyId);
            }
        }


        public bool Enabled
        {
            get
            {
                // We have our own convenient mapping so no need to go through the Titan Entity which could be modified by another user
                // i.e. we've called this on the trigger we recorded locally
                return this.IsEnabled(localClientId);
            }
        }

        /// <summary>
        /// Writes the current value of one property to the store under entity type "TriggerMapping"
        /// and this mapping's TitanId.
        /// </summary>
        void SaveProperty(IGenericEntityStore Store, AcwTransactionToken token, string propertyId)
        {
            object prop;
            this.TryGetProperty(propertyId, out prop);
            Store.SetProperty(token, "TriggerMapping", this.TitanId, propertyId, prop);
        }

        internal void Fire(Stimulus stimulus)
        {
            this.mapping.Fire(stimulus);
        }

        protected void OnPropertyChanged()
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, EventArgs.Empty);
            }
        }

        String factoryId;
        public string FactoryId
        {
            get
            {
                return factoryId;
            }

            // Private setter, so only LoadProperty and LoadFactory change it. mapping.Factory is
            // updated before listeners are told, and changing null to "" still raises the event
            // although Factory stays false.
            private set
            {
                if (factoryId != value)
                {
                    this.factoryId = value;
                    this.mapping.Factory = this.Factory;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Starts as version 0.0. Version's != operator compares values, so setting an equal
        /// version raises no event.
        /// </summary>
        System.Version factoryVersion = new System.Version();
        public System.Version FactoryVersion
        {
            get
            {
                return factoryVersion;
            }
            set
            {
                if (factoryVersion != value)
                {
                    this.factoryVersion = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Replaces all triggers with those under factoryNode, then performs two separate store
        /// writes, triggers and then version, under the same token.
        /// </summary>
        internal void UpdateFactory(string factoryId, Version version, XmlNode factoryNode, IGenericEntityStore store, AcwTransactionToken token)
        {
            this.mapping.ClearTriggers();
            this.mapping.LoadTriggers(factoryNode.CreateNavigator());
            this.SaveProperty(store, token, TriggersPropertyId);
            this.FactoryVersion = version;
            this.SaveProperty(store, token, FactoryVersionPropertyId);
        }

        /// <summary>
        /// Loads the whole mapping from the factory node without writing to the store.
        /// </summary>
        internal void LoadFactory(string factoryId, Version version, XmlNode factoryNode)
        {
            this.FactoryId = factoryId;
            this.FactoryVersion = version;
            this.mapping.Load(factoryNode.CreateNavigator());
        }

        /// <summary>
        /// Reads the mapping from an XML node; if it loads as enabled, the local client is added to
        /// clients so the per-client set agrees. Nothing is saved.
        /// </summary>
        internal void LoadOldXml(XmlNode mappingNode)
        {
            this.mapping.Load(mappingNode.CreateNavigator());
            if (this.mapping.Enabled)
            {
                this.clients.Add(this.localClientId);
            }
        }

        public event EventHandler PropertyChanged;

        /// <summary>
        /// Handlers are attached straight to the inner mapping, so they receive the inner mapping's
        /// events and sender.
        /// </summary>
        public event EventHandler TriggersChanged
        {
            add
            {
                this.mapping.TriggersChanged += value;
            }
            remove
            {
                this.mapping.TriggersChanged -= value;
            }
        }

        internal bool Contains(Trigger SelectedTrigger)
        {
            return this.mapping.Contains(SelectedTrigger);
        }

        /// <summary>
        /// The whole trigger XML is rewritten to the store after each single add or delete.
        /// </summary>
        internal void AddTrigger(string key, Trigger trigger, IGenericEntityStore Store, AcwTransactionToken token)
        {
            this.mapping.AddTrigger(key, trigger);
            this.SaveProperty(Store, token, TriggersPropertyId);
        }

        /// <summary>
        /// The writer is disposed, which flushes it, before the builder is read; reading inside the
        /// using block could return truncated XML.
        /// </summary>
        string SaveTriggersToString()
        {
            StringBuilder builder = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(builder))
            {
                writer.WriteStartElement("TriggerBlock");
                this.mapping.SaveTriggers(writer);
                writer.WriteEndElement();
            }
            return builder.ToString();
        }

        internal void DeleteTrigger(Trigger trigger, IGenericEntityStore Store, AcwTransactionToken token)
        {
            this.mapping.DeleteTrigger(trigger);
            this.SaveProperty(Store, token, TriggersPropertyId);
        }

        public IEnumerable<Trigger> GetTriggers()
        {
            return this.mapping.GetTriggers();
        }

        internal void ArmOrDisarmTriggers()
        {
            this.mapping.ArmOrDisarmTriggers();
        }
    }
}
