/*
 * Keeps a named set of ActionParameter properties plus converters, and answers lookups from its
 * own maps before falling back along the ParentStore chain. RegisterProperties and
 * RegisterConverters read attributes on a provider's fields and methods by reflection. With a
 * provider instance they bind the real objects; with a null provider they store VirtualProperty
 * placeholders or null entries under the same ids. Each registered property's ValueChanged is
 * routed through one shared watcher delegate, which re-raises the change as PropertyChanged on the
 * store. Converted and multi-converted views of properties are created on first request and
 * cached. LoadXml only applies stored values to ids already registered on this store, so
 * registration has to happen first.
 */
using System;
using System.Collections.Generic;
using Weltezo.Menus.Converters;
using System.Reflection;
using System.Collections;
using System.Xml;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Weltezo.Menus.Language;
using System.Linq;
using System.Xml.XPath;
using System.Linq.Expressions;

namespace Weltezo.Menus.Property
{
    public class PropertyStore : IDisposable, IPersistMenu, IPropertyStore
    {
        /// <summary>
        /// The one delegate instance that is added to, and later removed from, every registered
        /// property. Removal with -= only works if the same instance is used, so it is created once
        /// in the constructor.
        /// </summary>
        private EventHandler propertyChangeWatcher;
        /// <summary>
        /// Own properties keyed by id. The null checks below allow for null entries, which mean the
        /// id is known but no object is bound to it.
        /// </summary>
        private ActionParameterDictionary properties = new ActionParameterDictionary();
        /// <summary>
        /// Cache of converted views, keyed by the "propertyId:converterId:(parameter)" string built
        /// in the MenuPropertyLink lookups, so a repeated link returns the same instance.
        /// </summary>
        private Dictionary<string, ConvertedActionParameter> convertedProperties = new Dictionary<string, ConvertedActionParameter>();
        /// <summary>
        /// Cache of multi-converted views keyed by the link object itself, so reuse follows the key
        /// equality of MultiPropertyLink. Dispose disposes these entries.
        /// </summary>
        private Dictionary<MultiPropertyLink, MultiConvertedActionParameter> multiconvertedProperties = new Dictionary<MultiPropertyLink, MultiConvertedActionParameter>();
        /// <summary>
        /// Multi converters by id. RegisterConverters can also put a multi converter here when the
        /// field it reads is not a single-property converter.
        /// </summary>
        private Dictionary<string, IMultiPropertyConverter> multiConverters = new Dictionary<string, IMultiPropertyConverter>();
        /// <summary>
        /// Single-property converters by id. A null value is a reserved name: either binding has
        /// not finished or no provider instance was given.
        /// </summary>
        private Dictionary<string, IMenuPropertyConverter> converters = new Dictionary<string, IMenuPropertyConverter>();

        #region Properties

        /// <summary>
        /// If this node can't answer the question, pass it to the parent.
        /// </summary>
        protected PropertyStore ParentStore { get; set; }

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>The properties.</value>
        protected ActionParameterDictionary Properties
        {
            get { return properties; }
            set { properties = value; }
        }

        /// <summary>
        /// Gets or sets the converted properties.
        /// </summary>
        /// <value>The converted properties.</value>
        public Dictionary<string, ConvertedActionParameter> ConvertedProperties
        {
            get { return convertedProperties; }
            set { convertedProperties = value; }
        }

        /// <summary>
        /// Gets or sets the multi coverted properties.
        /// </summary>
        /// <value>The multiconverted properties.</value>
        public Dictionary<MultiPropertyLink, MultiConvertedActionParameter> MultiConvertedProperties
        {
            get { return multiconvertedProperties; }
            set 
            {
                // Assigning the same instance does nothing. A replaced dictionary's entries are
                // not disposed here; Dispose only disposes what is in the current dictionary.
                if (multiconvertedProperties != value)
                {
                    multiconvertedProperties = value;
                }
            }
        }
        #endregion

        public PropertyStore()
        {   
            // The delegate binds to the virtual PropertyChangeHandler, so an override in a derived
            // store runs for every property registered afterwards.
            PropertyChangeWatcher = new EventHandler(PropertyChangeHandler);
        }
        #region Properties

        #region Property Functions
        /// <summary>
        /// Creates and registers a new property, without a default value.
        /// </summary>
        /// <param name="id">The id.</param>
        public void RegisterProperty(string id)
        {
            // Checks only this store's own dictionary, not the parent chain, so a child may shadow
            // a parent's id. The exception carries the existing property.
            if (Properties.ContainsKey(id))
            {
                throw new ObvolinPropertyException("A property with this name (" + id + ") already exists! Please choose a unique id.", Properties[id]);
            }
            // Registers a property with no default. Unlike the two-argument overload, the new
            // instance is not returned to the caller.
            RegisterProperty(new ActionParameter(id, null));
        }

        /// <summary>
        /// Creates and registers a new property, with a default value.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="defaultValue">The default value.</param>
        public ActionParameter RegisterProperty(string id, object defaultValue)
        {
            if (Properties.ContainsKey(id))
            {
                throw new ObvolinPropertyException("A property with this name (" + id + ") already exists! Please choose a unique id.", Properties[id]);
            }

            // The caller gets the instance back so it can read or set the value without another
            // lookup by id.
            ActionParameter newProperty = new ActionParameter(id, defaultValue, defaultValue);

            RegisterProperty(newProperty);

            return newProperty;
        }

        public void RegisterMenuProperty(MenuProperty property)
        {
            // Applies the same uniqueness check before handing the object to the core
            // registration, which overwrites without checking.
            if (Properties.ContainsKey(property.Id))
            {
                throw new ObvolinPropertyException("A property with this name (" + property.Id + ") already exists! Please choose a unique id.", Properties[property.Id]);
            }
            RegisterProperty(property);
        }

        /// <summary>
        /// Registers the property.
        /// </summary>
        /// <param name="newProperty">The new property.</param>
        protected virtual void RegisterProperty(ActionParameter newProperty)
        {
            // The indexer replaces any existing entry without checking. The public overloads check
            // first, while the reflection path relies on this to replace a VirtualProperty
            // placeholder or a null entry.
            Properties[newProperty.Id] = newProperty;
            // From here on, each change of the property reaches PropertyChangeHandler and so the
            // PropertyChanged event.
            newProperty.ValueChanged += PropertyChangeWatcher;
        }

