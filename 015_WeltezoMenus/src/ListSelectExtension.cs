/*
 * Turns a `selectionList` element in a menu's XML into one menu item per allowed value of a bound
 * bool or enum property, then keeps the item highlighting in step with that property's current
 * value. The constructor only keeps the `selectionList` node; OnBuild checks the binding, creates
 * the items and wires each item's Selected handler to write its tagged value back to the property,
 * and then drops the node. OnEnteringMenu and OnLeavingMenu subscribe and unsubscribe the
 * property's ValueChanged so the highlight follows outside changes only while the menu is shown.
 * Most of the work depends on the private GetBoundProperty, which resolves one level of
 * property-to-property binding.
 */
using System;
using System.Xml;
using Weltezo.Menus.Language;
using System.Linq;
using Weltezo.Menus.Property;

namespace Weltezo.Menus
{
    // representation of the <selectionList> tag
    public class ListSelectExtension : IMenuExtension
    {
        /// <summary>
        /// The menu that owns the generated items; OnBuild reads its built state and adds items to
        /// it.
        /// </summary>
        Menu menu;
        /// <summary>
        /// The `selectionList` child of the menu XML, or null when the menu has none; OnBuild
        /// clears it after use, so the build logic never runs twice.
        /// </summary>
        XmlNode listNode;
        /// <summary>
        /// Id of the bound property, set from the `propertyId` attribute during OnBuild and used by
        /// every later property lookup.
        /// </summary>
        string boundPropertyId;
        /// <summary>
        /// True once OnBuild has seen a `propertyId`; it gates the subscribe, unsubscribe and
        /// highlight work on entering and leaving the menu.
        /// </summary>
        bool selectionListMenu;

        public ListSelectExtension(Menu menu, XmlNode node, MenuLanguage language)
        {
            Menu = menu;
            LoadXml(node, language);
        }

        public Menu Menu { get { return menu; } set { menu = value; } }

        public void LoadXml(XmlNode node, MenuLanguage language)
        {
            // SelectSingleNode returns null when there is no `selectionList` child, and OnBuild
            // then skips all item creation.
            this.listNode = node.SelectSingleNode("selectionList");
        }

        public string BoundPropertyId 
        { 
            get { return boundPropertyId; } 
            set { boundPropertyId = value; }
        }

        /// <summary>
        /// Unwraps the resolved bound property to its raw value, or null when no property resolves;
        /// OnBuild uses this to decide which kind of list to build.
        /// </summary>
        private object GetBoundPropertyValue()
        {
            ActionParameter p = GetBoundProperty();
            if (p != null)
            {
                return p.Value;
            }
            return null;
        }

        /// <summary>
        /// Resolves BoundPropertyId through the menu and follows exactly one level of indirection.
        /// The code uses an if rather than a loop, so a chain of two bound properties stops at the
        /// second one.
        /// </summary>
        private ActionParameter GetBoundProperty()
        {
            ActionParameter p = this.Menu.GetProperty(BoundPropertyId);
            if (p.Value is ActionParameter)
            {
                // allow binding to another property with a value of the property, multiple bindings etc
                p = p.Value as ActionParameter;
            }
            return p;
        }

        public bool SelectionListMenu 
        { 
            get { return selectionListMenu; } 
            set { selectionListMenu = value; }
        }

        public void ListSelectExtension_ValueChanged(object sender, EventArgs e)
        {
            UpdateMenuHighlighting();
        } 

        /// <summary>
        /// Sets Highlight on every item of the menu, true only where the item's Tag equals the
        /// property's current value; a value of Low highlights only the item tagged Low.
        /// </summary>
        public void UpdateMenuHighlighting()
        {
            var prop = GetBoundProperty();

            // A MenuProperty that reports MixedValues yields null, so no item is highlighted, and
            // any other kind of result also yields null.
            var currentValue = prop switch
            {
                MenuProperty menuProperty => menuProperty.MixedValues ? null : menuProperty.Value,
                ActionParameter actionParameter => actionParameter.Value,
                _ => default
            };

            // update highlighting
            foreach (MenuItem item in Menu.Items)
            {
                if (currentValue == null)
                    item.Highlight = false; // can't match in this situation.
                else
                    item.Highlight = currentValue.Equals(item.Tag);
            }
        }

