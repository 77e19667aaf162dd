using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.XPath;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.DistributedProperties;

namespace Weltezo.TitanEmulator
{
    /// <summary>
    /// The engine's distributed properties: named show sections of string values that clients
    /// share, each change raised to them, and locks on a section's properties.
    /// </summary>
    class DistributedPropertiesManager : IManager, IDistributedProperties, IDistributedPropertiesNotificationsEvents
    {
        /// <summary>
        /// Properties by section id, then by property id.
        /// </summary>
        Dictionary<string, Dictionary<string, AcwDistributedProperty>> sections = new Dictionary<string, Dictionary<string, AcwDistributedProperty>>();

        Dictionary<string, Version> sectionVersions = new Dictionary<string, Version>();

        /// <summary>
        /// The holders of each locked property (key "section/property"): client id, state and the
        /// time the hold runs out. Waiting lockers wait on this dictionary.
        /// </summary>
        Dictionary<string, List<Tuple<AcwClientId, AcwLockState, DateTime>>> locks = new Dictionary<string, List<Tuple<AcwClientId, AcwLockState, DateTime>>>();

        #region IManager members

        public void Reset()
        {
            lock (locks)
            {
                sections.Clear();
                sectionVersions.Clear();
                locks.Clear();
                Monitor.PulseAll(locks);
            }
        }

        /// <summary>
        /// The show holds nothing for it.
        /// </summary>
        public void Load(XPathNavigator node)
        {
        }

        public string XmlNodeName
        {
            get { return "distributedProperties"; }
        }

        #endregion

        #region IShowSections members

        public bool CreateShowSection(AcwTransactionToken token, string showSectionId)
        {
            EmulatorHub.CommunicationDelay();
            lock (locks)
            {
                if (sections.ContainsKey(showSectionId))
                {
                    return false;
                }
                sections[showSectionId] = new Dictionary<string, AcwDistributedProperty>();
                sectionVersions[showSectionId] = DistributedPropertiesVersion;
                return true;
            }
        }

        public bool CopyShowSection(AcwTransactionToken token, string sourceShowSectionId, string newShowSectionId, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            lock (locks)
            {
                sections[newShowSectionId] = sections[sourceShowSectionId].ToDictionary(p => p.Key, p => p.Value);
                sectionVersions[newShowSectionId] = sectionVersions[sourceShowSectionId];
                return true;
            }
        }

        public bool DoesShowSectionExist(string showSectionId)
        {
            EmulatorHub.CommunicationDelay();
            lock (locks)
            {
                return sections.ContainsKey(showSectionId);
            }
        }

        /// <summary>
        /// Every change is raised to every client, with its section and author, so subscribing
        /// keeps nothing.
        /// </summary>
        public bool SubscribeToShowSection(string showSectionId, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            return DoesShowSectionExist(showSectionId);
        }

        public void UnsubscribeToShowSection(string showSectionId, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
        }

        public List<string> GetShowSectionIds()
        {
            EmulatorHub.CommunicationDelay();
            lock (locks)
            {
                return sections.Keys.ToList();
            }
        }

        #endregion

        #region IDistributedProperties members

        /// <summary>
        /// Adds the property with its value unless the section holds it already.
        /// </summary>
        public void RegisterDistributedProperty(AcwTransactionToken token, string showSectionId, AcwClientId clientId, AcwDistributedProperty distributedProperty)
        {
            RegisterDistributedPropertyValues(token, showSectionId, clientId, new List<AcwDistributedProperty> { distributedProperty });
        }

        public bool RegisterAndSetDistributedPropertyValue(AcwTransactionToken token, string showSectionId, AcwClientId clientId, AcwDistributedProperty distributedProperty)
        {
            RegisterDistributedProperty(token, showSectionId, clientId, distributedProperty);
            return TrySetDistributedPropertyValue(token, showSectionId, clientId, distributedProperty);
        }

        /// <summary>
        /// Sets a property the section holds and raises the change; false when there is no such
        /// section or property.
        /// </summary>
        public bool TrySetDistributedPropertyValue(AcwTransactionToken token, string showSectionId, AcwClientId clientId, AcwDistributedProperty distributedProperty)
        {
            EmulatorHub.CommunicationDelay();
            lock (locks)
            {
                Dictionary<string, AcwDistributedProperty> section;
                if (!sections.TryGetValue(showSectionId, out section) || !section.ContainsKey(distributedProperty.Id))
                {
                    return false;
                }
                section[distributedProperty.Id] = distributedProperty;
            }
            DistributedPropertyChanged?.Invoke(this, new DistributedPropertyChangedEventArgs { DistributedProperty = distributedProperty, ShowSection = showSectionId, ClientId = clientId });
            return true;
        }

        /// <summary>
        /// Null when the section holds no such property.
        /// </summary>
        public AcwDistributedProperty GetDistributedPropertyValue(string showSectionId, string distributedPropertyName)
        {
            return GetDistributedPropertyValues(showSectionId, new List<string> { distributedPropertyName }).FirstOrDefault();
        }

