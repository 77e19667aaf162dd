/*
 * Keeps menu properties of type DistributedProperty in step with a shared property store reached
 * through a Titan session, scoped to the current property section. Clients register their
 * properties. A local change by any author other than the distributed system or the owner is
 * serialised to XML and pushed to the store. Change notifications from other client ids are parsed
 * back and applied with the distributed-system author, so they are not pushed again. When a show
 * is initialised or the section id changes, the controller subscribes to the section and
 * revalidates every registered property against the stored values, upgrading older versions and
 * registering any properties the store lacks. Session connection creates the store client and
 * disconnection drops it; the controller also exposes locks and raw string values in the current
 * or a global section, and forwards old user settings to registered clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.DistributedProperties;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.DistributedProperties;
using Weltezo.Titan.Controllers.Session;
using System.Diagnostics;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Menus.Property;
using System.ServiceModel;

namespace Weltezo.Titan.Controllers
{
    [MenuProviderAttribute("DistributedProperties")]
    public class DistributedPropertiesController : Controller, ITitanController
    {
        /// <summary>
        /// Section id used whenever a caller asks for the global namespace instead of the current
        /// property section; TryGetLock, TryGetProperty and SetProperty ask the store to create it
        /// before using it.
        /// </summary>
        private const string GlobalNamespaceId = "Global";

        /// <summary>
        /// Shared author for values applied during the sync that InitialiseShow starts; syncs
        /// caused by a section change use a fresh Default author instead.
        /// </summary>
        public static readonly MenuPropertyAuthorCredentials DistributedPropertySyncFromLoad = new MenuPropertyAuthorCredentials(MenuPropertyAuthorTypes.DistributedSyncFromLoad);

        #region Member Properties

        /// <summary>
        /// Holds the current Property Section as il selected from the WHELM.
        /// </summary>
        [MenuProperty("CurrentPropertySectionId", false)]
        private readonly MenuProperty<String> currentPropertySectionProperty = new MenuProperty<String>("Weltezo.Expert.Panel");

        /// <summary>
        /// Registered distributed properties keyed by Id; Dictionary.Add throws on a duplicate Id,
        /// so each Id can be registered only once across both registration paths.
        /// </summary>
        private Dictionary<string, ActionParameter> registeredDistributedProperties = new Dictionary<string, ActionParameter>();

        protected Dictionary<string, ActionParameter> RegisteredDistributedProperties
        {
            get
            {
                return registeredDistributedProperties;
            }
            set
            {
                registeredDistributedProperties = value;
            }
        }
        /// <summary>
        /// Session whose Connected and Disconnected events create and drop the store client; assign
        /// it through Session so the handlers move with it.
        /// </summary>
        private ITitanSession session;
        /// <summary>
        /// Store client; assign it through DistributedPropertyClient so the change-notification
        /// handler is moved along with it.
        /// </summary>
        private TitanClientAdaptor<IDistributedProperties, IDistributedPropertiesNotificationsEvents> titanClient;

        #endregion


        #region Constructor

        public DistributedPropertiesController()
        {
            RegisterInterfaces();
            Reset();
        }
        #endregion

        #region Converters


        /// <summary>
        /// Serialises a property into its stored form: Save writes it as an XML fragment with no
        /// declaration into a StringBuilder, and the text is paired with the property Id. The
        /// writer is disposed before ToString, so all buffered output has reached the builder.
        /// </summary>
        public static AcwDistributedProperty ConvertActionParameterIntoAcwDistributedProperty(ActionParameter property)
        {
            StringBuilder data = new StringBuilder();
            var settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;
            settings.OmitXmlDeclaration = true;
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            using (XmlWriter writer = XmlWriter.Create(data, settings))
            {
                property.Save(writer);
            }

            AcwDistributedProperty titanProperty = new AcwDistributedProperty(property.Id, data.ToString());
            return titanProperty;
        }


        /// <summary>
        /// Reverse of the converter above. It parses PropertyValue as XML with DTD processing
        /// prohibited and no resolver, so a DTD in the stored text raises an exception instead of
        /// being processed. It then moves from the document root to the first child and lets
        /// ActionParameter.ParseValue rebuild the parameter against the given provider. Callers
        /// treat a null result as a value that could not be read.
        /// </summary>
        public static ActionParameter ConvertAcwDistributedPropertyIntoActionParameter(AcwDistributedProperty property, Weltezo.Menus.Providers.ActionProvider provider)
        {
            var readerSettings = new XmlReaderSettings();
            readerSettings.DtdProcessing = DtdProcessing.Prohibit;
            readerSettings.XmlResolver = null;
            var xmlDoc = new System.Xml.XPath.XPathDocument(XmlReader.Create(new System.IO.StringReader(property.PropertyValue), readerSettings));
            var nav = xmlDoc.CreateNavigator();
            nav.MoveToFirstChild();
            var cp = ActionParameter.ParseValue(nav, provider);

            return cp;
        }

        #endregion

        #region Distributed Properties (ITitanUserSettings)

        /// <summary>
        /// Clients whose old user settings are written by Save and read back by Load; registration
        /// ignores null and clients already in the list.
        /// </summary>
        private List<ILoadOldUserSettings> clients = new List<ILoadOldUserSettings>();

        private List<ILoadOldUserSettings> Clients
        {
            get { return clients; }
            set { clients = value; }
        }

        public void RegisterSettingsClientToLoadOldShow(ILoadOldUserSettings client)
        {
            if (client != null)
            {
                if (!Clients.Contains(client))
                {
                    Clients.Add(client);
                }
            }
        }

        /// <summary>
        /// Scans every property exposed by the client's provider and adopts those whose type is a
        /// constructed DistributedProperty&lt;T&gt;. For a ConvertedActionParameter, the type of
        /// its parent is checked instead. Each adopted property gets the handler that pushes local
        /// edits to the store, and an Id already registered makes Dictionary.Add throw.
        /// </summary>
        public void RegisterDistributedPropertiesClient(IDistributedMenuProperties client)
        {
            if (client != null)
            {
                var ap = client.GetActionProvider();
                foreach (string s in ap.RegisteredProperties)
                {
                    ActionParameter p = ap.GetProperty(s);
                    Type pType = p.GetType();
                    if (p is ConvertedActionParameter)
                    {
                        // A converted wrapper hides the real property type, so the check looks at
                        // the parent it wraps.
                        pType = (p as ConvertedActionParameter).Parent.GetType();
                    }
                    if (pType.IsGenericType && pType.GetGenericTypeDefinition() == typeof(DistributedProperty<>))
                    {
                        p.ValueChanged += OnMenuPropertyChanged;
                        RegisteredDistributedProperties.Add(p.Id, p);
                    }
                }
            }
        }

        #endregion Distributed Properties (ITitanUserSettings)

        #region ITitanController implementation

        /// <summary>
        /// Reconciles every registered property with the stored values of a section. Stored values
        /// overwrite the local ones. When the section's stored version is older than the
        /// controller's version, they go through UpgradeValue instead, and the changed results are
        /// written back in one call. Properties with no stored value are then registered on the
        /// store with their current values and, unless static, reset locally.
        /// EndpointNotFoundException is logged and swallowed.
        /// </summary>
        private void RevalidateAllRegisteredDistributedProperties(string showSectionName, bool onInitalise, AcwClientId showSectionClient, AcwTransactionToken revalidateToken)
        {
            if (TitanProperties != null)
            {
                try
                {
                    //First state variables...
                    var unmatchedProperties = new HashSet<ActionParameter>();
                    //Use this list to check if any properties have been missed (set to default)
                    foreach (var v in RegisteredDistributedProperties.Values)
                    {
                        // Every registered property starts as unmatched; entries are removed as
                        // stored values for their Id arrive, leaving only those the section does
                        // not hold.
                        unmatchedProperties.Add(v);
                    }

                    //Get list of registered properties on distributed properties controller for the current show section
                    var propertyValues = TitanProperties.GetDistributedPropertyValues(showSectionName, (from ap in unmatchedProperties select ap.Id).ToList());
                    //Distributed Properties Version, used only for upgrading distributed properties...
                    var distributedPropertiesVersion = TitanProperties.GetDistributedPropertiesSectionVersion(showSectionName);
                    // Example: if the controller's DistributedPropertiesVersion is 3 and the
                    // section was stored at 2, upgrade is true and the stored values pass through
                    // UpgradeValue with version 2; at version 3 or higher they are applied
                    // directly.
                    var upgrade = (TitanProperties.DistributedPropertiesVersion > distributedPropertiesVersion);

                    // Set when a property fails to upgrade or matches no provider property; it
                    // blocks the bulk write of upgraded values and triggers the exception at the
                    // end.
                    var upgradeErrorDetected = false;

                    var upgradedProperties = new List<AcwDistributedProperty>();

                    //Credentials...
                    MenuPropertyAuthorCredentials author = (onInitalise ? DistributedPropertySyncFromLoad : new MenuPropertyAuthorCredentials(MenuPropertyAuthorTypes.Default));


                    // A property is removed from the unmatched set before its value is parsed, so
                    // a stored value that cannot be parsed still counts as matched and is not
                    // re-registered below.
                    foreach (var titanDistributedProperty in propertyValues)
                    {
                        unmatchedProperties.RemoveWhere(prop => prop.Id == titanDistributedProperty.PropertyName);
                        var cp = ConvertAcwDistributedPropertyIntoActionParameter(titanDistributedProperty, Provider);
                        if (cp != null)
                        {
                            if (upgrade)
                            {
                                try
                                {
                                    ActionParameter parameter = null;
                                    //If upgrade is true, we are guarenteed a provider...
                                    if (Provider.TryGetProperty(cp.Id, out parameter))
                                    {
                                        // Only values that UpgradeValue reports as changed are
                                        // serialised for the write back, and UpgradeValue receives
                                        // the section's stored version, not the controller's.
                                        if (parameter.UpgradeValue(cp.Value, distributedPropertiesVersion, author) == true)
                                        {
                                            upgradedProperties.Add(ConvertActionParameterIntoAcwDistributedProperty(parameter));
                                        }
                                    }
                                }
                                catch (Exception rvex)
                                {
                                    ExceptionManager.LogException(rvex, TraceEventType.Error);
                                    upgradeErrorDetected = true;
                                    // A failing property is logged and skipped, and the loop
                                    // carries on with the rest.
                                    continue;
                                }
                            }
                            else
                            {
                                // Without an upgrade, the stored value overwrites the local one
                                // under the chosen author.
                                Provider.SetProperty(cp.Id, cp.Value, author);
                            }
                        }
                        else
                        {
                            // The stored value could not be parsed. If the provider knows the Id,
                            // the property is reset and its default is queued for the write back.
                            // upgrade is forced true so that this write happens even when the
                            // versions match.
                            ActionParameter parameter = null;
                            if (Provider.TryGetProperty(titanDistributedProperty.PropertyName, out parameter))
                            {
                                //We could not set the value so just reset the distributed property
                                parameter.Value.GetType();
                                parameter.Reset(author);
                                upgradedProperties.Add(ConvertActionParameterIntoAcwDistributedProperty(parameter));
                                upgrade = true;

                                ExceptionManager.LogException(new Exception(string.Format("Unable to read value of property '{0}' from show section '{1}'. Restoring to default.", titanDistributedProperty.PropertyName, showSectionName)), TraceEventType.Error);
                            }
                            else
                            {
                                // With no matching provider property there is nothing to reset, so
                                // the name is only logged and flagged as an error.
                                ExceptionManager.LogException(new Exception(string.Format("Unable to read value of property '{0}' from show section '{1}'. A matching property could not be found.", titanDistributedProperty.PropertyName, showSectionName)), TraceEventType.Error);
                                upgradeErrorDetected = true;
                            }
                        }
                    }

                    // The write back is all or nothing: any error flag suppresses it, and an empty
                    // list skips the call.
                    if (upgrade && !upgradeErrorDetected && upgradedProperties.Any())
                    {
                        TitanProperties.SetUpgradedDistributedProperties(revalidateToken, showSectionName, showSectionClient, upgradedProperties);
                    }

                    //Re regsiter all distributed properties on all client to ensure consistent values.
                    TitanProperties.RegisterDistributedPropertyValues(revalidateToken, showSectionName, showSectionClient, (from ap in unmatchedProperties select ConvertActionParameterIntoAcwDistributedProperty(ap)).ToList());

                    // The properties the section lacked were just registered on the store with
                    // their current local values; the non-static ones are then reset locally with
                    // no author argument.
                    foreach (var p in unmatchedProperties)
                    {
                        if (!p.IsStatic)
                        {
                            p.Reset();
                        }
                    }

                    // Thrown after the store has been updated, so the registrations and resets
                    // above have already taken effect; only EndpointNotFoundException is caught
                    // below, so this propagates to the caller.
                    if (upgradeErrorDetected)
                    {
                        throw new Exception("One or more distributed properties failed to upgrade.");
                    }
                }
                catch (EndpointNotFoundException enfex)
                {
                    ExceptionManager.LogException(enfex, TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Resets every registered property with the distributed-system author.
        /// OnMenuPropertyChanged ignores that author, so these resets are not pushed to the store.
        /// </summary>
        private void ResetDistributedProperties()
        {
            foreach (ActionParameter parameter in RegisteredDistributedProperties.Values)
            {
                parameter.Reset(MenuPropertyAuthorCredentials.DistributedSystem);
            }
        }

        /// <summary>
        /// After the base initialisation, syncs with the store using the load-time author.
        /// </summary>
        public override void InitialiseShow()
        {
            base.InitialiseShow();
            SyncroniseWithTitan();
        }

        private void SyncroniseWithTitan()
        {
            SyncroniseWithTitan(true);
        }

        /// <summary>
        /// Does nothing without a store client. A script token from the session is passed to the
        /// revalidation writes. If the current section does not exist on the store, nothing is
        /// subscribed or revalidated.
        /// </summary>
        private void SyncroniseWithTitan(bool onInitalise)
        {
            if (TitanProperties != null)
            {
                var revalidateToken = this.Session.CreateScriptToken();

                if (TitanProperties.DoesShowSectionExist(CurrentPropertySectionId))
                {
                    //Subscribe to new Section
                    TitanProperties.SubscribeToShowSection(CurrentPropertySectionId, this.Session.ClientId);

                    RevalidateAllRegisteredDistributedProperties(CurrentPropertySectionId, onInitalise, this.Session.ClientId, revalidateToken);
                }
            }
        }

        protected override void RefreshProperties()
        {
        }

        #endregion

        #region Titan Connection

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
        }

        /// <summary>
        /// Replacing the session unhooks the old session's events before hooking the new one, so
        /// the controller never reacts to two sessions at once.
        /// </summary>
        public ITitanSession Session
        {
            get
            {
                return session;
            }
            set
            {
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

        /// <summary>
        /// Uses the same swap pattern for the store's DistributedPropertyChanged callback;
        /// assigning the current instance again does nothing, so the handler is not attached twice.
        /// </summary>
        protected TitanClientAdaptor<IDistributedProperties, IDistributedPropertiesNotificationsEvents> DistributedPropertyClient
        {
            get
            {
                return this.titanClient;
            }
            set
            {
                if (this.titanClient != value)
                {
                    if (this.titanClient != null)
                    {
                        this.titanClient.CallbackEvents.DistributedPropertyChanged -= OnDistributedPropertyChanged;
                    }

                    this.titanClient = value;

                    if (this.titanClient != null)
                    {
                        this.titanClient.CallbackEvents.DistributedPropertyChanged += OnDistributedPropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Null whenever no store client exists, for example before connection or after
        /// disconnection; the sync and push paths check for null before using it.
        /// </summary>
        protected IDistributedProperties TitanProperties
        {
            get
            {
                if (DistributedPropertyClient != null)
                {
                    return DistributedPropertyClient.Client;
                }

                return null;
            }
        }

        /// <summary>
        /// Creates the store client when the session connects; the second callback given to
        /// GetClient unsubscribes this client id from the current section. A missing endpoint is
        /// logged and the previous client value stays in place.
        /// </summary>
        private void OnSessionConnected(object sender, EventArgs e)
        {
            try
            {
                this.DistributedPropertyClient = this.Session.GetClient<IDistributedProperties, IDistributedPropertiesNotificationsEvents>(c => { }, (c) =>
                {
                    c.UnsubscribeToShowSection(CurrentPropertySectionId, this.Session.ClientId);
                });
            }
            catch (EndpointNotFoundException enfex)
            {
                ExceptionManager.LogException(enfex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Applies changes that other clients make to the current section; notifications for
        /// another section, or carrying this client's own id, are ignored. The value is set with
        /// the distributed-system author so that OnMenuPropertyChanged does not push it back to the
        /// store.
        /// </summary>
        private void OnDistributedPropertyChanged(object sender, DistributedPropertyChangedEventArgs args)
        {
            if (args != null)
            {
                if ((args.ShowSection == CurrentPropertySectionId) &&
                   (args.ClientId != this.Session.ClientId))
                {
                    ActionParameter parameter = ConvertAcwDistributedPropertyIntoActionParameter(args.DistributedProperty, Provider);
                    if (parameter != null)
                    {
                        Provider.TrySetProperty(parameter.Id, parameter.Value, MenuPropertyAuthorCredentials.DistributedSystem);
                    }
                }
            }
        }

        /// <summary>
        /// Pushes a local edit to the store. Edits by the distributed system or the owner are
        /// skipped, which stops values received from the store from echoing back. The edit token
        /// carries a revert operation name built from the display name, for example "Set
        /// Brightness" for a menu property shown as Brightness. Without a display name, it is "Set
        /// User Setting". Store errors are logged and not rethrown.
        /// </summary>
        private void OnMenuPropertyChanged(object sender, EventArgs e)
        {
            var args = e as ActionParameterChangedEventArgs;
            if (args != null)
            {
                if (args.Author != MenuPropertyAuthorCredentials.DistributedSystem && args.Author != MenuPropertyAuthorCredentials.Owner)
                {
                    if (this.Session != null && TitanProperties != null)
                    {
                        AcwDistributedProperty titanProperty = ConvertActionParameterIntoAcwDistributedProperty(args.Parameter);

                        //Set the value...
                        try
                        {
                            string operationName;
                            if (args.Parameter is MenuProperty && !string.IsNullOrEmpty(((MenuProperty)(object)args.Parameter).DisplayName))
                            {
                                operationName = string.Format("Set {0}", ((MenuProperty)(object)args.Parameter).DisplayName);
                            }
                            else
                            {
                                operationName = "Set User Setting";
                            }
                            TitanProperties.TrySetDistributedPropertyValue(this.Session.CreatePropertyEditToken(error: 0, revertOperationName: operationName, context: args.PropertyId), CurrentPropertySectionId, this.Session.ClientId, titanProperty);
                        }
                        catch(Exception ex)
                        {
                            ExceptionManager.LogException(ex, TraceEventType.Error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops the store client; the property setter also detaches the change-notification
        /// handler.
        /// </summary>
        private void OnSessionDisconnected(object sender, EventArgs e)
        {
            this.DistributedPropertyClient = null;
        }
        #endregion Titan Connection

        #region ITitanUserSettings Members

        /// <summary>
        /// Gets the name of the XML node.
        /// </summary>
        public override string XmlNodeName
        {
            get
            {
                return "distributedPropertiesController";
            }
        }

        /// <summary>
        /// Saves the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Save(XmlWriter writer)
        {
            // Each client writes its own settings inside this controller's element; Load later
            // finds them by each client's XmlNodeName.
            writer.WriteStartElement(XmlNodeName);

            //Write out settings from other exchanges...
            foreach (var client in Clients)
            {
                client.SaveUserSettings(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Loads the XML.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="titanUpdated">if set to <c>true</c> [titan updated].</param>
        public override void Load(XmlNode node, out bool titanUpdated)
        {
            // Loading here never writes to the store, so titanUpdated is always false; clients
            // whose node is missing are skipped.
            titanUpdated = false;

            //Load settings for other exchanges...
            foreach (var client in Clients)
            {
                var clientSettings = node.SelectSingleNode(client.XmlNodeName);
                if (clientSettings != null)
                {
                    client.LoadOldUserSettings(clientSettings);
                }
            }
        }

        #endregion

        #region Distributed Property Members

        /// <summary>
        /// Gets or sets the current user id, only used in Titan. (Not local because no access rights available).
        /// </summary>
        public String CurrentPropertySectionId
        {
            get
            {
                return this.currentPropertySectionProperty.Value;
            }
            set
            {
                // Null is rejected only in debug builds; release builds store it.
                Debug.Assert(value != null, "Property Section is null");
                this.currentPropertySectionProperty.Value = value;
            }
        }

        #endregion

        #region Distributed Property Events

        /// <summary>
        /// Runs when CurrentPropertySectionId changes. It leaves the old section, named by
        /// OldValue, and then syncs the new section using the Default author rather than the
        /// load-time author. Nothing happens while no store client exists.
        /// </summary>
        [MenuPropertyChanged("CurrentPropertySectionId", "Switch User")]
        protected void CurrentPropertySectionIdChanged(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs args = (ActionParameterChangedEventArgs)e;
            if (this.TitanProperties != null)
            {
                this.TitanProperties.UnsubscribeToShowSection((string)args.OldValue, this.Session.ClientId);
                SyncroniseWithTitan(false);
            }
        }

        #endregion

        public void ResetCurrentPropertySectionId()
        {
            currentPropertySectionProperty.Reset();
        }

        #region Expose Distributed Lock (WELTEZO ONLY)

        /// <summary>
        /// Trys to obtain a lock on the specified property.
        /// </summary>
        /// <param name="lockId">The property identifier.</param>
        /// <param name="globalNamespace">if set to <c>true</c>, use the global namespace. Otherwise use the current section.</param>
        /// <param name="lockType">Specifies if a the lock is excluse or shared.</param>
        /// <param name="waitTime">The maximum amount of time to wait to obtain the lock.</param>
        /// <param name="holdTime">The amount of time to hold the lock, after a commited lock result.</param>
        /// <returns></returns>
        public AutoDistributedLock TryGetLock(AcwTransactionToken token, string lockId, bool globalNamespace, AcwLockState lockType, TimeSpan waitTime, TimeSpan holdTime)
        {
            // The lock Id is first registered as a property with value "lock", so the store has an
            // entry to lock. The call then waits up to waitTime plus five seconds, for example 15
            // seconds for a 10-second waitTime. On timeout, the returned lock wraps a null result.
            if (globalNamespace)
            {
                TitanProperties.CreateShowSection(token, GlobalNamespaceId);
            }

            string namespaceId = globalNamespace ? GlobalNamespaceId :  CurrentPropertySectionId;
            TitanProperties.RegisterAndSetDistributedPropertyValue(token, namespaceId, this.Session.ClientId, new AcwDistributedProperty(lockId, "lock"));

            var lockResult = TitanProperties.LockPropertyAsync(namespaceId, this.Session.ClientId, lockId, lockType, waitTime, holdTime);
            if (lockResult.Wait(waitTime + TimeSpan.FromSeconds(5)))
            {
                var result = lockResult.Result;
                // Stores the namespace that was used on the result state, so the section travels
                // with the lock.
                result.State.SectionId = namespaceId;
                return new AutoDistributedLock(result, this);
            }
            else
            {
                return new AutoDistributedLock(null, this);
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Releases the lock on a property in the given section for this client id.
        /// </summary>
        internal AcwDistributedLockResults Unlock(string sectionId, string propertyId)
        {
            return TitanProperties.UnlockProperty(sectionId, this.Session.ClientId, propertyId);
        }

        /// <summary>
        /// Reads a raw string value from the global or the current section, asking the store to
        /// create the global section first when needed; returns false with a null value when the
        /// store returns no property.
        /// </summary>
        internal bool TryGetProperty(AcwTransactionToken token, string propertyId, bool globalNamespace, out string value)
        {
            if (globalNamespace)
            {
                TitanProperties.CreateShowSection(token, GlobalNamespaceId);
            }

            AcwDistributedProperty property = TitanProperties.GetDistributedPropertyValue(globalNamespace ? GlobalNamespaceId : CurrentPropertySectionId, propertyId);
            if (property != null)
            {
                value = property.PropertyValue;
                return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Writes a raw string value through the store's register-and-set call, into the global or
        /// the current section.
        /// </summary>
        internal void SetProperty(AcwTransactionToken token, string propertyId, bool globalNamespace, string propertyValue)
        {
            if (globalNamespace)
            {
                TitanProperties.CreateShowSection(token, GlobalNamespaceId);
            }

            TitanProperties.RegisterAndSetDistributedPropertyValue(token, globalNamespace ? GlobalNamespaceId : CurrentPropertySectionId, this.Session.ClientId, new AcwDistributedProperty(propertyId, propertyValue));
        }

        #endregion

        #region Internal/External Interface

        /// <summary>
        /// Registers one property directly, without the DistributedProperty&lt;T&gt; type check
        /// used for client registration; a duplicate Id throws from Dictionary.Add.
        /// </summary>
        internal void RegisterSingleProperty(ActionParameter property)
        {
            property.ValueChanged += OnMenuPropertyChanged;
            RegisteredDistributedProperties.Add(property.Id, property);
        }

        /// <summary>
        /// Asks the store to copy the current section under the new section id, on behalf of this
        /// client id.
        /// </summary>
        internal void CopyCurrentPropertySectionId(AcwTransactionToken token, string newUserPerferencesId)
        {
            TitanProperties.CopyShowSection(token, CurrentPropertySectionId, newUserPerferencesId, this.Session.ClientId);
        }

        #endregion
    }
}
