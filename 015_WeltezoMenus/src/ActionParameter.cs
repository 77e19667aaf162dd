using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Menus.Language;
using Weltezo.Menus.Property;
using Weltezo.Menus.Providers;

namespace Weltezo.Menus
{
    /// <summary>
    /// A named value of the menu system: a property in a <see cref="PropertyStore"/>, an argument to
    /// a script or an event parameter. Setting a different value raises <see cref="ValueChanged"/>
    /// with <see cref="ActionParameterChangedEventArgs"/>; a value set that itself notifies changes
    /// (<see cref="IChangeNotify"/>) passes its changes on. A <see cref="PropertyDelta"/> set is added to
    /// the current value.
    /// </summary>
    public class ActionParameter : IChangeNotify
    {
        protected object value;
        private ClippingType clipping = ClippingType.ClipNone;

        public ActionParameter()
        { }

        public ActionParameter(string id, object value)
        {
            Id = id;
            this.value = value;
        }

        public ActionParameter(string id, object defaultValue, object value)
            : this(id, value)
        {
            DefaultValue = defaultValue;
        }

        public event EventHandler ValueChanged;

        public string Id { get; set; }

        public object DefaultValue { get; set; }

        /// <summary>
        /// The value is saved with the show.
        /// </summary>
        public bool Persist { get; set; }

        /// <summary>
        /// The value is shared by every instance rather than set per instance.
        /// </summary>
        public bool IsStatic { get; set; }

        /// <summary>
        /// The value is literal text, not the id of a property.
        /// </summary>
        public bool IsString { get; set; }

        public virtual object Value
        {
            get { return value; }
            set { SetValue(value, MenuPropertyAuthorCredentials.Empty, false); }
        }

        public bool SetValue(object newValue)
        {
            return SetValue(newValue, MenuPropertyAuthorCredentials.Empty, false);
        }

        /// <summary>
        /// Sets the value as <paramref name="author"/>. Returns true when the value changed (or the
        /// change was forced) and <see cref="ValueChanged"/> was raised.
        /// </summary>
        public virtual bool SetValue(object newValue, MenuPropertyAuthorCredentials author, bool forceChanged = false)
        {
            if (newValue is PropertyDelta delta)
            {
                newValue = value == null ? delta.Delta : (dynamic)value + (dynamic)delta.Delta;
            }
            newValue = CoerceValue(newValue);
            var oldValue = value;
            if (!forceChanged && !ForceChange() && Equals(oldValue, newValue))
            {
                return false;
            }

            if (oldValue is IChangeNotify)
            {
                ((IChangeNotify)oldValue).ValueChanged -= OnChildValueChanged;
            }

            value = newValue;

            if (newValue is IChangeNotify)
            {
                ((IChangeNotify)newValue).ValueChanged += OnChildValueChanged;
            }

            OnValueChanged(oldValue, author);
            return true;
        }

        /// <summary>
        /// True when a set must count as a change even if the value is equal to the current one.
        /// </summary>
        public virtual bool ForceChange()
        {
            return false;
        }

        /// <summary>
        /// Brings a value into range before it is stored: clipped to the MinValue and MaxValue of
        /// the typed property when clipping is set.
        /// </summary>
        protected virtual object CoerceValue(object newValue)
        {
            if (clipping == ClippingType.ClipNone || !(newValue is IComparable))
            {
                return newValue;
            }

            var type = GetType();
            if (clipping == ClippingType.ClipMin || clipping == ClippingType.ClipBoth)
            {
                var min = type.GetProperty("MinValue")?.GetValue(this);
                if (min != null && Comparer.Default.Compare(newValue, min) < 0)
                {
                    newValue = min;
                }
            }

            if (clipping == ClippingType.ClipMax || clipping == ClippingType.ClipBoth)
            {
                var max = type.GetProperty("MaxValue")?.GetValue(this);
                if (max != null && Comparer.Default.Compare(newValue, max) > 0)
                {
                    newValue = max;
                }
            }

            return newValue;
        }

        /// <summary>
        /// Takes the id, flags, default and value of <paramref name="source"/>; the value is set as
        /// <paramref name="author"/>.
        /// </summary>
        public void Copy(ActionParameter source, MenuPropertyAuthorCredentials author)
        {
            Id = source.Id;
            DefaultValue = source.DefaultValue;
            Persist = source.Persist;
            IsStatic = source.IsStatic;
            IsString = source.IsString;
            clipping = source.clipping;
            SetValue(source.Value, author);
        }

        /// <summary>
        /// Sets the value back to <see cref="DefaultValue"/>.
        /// </summary>
        public void Reset()
        {
            Reset(MenuPropertyAuthorCredentials.Empty);
        }

        public virtual void Reset(MenuPropertyAuthorCredentials author)
        {
            SetValue(DefaultValue, author, false);
        }

        public void SetClippingFromType(ClippingType type)
        {
            clipping = type;
        }

        public virtual Type GetValueType()
        {
            var current = Value;
            if (current != null)
            {
                return current.GetType();
            }
            return DefaultValue == null ? typeof(object) : DefaultValue.GetType();
        }