        /// <summary>
        /// Static, so the field scan for a provider type happens once per process and is shared by
        /// every store. The lock object below guards it.
        /// </summary>
        private static Dictionary<Type, IEnumerable<Tuple<FieldInfo, MenuPropertyAttribute>>> propertyCache = new Dictionary<Type, IEnumerable<Tuple<FieldInfo, MenuPropertyAttribute>>>();
        private static object propertyCacheLock = new object();
        /// <summary>
        /// Static per-type cache of handler methods and their attributes, guarded by its own lock.
        /// </summary>
        private static Dictionary<Type, IEnumerable<Tuple<MethodInfo, MenuPropertyChangedAttribute>>> propertyChangeHandlerCache = new Dictionary<Type, IEnumerable<Tuple<MethodInfo, MenuPropertyChangedAttribute>>>();
        private static object propertyChangeHandlerCacheLock = new object();

        /// <summary>
        /// Registers the properties defined using reflection with this property store.
        /// </summary>
        /// <param name="actionProvider">The action provider.</param>
        /// <param name="rootNamespace">The root namespace.</param>
        /// <returns></returns>
        public List<string> RegisterProperties(object actionProvider, string rootNamespace)
        {
            // GetType on a null provider throws here. Registering placeholders without an instance
            // goes through the protected overload, which takes the type explicitly.
            return RegisterProperties(actionProvider.GetType(), actionProvider, rootNamespace);
        }

        protected List<string> RegisterProperties(
            Type providerType,
            object actionProvider,
            string rootNamespace)
        {
            // Collects the namespaced ids actually registered, including those added by property
            // functions, for the caller.
            var propertyIdsAdded = new List<string>();
            IEnumerable<Tuple<FieldInfo, MenuPropertyAttribute>> propertyInformation;

            // Some List Panels instantiate 1000's of these monster items, 
            // using reflection is very slow, so we cache information about properties.
            lock (propertyCacheLock)
            {
                // Both lookup and fill happen inside the lock, so two threads registering the same
                // new type do not both write the cache. The stored sequence is a finished list and
                // can be read outside the lock.
                if (!propertyCache.TryGetValue(providerType, out propertyInformation))
                {
                    // Only instance non-public fields are read, so public fields with the
                    // attribute are ignored. A field that has several attributes yields one pair
                    // per attribute, and each pair is registered under its own id.
                    propertyInformation = providerType
                        .GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                        .SelectMany(field => field
                            .GetCustomAttributes(typeof(MenuPropertyAttribute), true)
                            .Select(action => Tuple.Create(field, (MenuPropertyAttribute)action)))
                        .ToList();

                    propertyCache[providerType] = propertyInformation;
                }
            }

            // Now process the information.
            foreach (var info in propertyInformation)
            {
                var member = info.Item1;
                var information = info.Item2;

                // Prefixes the attribute's id with the namespace. For example, rootNamespace
                // "Main" and PropertyId "Volume" give "Main.Volume"; a null or empty namespace
                // leaves "Volume".
                string propertyId = string.IsNullOrEmpty(rootNamespace) ? information.PropertyId : string.Format("{0}.{1}", rootNamespace, information.PropertyId);

                // Only readonly fields can be bound, so the object the store subscribes to cannot
                // be swapped on the provider later.
                if (!member.IsInitOnly)
                {
                    throw new ObvolinPropertyException(string.Format("Failed to bind actionscript property {0} to {1}.{2}. The property variable is not declared as readonly.", propertyId, member.DeclaringType.Name, member.Name));
                }

                ActionParameter property;
                // An existing id is rejected only when it holds a real property. A null entry or a
                // VirtualProperty placeholder may be replaced by the real binding.
                if (Properties.TryGetValue(propertyId, out property) &&
                    property != null &&
                    !(property is VirtualProperty))
                {
                    // This is a property already.
                    throw new ObvolinPropertyException("A property with this name (" + propertyId + ") already exists! Please choose a unique id.", Properties[propertyId]);
                }

                if (actionProvider != null)
                {
                    // The field's current value is the property object itself. A null field, or a
                    // value that is not an ActionParameter, stops registration with an exception.
                    property = member.GetValue(actionProvider) as ActionParameter;
                    if (property == null)
                    {
                        throw new ObvolinPropertyException(string.Format("Failed to bind actionscript property {0} to {1}.{2}. The property value is not derived from MenuPropery. Please ensure that all menu properties use the MenuProperty type.", propertyId, member.DeclaringType.Name, member.Name));
                    }
                    // Overwrites the Id on the provider's own object with the namespaced id, so
                    // that object reports the id it is stored under.
                    property.Id = propertyId;
                    RegisterProperty(property);
                }
                else
                {
                    // Without an instance, a placeholder keeps the field and attribute so the id
                    // is known and can be enumerated before a real provider exists.
                    var vp = new VirtualProperty
                    {
                        Id = propertyId,
                        MemberVariableInformation = member,
                        Information = information
                    };
                    RegisterProperty(vp);
                }
                propertyIdsAdded.Add(propertyId);
            }

            // Handlers are bound after the fields are registered because each handler first checks
            // that its target id exists.
            RegisterPropertyChangedHandlers(providerType, actionProvider, rootNamespace);

            // RegisterPropertyFunctions is a lazy iterator; AddRange enumerates it here, and that
            // enumeration is what actually performs its registrations.
            propertyIdsAdded.AddRange(RegisterPropertyFunctions(providerType, actionProvider, rootNamespace));

            return propertyIdsAdded;
        }

