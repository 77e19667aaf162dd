using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Menus.Language;
using Weltezo.Menus.Providers;

namespace Weltezo.Menus
{
    /// <summary>
    /// Action parameters by id. In XML each parameter is an element
    /// <c>&lt;parameter id="..." type="System.Int32" assembly="..."&gt;text&lt;/parameter&gt;</c>;
    /// without a type the text is a string.
    /// </summary>
    public class ActionParameterDictionary : Dictionary<string, ActionParameter>, IDisposable
    {
        private readonly bool notifyChildChanges;

        public ActionParameterDictionary()
        { }

        /// <param name="notifyChildChanges">Raise <see cref="ChildValueChanged"/> when a parameter
        /// added through Add or Set changes its value.</param>
        public ActionParameterDictionary(bool notifyChildChanges)
        {
            this.notifyChildChanges = notifyChildChanges;
        }

        public event EventHandler<ActionParameterChangedEventArgs> ChildValueChanged;

        public ActionParameterDictionary(IEnumerable<ActionParameter> parameters)
        {
            foreach (var parameter in parameters)
            {
                Set(parameter);
            }
        }

        public void Add(ActionParameter parameter)
        {
            Add(parameter.Id, parameter);
            Watch(parameter);
        }

        /// <summary>
        /// Adds the parameter or replaces the one with the same id.
        /// </summary>
        public void Set(ActionParameter parameter)
        {
            if (TryGetValue(parameter.Id, out var old) && old != null)
            {
                old.ValueChanged -= Parameter_ValueChanged;
            }
            this[parameter.Id] = parameter;
            Watch(parameter);
        }

        private void Watch(ActionParameter parameter)
        {
            if (notifyChildChanges && parameter != null)
            {
                parameter.ValueChanged += Parameter_ValueChanged;
            }
        }

        private void Parameter_ValueChanged(object sender, EventArgs e)
        {
            ChildValueChanged?.Invoke(this, e as ActionParameterChangedEventArgs);
        }

        /// <summary>
        /// Stops watching the parameters and empties the dictionary.
        /// </summary>
        public void Dispose()
        {
            foreach (var parameter in Values.Where(p => p != null))
            {
                parameter.ValueChanged -= Parameter_ValueChanged;
            }
            Clear();
        }

        public ActionParameter[] ToArray()
        {
            return Values.ToArray();
        }

        public void LoadXml(XmlNode node, MenuLanguage language)
        {
            LoadXml(node.CreateNavigator(), language);
        }

        public void LoadXml(XPathNavigator node, MenuLanguage language)
        {
            foreach (XPathNavigator item in node.SelectChildren("parameter", string.Empty))
            {
                Set(Parse(item, language));
            }
        }

        /// <summary>
        /// Reads the values of a menu link (<c>&lt;values&gt;&lt;value id=".."&gt;..&lt;/value&gt;&lt;/values&gt;</c>).
        /// A value whose text names a property known to <paramref name="provider"/> takes that property's value.
        /// </summary>
        public void AddValuesFromXml(XPathNavigator node, ActionProvider provider, MenuLanguage language)
        {
            foreach (XPathNavigator item in node.SelectChildren(XPathNodeType.Element))
            {
                var parameter = Parse(item, language);
                if (parameter.Value is string && provider.TryGetProperty((string)parameter.Value, out var property) && property != null)
                {
                    parameter = new ActionParameter(parameter.Id, property.Value);
                }
                Set(parameter);
            }
        }

        private static ActionParameter Parse(XPathNavigator item, MenuLanguage language)
        {
            var id = item.GetAttribute("id", string.Empty);
            var typeName = item.GetAttribute("type", string.Empty);
            var assemblyName = item.GetAttribute("assembly", string.Empty);
            if (string.IsNullOrEmpty(typeName))
            {
                return new ActionParameter(id, item.Value);
            }
            return ActionParameter.ParseValue(id, item.Value, language, typeName, string.IsNullOrEmpty(assemblyName) ? null : assemblyName);
        }

        /// <summary>
        /// Writes the parameters marked <see cref="ActionParameter.Persist"/> that have a value.
        /// </summary>
        public void SaveXml(XmlWriter writer)
        {
            foreach (var parameter in Values.Where(p => p != null && p.Persist && p.Value != null))
            {
                parameter.Save(writer);
            }
        }
    }
}
