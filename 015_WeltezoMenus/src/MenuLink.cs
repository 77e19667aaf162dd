/*
 * Describes a link from one menu to another by menu Id, with the stack it goes onto, a behaviour
 * and an optional owner, and reads or writes these as XML attributes. The expected order is
 * LoadXml or a constructor, then Build once against the library, then SetParameters whenever the
 * link runs. Build parses the link's values element into parameters and binds each one to a local
 * variable of the target menu, or of the menus it inherits from. Binding matches on the part of
 * the Id after the last dot. SetParameters then writes the bound values into the script executor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.Language;
using Weltezo.Menus.Property;
using Weltezo.Menus.Providers;
using Weltezo.Menus.Variables;

namespace Weltezo.Menus {
    public class MenuLink : IPersistMenu {
        public MenuLink(string menuId, string stackId, MenuLinkBehaviour behavour) {
            MenuId = menuId;
            StackId = stackId;
            Behaviour = behavour;
        }

        public MenuLink(XmlNode node, MenuLanguage language) {
            LoadXml(node, language);
        }

        public string MenuId { get; protected set; }
        public string StackId { get; protected set; }

        /// <summary>
        /// Push is kept when the XML gives no behaviour attribute.
        /// </summary>
        private MenuLinkBehaviour behaviour = MenuLinkBehaviour.Push;

        /// <summary>
        /// The values element is kept from LoadXml until Build parses it.
        /// </summary>
        private XmlNode valuesNode;
        public MenuLinkBehaviour Behaviour {
            get {
                return behaviour;
            }
            protected set {
                behaviour = value;
            }
        }

        public string OwnerId { get; protected set; }


        public void SaveXml(XmlWriter writer) {
            if (!string.IsNullOrEmpty(MenuId)) writer.WriteAttributeString("id", MenuId);
            if (!string.IsNullOrEmpty(StackId)) writer.WriteAttributeString("stack", StackId);
            if (!string.IsNullOrEmpty(OwnerId)) writer.WriteAttributeString("owner", OwnerId);
            // Behaviour is always written, while id, stack and owner are skipped when null or
            // empty.
            writer.WriteAttributeString("behaviour", Behaviour.ToString());
        }

        public void LoadXml(XmlNode node, MenuLanguage language) {
            XmlNode menuIdNode = node.SelectSingleNode("@id");
            XmlNode stackIdNode = node.SelectSingleNode("@stack");
            XmlNode behaviourNode = node.SelectSingleNode("@behaviour");
            XmlNode ownerIdNode = node.SelectSingleNode("@owner");

            // Only id is required; an unknown behaviour name makes Enum.Parse throw.
            if (menuIdNode != null) {
                MenuId = menuIdNode.Value;
                if (stackIdNode != null) StackId = stackIdNode.Value;
                if (behaviourNode != null) Behaviour = (MenuLinkBehaviour)Enum.Parse(typeof(MenuLinkBehaviour), behaviourNode.Value);
                if (ownerIdNode != null) OwnerId = ownerIdNode.Value;
                valuesNode = node.SelectSingleNode("values");
            } else {
                throw new ObvolinMenuException("No id specified for menu link!");
            }
        }

        public bool IsBuilt { get; private set; } = false;

        private ActionParameterDictionary menuParameters = new ActionParameterDictionary();

        public void Build(MenuLanguage language, MenuLibrary library) {
            if (!IsBuilt) {
                // Set before the work, so a Build that throws is not repeated on a later call.
                IsBuilt = true;
                // Create a special provider here. Because some of the parameters might not be initialized before we run them through the executor
                // Only allow the built in functions
                using (ActionProvider actionProvider = new ActionProvider())  {
                    // Load the values of the link
                    if (valuesNode != null) {
                        menuParameters.AddValuesFromXml(valuesNode.CreateNavigator(), actionProvider, language);
                    }
                }

                // Now bind the link parameters to the variables in the menu
                IMenu menu;
                if (library.TryGetValue(MenuId, out menu)) {
                    List<ActionParameter> parametersToBind = new List<ActionParameter>(menuParameters.Values);

                    BindMenuVariables(menu, parametersToBind);

                    // Any value left in the list matched no variable in the menu or its inherited
                    // menus.
                    if (parametersToBind.Count > 0) {
                        throw new ObvolinMenuException("Failed to bind menu link values");
                    }
                } else {
                    throw new ObvolinMenuException("Menu link to a menu that doesn't exist") {Data = { ["linkId"] = MenuId } };
                }
            }
        }

        private void BindMenuVariables(IMenu targetMenu, List<ActionParameter> paramsToBind) {
            IMenuExtension extension;
            if (targetMenu.Extensions.TryGetValue(typeof(VariablesMenuPlugin), out extension)) {// If there is a variables extension
                MenuVariables targetVariables = (MenuVariables)extension;
                foreach (ActionParameter parameter in targetVariables.LocalVariables) {
                    // Takes the text after the last dot: Menu.Settings.Volume gives Volume. With
                    // no dot, LastIndexOf returns -1 and the whole Id is kept.
                    string shortId = parameter.Id.Substring(parameter.Id.LastIndexOf('.') + 1);
                    ActionParameter targetParameter;
                    // Matching uses the short names that key menuParameters; the matched link
                    // parameter then takes the variable's full Id.
                    if (menuParameters.TryGetValue(shortId, out targetParameter)) {
                        // Ok we have a parameter that can be bound. Assign the Id
                        targetParameter.Id = parameter.Id;
                        // Remove the parameter from the binding list
                        paramsToBind.Remove(targetParameter);

                        if (paramsToBind.Count == 0) {
                            // all bindings found
                            break;
                        }
                    }
                }
            }
            // If we still have parameters to bind go up the chain
            foreach (IMenu inheritedMenu in targetMenu.InheritedMenus) {
                // Inherited menus are searched depth first, and recursion continues only while
                // some parameter is still unbound.
                if (paramsToBind.Count > 0) {
                    BindMenuVariables(inheritedMenu, paramsToBind);
                }
            }
        }

        internal void SetParameters(IScriptExecutor scriptExecutor, ActionParameter[] parameters) {
            if (!IsBuilt) {
                throw new ObvolinMenuException("Can't run menu link until it is built");
            }

            // Distinct parameters that share an Id make ToDictionary throw.
            var parameterLookup = parameters.Distinct().ToDictionary(p => p.Id);
            foreach (ActionParameter param in menuParameters.Values) {
                // A link value that names a caller parameter's Id is replaced by that parameter's
                // value. For example, a link value count with a caller parameter count = 5 sets
                // the variable to 5; otherwise the link's own value is used.
                if (!parameterLookup.TryGetValue(param.Value.ToString(), out var targetParameter)) {
                    targetParameter = param;
                }
                scriptExecutor.SetProperty(param.Id, targetParameter.Value, MenuPropertyAuthorCredentials.Empty);
            }
        }
    }
}
