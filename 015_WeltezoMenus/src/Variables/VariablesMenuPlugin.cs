/*
 * Turns variable declarations in menu XML into properties registered with the menu manager's
 * executor. Global declarations come from /weltezo.menus/variables and take the prefix Global.
 * Declarations under a menu's or action's variables element take that item's Id as prefix and are
 * wrapped in a MenuVariables whose Disposed event deregisters them again. OnRegister must run
 * first, because every registration goes through the stored manager's Executor. Parse errors
 * surface as ObvolinMenuException naming the full variable id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus.Language;
using Weltezo.Menus.Maths;

namespace Weltezo.Menus.Variables
{
    public class VariablesMenuPlugin : IMenuPlugin
    {
        /// <summary>
        /// Set only in OnRegister; every registration and deregistration below reads its Executor.
        /// </summary>
        private MenuManager menu;

        public static string PluginId
        {
            get { return "Weltezo.Menus.Variables"; }
        }

        public void OnRegister(MenuManager menuManager)
        {
            this.menu = menuManager;
        }

        public void LoadXmlDocument(XmlDocument xmlDoc, MenuLanguage language)
        {
            // Global variables get the prefix Global; the returned list is not kept.
            this.RegisterVariables("Global", xmlDoc.SelectSingleNode("/weltezo.menus/variables"));
        }

        private List<ActionParameter> RegisterVariables(String nameSpace, XmlNode variablesNode)
        {
            var list = new List<ActionParameter>();

            // A missing variables element yields an empty list.
            if(variablesNode != null)
            {
                // Only these element names are read, in document order; any other child element is
                // ignored.
                foreach (XmlNode node in variablesNode.SelectNodes("integer | float | boolean | string | handle | enum | object"))
                {
                    XmlNode idNode = node.SelectSingleNode("@id");
                    XmlNode valNode = node.SelectSingleNode("@value");
                    XmlNode staticNode = node.SelectSingleNode("@static");
                    XmlNode persistNode = node.SelectSingleNode("@persist");

                    XmlNode displayNameNode = node.SelectSingleNode("@dispalyName");
                    XmlNode formatStringNode = node.SelectSingleNode("@formatString");
                    XmlNode defaultValueNode = node.SelectSingleNode("@defaultValue");
                    XmlNode minValueNode = node.SelectSingleNode("@minValue");
                    XmlNode maxValueNode = node.SelectSingleNode("@maxValue");

                    // The id attribute is the only required one; every other attribute has a
                    // fallback.
                    if (idNode == null)
                    {
                        throw new ObvolinMenuException("Invalid variable definition. Either the id or the value has not been specified.");
                    }

                    // Prefix and id joined by a dot: id Volume in the global block becomes
                    // Global.Volume, and id Count under an item with Id Main becomes Main.Count.
                    string fullId = nameSpace + "." + idNode.Value;

                    try
                    {
                        ActionParameter newProperty;

                        switch (node.Name)
                        {
                            case "integer":
                                // A missing value gives 0, and the default value falls back to the
                                // value, so value 5 with no defaultValue also gets default 5.
                                var intValue = valNode == null ? 0 : int.Parse(valNode.Value);
                                newProperty = new MenuProperty<int>(intValue) { Id = fullId, DefaultValue = defaultValueNode != null ? int.Parse(defaultValueNode.Value) : intValue, DisplayName = displayNameNode != null ? displayNameNode.Value : idNode.Value };
                                if (formatStringNode != null) ((MenuProperty)newProperty).FormatString = formatStringNode.Value;
                                if (minValueNode != null) ((MenuProperty<int>)newProperty).MinValue = int.Parse(minValueNode.Value);
                                if (maxValueNode != null) ((MenuProperty<int>)newProperty).MaxValue = int.Parse(maxValueNode.Value);
                                // Clamping is installed only when both bounds are given; with min
                                // 0 and max 10, the value 15 becomes Math.Min(10, 15) = 10 and
                                // then Math.Max(0, 10) = 10. The lambda reads the bounds from the
                                // property on each call, so later changes to them take effect.
                                if (minValueNode != null && maxValueNode != null) ((MenuProperty<int>)newProperty).CoerceCallback = (v) => { return Math.Max(((MenuProperty<int>)newProperty).MinValue, Math.Min(((MenuProperty<int>)newProperty).MaxValue, v)); };
                                this.menu.Executor.RegisterMenuProperty((MenuProperty)newProperty);
                                break;

                            case "float":
                                // Invariant culture makes "1.5" parse the same on every machine,
                                // while "1,5" throws FormatException.
                                var floatValue = valNode == null ? 0f : float.Parse(valNode.Value, System.Globalization.CultureInfo.InvariantCulture);
                                newProperty = new MenuProperty<float>(floatValue) { Id = fullId, DefaultValue = defaultValueNode != null ? float.Parse(defaultValueNode.Value, System.Globalization.CultureInfo.InvariantCulture) : floatValue, DisplayName = displayNameNode != null ? displayNameNode.Value : idNode.Value };
                                if (formatStringNode != null) ((MenuProperty)newProperty).FormatString = formatStringNode.Value;
                                if (minValueNode != null) ((MenuProperty<float>)newProperty).MinValue = float.Parse(minValueNode.Value, System.Globalization.CultureInfo.InvariantCulture);
                                if (maxValueNode != null) ((MenuProperty<float>)newProperty).MaxValue = float.Parse(maxValueNode.Value, System.Globalization.CultureInfo.InvariantCulture);
                                if (minValueNode != null && maxValueNode != null) ((MenuProperty<float>)newProperty).CoerceCallback = (v) => { return Math.Max(((MenuProperty<float>)newProperty).MinValue, Math.Min(((MenuProperty<float>)newProperty).MaxValue, v)); };
                                this.menu.Executor.RegisterMenuProperty((MenuProperty)newProperty);
                                break;

                            case "boolean":
                                // bool.Parse ignores case and surrounding whitespace, so True and
                                // false both work; booleans take no format string or bounds.
                                var boolValue = valNode == null ? false : bool.Parse(valNode.Value);
                                newProperty = new MenuProperty<bool>(boolValue) { Id = fullId, DefaultValue = defaultValueNode != null ? bool.Parse(defaultValueNode.Value) : boolValue, DisplayName = displayNameNode != null ? displayNameNode.Value : idNode.Value };
                                this.menu.Executor.RegisterMenuProperty((MenuProperty)newProperty);
                                break;

                            case "handle":
                                // A handle is registered with a null value and no default or
                                // display name.
                                newProperty = this.menu.Executor.RegisterProperty(fullId, null);
                                break;

                            case "string":
                                // A missing value gives an empty string rather than null.
                                var stringValue = valNode == null ? string.Empty : valNode.Value;
                                newProperty = new MenuProperty<string>(stringValue) { Id = fullId, DefaultValue = defaultValueNode != null ? defaultValueNode.Value : stringValue, DisplayName = displayNameNode != null ? displayNameNode.Value : idNode.Value };
                                this.menu.Executor.RegisterMenuProperty((MenuProperty)newProperty);
                                break;

                            default:
                                // Reached for enum and object elements; a type name is required
                                // and the assembly name is optional.
                                XmlNode typeNode = node.SelectSingleNode("@type");
                                if (typeNode == null)
                                {
                                    throw new ObvolinMenuException("Invalid variable definition. Enum requires type to be defined.");                            
                                }

                                XmlNode assemblyNode = node.SelectSingleNode("@assembly");

                                string value = null;
                                if (valNode != null)
                                {
                                    value = valNode.Value;
                                }

                                var parameter = ActionParameter.ParseValue(fullId, value, null, typeNode.Value, assemblyNode == null ? null : assemblyNode.Value);
                                // The parsed value is passed when registering and then set again
                                // explicitly.
                                newProperty = this.menu.Executor.RegisterProperty(parameter.Id, parameter.Value);
                                this.menu.Executor.SetProperty(parameter.Id, parameter.Value);
                                break;
                        }

                        // For every kind, static defaults to false and persist defaults to true
                        // when the attribute is absent.
                        newProperty.IsStatic = staticNode != null && bool.Parse(staticNode.Value);
                        newProperty.Persist = persistNode == null || bool.Parse(persistNode.Value);

                        list.Add(newProperty);
                    }
                    catch (ObvolinActionScriptException ex)
                    {
                        // Only script and format errors are rewrapped with the full id; others,
                        // such as an OverflowException from int.Parse, propagate unchanged.
                        throw new ObvolinMenuException(String.Format("Unable to register the variable with id '{0}'. See inner exception for more information.", fullId), ex);
                    }
                    catch (FormatException ex)
                    {
                        throw new ObvolinMenuException(String.Format("Unable to register the variable with id '{0}'. See inner exception for more information.", fullId), ex);
                    }
                 }
            }

            return list;
        }

        public IMenuExtension LoadMenuXml(Menu menu, XmlNode node, MenuLanguage language)
        {
            // A menu is handled exactly like an action, passed as its ActionEventsBase.
            return LoadActionXml(menu, node, language);
        }

        public IMenuExtension LoadActionXml(ActionEventsBase item, XmlNode node, MenuLanguage language)
        {
            // Reads the item's own variables child, and subscribes to Disposed so the variables
            // are deregistered when the extension is disposed.
            MenuVariables variables = new MenuVariables(RegisterVariables(item.Id, node.SelectSingleNode("variables")));
            variables.Disposed += Variables_Disposed;
            return variables;
        }

        private void Variables_Disposed(object sender, EventArgs e)
        {
            this.UnregisterVariables(sender as MenuVariables);
        }

        public void UnregisterVariables(MenuVariables variables)
        {
            // Deregisters each variable by its full prefixed Id.
            foreach (var property in variables.LocalVariables)
            {
                this.menu.Executor.DeRegisterProperty(property.Id);
            }
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public bool CanPushMenu(MenuStack stack, string menuId)
        {
            // Never blocks a menu from being pushed.
            return true;
        }
    }
}