        private IEnumerable<string> RegisterPropertyFunctions(
            Type providerType,
            object actionProvider,
            string rootNamespace)
        {
            // Not cached, so these methods are scanned on every call. Only instance non-public
            // methods are considered.
            foreach (MethodInfo method in providerType.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                var reference = method.GetCustomAttribute<ConvertedMenuPropertyAttribute>(true);
                if (reference != null)
                {
                    // Uses the same namespacing as field properties, for example "Main" plus
                    // "Level" gives "Main.Level".
                    string id = string.IsNullOrEmpty(rootNamespace) ? reference.PropertyId : rootNamespace + "." + reference.PropertyId;

                    ActionParameter property;
                    // Uses the same replace rule as field properties: only a null entry or a
                    // VirtualProperty placeholder may already hold the id.
                    if (Properties.TryGetValue(id, out property) &&
                        property != null &&
                        !(property is VirtualProperty))
                    {
                        // This is a property already.
                        throw new ObvolinPropertyException("A property with this name (" + id + ") already exists! Please choose a unique identifier.", property);
                    }

                    // First tries the attribute's parent id as written, through the parent chain.
                    // If that fails and a namespace is set, it retries with the prefix, for
                    // example "Volume" and then "Main.Volume". GetProperty throws if neither
                    // exists.
                    if (!TryGetProperty(reference.ParentPropertyId, out var parentProperty))
                    {
                        if (string.IsNullOrEmpty(rootNamespace))
                        {
                            throw new ObvolinPropertyException("A parent property with this ID (" + reference.ParentPropertyId + ") does not exist! Did you forget to register the property?");
                        }
                        parentProperty = GetProperty(rootNamespace + "." +  reference.ParentPropertyId);
                    }

                    if (actionProvider != null)
                    {
                        // Builds a Func type from the parameter types followed by the return type.
                        // For example, a method int F(double) gives Func<double, int>, which the
                        // delegate is created against.
                        var functionType = Expression.GetFuncType(method.GetParameters().Select(p => p.ParameterType).Append(method.ReturnType).ToArray());
                        // The function property is a converted view of the parent: the method,
                        // bound to the provider instance, acts as the converter, and no converter
                        // parameter is passed.
                        var binding = new ConvertedActionParameter(
                            parentProperty,
                            new FunctionAsConverter((Delegate)method.CreateDelegate(functionType, actionProvider)),
                            null);

                        property = binding;
                    }
                    else
                    {
                        // Without an instance, only a placeholder holding the id and the attribute
                        // is stored.
                        property = new VirtualProperty
                        {
                            Id = id,
                            Information = reference,
                        };
                    }

                    // Stored directly rather than through the virtual RegisterProperty, so a
                    // derived store's override of that method does not run for function
                    // properties.
                    Properties[id] = property;
                    property.ValueChanged += PropertyChangeWatcher;

                    // Because of yield, this method does nothing until the caller enumerates its
                    // result.
                    yield return id;
                }
            }
        }

        /// <summary>
        /// Registers the property changed handlers.
        /// </summary>
        /// <param name="providerType">Type of the provider.</param>
        /// <param name="actionProvider">The action provider.</param>
        /// <param name="rootNamespace">The root namespace.</param>
        protected void RegisterPropertyChangedHandlers(
            Type providerType,
            object actionProvider,
            string rootNamespace)
        {
            IEnumerable<Tuple<MethodInfo, MenuPropertyChangedAttribute>> attributes;

            // Some List Panels instantiate 1000's of these monster items, 
            // using reflection is very slow, so we cache information about attributes.
            lock (propertyChangeHandlerCacheLock)
            {
                // Same locked one-time fill as the field cache, keyed by provider type.
                if (!propertyChangeHandlerCache.TryGetValue(providerType, out attributes))
                {
                    // Only instance non-public methods are scanned. A method with several
                    // attributes yields one binding per attribute.
                    attributes = providerType
                        .GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                        .SelectMany(method => method
                            .GetCustomAttributes(typeof(MenuPropertyChangedAttribute), true)
                            .Select(action => Tuple.Create(method, (MenuPropertyChangedAttribute)action)))
                        .ToList();

                    propertyChangeHandlerCache[providerType] = attributes;
                }
            }

            // Now process the information.
            foreach (var ai in attributes)
            {
                var method = ai.Item1;
                var action = ai.Item2;

                // Namespaced the same way as properties, so a handler in namespace "Main" naming
                // "Volume" attaches to "Main.Volume".
                var name = string.IsNullOrEmpty(rootNamespace) ? action.PropertyId : string.Format("{0}.{1}", rootNamespace, action.PropertyId);
                try
                {
                    // PropertyExists also searches the parent chain, so a handler may attach to a
                    // property that a parent store owns.
                    if (!PropertyExists(name))
                    {
                        // ArgumentExceptions raised in this block are caught below and wrapped
                        // with the property id and the method name.
                        throw new ArgumentException(string.Format("The referenced menu property '{0}' does not exist.", name));
                    }

                    if (actionProvider != null)
                    {
                        // The lookup can succeed and still give null when the id is registered but
                        // holds no bound object, which is rejected here.
                        var property = GetProperty(name);
                        if (property == null)
                        {
                            throw new ArgumentException(string.Format("The target property '{0}' has not yet been assigned.", name));
                        }

                        var parameters = method.GetParameters();
                        // Binds a delegate of the requested type to the provider instance by
                        // method name, so the method's signature must match the chosen delegate
                        // type.
                        Func<Type, Delegate> createDelegate = T => Delegate.CreateDelegate(T, actionProvider, method.Name);

                        Action<object, EventArgs> actionWrapper;
                        // Three shapes are accepted: no parameters, (object,
                        // ActionParameterChangedEventArgs) or (object, EventArgs). Every shape is
                        // adapted to one two-argument wrapper so they can all be subscribed the
                        // same way.
                        switch (parameters.Length)
                        {
                            case 0:
                                {
                                    var actionCallback = (Action)createDelegate(typeof(Action));
                                    actionWrapper = (o, e) => actionCallback();
                                    break;
                                }
                            case 2:
                                {
                                    if (parameters[0].ParameterType == typeof(object))
                                    {
                                        if (parameters[1].ParameterType == typeof(ActionParameterChangedEventArgs))
                                        {
                                            var actionCallback = (EventHandler<ActionParameterChangedEventArgs>)createDelegate(typeof(EventHandler<ActionParameterChangedEventArgs>));
                                            // Assumes the property raises ValueChanged with
                                            // ActionParameterChangedEventArgs; event data of
                                            // another type would fail this cast when the handler
                                            // runs.
                                            actionWrapper = (o, e) => actionCallback(o, (ActionParameterChangedEventArgs)e);
                                            break;
                                        }
                                        else if (parameters[1].ParameterType == typeof(EventArgs))
                                        {
                                            var actionCallback = (EventHandler)createDelegate(typeof(EventHandler));
                                            actionWrapper = (o, e) => actionCallback(o, e);
                                            break;
                                        }
                                    }

                                    // A two-parameter method whose types match neither accepted
                                    // shape ends up here. This exception is not an
                                    // ArgumentException, so it propagates without the wrapping
                                    // below.
                                    throw new ObvolinPropertyException("Property changed handler has invalid signature");
                                }

                            default:
                                throw new ObvolinPropertyException("Property changed handler has invalid signature");
                        }

                        // The subscription is an anonymous lambda, so Dispose and
                        // DeRegisterProperty, which remove only PropertyChangeWatcher, do not
                        // detach it.
                        property.ValueChanged += (o, e) =>
                        {
                            try
                            {
                                // Push and pop are paired in try/finally, so the context
                                // description stack stays balanced even when the handler throws.
                                ActionScript.PushContextDescription(action.Description);
                                actionWrapper(o, e);
                            }
                            finally
                            {
                                ActionScript.PopContextDescription();
                            }
                        };
                    }
                }
                catch (ArgumentException ae)
                {
                    // Wraps the binding failure with the property id and the declaring type and
                    // method, keeping the original as the inner exception.
                    throw new ObvolinPropertyException(string.Format("Failed to bind property changed event {0} to {1}.{2}.", name, method.DeclaringType.Name, method.Name), ae);
                }
            }
        }

