/*
 * Forwards registrations to the executor shared by all providers and records the returned or given
 * action and property ids, so Dispose can deregister exactly those. Event names are tracked
 * separately and only checked by GetProvidedEventByName; Dispose leaves events alone. The
 * remaining members pass property reads, writes, events and queries straight to the executor, and
 * the typed getters convert through System.Convert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Menus.Property;

namespace Weltezo.Menus.Providers
{
    /// <summary>
    /// Registers the actions, properties, converters and events of an object with
    /// <see cref="ProviderBase.Executor"/> and remembers their ids, so that disposing the provider
    /// removes the actions and properties again. It also gives its owner access to the executor's
    /// properties and events.
    /// </summary>
    public class ActionProvider : ProviderBase, IDisposable
    {
        /// <summary>
        /// These are lists, so an id recorded twice is also deregistered twice in Dispose.
        /// </summary>
        private readonly List<string> registeredActions = new List<string>();
        private readonly List<string> registeredProperties = new List<string>();
        /// <summary>
        /// A set, so an event name provided twice is recorded once.
        /// </summary>
        private readonly HashSet<string> providedEvents = new HashSet<string>();

        public IEnumerable<string> RegisteredProperties
        {
            get { return registeredProperties; }
        }

        /// <summary>
        /// Registers <paramref name="provider"/> under each namespace its <see cref="MenuProviderAttribute"/>s name.
        /// </summary>
        public void RegisterProvider(object provider)
        {
            foreach (var rootNamespace in ScriptExecutor.GetRootNamespaces(provider.GetType(), true))
            {
                RegisterProvider(provider, rootNamespace);
            }
        }

        public void RegisterProvider(object provider, string rootNamespace)
        {
            // Converters are registered, but their ids are not recorded, so Dispose leaves them
            // registered.
            RegisterActions(provider, rootNamespace);
            RegisterProperties(provider, rootNamespace);
            Executor.RegisterConverters(provider, rootNamespace);
        }

        public List<string> RegisterActions(object provider, string rootNamespace)
        {
            var ids = Executor.RegisterActions(provider, rootNamespace);
            registeredActions.AddRange(ids);
            return ids;
        }

        /// <summary>
        /// Registers the actions under each namespace of the provider's <see cref="MenuProviderAttribute"/>s.
        /// </summary>
        public List<string> RegisterActions(object provider)
        {
            // SelectMany merges the ids of every namespace into one list. ToList runs the
            // registrations now instead of lazily when the result is enumerated.
            return ScriptExecutor.GetRootNamespaces(provider.GetType(), true).SelectMany(ns => RegisterActions(provider, ns)).ToList();
        }

        public List<string> RegisterProperties(object provider, string rootNamespace)
        {
            var ids = Executor.RegisterProperties(provider, rootNamespace);
            registeredProperties.AddRange(ids);
            return ids;
        }

        public void RegisterProperty(string id)
        {
            // The id is recorded only after the executor call returns, so an id whose registration
            // throws is not deregistered later.
            Executor.RegisterProperty(id);
            registeredProperties.Add(id);
        }

        public ActionParameter RegisterProperty(string id, object defaultValue)
        {
            var property = Executor.RegisterProperty(id, defaultValue);
            registeredProperties.Add(id);
            return property;
        }

        public ActionScript RegisterAction(string id, Delegate callback, string description = null)
        {
            var script = Executor.RegisterAction(id, callback, description);
            registeredActions.Add(id);
            return script;
        }

        public bool TryRegisterAction(string id, Delegate callback, string description)
        {
            // The id is recorded only on success, so a failed try leaves nothing for Dispose to
            // remove.
            if (Executor.TryRegisterAction(id, callback, description))
            {
                registeredActions.Add(id);
                return true;
            }
            return false;
        }

        public void RegisterEvent(string name)
        {
            Executor.RegisterEvent(name);
            providedEvents.Add(name);
        }

        /// <summary>
        /// False when the event was already registered (by another provider); it is provided here all the same.
        /// </summary>
        public bool TryRegisterEvent(string name)
        {
            // The name is recorded before the executor call, so it counts as provided even when
            // the executor returns false.
            providedEvents.Add(name);
            return Executor.TryRegisterEvent(name);
        }

        /// <summary>
        /// The name under which this provider's event <paramref name="name"/> fires.
        /// </summary>
        public string GetProvidedEventByName(string name)
        {
            // Only names recorded by RegisterEvent or TryRegisterEvent pass this check. The name
            // is returned unchanged.
            if (!providedEvents.Contains(name))
            {
                throw new KeyNotFoundException(string.Format("The event \"{0}\" is not provided here", name));
            }
            return name;
        }

        public void FireEvent(string name, params ActionParameter[] parameters)
        {
            Executor.FireEvent(name, parameters);
        }

        public void BeginFireEvent(string name, params ActionParameter[] parameters)
        {
            Executor.BeginFireEvent(name, parameters);
        }

        /// <summary>
        /// Tells the listeners of <paramref name="id"/> that its value changed inside.
        /// </summary>
        public void FirePropertyChangedEvents(string id)
        {
            Executor.FirePropertyChangedEvents(id, null);
        }

        public bool PropertyExists(string id)
        {
            return Executor.PropertyExists(id);
        }

        public ActionParameter GetProperty(string id)
        {
            return Executor.GetProperty(id);
        }

        public ActionParameter GetProperty(MenuPropertyLink link)
        {
            return Executor.GetProperty(link);
        }

        public bool TryGetProperty(string id, out ActionParameter property)
        {
            return Executor.TryGetProperty(id, out property);
        }

        public bool TryGetProperty(MenuPropertyLink link, out ActionParameter property)
        {
            return Executor.TryGetProperty(link, out property);
        }

        public object GetPropertyValue(string id)
        {
            return GetProperty(id).Value;
        }

        public T GetPropertyValue<T>(string id)
        {
            // This is a direct cast of the stored value, so a boxed int read as
            // GetPropertyValue<long> throws InvalidCastException. The getters below convert
            // instead.
            return (T)GetPropertyValue(id);
        }

        public object GetPropertyValue(MenuPropertyLink link)
        {
            return GetProperty(link).Value;
        }

        public string GetPropertyString(string id)
        {
            // Convert.ToString gives an empty string for a null value. The getters below give 0 or
            // false for null, turn "12" into 12, and throw FormatException for text like "abc".
            return Convert.ToString(GetPropertyValue(id));
        }

        public int GetPropertyInteger(string id)
        {
            return Convert.ToInt32(GetPropertyValue(id));
        }

        public float GetPropertyFloat(string id)
        {
            return Convert.ToSingle(GetPropertyValue(id));
        }

        public bool GetPropertyBoolean(string id)
        {
            return Convert.ToBoolean(GetPropertyValue(id));
        }

        public void SetProperty(string id, object value)
        {
            // Without an author the write is made as Empty, the Anonymous author.
            Executor.SetProperty(id, value, MenuPropertyAuthorCredentials.Empty);
        }

        public void SetProperty(string id, object value, MenuPropertyAuthorCredentials author)
        {
            Executor.SetProperty(id, value, author);
        }

        public bool TrySetProperty(string id, object value, MenuPropertyAuthorCredentials author)
        {
            return Executor.TrySetProperty(id, value, author);
        }

        /// <summary>
        /// Sets the property later, on the executor's work queue.
        /// </summary>
        public void BeginSetProperty(string id, object value)
        {
            BeginSetProperty(id, value, MenuPropertyAuthorCredentials.Empty);
        }

        public void BeginSetProperty(string id, object value, MenuPropertyAuthorCredentials author)
        {
            Executor.BeginSetProperty(id, value, author);
        }

        public List<string> RegisterConverters(object provider, string rootNamespace)
        {
            return Executor.RegisterConverters(provider, rootNamespace);
        }

        public IEnumerable<ActionScript> GetAllActions()
        {
            return Executor.GetAllActions();
        }

        public IEnumerable<ActionParameter> GetAllProperties()
        {
            return Executor.GetAllProperties();
        }

        /// <summary>
        /// Removes the actions and properties this provider registered.
        /// </summary>
        public virtual void Dispose()
        {
            // With no executor set, nothing is deregistered and the recorded ids are kept.
            if (Executor == null)
            {
                return;
            }

            foreach (var id in registeredActions)
            {
                Executor.DeRegisterAction(id);
            }
            // Clearing makes a later Dispose skip these ids instead of deregistering them again.
            registeredActions.Clear();

            foreach (var id in registeredProperties)
            {
                Executor.DeRegisterProperty(id);
            }
            registeredProperties.Clear();
        }
    }
}
