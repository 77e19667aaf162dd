/*
 * Keeps a chain of executors, each holding its own actions, declared user events and wirings from
 * an event or property id to MenuEvents. Lookups of actions, events and properties fall back to
 * the parent executor. Firing an event first raises ActionScriptEventFired, which child executors
 * subscribe to, so events flow from parent to children. It then runs this executor's wired
 * MenuEvents in order while menu changes are locked, and stops at the first one that returns
 * Handled. Run checks an action's event filter and condition, then either executes its compiled
 * script under a per-action monitor or hands the action to the context stack as the next menu.
 * Begin* calls only queue the same work on an InvokeQueue.
 */
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.Property;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;

namespace Weltezo.Menus
{
    public class ScriptExecutor : PropertyStore, IScriptExecutor
    {
        /// <summary>
        /// Actions registered in this executor only, keyed by id; lookups that miss here go on to
        /// the parent executor.
        /// </summary>
        private Dictionary<string, ActionScript> scripts = new Dictionary<string, ActionScript>();
        /// <summary>
        /// Only the keys matter: TryRegisterEvent stores null as each value.
        /// </summary>
        private Dictionary<string, ActionParameter> events = new Dictionary<string, ActionParameter>();
        /// <summary>
        /// Maps an event or property id to the MenuEvents run when that id fires. It is read and
        /// changed only under eventScriptLock.
        /// </summary>
        private Dictionary<string, List<MenuEvent>> eventScripts = new Dictionary<string, List<MenuEvent>>();
        /// <summary>
        /// Work queued by BeginSetProperty and BeginFireEvent runs here; its unhandled exceptions
        /// go to AsyncWorkQueue_UnhandledException.
        /// </summary>
        private InvokeQueue asyncWorkQueue = new InvokeQueue();

        /// <summary>
        /// Static, so wiring and firing in every executor instance share one lock, not one lock per
        /// executor.
        /// </summary>
        private static object eventScriptLock = new object();

        private MenuManager menuManager = null;
        private MenuStack contextStack = null;

        /// <summary>
        /// Raised at the start of FireEvent(string, ...), before this executor's wired scripts run.
        /// Child executors attach to it through the ParentExecutor setter.
        /// </summary>
        protected System.EventHandler<ActionScriptEventEventArgs> ActionScriptEventFired;

        protected Dictionary<string, ActionScript> Actions
        {
            get { return scripts; }
            set { scripts = value; }
        }

        /// <summary>
        /// Own actions come first, then each ancestor's. An id defined both here and in a parent
        /// appears once for each, and the child's entry comes first.
        /// </summary>
        public IEnumerable<ActionScript> GetAllActions()
        {
            IEnumerable<ActionScript> actions = Actions.Values;
            if (ParentExecutor != null)
            {
                actions = actions.Concat(ParentExecutor.GetAllActions());
            }
            return actions;
        }

        /// <summary>
        /// Same order as GetAllActions: this store's properties first, then each ancestor's, with
        /// nothing removed when ids repeat.
        /// </summary>
        public IEnumerable<ActionParameter> GetAllProperties()
        {
            IEnumerable<ActionParameter> properties = GetProperties();
            if (ParentExecutor != null)
            {
                properties = properties.Concat(ParentExecutor.GetAllProperties());
            }
            return properties;
        }

        protected Dictionary<string, ActionParameter> UserEvents
        {
            get { return events; }
            set { events = value; }
        }

        protected Dictionary<string, List<MenuEvent>> WiredEventScripts
        {
            get { return eventScripts; }
            set { eventScripts = value; }
        }

        public MenuManager MenuSystem
        {
            get { return menuManager; }
            set { menuManager = value; }
        }

        public MenuStack ContextStack
        {
            get { return contextStack; }
            set { contextStack = value; }
        }