        /// <summary>
        /// The named properties the section holds; names it does not hold (or all, when there is no
        /// such section) are left out.
        /// </summary>
        public List<AcwDistributedProperty> GetDistributedPropertyValues(string showSectionId, List<string> distributedPropertyNames)
        {
            EmulatorHub.CommunicationDelay();
            lock (locks)
            {
                Dictionary<string, AcwDistributedProperty> section;
                sections.TryGetValue(showSectionId, out section);
                return distributedPropertyNames.Where(n => section != null && section.ContainsKey(n)).Select(n => section[n]).ToList();
            }
        }

        /// <summary>
        /// Adds the properties the section does not hold yet and answers with the section's values
        /// of all of them.
        /// </summary>
        public List<AcwDistributedProperty> RegisterDistributedPropertyValues(AcwTransactionToken token, string showSectionId, AcwClientId clientId, List<AcwDistributedProperty> distributedProperties)
        {
            EmulatorHub.CommunicationDelay();
            lock (locks)
            {
                var section = sections[showSectionId];
                foreach (var property in distributedProperties.Where(p => !section.ContainsKey(p.Id)))
                {
                    section[property.Id] = property;
                }
                return distributedProperties.Select(p => section[p.Id]).ToList();
            }
        }

        public List<AcwDistributedProperty> GetShowSectionDistributedProperties(string showSectionId)
        {
            EmulatorHub.CommunicationDelay();
            lock (locks)
            {
                return sections[showSectionId].Values.ToList();
            }
        }

        public List<AcwDistributedProperty> GetShowSectionDistributedPropertiesFromShow(string showName, string showSectionId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The version of the engine's property sections; a new section takes it.
        /// </summary>
        public Version DistributedPropertiesVersion
        {
            get { return new Version(1, 0); }
        }

        public Version GetDistributedPropertiesSectionVersion(string showSectionId)
        {
            EmulatorHub.CommunicationDelay();
            lock (locks)
            {
                return sectionVersions[showSectionId];
            }
        }

        /// <summary>
        /// Sets the upgraded values, and the section takes the current version.
        /// </summary>
        public void SetUpgradedDistributedProperties(AcwTransactionToken token, string showSectionId, AcwClientId clientId, List<AcwDistributedProperty> properties)
        {
            foreach (var property in properties)
            {
                RegisterAndSetDistributedPropertyValue(token, showSectionId, clientId, property);
            }
            lock (locks)
            {
                sectionVersions[showSectionId] = DistributedPropertiesVersion;
            }
        }

        /// <summary>
        /// Grants the lock once no other hold conflicts with it (shared reads go together), waiting
        /// up to waitTime; the hold ends at Unlock or after holdTime.
        /// </summary>
        public Task<AcwDistributedLockResults> LockPropertyAsync(string showSectionId, AcwClientId clientId, string propertyId, AcwLockState lockType, TimeSpan waitTime, TimeSpan holdTime)
        {
            EmulatorHub.CommunicationDelay();
            return Task.Run(() =>
            {
                var result = new AcwDistributedLockResults { State = new AcwDistributedLockState { SectionId = showSectionId, PropertyId = propertyId } };
                var until = DateTime.UtcNow + waitTime;
                lock (locks)
                {
                    List<Tuple<AcwClientId, AcwLockState, DateTime>> holders;
                    if (!locks.TryGetValue(showSectionId + "/" + propertyId, out holders))
                    {
                        locks[showSectionId + "/" + propertyId] = holders = new List<Tuple<AcwClientId, AcwLockState, DateTime>>();
                    }
                    while (true)
                    {
                        holders.RemoveAll(h => h.Item3 <= DateTime.UtcNow);
                        if (holders.All(h => h.Item2 == AcwLockState.SharedRead && lockType == AcwLockState.SharedRead))
                        {
                            holders.Add(Tuple.Create(clientId, lockType, DateTime.UtcNow + holdTime));
                            result.Succeeded = true;
                            return result;
                        }
                        var now = DateTime.UtcNow;
                        if (until <= now)
                        {
                            return result;
                        }
                        // wakes at an unlock, or when the first hold or the wait runs out
                        var wait = new[] { until, holders.Min(h => h.Item3) }.Min() - now;
                        Monitor.Wait(locks, wait > TimeSpan.Zero ? wait : TimeSpan.Zero);
                    }
                }
            });
        }

        /// <summary>
        /// Ends the client's hold on the property.
        /// </summary>
        public AcwDistributedLockResults UnlockProperty(string showSectionId, AcwClientId clientId, string propertyId)
        {
            EmulatorHub.CommunicationDelay();
            var result = new AcwDistributedLockResults { State = new AcwDistributedLockState { SectionId = showSectionId, PropertyId = propertyId } };
            lock (locks)
            {
                List<Tuple<AcwClientId, AcwLockState, DateTime>> holders;
                if (locks.TryGetValue(showSectionId + "/" + propertyId, out holders))
                {
                    var hold = holders.FirstOrDefault(h => h.Item1.Equals(clientId));
                    result.Succeeded = hold != null && holders.Remove(hold);
                    Monitor.PulseAll(locks);
                }
            }
            return result;
        }

        #endregion

        #region IDistributedPropertiesNotificationsEvents members

        public event EventHandler<DistributedPropertyChangedEventArgs> DistributedPropertyChanged;

        #endregion
    }
}