        // called when menu is being built
        public void OnBuild(Weltezo.Menus.Language.MenuLanguage language)
        {
            // Runs only on the first build of a menu that has a `selectionList` node; listNode is
            // set to null at the end, so later calls do nothing.
            if (!menu.IsBuilt && listNode != null)
            {
                XmlNode propertyId = listNode.SelectSingleNode("@propertyId");
                if (propertyId != null)
                {
                    // The property must already be registered with the menu, or building fails
                    // with a menu exception that names the id.
                    if (!Menu.PropertyExists(propertyId.Value))
                    {
                        throw new ObvolinMenuException("Error parsing menu XML, list menu bound property " + propertyId.Value + " has not been registered");
                    }

                    BoundPropertyId = propertyId.Value;

                    // The value used from here on is read once, at build time. The MenuProperty
                    // branches below also capture it in the Selected handlers.
                    var propertyValue = GetBoundPropertyValue();

                    // check we are bound to something which is suitable for a selection list in a input method independent manner.
                    if (!(propertyValue is bool || 
                          propertyValue is Enum ||
                          propertyValue is MenuProperty<bool> ||
                          propertyValue is MenuProperty<Enum>))
                    {
                        // The message reports the type of the resolved property object, not the
                        // type of its value.
                        throw new ObvolinMenuException("Error parsing menu XML, list menu bound property is not a bool or an enum " + BoundPropertyId + " is " + GetBoundProperty().GetType().ToString());
                    }

                    // _after records whether the XML gave a valid `after` value; without one,
                    // items keep their own MoveAfter and the default upRootOrLatched is never
                    // applied.
                    bool _after = false;
                    MenuMove afterMenu = MenuMove.upRootOrLatched;
                    if (listNode.Attributes.GetNamedItem("after") != null)
                    {
                        // specifies where to move to after selection.
                        string afterValue = listNode.Attributes.GetNamedItem("after").Value;
                        // The text must match a MenuMove member name exactly, otherwise building
                        // stops with an error rather than falling back to a default.
                        if (Enum.IsDefined(typeof(MenuMove), afterValue))
                        {
                            afterMenu = (MenuMove)Enum.Parse(typeof(MenuMove), afterValue);
                            _after = true;
                        }
                        else
                        {
                            throw new ObvolinMenuException("Error in menu XML, unknown after value " + afterValue);
                        }
                    }

                    // build menu items.

                    Type EnumType = propertyValue.GetType();

                    // values holds the candidate tags in order: true then false for bools, or the
                    // declaration order of Enum.GetValues for enums.
                    System.Array values = null;

                    bool isBool = false;

                    bool isMenuProperty = false;

                    if (propertyValue is bool)
                    {
                        isBool = true;

                        values = new bool[]
                        {
                            true, false
                        };
                    }
                    else if (propertyValue is System.Enum)
                    {
                        values = Enum.GetValues(EnumType);

                    }

                    // allow the values to be MenuProperty rather than the raw enum / bool
                    else if (propertyValue is MenuProperty<bool>)
                    {
                        isMenuProperty = true;
                        isBool = true;
                        EnumType = typeof (bool);
                        values = new bool[]
                        {
                            true, false
                        };
                    }

                    // allow the values to be MenuProperty rather than the raw enum / bool
                    else if (propertyValue is MenuProperty<Enum>)
                    {
                        isMenuProperty = true;
                        // For an enum held inside a MenuProperty, the concrete enum type comes
                        // from the current value's runtime type, because the generic argument is
                        // only Enum.
                        EnumType = ((MenuProperty<Enum>)propertyValue).Value.GetType();
                        values = Enum.GetValues(EnumType);

                    }

                    foreach (var val in values)
                    {
                        // The id that matches an `item` element is "True" or "False" for bools and
                        // the member name for enums.
                        string id = isBool ? val.ToString() : Enum.GetName(EnumType, val);

                        // try to get menu text from xml
                        XmlNode rootNode = listNode.SelectSingleNode("item[@id='" + id + "']");
                        // Values with no matching `item` element get no menu item. With an enum
                        // {Low, Mid, High} and XML items only for Low and High, the menu holds two
                        // items tagged Low and High, in enum order rather than XML order.
                        if (rootNode != null)
                        {
                            MenuItem item = new MenuItem(rootNode, string.Empty, language, menu.Library, null);

                            // The Tag carries the actual value, which both the Selected handler
                            // and UpdateMenuHighlighting compare and write.
                            item.Tag = val;

                            if (_after)
                            {
                                item.MoveAfter = afterMenu;
                            }

                            // The handler writes the selected item's Tag back with User
                            // credentials. MenuProperty values are set directly on the instance
                            // captured at build time, while raw values look up the bound property
                            // again at selection time.
                            item.Selected += (sender, e) =>
                            {
                                MenuItem selectedItem = sender as MenuItem;

                                if (isMenuProperty)
                                {
                                    if (isBool)
                                    {
                                        ((MenuProperty<bool>) propertyValue).SetValue(selectedItem.Tag,
                                                                                        MenuPropertyAuthorCredentials.User);
                                    }
                                    else
                                    {
                                        ((MenuProperty<Enum>) propertyValue).SetValue(selectedItem.Tag,
                                                                                        MenuPropertyAuthorCredentials.User);
                                    }
                                }
                                else
                                {
                                    var prop = GetBoundProperty();

                                    if (prop is MenuProperty menuProperty)
                                    {
                                        // Passing the property's current MixedValues flag back in
                                        // along with the new value.
                                        menuProperty.SetValue(selectedItem.Tag,
                                                              MenuPropertyAuthorCredentials.User,
                                                              menuProperty.MixedValues);
                                    }
                                    else
                                    {
                                        prop.SetValue(selectedItem.Tag,
                                                      MenuPropertyAuthorCredentials.User);
                                    }
                                }
                            };
                            Menu.AddMenuItem(item, Menu.Groups, false);
                        }
                    }
                }
                // Set only when the node has a propertyId, so OnEnteringMenu always has an id
                // for GetBoundProperty.
                if (propertyId != null)
                {
                    SelectionListMenu = true;
                }
            }
            // Clearing the node here, outside the build check, means the XML is released even when
            // the menu was already built.
            listNode = null;
        }

        public void OnEnteringMenu()
        {
            // Refreshes the highlight first, so the menu opens showing the current value, then
            // listens for later changes.
            if (SelectionListMenu)
            {
                UpdateMenuHighlighting();

                var argument = GetBoundProperty();
                if (argument != null)
                {
                    // Each entry adds one handler, so it must be matched by an OnLeavingMenu call
                    // that removes it.
                    argument.ValueChanged += ListSelectExtension_ValueChanged;
                }
            }
        }

        public void OnLeavingMenu()
        {
            if (SelectionListMenu)
            {
                var prop = GetBoundProperty();
                if (prop != null)
                {
                    // Removes the handler added on entry, so changes made while the menu is hidden
                    // no longer update it.
                    prop.ValueChanged -= ListSelectExtension_ValueChanged;
                }
            }
        }

        public void OnMenuLoaded(System.Xml.XmlNode xml)
        {
            
        }

        public void OnItemPageChange(PageChangedEventArgs e)
        {
        }

        public void Dispose()
        {
        }
    }
}