        /// <summary>
        /// The parent is kept as the PropertyStore parent, so property lookups and action lookups
        /// follow the same chain.
        /// </summary>
        protected ScriptExecutor ParentExecutor
        {
            get { return ParentStore as ScriptExecutor; }
            set
            {
                if (ParentExecutor != null)
                {
                    // Detaching from the old parent first stops its events from still reaching
                    // this executor after a reparent.
                    ParentExecutor.ActionScriptEventFired -= ParentEventFired;
                }

                ParentStore = value;

                if (ParentExecutor != null)
                {
                    ParentExecutor.ActionScriptEventFired += ParentEventFired;
                    // MenuSystem is copied from the new parent only when that parent is not null.
                    // Setting the parent to null leaves the previous MenuSystem in place.
                    MenuSystem = ParentExecutor.MenuSystem;
                }
            }
        }

        /// <summary>
        /// Fires the parent's event here. That raises this executor's own ActionScriptEventFired
        /// for its children and runs this executor's wirings, so one event cascades down the whole
        /// tree.
        /// </summary>
        protected void ParentEventFired(object sender, ActionScriptEventEventArgs args)
        {
            FireEvent(args.Id, args.Parameters);
        }

        /// <summary>
        /// Matches FireEvent(string, ...) so that call can be queued on the InvokeQueue.
        /// </summary>
        public delegate void FireEventHandler(string name, params ActionParameter[] parameters);
        /// <summary>
        /// Matches the FireEvent overload that takes an IActionEvents instance, for queuing it.
        /// </summary>
        private delegate void ContextFireEventHandler(IActionEvents instance, string name, params ActionParameter[] parameters);

        public ScriptExecutor()
            : base()
        {
            // The parent constructor chains to this one, so the handler is attached exactly once
            // for every instance.
            AsyncWorkQueue.UnhandledException += AsyncWorkQueue_UnhandledException;
        }

        /// <summary>
        /// Exceptions whose inner exception is a subclass of ObvolinMenuException are unwrapped and
        /// logged at Information. Anything else is logged at Critical. IsSubclassOf is false for
        /// ObvolinMenuException itself, so an inner exception of exactly that type stays wrapped.
        /// Exception objects that are not Exceptions are not logged.
        /// </summary>
        private void AsyncWorkQueue_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            if(ex != null)
            {
                var loglevel = System.Diagnostics.TraceEventType.Critical;
                if(ex.InnerException != null && ex.InnerException.GetType().IsSubclassOf(typeof(ObvolinMenuException)))
                {
                    ex = ex.InnerException;
                    loglevel = TraceEventType.Information;
                }

                ExceptionManager.LogException(ex, loglevel);
            }
        }

        public ScriptExecutor(ScriptExecutor parent)
            : this()
        {
            // Runs after this(), so the exception handler is in place before the parent is
            // attached.
            ParentExecutor = parent;
        }


        protected InvokeQueue AsyncWorkQueue
        {
            get { return asyncWorkQueue; }
            set { asyncWorkQueue = value; }
        }

        public void BeginSetProperty(string id, object value, MenuPropertyAuthorCredentials author)
        {
            // Returns before the property is set. FlushWorkQueue waits for the queued work.
            AsyncWorkQueue.Invoke(new PropertyStore.PropertyIdValueHandler(SetProperty), id, value, author);
        }

        /// <summary>
        /// Registers an action under its Id. An existing action with that id may be replaced only
        /// if it is virtual. In every other case Dictionary.Add throws on the duplicate, and that
        /// exception is rethrown as an ObvolinActionScriptException.
        /// </summary>
        public void RegisterAction(ActionScript script)
        {
            try
            {
                ActionScript previousDefinition;
                if (Actions.TryGetValue(script.Id, out previousDefinition) && previousDefinition.IsVirtual())
                {
                    Actions[script.Id] = script;
                }
                else
                {
                    Actions.Add(script.Id, script);
                }
            }
            catch (ArgumentException ex)
            {
                throw new ObvolinActionScriptException("Attempt to register a script with an Id that is already registered: " + script.Id, ex);
            }
        }

        /// <summary>
        /// Builds an ActionScript from its parts, registers it under the same duplicate rule, and
        /// returns it so the caller can set more fields.
        /// </summary>
        public ActionScript RegisterAction(string id, Delegate callback, string description)
        {
            var script = new ActionScript();
            script.Id = id;
            script.Callback = callback;
            script.Description = description;

            RegisterAction(script);
            return script;
        }