        protected void OnValueChanged(object oldValue, MenuPropertyAuthorCredentials author)
        {
            ValueChanged?.Invoke(this, CreateValueChangedEventArgs(oldValue, author));
        }

        protected virtual ActionParameterChangedEventArgs CreateValueChangedEventArgs(object oldValue, MenuPropertyAuthorCredentials author)
        {
            return new ActionParameterChangedEventArgs(this, oldValue, author);
        }

        /// <summary>
        /// The value itself changed inside: this parameter reports a change of the same value.
        /// </summary>
        protected virtual void OnChildValueChanged(object sender, EventArgs e)
        {
            var author = (e as ActionParameterChangedEventArgs)?.Author ?? MenuPropertyAuthorCredentials.Empty;
            OnValueChanged(value, author);
        }

        public override string ToString()
        {
            return Value == null ? string.Empty : Value.ToString();
        }

        /// <summary>
        /// Takes a value loaded from a show saved by an older version (<paramref name="fromVersion"/>).
        /// Returns true when the value had to be upgraded, so that the upgraded value must be saved
        /// again; this base takes the loaded value as it is and returns false.
        /// </summary>
        public virtual bool UpgradeValue(object loadedValue, Version fromVersion, MenuPropertyAuthorCredentials author)
        {
            SetValue(loadedValue, author);
            return false;
        }

        /// <summary>
        /// Writes the parameter as <c>&lt;parameter id="..." type="..." assembly="..."&gt;text&lt;/parameter&gt;</c>,
        /// the form <see cref="ParseValue(XPathNavigator, ActionProvider)"/> reads.
        /// </summary>
        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement("parameter");
            writer.WriteAttributeString("id", Id);
            if (Value != null)
            {
                var type = Value.GetType();
                writer.WriteAttributeString("type", type.FullName);
                writer.WriteAttributeString("assembly", type.Assembly.GetName().Name);
                writer.WriteString(Convert.ToString(Value, CultureInfo.InvariantCulture));
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads a parameter written by <see cref="Save"/>. Without a type, the text is read as the
        /// type of the value of the property of the same id that <paramref name="provider"/> holds, or
        /// kept as text.
        /// </summary>
        public static ActionParameter ParseValue(XPathNavigator node, ActionProvider provider)
        {
            var id = node.GetAttribute("id", string.Empty);
            var typeName = node.GetAttribute("type", string.Empty);
            var assemblyName = node.GetAttribute("assembly", string.Empty);
            if (string.IsNullOrEmpty(typeName) && provider != null && provider.TryGetProperty(id, out var property) && property?.Value != null)
            {
                typeName = property.Value.GetType().FullName;
                assemblyName = property.Value.GetType().Assembly.GetName().Name;
            }
            if (string.IsNullOrEmpty(typeName))
            {
                return new ActionParameter(id, node.Value);
            }
            return ParseValue(id, node.IsEmptyElement ? null : node.Value, null, typeName, string.IsNullOrEmpty(assemblyName) ? null : assemblyName);
        }

        public static List<string> SplitStringList(string list)
        {
            return SplitStringList(list, true);
        }

        /// <summary>
        /// Splits a comma separated list, for example "Off, Auto" gives "Off" and "Auto" when trimmed.
        /// Empty entries are dropped.
        /// </summary>
        public static List<string> SplitStringList(string list, bool trim)
        {
            if (string.IsNullOrEmpty(list))
            {
                return new List<string>();
            }
            return list.Split(',')
                .Select(item => trim ? item.Trim() : item)
                .Where(item => item.Length > 0)
                .ToList();
        }

        /// <summary>
        /// Builds a parameter from its text form and type name, as written in menu XML. The type is
        /// looked up in <paramref name="assemblyName"/> when given, else in the loaded assemblies. A
        /// null text gives the type's default value.
        /// </summary>
        public static ActionParameter ParseValue(string id, string text, MenuLanguage language, string typeName, string assemblyName)
        {
            var type = FindType(typeName, assemblyName);
            if (type == null)
            {
                throw new ObvolinActionScriptException(string.Format("The type {0} of parameter {1} could not be found.", typeName, id));
            }

            object parsed;
            if (text == null)
            {
                parsed = type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            else if (type == typeof(string))
            {
                parsed = text;
            }
            else if (type.IsEnum)
            {
                parsed = Enum.Parse(type, text, true);
            }
            else
            {
                var converter = TypeDescriptor.GetConverter(type);
                if (!converter.CanConvertFrom(typeof(string)))
                {
                    throw new ObvolinActionScriptException(string.Format("The value of parameter {0} can not be read as {1}.", id, typeName));
                }
                parsed = converter.ConvertFromString(null, CultureInfo.InvariantCulture, text);
            }

            return new ActionParameter(id, parsed);
        }

        private static Type FindType(string typeName, string assemblyName)
        {
            if (!string.IsNullOrEmpty(assemblyName))
            {
                var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName)
                    ?? Assembly.Load(assemblyName);
                return assembly.GetType(typeName);
            }

            return Type.GetType(typeName)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
        }
    }
}