        /// <summary>
        /// Sets the property with the specified id to the specified value.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="value">The value.</param>
        public void SetProperty(string id, object value)
        {
            // Changes made through this overload carry empty author credentials.
            SetProperty(id, value, MenuPropertyAuthorCredentials.Empty);
        }

        /// <summary>
        /// Sets the property with the specified id to the specified value.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="value">The value.</param>
        /// <param name="author">The author.</param>
        public void SetProperty(string id, object value, MenuPropertyAuthorCredentials author)
        {
            // TrySetProperty walks the parent chain, so this throws only when no store in the
            // chain has the id.
            if (!TrySetProperty(id, value, author))
            {
                throw new ObvolinPropertyException(string.Format("Can't set property - A property with the id ({0}) does not exist! Did you forget to register the property?", id));
            }
        }

        public delegate void PropertyIdValueHandler(string id, object value, MenuPropertyAuthorCredentials author);


        /// <summary>
        /// Tries to set the property.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="value">The value.</param>
        /// <param name="author">The author.</param>
        /// <returns></returns>
        public virtual bool TrySetProperty(string id, object value, MenuPropertyAuthorCredentials author)
        {
            ActionParameter property;
            // The store's own entry wins; only an id unknown here is passed to the parent.
            if (Properties.TryGetValue(id, out property))
            {
                // A registered id with a null entry cannot take a value, and this is reported as
                // an error rather than as "not found".
                if (property == null)
                {
                    throw new InvalidOperationException("Attempt to set virtual property " + id + ". This shouldn't happen outside the debugger. Did you forget to register?");
                }

                property.SetValue(value, author, false);
                return true;
            }
            else
            {
                // Recurses up the chain and returns false once a store has no parent.
                return (ParentStore != null) ? ParentStore.TrySetProperty(id, value, author) : false;
            }
        }
        #endregion

        #region Change handling
        protected EventHandler PropertyChangeWatcher
        {
            get { return propertyChangeWatcher; }
            // A delegate set here after properties are registered is not attached to them, and
            // later removals would use the new delegate instead of the one already subscribed.
            set { propertyChangeWatcher = value; }
        }

        protected virtual void PropertyChangeHandler(object sender, EventArgs e)
        {
            // The sender is expected to be the changed ActionParameter; its Id says which property
            // changed. Event data of another type arrives here as null.
            ActionParameter actionParameter = sender as ActionParameter;
            // The base event does not use the id, but overrides of FirePropertyChangedEvents
            // receive it.
            FirePropertyChangedEvents(actionParameter.Id, e as ActionParameterChangedEventArgs);
        }