        /// <summary>
        /// Climbs to the root executor and registers there. TryRegisterAction does the registering,
        /// so an existing non-virtual action with that id is kept and the new one is dropped
        /// without an error.
        /// </summary>
        protected void RegisterGlobalAction(string id, Delegate callback, string description)
        {
            if (ParentExecutor != null)
            {
                ParentExecutor.RegisterGlobalAction(id, callback, description);
            }
            else
            {
                TryRegisterAction(id, callback, description);
            }
        }

        /// <summary>
        /// Registers actions whose attributes give their full ids (no root namespace).
        /// </summary>
        public List<string> RegisterActions(object actionProvider)
        {
            return RegisterActions(actionProvider, null);
        }

        /// <summary>
        /// Uses the runtime type, so the public methods of a derived provider are included.
        /// </summary>
        public List<string> RegisterActions(object actionProvider, string rootNamespace)
        {
            return RegisterActions(actionProvider.GetType(), actionProvider, rootNamespace);
        }

        /// <summary>
        /// Scans the public instance methods, inherited ones included, for MenuAction attributes
        /// and registers one action per distinct action id on each method. With a null provider no
        /// delegate is made, and the actions are registered with a null callback. The returned list
        /// holds every id registered before any failure, global ones included. The first binding
        /// failure throws and stops the scan, but actions already registered stay registered.
        /// </summary>
        protected List<string> RegisterActions(Type providerType, object actionProvider, string rootNamespace)
        {
            List<string> registeredActions = new List<string>();

            // Get an array of the methods in the actionProvider
            var methods = providerType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);

            foreach (var methodInfo in methods)
            {
                // for each method, see if it has a MenuAction attribute; an override that declares an
                // action again (and Mono, which repeats an inherited attribute) gives one per id, the
                // most derived
                foreach (MenuActionAttribute attribute in methodInfo.GetCustomAttributes(typeof(MenuActionAttribute), true).Cast<MenuActionAttribute>().GroupBy(item => item.ActionId).Select(item => item.First()))
                {
                    // If, so, register it with the menu subsystem
                    try
                    {
                        Delegate callback = null;

                        if (actionProvider != null)
                        {
                            // The delegate method was actually declared for both void return types and some object return type depending on the number of parameters
                            // Create the delegate method that we want to register with the menu subsystem,
                            // By default it will be created to match the method parameters
                            // however we can also force it to be a different method through the attribute
                            Type delegateType = attribute.DelegateType;
                            // With no explicit delegate type, one is built from the method
                            // signature, for example (int, string) returning bool gives Func<int,
                            // string, bool>. An action handler type names the action's parameter
                            // values, not a delegate, so the signature gives the delegate there too.
                            if (attribute.DelegateType == null || typeof(AcwActionHandler).IsAssignableFrom(attribute.DelegateType))
                            {
                                // A void method gets an Action<...> type and any other method gets
                                // a Func<...> type, with the return type as the last type
                                // argument.
                                if (methodInfo.ReturnType == typeof(void))
                                {
                                    delegateType = System.Linq.Expressions.Expression.GetActionType(methodInfo.GetParameters().Select(p => p.ParameterType).ToArray());
                                }
                                else
                                {
                                    delegateType = System.Linq.Expressions.Expression.GetFuncType(methodInfo.GetParameters().Select(p => p.ParameterType).Concat(new Type[] { methodInfo.ReturnType }).ToArray());
                                }
                            }

                            // The method is looked up by name on the provider. If no overload fits
                            // the delegate type, ArgumentException is thrown and handled by the
                            // catch below.
                            callback = Delegate.CreateDelegate(delegateType, actionProvider, methodInfo.Name);
                        }

                        // With root namespace "Audio" and action id "Mute" this gives
                        // "Audio.Mute"; an empty or null namespace leaves the id unprefixed.
                        // An action declared with no id takes its method's name.
                        var actionId = attribute.ActionId ?? methodInfo.Name;
                        var registerActionId = string.IsNullOrEmpty(rootNamespace) ? actionId : string.Format("{0}.{1}", rootNamespace, actionId);
                        registeredActions.Add(registerActionId);
                        if (attribute.Global)
                        {
                            RegisterGlobalAction(registerActionId, callback, attribute.Description);
                        }
                        else
                        {
                            // Only non-global actions keep the MethodInfo as CallbackInformation.
                            RegisterAction(registerActionId, callback, attribute.Description).CallbackInformation = methodInfo;
                        }
                    }
                    catch (ArgumentException ex)
                    {
                        // Reports the id, the declaring type and the method that could not be
                        // bound, and keeps the original exception as the inner exception.
                        throw new ObvolinActionScriptException(
                            string.Format("Failed to bind actionscript event {0} to {1}.{2}. Did you declare it with the wrong delegate type? " + ex.Message, 
                                attribute.ActionId, 
                                methodInfo.DeclaringType.Name, 
                                methodInfo.Name), ex);
                    }
                }
            }

