using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;

using Weltezo.Titan;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Session;
using Weltezo.General.ExceptionHandling;
using Weltezo.Acw.Graphics;
using System.ServiceModel;
using Weltezo.Acw.Titan.DistributedProperties;
using Weltezo.Titan.Controllers.DistributedProperties;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("DistributedProperties")]
    public class DistributedPropertiesController : Controller, ITitanController, IDisposable
    {
        private ITitanSession session;
        private TitanClientAdaptor<IDistributedProperties, IDistributedPropertiesNotificationsEvents> titanClient;
        private const string GlobalNamespaceId = "Global";

        private Dictionary<string, ActionParameter> registeredDistributedProperties = new Dictionary<string, ActionParameter>();
        protected Dictionary<string, ActionParameter> RegisteredDistributedProperties
        {
            get { return registeredDistributedProperties; }
            set { this.registeredDistributedProperties = value; }
        }

        public DistributedPropertiesController()
        {
            // The provider must be registered before Reset.
            RegisterInterfaces();
            Reset();
        }

        #region Initialisation

        private List<ILoadOldUserSettings> clients = new List<ILoadOldUserSettings>();
        List<ILoadOldUserSettings> Clients
        {
            get { return clients; }
            set { this.clients = value; }
        }

        public static AcwDistributedProperty ConvertActionParameterIntoAcwDistributedProperty(ActionParameter property)
        {
            StringBuilder sb = new StringBuilder();
            // The value is written as a bare fragment without a declaration. The reverse
            // conversion parses it back from the first child node.
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Encoding = Encoding.UTF8,
                OmitXmlDeclaration = true,
                ConformanceLevel = ConformanceLevel.Fragment
            };

            // Serialise the action parameter to a string.
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                property.Save(writer);
            }

            // Create the property.
            var acwProperty = new AcwDistributedProperty(property.Id, sb.ToString());

            // Check if this is a graphic, if so set the graphic reference too.
            if (property.Value is AcwGraphicId)
            {
                // Graphic values also carry a typed reference alongside the serialised text.
                acwProperty.GraphicReference = ((AcwGraphicId)property.Value);
            }

            return acwProperty;
        }

        public static ActionParameter ConvertAcwDistributedPropertyIntoActionParameter(AcwDistributedProperty property, ActionProvider provider)
        {
            // PropertyValue must be well-formed XML, or the parser throws here. ParseValue may
            // return null, and callers handle that case.
            XPathDocument doc = new XPathDocument(new System.IO.StringReader(property.PropertyValue));
            XPathNavigator nav = doc.CreateNavigator();
            nav.MoveToFirstChild();

            return ActionParameter.ParseValue(nav, provider);
        }

        // Registers a client for having their properties notified when a new show is loaded.
        public void RegisterSettingsClientToLoadOldShow(ILoadOldUserSettings client)
        {
            // Null clients and repeated registrations are ignored, so each client saves and loads
            // once.
            if (client != null && !Clients.Contains(client))
            {
                Clients.Add(client);
            }
        }

        // Registers user settings properties
        public void RegisterDistributedPropertiesClient(IDistributedMenuProperties client)
        {
            if (client != null)
            {
                var settingsMenu = client.GetActionProvider();

                foreach (string propId in settingsMenu.RegisteredProperties)
                {
                    ActionParameter property = settingsMenu.GetProperty(propId);
                    Type propType = property.GetType();

                    // If this is a converted property, we must retrieve the the type of the parent property instead.
                    if (property is ConvertedActionParameter)
                    {
                        propType = ((ConvertedActionParameter)property).Parent.GetType();
                    }

                    if (propType.IsGenericType && propType.GetGenericTypeDefinition() == typeof(DistributedProperty<>))
                    {
                        property.ValueChanged += OnMenuPropertyChanged;
                        // Dictionary.Add throws on a repeated id, so registering the same client
                        // twice, or two clients sharing an id, fails here.
                        RegisteredDistributedProperties.Add(property.Id, property);
                    }
                }
            }
        }

        #endregion // Initialisation

        #region Data

        private void RevalidateAllRegisteredDistributedProperties(string showSectionName, bool onInitalise, AcwClientId showSectionClient, AcwTransactionToken revalidateToken)
        {
            if (TitanProperties != null)
            {
                try
                {
                    HashSet<ActionParameter> distributedPropertiesToSync = new HashSet<ActionParameter>();

                    // Build a set of all registered distributed properties.
                    // Each property found in the titan section is removed from the set.
                    // Any properties left in the set afterwards are not defined in the titan section and are added in one batch.
                    // If the local distributed properties version is higher than the section version on titan,
                    // the loaded values are upgraded and any upgraded properties are pushed back to Titan.
                    foreach (ActionParameter registeredDistributedProperty in RegisteredDistributedProperties.Values)
                    {
                        distributedPropertiesToSync.Add(registeredDistributedProperty);
                    }

                    var properties = TitanProperties.GetDistributedPropertyValues(showSectionName, distributedPropertiesToSync.Select(ap => ap.Id).ToList());
                    var sectionVersion = TitanProperties.GetDistributedPropertiesSectionVersion(showSectionName);

                    // The section version is compared with this client's version. Only a newer
                    // local version switches loaded values from direct assignment to UpgradeValue.
                    bool projectVersionHigherThanTitan = TitanProperties.DistributedPropertiesVersion > sectionVersion;

                    bool fatalError = false;
                    var upgradedProperties = new List<AcwDistributedProperty>();

                    // Neither author is DistributedSystem or Owner, so OnMenuPropertyChanged does
                    // not filter out changes made with them.
                    MenuPropertyAuthorCredentials syncAuthor = onInitalise ? DistributedPropertySyncFromLoad : new MenuPropertyAuthorCredentials(MenuPropertyAuthorTypes.Normal);

                    // For each property on titan with a matching property name, attempt to assign it locally.
                    foreach (AcwDistributedProperty titanDistributedProperty in properties)
                    {
                        // Whatever remains in the set after this loop has no value in the section
                        // and is registered in one batch below. RemoveWhere drops every entry with
                        // this id, so a name repeated in the section does no harm.
                        distributedPropertiesToSync.RemoveWhere((prop) => prop.Id == titanDistributedProperty.PropertyName);

                        // Convert the Titan property into a local property.
                        ActionParameter localProperty = ConvertAcwDistributedPropertyIntoActionParameter(titanDistributedProperty, this.Provider);

                        if (localProperty != null)
                        {
                            if (projectVersionHigherThanTitan)
                            {
                                try
                                {
                                    // Get the local property instance so the loaded value can be upgraded.
                                    ActionParameter localActionParameter = null;

                                    // Only properties whose UpgradeValue returns true are queued
                                    // for the push. Properties that need no upgrade keep their
                                    // local value and are not assigned the loaded one.
                                    if (Provider.TryGetProperty(localProperty.Id, out localActionParameter) && localActionParameter.UpgradeValue(localProperty.Value, sectionVersion, syncAuthor))
                                    {
                                        upgradedProperties.Add(ConvertActionParameterIntoAcwDistributedProperty(localActionParameter));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ExceptionManager.LogException(ex, TraceEventType.Error);
                                    // A failed upgrade does not stop the loop. It blocks the
                                    // upgraded push below and causes the throw at the end, after
                                    // the missing properties have been registered.
                                    fatalError = true;
                                }
                            }
                            else
                            {
                                Provider.SetProperty(localProperty.Id, localProperty.Value, syncAuthor);
                            }
                        }
                        else
                        {
                            ActionParameter localProperty2 = null;

                            if (Provider.TryGetProperty(titanDistributedProperty.PropertyName, out localProperty2))
                            {
                                // Restore the local property to its default and push it to the network section.
                                Type actionParameterTyep = localProperty2.Value.GetType();

                                localProperty2.Reset(syncAuthor);
                                upgradedProperties.Add(ConvertActionParameterIntoAcwDistributedProperty(localProperty2));

                                // Forcing this flag makes the push below happen even when the
                                // versions match, so the default just restored reaches the
                                // section. Later properties in this loop then also take the
                                // upgrade path instead of being set directly.
                                projectVersionHigherThanTitan = true;

                                ExceptionManager.LogException(new Exception(string.Format("Unable to read value of property '{0}' from show section '{1}'. Restoring to default.", titanDistributedProperty.PropertyName, showSectionName)), TraceEventType.Error);
                            }
                            else
                            {
                                ExceptionManager.LogException(new Exception(string.Format("Unable to read value of property '{0}' from show section '{1}'. A matching property could not be found.", titanDistributedProperty.PropertyName, showSectionName)), TraceEventType.Error);
                                fatalError = true;
                            }
                        }
                    }

                    // Upgraded values are pushed only if every property was read and upgraded
                    // without error; otherwise none of them are sent.
                    if (projectVersionHigherThanTitan && !fatalError && upgradedProperties.Any())
                    {
                        // Push the upgraded properties to the network.
                        TitanProperties.SetUpgradedDistributedProperties(revalidateToken, showSectionName, showSectionClient, upgradedProperties);
                    }

                    // Convert properties not defined in the titan data section from local properties to network [all at once]
                    TitanProperties.RegisterDistributedPropertyValues(revalidateToken, showSectionName, showSectionClient, distributedPropertiesToSync.Select(ap => ConvertActionParameterIntoAcwDistributedProperty(ap)).ToList());

                    // Properties that were missing from the section are reset to their defaults
                    // after being registered. Static properties keep their value.
                    foreach (ActionParameter item in distributedPropertiesToSync)
                    {
                        if (!item.IsStatic)
                        {
                            item.Reset();
                        }
                    }

                    if (fatalError)
                    {
                        // This is not an EndpointNotFoundException, so it is not caught below and
                        // reaches the caller of SyncroniseWithTitan.
                        throw new Exception("One or more distributed properties failed to upgrade.");
                    }
                }
                catch (EndpointNotFoundException ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                }
            }
        }

        private void ResetDistributedProperties()
        {
            foreach (var registeredDistributedProperty in RegisteredDistributedProperties.Values)
            {
                // The DistributedSystem author keeps these resets from being pushed as individual
                // edits.
                registeredDistributedProperty.Reset(MenuPropertyAuthorCredentials.DistributedSystem);
            }
        }

        public override void InitialiseShow()
        {
            base.InitialiseShow();
            SyncroniseWithTitan(true);
        }

        private void SyncroniseWithTitan(bool onInitalise)
        {
            // First check that a TCP client is ready.
            if (TitanProperties != null)
            {
                // Create a token for creating a node and revalidating if required
                AcwTransactionToken scriptToken = Session.CreateScriptToken(null, false);

                // Create a scope so we free the lock when we are done.
                using (AutoDistributedLock sectionLock = TryGetLock(scriptToken, "DistributedProperties.SyncroniseWithTitan", true, AcwLockState.ExclusiveReadWrite, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(45)))
                {
                    if (sectionLock.Succeeded)
                    {
                        // An existing section is the source of truth and is read into local
                        // values. A new section is filled from local defaults.
                        if (TitanProperties.DoesShowSectionExist(CurrentPropertySectionId))
                        {
                            // Inform Titan which section we want to be in.
                            TitanProperties.SubscribeToShowSection(CurrentPropertySectionId, this.Session.ClientId);

                            // Revalidate all properties based on Titan Data.
                            RevalidateAllRegisteredDistributedProperties(CurrentPropertySectionId, onInitalise, Session.ClientId, scriptToken);
                        }
                        else
                        {
                            // Create section
                            TitanProperties.CreateShowSection(scriptToken, CurrentPropertySectionId);

                            // Inform Titan which section we want to be in.
                            TitanProperties.SubscribeToShowSection(CurrentPropertySectionId, this.Session.ClientId);

                            // Reset all distributed parameters
                            ResetDistributedProperties();

                            // Push all of our distributed properties to Titan
                            foreach (var registeredDistributedProperty in RegisteredDistributedProperties.Values)
                            {
                                TitanProperties.RegisterDistributedProperty(scriptToken, CurrentPropertySectionId, Session.ClientId, ConvertActionParameterIntoAcwDistributedProperty(registeredDistributedProperty));
                            }
                        }
                    }
                }
            }
        }

        protected override void RefreshProperties()
        {
        }

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
        }
        #endregion // Data

        #region Communication

        public ITitanSession Session
        {
            get
            {
                return this.session;
            }

            set
            {
                // Handlers are moved from the old session to the new one so events from a replaced
                // session are no longer handled.
                if (session != null)
                {
                    session.Connected -= OnSessionConnected;
                    session.Disconnected -= OnSessionDisconnected;
                }

                session = value;

                if (session != null)
                {
                    session.Connected += OnSessionConnected;
                    session.Disconnected += OnSessionDisconnected;
                }
            }
        }

        protected TitanClientAdaptor<IDistributedProperties, IDistributedPropertiesNotificationsEvents> DistributedPropertyClient
        {
            get
            {
                return titanClient;
            }

            set
            {
                // The equality check keeps the handler from being attached twice when the same
                // client is assigned again.
                if (titanClient != value)
                {
                    if (titanClient != null)
                    {
                        titanClient.CallbackEvents.DistributedPropertyChanged -= OnDistributedPropertyChanged;
                    }

                    titanClient = value;

                    if (titanClient != null)
                    {
                        titanClient.CallbackEvents.DistributedPropertyChanged += OnDistributedPropertyChanged;
                    }
                }
            }
        }

        protected IDistributedProperties TitanProperties
        {
            get
            {
                return DistributedPropertyClient != null ? DistributedPropertyClient.Client : null;
            }
        }

        private void OnSessionConnected(object sender, EventArgs e)
        {
            try
            {
                // The second callback reads CurrentPropertySectionId when it runs, so it
                // unsubscribes from whichever section is current at that moment.
                DistributedPropertyClient = Session.GetClient<IDistributedProperties, IDistributedPropertiesNotificationsEvents>((c) => { }, (c) =>
                {
                    c.UnsubscribeToShowSection(CurrentPropertySectionId, Session.ClientId);
                });
            }
            catch (EndpointNotFoundException ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        private void OnDistributedPropertyChanged(object sender, Weltezo.Acw.Titan.Clients.DistributedPropertyChangedEventArgs args)
        {
            // Check if the distributed property is in the section we are subscribed to and that we were not the change the distributed property.
            if (args != null && args.ShowSection == CurrentPropertySectionId)
            {
                // Our own edits come back through the callback and are ignored to avoid reapplying
                // them.
                if (args.ClientId != Session.ClientId)
                {
                    // Convert the distributed property into a local property.
                    ActionParameter newProp = ConvertAcwDistributedPropertyIntoActionParameter(args.DistributedProperty, this.Provider);

                    if (newProp != null)
                    {
                        // The DistributedSystem author makes OnMenuPropertyChanged skip this
                        // change, so a remote edit is not echoed back to the network.
                        Provider.TrySetProperty(newProp.Id, newProp.Value, MenuPropertyAuthorCredentials.DistributedSystem);
                    }
                }
            }
        }

        private void OnMenuPropertyChanged(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs args = e as ActionParameterChangedEventArgs;

            // If we are connected to a Titan session.
            if (args != null && args.Author != MenuPropertyAuthorCredentials.DistributedSystem && args.Author != MenuPropertyAuthorCredentials.Owner && Session != null && TitanProperties != null)
            {
                // Convert the local property into a distributed property
                AcwDistributedProperty distributedProperty = ConvertActionParameterIntoAcwDistributedProperty(args.Parameter);

                // Pass the property to Titan.
                try
                {
                    // The edit token description uses the property's display name when it has one,
                    // e.g. "Set Brightness"; otherwise it uses a generic text.
                    string msg = (args.Parameter is MenuProperty && !string.IsNullOrEmpty(((MenuProperty)args.Parameter).DisplayName)) ? "Set " + ((MenuProperty)args.Parameter).DisplayName : "Set User Setting";
                    TitanProperties.TrySetDistributedPropertyValue(Session.CreatePropertyEditToken(0, args.PropertyId, msg), CurrentPropertySectionId, Session.ClientId, distributedProperty);
                }
                catch (Exception ex)
                {
                    // A failed push is only logged. The local value stays changed and is not
                    // rolled back.
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                }
            }
        }

        private void OnSessionDisconnected(object sender, EventArgs e)
        {
            // With the client gone, TitanProperties returns null and every network path in this
            // controller is skipped until the next connect.
            DistributedPropertyClient = null;
        }

        #endregion // Communication

        #region Xml

        public override string XmlNodeName
        {
            get { return "distributedPropertiesController"; }
        }

        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement(this.XmlNodeName);
            {
                foreach (ILoadOldUserSettings client in Clients)
                {
                    client.SaveUserSettings(writer);
                }
            }
            writer.WriteEndElement();
        }

        public override void Load(XmlNode node, out bool titanUpdated)
        {
            // The user settings do not require sending to Titan.
            titanUpdated = false;

            foreach (ILoadOldUserSettings client in Clients)
            {
                // Get the nodes for the client.
                XmlNode clientNode = node.SelectSingleNode(client.XmlNodeName);

                // Load the users settings into the old UserSettings object, so the data can then be transferred to Titan.
                if (clientNode != null)
                {
                    client.LoadOldUserSettings(clientNode);
                }
            }
        }

        #endregion // Xml

        #region Properties

        [MenuProperty("CurrentPropertySectionId", false)]
        private readonly MenuProperty<string> currentPropertySectionProperty = new MenuProperty<string>("Weltezo.Expert.Panel");
        public string CurrentPropertySectionId
        {
            get
            {
                // This property is set when a user logs in.
                // If no user is logged in the current profile id is set to be the default
                return currentPropertySectionProperty.Value;
            }
            set
            {
                currentPropertySectionProperty.Value = value;
            }
        }


        [MenuPropertyChanged("CurrentPropertySectionId", "Switch User")]
        protected void CurrentPropertySectionIdChanged(object sender, EventArgs a)
        {
            ActionParameterChangedEventArgs args = (ActionParameterChangedEventArgs)a;

            if (TitanProperties != null)
            {
                // Leave the old section before synchronising with the new one. Session must be set
                // whenever TitanProperties is non-null.
                TitanProperties.UnsubscribeToShowSection((string)args.OldValue, Session.ClientId);
                SyncroniseWithTitan(false);
            }
        }

        #endregion

        #region Exposed Methods

        public static readonly MenuPropertyAuthorCredentials DistributedPropertySyncFromLoad = new MenuPropertyAuthorCredentials(MenuPropertyAuthorTypes.File);

        public void TrySetProperty(string propertyId)
        {
            if (TitanProperties != null)
            {
                ActionParameter prop = null;
                RegisteredDistributedProperties.TryGetValue(propertyId, out prop);

                if (prop != null)
                {
                    AcwDistributedProperty newProp = ConvertActionParameterIntoAcwDistributedProperty(prop);

                    try
                    {
                        TitanProperties.TrySetDistributedPropertyValue(Session.CreatePropertyEditToken(0, propertyId, "Try Set Property"), CurrentPropertySectionId, Session.ClientId, newProp);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Error);
                    }
                }
            }
        }

        /// <summary>
        ///     Reset the current property section id.
        /// </summary>
        public void ResetCurrentPropertySectionId()
        {
            currentPropertySectionProperty.Reset();
        }

        #endregion // Exposed Methods

        /// <summary>
        /// Attempts to get a lock in either the global namespace or per user namespace.
        /// </summary>
        /// <param name="token">The transaction token</param>
        /// <param name="lockId">Name of the lock id, it is suggested that the name of the calling method is used.</param>
        /// <param name="globalNamespace">Indicates if we want to get the lock in the global namespace</param>
        /// <param name="lockType">The type of lock we require.</param>
        /// <param name="waitTime">The amount of time to wait till a lock becomes available.</param>
        /// <param name="holdTime">The amount of time to hold the lock before releasing it.</param>
        /// <returns>An auto dispose lock object.</returns>
        public AutoDistributedLock TryGetLock(AcwTransactionToken token, string lockId, bool globalNamespace, AcwLockState lockType, TimeSpan waitTime, TimeSpan holdTime)
        {
            if (globalNamespace)
            {
                // Get the global property section
                TitanProperties.CreateShowSection(token, GlobalNamespaceId);
            }

            // Work out the section to edit
            var sectionId = globalNamespace ? GlobalNamespaceId : CurrentPropertySectionId;

            // Create the lock container property.
            TitanProperties.RegisterAndSetDistributedPropertyValue(token, sectionId, this.Session.ClientId, new AcwDistributedProperty(lockId, "lock"));

            // Get a lock in the section.
            var task = TitanProperties.LockPropertyAsync(sectionId, Session.ClientId, lockId, lockType, waitTime, holdTime);

            // Allows 5 s beyond the server-side wait, e.g. 10 s wait gives 15 s, so a lock granted
            // at the end of its wait is not missed.
            if (task.Wait(waitTime + TimeSpan.FromSeconds(5)))
            {
                var result = task.Result;
                // Unlock needs a section id, and the result records the one used here.
                result.State.SectionId = sectionId;

                return new AutoDistributedLock(result, this);
            }

            // On timeout the wrapper receives null instead of a result. Callers check Succeeded
            // before relying on the lock.
            return new AutoDistributedLock(null, this);
        }

        /// <summary>
        /// Attempts to unlock the specified lock.
        /// </summary>
        /// <param name="sectionId">The section containing the lock.</param>
        /// <param name="propertyId">The lock property name.</param>
        internal AcwDistributedLockResults Unlock(string sectionId, string propertyId)
        {
            return TitanProperties.UnlockProperty(sectionId, Session.ClientId, propertyId);
        }

        /// <summary>
        /// Attempts to get a distriuted property as a primitive value.
        /// </summary>
        internal bool TryGetProperty(AcwTransactionToken token, string propertyId, bool globalNamespace, out string value)
        {
            if (globalNamespace)
            {
                // Get the global property section
                TitanProperties.CreateShowSection(token, GlobalNamespaceId);
            }

            // The raw serialised text is returned, not a parsed value. On false the out value is
            // null.
            var prop = TitanProperties.GetDistributedPropertyValue(globalNamespace ? GlobalNamespaceId : CurrentPropertySectionId, propertyId);

            if (prop != null)
            {
                value = prop.PropertyValue;
                return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Attempts to set a distriuted property with a primitive value.
        /// </summary>
        internal void SetProperty(AcwTransactionToken token, string propertyId, bool globalNamespace, string propertyValue)
        {
            if (globalNamespace)
            {
                // Get the global property section
                TitanProperties.CreateShowSection(token, GlobalNamespaceId);
            }

            // Registers the property if it is missing and sets it in the same call, so no prior
            // registration is needed.
            TitanProperties.RegisterAndSetDistributedPropertyValue(token, globalNamespace ? GlobalNamespaceId : CurrentPropertySectionId, this.Session.ClientId, new AcwDistributedProperty(propertyId, propertyValue));
        }

        /// <summary>
        /// Regsiters a single distributed property on the section.
        /// </summary>
        internal void RegisterSingleProperty(ActionParameter property)
        {
            property.ValueChanged += OnMenuPropertyChanged;
            // No DistributedProperty<> type check is made here, and a repeated id throws as in
            // RegisterDistributedPropertiesClient.
            RegisteredDistributedProperties.Add(property.Id, property);
        }

        internal void CopyCurrentPropertySectionId(AcwTransactionToken token, string newUserPerferencesId)
        {
            TitanProperties.CopyShowSection(token, CurrentPropertySectionId, newUserPerferencesId, Session.ClientId);
        }
    }
}