        /// <summary>
        /// Informs listeners that a property has changed.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="e">The new value</param>
        public virtual void FirePropertyChangedEvents(string id, ActionParameterChangedEventArgs e)
        {
            // Listeners receive the store as sender and the original change arguments.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// This event is called whenever a property's value changes.
        /// </summary>
        public event EventHandler<ActionParameterChangedEventArgs> PropertyChanged;


        #endregion

        #endregion

        /// <summary>
        /// Doses the property exist.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public bool PropertyExists(string id)
        {
            // Checks this store first, then each parent in turn. An id registered with a null
            // entry still counts as existing.
            if (Properties.ContainsKey(id))
            {
                return true;
            }
            return ParentStore != null ? ParentStore.PropertyExists(id) : false;
        }

        /// <summary>
        /// Tries to get a property by its ID
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="property">The ActionParameter for this property.</param>
        /// <returns>True if the property exists</returns>
        public bool TryGetProperty(string id, out ActionParameter property)
        {
            // A local entry shadows any parent entry with the same id, even when the local value
            // is null.
            if (Properties.TryGetValue(id, out property))
            {
                return true;
            }
            return ParentStore != null ? ParentStore.TryGetProperty(id, out property) : false;
        }

        /// <summary>
        /// Gets the property with the specified ID.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public ActionParameter GetProperty(string id)
        {
            ActionParameter prop;
            // Turns a failed lookup through the whole chain into an exception that names the id.
            if (TryGetProperty(id, out prop))
            {
                return prop;
            }
            throw new ObvolinPropertyException(string.Format("A property with this id ({0}) does not exist! Did you forget to register the property?", id));
        }

        public IEnumerable<ActionParameter> GetProperties()
        {
            // Returns a copy of the values, so callers may enumerate it while registrations
            // change. Any null entries are included.
            return new List<ActionParameter>(Properties.Values);
        }

        /// <summary>
        /// Gets a property by its ID
        /// </summary>
        /// <param name="propertyReference">The property reference.</param>
        /// <returns>The ActionParameter for this property, or the converted ActionParameter.</returns>
        public ActionParameter GetProperty(MenuPropertyLink propertyReference)
        {
            // A link with no converter id is just a plain lookup by property id.
            if (!string.IsNullOrEmpty(propertyReference.ConverterId))
            {
                // For example, PropertyId "Volume", ConverterId "Percent" and parameter 2 give
                // "Volume:Percent:(2)"; a null parameter gives "Volume:Percent:()".
                string key = string.Format("{0}:{1}:({2})", new object[] { propertyReference.PropertyId, propertyReference.ConverterId, propertyReference.ConverterParameter });
                ConvertedActionParameter item;
                // Once created, a converted view is cached and reused for every later request with
                // the same key.
                if (!ConvertedProperties.TryGetValue(key, out item))
                {
                    // GetProperty and GetConverter throw when the id is missing from the whole
                    // chain, and in that case nothing is cached.
                    item = new ConvertedActionParameter(
                        GetProperty(propertyReference.PropertyId),
                        GetConverter(propertyReference.ConverterId),
                        propertyReference.ConverterParameter);

                    ConvertedProperties.Add(key, item);
                }
                return item;
            }
            return GetProperty(propertyReference.PropertyId);
        }

        /// <summary>
        /// Gets a property by its ID
        /// </summary>
        /// <param name="propertyReference">The property reference.</param>
        /// <param name="property">The ActionParameter for this property, or the converted ActionParameter.</param>
        /// <returns></returns>
        public bool TryGetProperty(MenuPropertyLink propertyReference, out ActionParameter property)
        {
            if (!string.IsNullOrEmpty(propertyReference.ConverterId))
            {
                // Uses the same key format as GetProperty, so both methods share one cache.
                string key = string.Format("{0}:{1}:({2})", new object[] { propertyReference.PropertyId, propertyReference.ConverterId, propertyReference.ConverterParameter });
                ConvertedActionParameter item;
                if (!ConvertedProperties.TryGetValue(key, out item))
                {
                    ActionParameter source;
                    IMenuPropertyConverter converter;
                    // Checks that both the property and the converter can be found before creating
                    // the view, so a missing part gives false instead of an exception.
                    if (TryGetProperty(propertyReference.PropertyId, out source) && TryGetConverter(propertyReference.ConverterId, out converter))
                    {
                        item = new ConvertedActionParameter(
                            GetProperty(propertyReference.PropertyId), 
                            GetConverter(propertyReference.ConverterId),
                            propertyReference.ConverterParameter);

                        ConvertedProperties.Add(key, item);
                    }
                    else
                    {
                        // Nothing is cached on failure, so a later call will try again after
                        // registration.
                        property = null;
                        return false;
                    }
                }

                property = item;
                return true;
            }
            else
            {
                return TryGetProperty(propertyReference.PropertyId, out property);
            }
        }

        public ActionParameter GetProperty(MultiPropertyLink propertyReference)
        {
            MultiConvertedActionParameter mcpa;

            // A multi link has no plain fallback; it always needs a converter to combine its
            // values.
            if (string.IsNullOrEmpty(propertyReference.ConverterId))
            {
                throw new ObvolinPropertyException("Can't create a multi property link without a converter");
            }

            // Keyed by the link object, so reuse depends on how MultiPropertyLink compares.
            if (!MultiConvertedProperties.TryGetValue(propertyReference, out mcpa))
            {
                // Each linked entry is resolved with GetProperty, which throws if it is missing.
                // GetMultiConverter throws InvalidOperationException for an unknown converter id.
                mcpa = new MultiConvertedActionParameter(propertyReference.Properties.Select(p => GetProperty(p)), GetMultiConverter(propertyReference.ConverterId), propertyReference.ConverterParameter);

                MultiConvertedProperties.Add(propertyReference, mcpa);
            }

            return mcpa;
        }

        /// <summary>
        /// De-registers a property.
        /// </summary>
        /// <param name="id">The id.</param>
        public void DeRegisterProperty(string id)
        {
            // Only this store's own entry is affected. A null entry is removed without
            // unsubscribing, and handlers bound by RegisterPropertyChangedHandlers stay attached
            // to the property object.
            if (Properties[id] != null)
            {
                Properties[id].ValueChanged -= PropertyChangeWatcher;
            }
            Properties.Remove(id);
        }

        #region Converters
        /// <summary>
        /// Gets the multi converters.
        /// </summary>
        /// <value>The multi converters.</value>
        protected Dictionary<string, IMultiPropertyConverter> MultiConverters
        {
            get { return multiConverters; }
        }

        /// <summary>
        /// Registers the converter.
        /// </summary>
        /// <param name="converter">The converter.</param>
        public void RegisterConverter(IMultiPropertyConverter converter)
        {
            try
            {
                // Dictionary.Add throws ArgumentException on a duplicate id, which is rewrapped
                // with the id. A null Id gives ArgumentNullException, which is not caught here.
                MultiConverters.Add(converter.Id, converter);
            }
            catch (ArgumentException e)
            {
                throw new ObvolinPropertyException("Attempt to register a multi converter with an Id that is already registered: " + converter.Id, e);
            }
        }

        /// <summary>
        /// Looks up a multi converter, using its Id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public IMultiPropertyConverter GetMultiConverter(string id)
        {
            IMultiPropertyConverter converter;
            // Unlike property lookups, a missing multi converter is reported as
            // InvalidOperationException.
            if (!TryGetMultiConverter(id, out converter))
            {
                throw new InvalidOperationException(string.Format("A multi converter with the id {0} does not exist.", id));

            }
            return converter;
        }

        /// <summary>
        /// Tries to get a multi converter.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="converter">The converter.</param>
        /// <returns></returns>
        public bool TryGetMultiConverter(string id, out IMultiPropertyConverter converter)
        {
            // Local first, then the parent chain.
            if (MultiConverters.TryGetValue(id, out converter))
            {
                return true;
            }
            return ParentStore != null ? ParentStore.TryGetMultiConverter(id, out converter) : false;
        }

        /// <summary>
        /// Gets the converters.
        /// </summary>
        /// <value>The converters.</value>
        protected Dictionary<string, IMenuPropertyConverter> Converters
        {
            get { return converters; }
        }

        /// <summary>
        /// Three maps filled together by AddParameterConverter: converter by parameter name,
        /// converter by target type, and a default value for each parameter name.
        /// </summary>
        private Dictionary<string, IMenuPropertyConverter> parameterConverters = new Dictionary<string, IMenuPropertyConverter>();
        private Dictionary<Type, IMenuPropertyConverter> parameterConvertersByTargetType = new Dictionary<Type, IMenuPropertyConverter>();
        private Dictionary<string, object> parameterConvertersDefaults = new Dictionary<string, object>();
        /// <summary>
        /// Adds a parameter converter to the collections.
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="parameterType"></param>
        /// <param name="converter"></param>
        private void AddParameterConverter(string parameterName, Type parameterType, IMenuPropertyConverter converter)
        {
            parameterConverters[parameterName] = converter;
            // Overwrites silently, so when two parameter converters share a target type, the later
            // one wins in the by-type map.
            parameterConvertersByTargetType[parameterType] = converter;
            object defaultValue = null;

            try
            {
                // Value types get their default instance, for example 0 for int or false for bool.
                // Reference types keep null.
                if (parameterType.IsValueType)
                {
                    defaultValue = Activator.CreateInstance(parameterType);
                }
            }
            catch (MissingMethodException)
            {
                // Thrown when the value type cannot be created with no arguments.
                throw new Exception("Developer add a default contructor or add a special case.");
            }

            parameterConvertersDefaults[parameterName] = defaultValue;
        }
        private Dictionary<Type, IMenuPropertyConverter> globalConverters = new Dictionary<Type, IMenuPropertyConverter>();
        /// <summary>
        /// At most one global converter per target type. RegisterConverters throws on a second one.
        /// </summary>
        protected Dictionary<Type, IMenuPropertyConverter> GlobalConverters
        {
            get { return globalConverters; }
        }
        /// <summary>
        /// Registers the converter.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="converter">The converter.</param>
        public void RegisterConverter(string id, IMenuPropertyConverter converter)
        {
            try
            {
                // Stored under the id exactly as given, without a namespace prefix.
                Converters.Add(id, converter);
            }
            catch (ArgumentException e)
            {
                throw new ObvolinPropertyException("Attempt to register a converter with an Id that is already registered: " + id, e);
            }
        }

        /// <summary>
        /// Registers the converters defined using reflection.
        /// </summary>
        /// <param name="actionProvider">The action provider.</param>
        /// <param name="rootNamespace">The root namespace.</param>
        public List<string> RegisterConverters(object actionProvider, string rootNamespace)
        {
            // GetType on a null provider throws here. The protected overload takes the type
            // explicitly for placeholder registration.
            return RegisterConverters(actionProvider.GetType(), actionProvider, rootNamespace);
        }

        protected List<string> RegisterConverters(
            Type providerType,
            object actionProvider,
            string rootNamespace)
        {
            var idsAdded = new List<string>();

            // don't need to cache this information like in RegisterProperties as there are fewer
            // IMenuPropertyConverters.
            foreach (FieldInfo field in providerType.GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                foreach (MenuPropertyConverterAttribute reference in field.GetCustomAttributes(typeof(MenuPropertyConverterAttribute), true))
                {
                    string name = string.Empty;

                    // Parameter converters are registered by their bare ConverterId, with no
                    // namespace prefix, and their names are not added to the returned ids.
                    if (reference is MenuPropertyParameterConverterAttribute)
                    {
                        name = reference.ConverterId;
                        if (string.IsNullOrEmpty(name))
                        {
                            throw new ObvolinPropertyException("You can not register a parameter converter with and empty paramaeter name.");
                        }

                        IMenuPropertyConverter converter = null;
                        // we don't really need nulls for this case, so check
                        // and only work with valid references
                        if (actionProvider != null)
                        {
                            // A field value that is not an IMenuPropertyConverter leaves converter
                            // null, and the registration is then skipped without an error.
                            converter = field.GetValue(actionProvider) as IMenuPropertyConverter;

                            if (converter != null)
                            {
                                // A parameter converter needs an explicit target type, because it
                                // is also indexed by that type.
                                if (converter.TargetType == null)
                                {
                                    throw new ObvolinPropertyException("You can not register the converter (" + name + ") as global because it does not have an explicit target type. Only converters defined with explicit types are allowed.");
                                }

                                // The duplicate-name check runs only when binding a real instance.
                                // Placeholders overwrite an existing name.
                                if (parameterConverters.ContainsKey(name))
                                {
                                    throw new ObvolinPropertyException(string.Format("A paramater converter already exists with name {0}. You may only define one parameter converter per parameter name. This was discovered while trying to register the converter {1}.", converter.TargetType, name));
                                }

                                // The converter's Id is set to the parameter name it is registered
                                // under.
                                converter.Id = name;
                            }
                        }
                        else
                        {
                            // Without an instance, a placeholder keeps the attribute and field. It
                            // must still report a target type, or the check below throws.
                            converter = new VirtualPropertyConverter
                            {
                                Id = name,
                                Information = reference,
                                MemberVariableInformation = field
                            };
                        }

                        if (converter != null)
                        {
                            if (converter.TargetType == null)
                            {
                                throw new ObvolinPropertyException(string.Format("Unable to determine the target type. This was discovered while trying to register the converter {1}.", converter.TargetType, name));
                            }

                            // Fills the name, target-type and default-value maps in one step.
                            AddParameterConverter(name, converter.TargetType, converter);

                            // A global flag also makes the converter the store-wide converter for
                            // its target type, which TryGetConverter(Type) returns.
                            if (reference.Global)
                            {
                                if (GlobalConverters.ContainsKey(converter.TargetType))
                                {
                                    throw new ObvolinPropertyException(string.Format("A global converter already exists for type {0}. You may only define one global converter per target type. This was discovered while trying to register the converter {1}.", converter.TargetType, name));
                                }
                                GlobalConverters[converter.TargetType] = converter;
                            }
                        }
                    }
                    else
                    {
                        // Ordinary converters are namespaced like properties, for example "Main"
                        // plus "Percent" gives "Main.Percent".
                        name = string.IsNullOrEmpty(rootNamespace) ? reference.ConverterId : string.Format("{0}.{1}", rootNamespace, reference.ConverterId);

                        // As with properties, only readonly fields can be bound.
                        if (!field.IsInitOnly)
                        {
                            throw new ObvolinPropertyException(string.Format("Failed to bind actionscript converter {0} to {1}.{2}. The property variable is not declared as readonly.", name, field.DeclaringType.Name, field.Name));
                        }

                        IMenuPropertyConverter converter;
                        // A name held by a null placeholder may be claimed again; only a bound
                        // converter blocks it.
                        if (this.Converters.TryGetValue(name, out converter) && converter != null)
                        {
                            throw new ObvolinPropertyException("A converter with this name (" + name + ") already exists! Please choose a unique id.");
                        }
                        // Reserves the name with null before binding. The entry stays null when
                        // there is no instance, when a multi converter is found, or when a later
                        // step throws.
                        this.Converters[name] = null;

                        if (actionProvider != null)
                        {
                            converter = field.GetValue(actionProvider) as IMenuPropertyConverter;

                            if (converter == null)
                            {
                                // also allow registering a multiconverter here:
                                var mconverter = field.GetValue(actionProvider) as IMultiPropertyConverter;
                                if (mconverter == null)
                                {
                                    throw new ObvolinPropertyException(string.Format("Failed to bind actionscript converter {0} to {1}.{2}. The property value is not derived from IActionParameterConverter. Please ensure that all menu converters use the IActionParameterConverter type.", name, field.DeclaringType.Name, field.Name));
                                }

                                mconverter.Id = name;
                                MultiConverters[name] = mconverter;
                            }
                            else
                            {
                                // The converter's Id becomes the namespaced name it is stored
                                // under.
                                converter.Id = name;
                                this.Converters[name] = converter;

                                if (reference.Global)
                                {
                                    // A global converter must have an explicit target type to be
                                    // indexed by it.
                                    if (converter.TargetType == null)
                                    {
                                        throw new ObvolinPropertyException("You can not register the converter (" + name + ") as global because it does not have an explicit target type. Only converters defined with explicit types are allowed.");
                                    }

                                    if (GlobalConverters.ContainsKey(converter.TargetType))
                                    {
                                        throw new ObvolinPropertyException(string.Format("A global converter already exists for type {0}. You may only define one global converter per target type. This was discovered while trying to register the converter {1}.", converter.TargetType, name));
                                    }
                                    // Registers the converter as the one for its target type.
                                    GlobalConverters[converter.TargetType] = converter;
                                }
                            }
                        }

                        // Plain converters, multi converters and null-provider placeholders all
                        // report their namespaced name to the caller.
                        idsAdded.Add(name);
                    }
                }
            }

            // Enumerating the lazy iterator here is what registers the function converters.
            idsAdded.AddRange(RegisterConverterFunctions(providerType, actionProvider, rootNamespace));

            return idsAdded;
        }

        private IEnumerable<string> RegisterConverterFunctions(
            Type providerType,
            object actionProvider,
            string rootNamespace)
        {
            // Only public instance methods are scanned here, unlike property functions, which must
            // be non-public.
            foreach (var method in providerType.GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                var reference = method.GetCustomAttribute<MenuPropertyConverterAttribute>(true);
                if (reference != null)
                {
                    string id = string.IsNullOrEmpty(rootNamespace) ? reference.ConverterId : rootNamespace + "." + reference.ConverterId;

                    // A function has no declared target type, so it cannot serve as the global
                    // converter for a type.
                    if (reference.Global)
                    {
                        throw new ObvolinPropertyException("You can not register a function converter (" + id + ") as global.");
                    }

                    IMenuPropertyConverter converter;
                    // As with fields, only a bound converter blocks the id; a null entry may be
                    // replaced.
                    if (this.Converters.TryGetValue(id, out converter) && converter != null)
                    {
                        throw new ObvolinPropertyException("A converter with this name (" + id + ") already exists! Please choose a unique identifier.");
                    }

                    if (actionProvider != null)
                    {
                        // Builds the Func type from the parameters and the return type, for
                        // example object F(object, object) gives Func<object, object, object>.
                        var functionType = Expression.GetFuncType(method.GetParameters().Select(p => p.ParameterType).Append(method.ReturnType).ToArray());

                        converter = new FunctionAsConverter((Delegate)method.CreateDelegate(functionType, actionProvider))
                        {
                            Id = id
                        };
                    }
                    else
                    {
                        // Without an instance, the id is stored with a null value, so it is
                        // reserved and reported but cannot convert.
                        converter = null;
                    }

                    this.Converters[id] = converter;
                    // Because of yield, nothing is registered until the result is enumerated.
                    yield return id;
                }
            }
        }

        /// <summary>
        /// Allows you to lookup a converter by its ID.
        /// </summary>
        /// <param name="id">The ID of the converter to lookup.</param>
        /// <returns></returns>
        public IMenuPropertyConverter GetConverter(string id)
        {
            IMenuPropertyConverter converter;

            // TryGetConverter(string) already searches the parent chain, so the second parent
            // lookup only repeats it. The result is an exception when no store in the chain has
            // the id. A reserved null entry counts as found and is returned as null.
            if (!TryGetConverter(id, out converter))
            {
                // The null-conditional yields null when there is no parent, which is not true, so
                // the method throws.
                if (ParentStore?.TryGetConverter(id, out converter) != true)
                {
                    throw new InvalidOperationException(string.Format("A converter with the id {0} does not exist.", id));
                }
            }
            return converter;
        }


        /// <summary>
        /// Tries to get a converter of the specified type.
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="converter"></param>
        /// <returns></returns>
        public bool TryGetParameterConverter(string parameterName, out IMenuPropertyConverter converter)
        {
            // Looks only at parameter converters by name, not at the ordinary converter map; local
            // first, then the parent chain.
            if (parameterConverters.TryGetValue(parameterName, out converter))
            {
                return true;
            }
            return ParentStore != null ? ParentStore.TryGetParameterConverter(parameterName, out converter) : false;
        }

        /// <summary>
        /// Attempts to get the parameter converter of the specified type. This
        /// method is for converting a dynamic object to the target type. It does
        /// not have a default so if the converter does not exist then return null.
        /// </summary>
        /// <param name="parameterType"></param>
        /// <param name="converter"></param>
        /// <returns></returns>
        public bool TryGetParameterConverter(Type parameterType, out IMenuPropertyConverter converter)
        {
            // Searches only the by-target-type parameter map, which is separate from the global
            // converters used by TryGetConverter(Type).
            if (parameterConvertersByTargetType.TryGetValue(parameterType, out converter))
            {
                return true;
            }
            return ParentStore != null ? ParentStore.TryGetParameterConverter(parameterType, out converter) : false;
        }

        /// <summary>
        /// Using local default type value
        /// </summary>
        /// <returns></returns>
        public object GetDefaultParameterValue(string parameterName)
        {
            // The stored value may itself be null for reference types, and that null is returned
            // as is.
            if (parameterConvertersDefaults.ContainsKey(parameterName))
            {
                return parameterConvertersDefaults[parameterName];
            }
            if (ParentStore != null)
            {
                return ParentStore.GetDefaultParameterValue(parameterName);
            }
            // When no store in the chain knows the name, the result is the boxed value false
            // rather than null.
            return false;
        }
        /// <summary>
        /// Tries to get a converter of the specified type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="converter">The converter.</param>
        /// <returns></returns>
        public bool TryGetConverter(Type type, out IMenuPropertyConverter converter)
        {
            // A null type is answered with false instead of being passed to the dictionary, which
            // would throw.
            if (type == null)
            {
                converter = null;
                return false;
            }

            // Only converters registered as global are found by type.
            if (GlobalConverters.TryGetValue(type, out converter))
            {
                return true;
            }
            return ParentStore != null ? ParentStore.TryGetConverter(type, out converter) : false;
        }

        /// <summary>
        /// Tries to lookup a converter by its ID.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="converter">The converter.</param>
        /// <returns></returns>
        public bool TryGetConverter(string id, out IMenuPropertyConverter converter)
        {
            // Returns true for a reserved name even when its value is null, so callers may receive
            // a null converter.
            if (Converters.TryGetValue(id, out converter))
            {
                return true;
            }
            return ParentStore != null ? ParentStore.TryGetConverter(id, out converter) : false;
        }

        #endregion

        #region Persistance

        public virtual void Dispose()
        {
            // The parent is cleared first, so lookups on a disposed store no longer fall through
            // to it.
            ParentStore = null;

            foreach (var p in Properties.Values)
            {
                if (p != null)
                {
                    // Removes the store's watcher only. Handlers bound by
                    // RegisterPropertyChangedHandlers stay on the property objects.
                    p.ValueChanged -= PropertyChangeWatcher;
                }
            }
            Properties.Clear();

            // Multi-converted views are disposed and cleared. ConvertedProperties and the
            // converter maps are left as they are.
            foreach (var mcpa in MultiConvertedProperties.Values)
            {
                if (mcpa != null)
                {
                    mcpa.Dispose();
                }
            }
            MultiConvertedProperties.Clear();
        }

        /// <summary>
        /// Loads the XML.
        /// </summary>
        /// <param name="node">The node.</param>
        public void LoadXml(XPathNavigator node, MenuLanguage language)
        {
            // Values are first parsed into a temporary dictionary and then copied onto the
            // registered properties, so persisted data cannot add new ids.
            var tmpProps = new ActionParameterDictionary();
            tmpProps.LoadXml(node, language);
            foreach (var p in tmpProps.Values)
            {
                try
                {
                    // Checks only this store's own ids, so values for properties owned by a parent
                    // are skipped and logged.
                    if (Properties.ContainsKey(p.Id))
                    {
                        // Values restored here are marked with Database credentials, so listeners
                        // can tell persisted values from other changes.
                        SetProperty(p.Id, p.Value, MenuPropertyAuthorCredentials.Database);
                    }
                    else
                    {
                        MenuManager.LogException(new ObvolinPropertyException(string.Format("Skipped loading unregistered property {0}", p.Id)), TraceEventType.Warning);
                    }
                }
                catch (Exception e)
                {
                    // A failure on one property is logged and loading continues with the rest.
                    MenuManager.LogException(new ObvolinPropertyException(string.Format("Skipped loading property {0} because an exception was thrown", p.Id), e), TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Saves the properties in this property store to an XmlWriter.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void SaveXml(XmlWriter writer)
        {
            // Writes every own property through the dictionary's own serialiser; parent properties
            // are not included.
            Properties.SaveXml(writer);
        }

        /// <summary>
        /// Loads the XML.
        /// </summary>
        /// <param name="node">The node.</param>
        public void LoadXml(XmlNode node, MenuLanguage language)
        {
            // Same copy-onto-registered-ids approach as the XPathNavigator overload, but without
            // per-property error handling, so one failing set stops the remaining loads.
            var tmpProps = new ActionParameterDictionary();
            tmpProps.LoadXml(node, language);
            foreach (var p in tmpProps.Values)
            {
                if (Properties.ContainsKey(p.Id))
                {
                    // Goes through SetProperty with empty credentials, not the Database
                    // credentials used by the XPathNavigator overload.
                    SetProperty(p.Id, p.Value);
                }
                else
                {
                    MenuManager.LogException(new ObvolinPropertyException(string.Format("Skipped loading unregistered property {0}", p.Id)), TraceEventType.Warning);
                }
            }
        }
        #endregion
    }
}