            return registeredActions;
        }

        /// <summary>
        /// Applies the same virtual-replacement rule as RegisterAction, but returns false on a
        /// non-virtual duplicate instead of throwing.
        /// </summary>
        public bool TryRegisterAction(ActionScript script)
        {
            if (!Actions.ContainsKey(script.Id) ||
                Actions[script.Id].IsVirtual())
            {
                RegisterAction(script);
                return true;
            }

            return false;
        }

        public bool TryRegisterAction(string id, Delegate callback, string description)
        {
            var script = new ActionScript();
            script.Id = id;
            script.Callback = callback;
            script.Description = description;

            return TryRegisterAction(script);
        }

        /// <summary>
        /// Removes only this executor's entry. An action with the same id in a parent is then found
        /// by lookups again. An unknown id is ignored.
        /// </summary>
        public void DeRegisterAction(string id)
        {
            Actions.Remove(id);
        }

        /// <summary>
        /// Registers known actions whose attributes give their full ids (no root namespace).
        /// </summary>
        public List<string> RegisterKnownActions(Type actionProvider)
        {
            return RegisterKnownActions(actionProvider, null);
        }

        public List<string> RegisterKnownActions(Type actionProvider, string rootNamespace)
        {
            // The null provider means every action from a type-only registration has a null
            // callback.
            return RegisterActions(actionProvider, null, rootNamespace);
        }

        /// <summary>
        /// Registers actions, then properties, then converters once for each distinct
        /// MenuProviderAttribute name declared directly on the type. A type without the attribute
        /// registers nothing.
        /// </summary>
        public void RegisterKnownProvider(Type actionProvider)
        {
            foreach (var rootNamespace in GetRootNamespaces(actionProvider))
            {
                RegisterActions(actionProvider, null, rootNamespace);
                RegisterProperties(actionProvider, null, rootNamespace);
                RegisterConverters(actionProvider, null, rootNamespace);
            }
        }

        /// <summary>
        /// After the base store adds the property, property-changed handling runs for its id with a
        /// null old value. Subscribers and scripts already wired to that id therefore see the new
        /// property at once.
        /// </summary>
        protected override void RegisterProperty(ActionParameter newProperty)
        {
            base.RegisterProperty(newProperty);
            FirePropertyChangedEvents(newProperty.Id, new ActionParameterChangedEventArgs(newProperty, null, MenuPropertyAuthorCredentials.Empty));
        }

        /// <summary>
        /// Gives the distinct attribute names, or an empty sequence when the type has none. With
        /// inherit left false, attributes from base types are ignored.
        /// </summary>
        public static IEnumerable<string> GetRootNamespaces(Type provider, bool inherit = false)
        {
            var attributes = provider.GetCustomAttributes(typeof(MenuProviderAttribute), inherit);
            if (attributes.Length > 0)
            {
                return attributes.Select(item => ((MenuProviderAttribute)item).Name).Distinct();
            }
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// For a provider whose attribute name is "Audio" and the property name "Volume", the
        /// result is "Audio.Volume". With no attribute, FirstOrDefault gives null, which
        /// string.Format writes as empty, so the result is ".Volume".
        /// </summary>
        public static string CombinePropertyId(Type provider, string propertyName)
        {
            return CombinePropertyId(GetRootNamespaces(provider).FirstOrDefault(), propertyName);
        }

        public static string CombinePropertyId(string rootNamespace, string propertyName)
        {
            return string.Format("{0}.{1}", rootNamespace, propertyName);
        }

        public void RegisterEvent(string name)
        {
            if (!TryRegisterEvent(name))
            {
                throw new ObvolinActionScriptException("An event with this name (" + name + ") already exists! Please choose a unique id.");
            }
        }

        /// <summary>
        /// Only this executor's events are checked, so a child may declare a name that its parent
        /// already has.
        /// </summary>
        public bool TryRegisterEvent(string name)
        {
            if (UserEvents.ContainsKey(name))
            {
                return false;
            }
            else
            {
                UserEvents[name] = null;
                return true;
            }
        }

        /// <summary>
        /// Searches this executor, then each ancestor in turn.
        /// </summary>
        public bool UserEventExists(string id)
        {
            if (UserEvents.ContainsKey(id))
            {
                return true;
            }

            if (ParentExecutor != null && ParentExecutor.UserEventExists(id))
            {
                return true;
            }

            return false;
        }

        public void BeginFireEvent(string name, params ActionParameter[] parameters)
        {
            // The arguments are packed into an explicit array, so the parameters array reaches
            // FireEvent as one argument.
            AsyncWorkQueue.Invoke(new FireEventHandler(FireEvent), new object[] { name, parameters });
        }
        
        public void BeginFireEvent(IActionEvents instance, string name, params ActionParameter[] parameters)
        {
            AsyncWorkQueue.Invoke(new ContextFireEventHandler(FireEvent), new object[] { instance, name, parameters });
        }

        /// <summary>
        /// Subscribers, and through them the child executors, run synchronously before this
        /// executor's own wired scripts. A name with no wiring here still reaches the subscribers.
        /// </summary>
        public void FireEvent(string name, params ActionParameter[] parameters)
        {
            if(ActionScriptEventFired != null)
            {
                ActionScriptEventFired(this, new ActionScriptEventEventArgs(name, parameters));
            }

            List<MenuEvent> eventScriptsToFire = null;

            lock (eventScriptLock)
            {
                if (WiredEventScripts.TryGetValue(name, out List<MenuEvent> scripts))
                {
                    // A copy is taken so the lock is not held while scripts run. A script that
                    // wires or unwires this id then does not change the list being enumerated.
                    eventScriptsToFire = new List<MenuEvent>(scripts);
                }
            }

            if (eventScriptsToFire != null)
            {
                FireEvent(eventScriptsToFire, name, parameters);
            }
        }

        /// <summary>
        /// Uses the instance's own event table rather than WiredEventScripts. It raises no
        /// ActionScriptEventFired and takes no lock.
        /// </summary>
        public void FireEvent(IActionEvents instance, string name, params ActionParameter[] parameters)
        {
            var eventScriptsToFire = new List<MenuEvent>();

            // The list created above is replaced by the out argument, so only what the instance
            // returns is fired.
            if (instance.TryGetUserEvents(name, out eventScriptsToFire))
            {
                FireEvent(eventScriptsToFire, name, parameters);
            }
        }

        /// <summary>
        /// Always builds four parameters in the order propertyId, author, oldValue, value. Scripts
        /// can read them by these ids.
        /// </summary>
        public ActionParameter[] GetPropertyChangedParameters(string id, ActionParameterChangedEventArgs e)
        {
            var args = new ActionParameter[4];
            if (e != null)
            {
                args[0] = new ActionParameter("propertyId", e.PropertyId);
                args[1] = new ActionParameter("author", e.Author);
                args[2] = new ActionParameter("oldValue", e.OldValue);
                args[3] = new ActionParameter("value", e.NewValue);
            }
            else
            {
                // event associated with registering a property
                args[0] = new ActionParameter("propertyId", id);
                args[1] = new ActionParameter("author", MenuPropertyAuthorCredentials.Empty);
                args[2] = new ActionParameter("oldValue", null);
                // With no change arguments, the value is the property's current value read through
                // the executor chain, or null when the id is not found.
                args[3] = new ActionParameter("value", TryGetProperty(id, out var val) ? val.Value : null);
            }

            return args;
        }

        public override void FirePropertyChangedEvents(string id, ActionParameterChangedEventArgs e)
        {
            // Wired scripts and child executors run before the base store's own change
            // notification.
            FireEvent(id, GetPropertyChangedParameters(id, e));
            base.FirePropertyChangedEvents(id, e);
        }

        /// <summary>
        /// Runs the scripts in wiring order and passes the same parameters to each one. An
        /// exception from a script skips the scripts after it. The finally block still unlocks the
        /// menus after that and after an early Handled return.
        /// </summary>
        private void FireEvent(List<MenuEvent> eventScriptsToFire, string name, params ActionParameter[] parameters)
        {
            // Lock all menu events while we fire our MenuEvents
            // This ensures a clean update of all association properties if multiple MenuEvents change the same properties.
            // There is a chance this doesn't work perfectly if you for some reason are changing MenuEvent frequently
            // which could be a config error on its own.

            if (MenuSystem != null)
            {
                MenuSystem.LockAllMenuChanges();
            }

            try
            {
                foreach (var script in eventScriptsToFire)
                {
                    var result = Run(script, parameters);
                    // Any other result, null included, lets the next script run.
                    if (result is EventPropergation && (EventPropergation)result == EventPropergation.Handled)
                    {
                        return; //event handled, stop firing any further events.
                    }
                }
            }
            finally
            {
                if (MenuSystem != null)
                {
                    MenuSystem.UnlockAllMenuChanges();
                }
            }
        }

        /// <summary>
        /// Takes an action string and returns just the action id. ie "DoAction(){callback}" becomes "DoAction"
        /// </summary>
        /// <param name="script"></param>
        /// <returns></returns>
        private static string GetActionIdFromScript(string script)
        {
            // Only the text before the first "(" is used as the id, and a string with no "(" is
            // used whole after trimming.
            script = script.Trim();
            if (script.Contains("("))
            {
                script = script.Substring(0, script.IndexOf("("));
            }

            return script;
        }

        /// <summary>
        /// The parent receives the original string and strips it again itself.
        /// </summary>
        public bool ScriptExists(string id)
        {
            if (Actions.ContainsKey(GetActionIdFromScript(id)))
            {
                return true;
            }

            if (ParentExecutor != null && ParentExecutor.ScriptExists(id))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the nearest definition walking up the chain. It throws only when the root
        /// executor has no match either.
        /// </summary>
        public ActionScript GetScript(string id)
        {
            if (Actions.TryGetValue(GetActionIdFromScript(id), out var script))
            {
                return script;
            }
            
            if (ParentExecutor != null)
            {
                return ParentExecutor.GetScript(id);
            }

            throw new ObvolinActionScriptException(string.Format("A script with this id ({0}) does not exist! Did you forget to register the script or is the id incorrect?", id));
        }

        /// <summary>
        /// Same search as GetScript, but returns null instead of throwing when no executor has the
        /// id.
        /// </summary>
        public ActionScript TryGetScript(string id)
        {
            ActionScript result = null;

            if (Actions.TryGetValue(GetActionIdFromScript(id), out result))
            {
                return result;
            }

            if (ParentExecutor != null)
            {
                return ParentExecutor.TryGetScript(id);
            }

            return result;
        }

        /// <summary>
        /// Clears only this executor's wirings, not a parent's or those held by IActionEvents
        /// instances.
        /// </summary>
        public void ClearEventWires()
        {
            lock (eventScriptLock)
            {
                WiredEventScripts.Clear();
            }
        }

        /// <summary>
        /// The target id must exist as a user event or property, here or in an ancestor. A
        /// MenuEvent already wired to the id, by Equals, is not added again, so it runs once for
        /// each firing.
        /// </summary>
        public void WireupEvent(string propertyId, MenuEvent action)
        {
            lock (eventScriptLock)
            {
                if (!UserEventExists(propertyId) && !PropertyExists(propertyId))
                {
                    throw new ObvolinActionScriptException("Neither an event nor a property with the id " + propertyId + " exists when trying to wire up an event!");
                }

                List<MenuEvent> events = null;
                if (!WiredEventScripts.TryGetValue(propertyId, out events))
                {
                    events = new List<MenuEvent>();
                    events.Add(action);
                    WiredEventScripts.Add(propertyId, events);
                }
                else
                {
                    if (!events.Contains(action))
                    {
                        events.Add(action);
                    }
                }
            }
        }

        /// <summary>
        /// Unknown ids and MenuEvents are ignored. A list left empty stays in the dictionary, so
        /// firing that id runs nothing.
        /// </summary>
        public void UnwireEvent(string propertyId, MenuEvent action)
        {
            lock (eventScriptLock)
            {
                if (WiredEventScripts.TryGetValue(propertyId, out var events))
                {
                    events.Remove(action);
                }
            }
        }

        /// <summary>
        /// Matches the id exactly, with no stripping of "(...)" as in GetScript and TryGetScript.
        /// </summary>
        public bool TryGetAction(string id, out ActionScript script)
        {
            if (Actions.TryGetValue(id, out script))
            {
                return true;
            }

            if (ParentExecutor != null)
            {
                return ParentExecutor.TryGetAction(id, out script);
            }

            return false;
        }

        public object Run(MenuAction action, params ActionParameter[] parameters)
        {
            // Runs the action whatever its trigger, in strict mode.
            return Run(action, null, true, parameters);
        }

        /// <summary>
        /// A null eventFilter means no filtering. Otherwise the action runs only when its
        /// EventTrigger equals the filter, and in every other case null is returned. The condition
        /// action is run with the same parameters and no filter, and its result must be a bool.
        /// When the condition is false, null is returned and the script is not run.
        /// </summary>
        public object Run(MenuAction action, MenuEventTypes? eventFilter, bool strictMode, params ActionParameter[] parameters)
        {
            object result = null;

            if (!eventFilter.HasValue || action.EventTrigger == eventFilter)
            {

                bool conditionMet = true;
                if (action.Conditional)
                {
                    conditionMet = (bool)Run(action.ConditionAction, null, strictMode, parameters);
                }

                if (conditionMet)
                {
                    if (action.HasScript)
                    {
                        // Waits up to one second for the action's monitor. Monitor is reentrant,
                        // so a nested call on the same thread enters at once; only another thread
                        // holding the action longer than a second causes the timeout.
                        if(!Monitor.TryEnter(action, 1000))
                        {
                            throw new TimeoutException($"While waiting to run action {action.Id} ({action.Script}). An action can cannot run concurrently with itself.");
                        }

                        try
                        {
                            // Set input parameters
                            foreach (var p in parameters)
                            {
                                // Every input parameter is written into the action by Id before
                                // the script reads them.
                                action.SetParameter(p.Id, p.Value);
                            }

                            if (action.Breakpoint)
                            {
                                System.Diagnostics.Debugger.Break();
                            }

                            // The action supplies the context values, and this executor supplies
                            // properties and further script calls.
                            result = action.CompiledScript.Execute(new ActionScriptParser.ExecutionContext()
                            {
                                StrictMode = strictMode,
                                ContextSource = action,
                                PropertySource = this,
                                ScriptExecutor = this
                            });

                            action.ClearParameters();
                        }
                        finally
                        {
                            // The monitor is released even when the script throws, so later runs
                            // of this action are not blocked.
                            Monitor.Exit(action);
                        }
                    }
                    else if (ContextStack != null)
                    {
                        // An action with no script is treated as a menu step and passed with its
                        // parameters to the context stack, and the result stays null. With no
                        // context stack set, nothing happens.
                        ContextStack.NextMenu(action, parameters);
                    }
                }
            }

            return result;
        }

        public bool FlushWorkQueue(TimeSpan timeout)
        {
            // The timeout is cast to whole milliseconds as an int. The result is whatever
            // InvokeQueue.Flush reports.
            return this.AsyncWorkQueue.Flush((int)timeout.TotalMilliseconds);
        }
    }
}
