using Weltezo.Menus.Debugger;
using Weltezo.Menus.Debugger.CustomDebuggers;
using Weltezo.Menus.Variables;
using System.Collections.Generic;
using System.Xml;

namespace Weltezo.Menus.Variables
{
    /// <summary>
    /// Plugin instance for the ActionScript menu provider.
    /// </summary>
    [MenuProvider("ActionScript")]
    public class ActionScriptPlugin : IMenuPlugin
    {
        /// <summary>
        /// The PluginId for this provider.
        /// </summary>
        public static string PluginId
        {
            // This id is a fixed string; changing it changes the id by which the plugin is known.
            get { return "Weltezo.Menus.ActionScript"; }
        }

        /// <summary>
        /// Get or Set the property provider.
        /// </summary>
        protected Providers.ActionProvider Provider
        {
            get { return actionProvider; }
            set
            {
                // Replacing the provider disposes the previous one first, so each provider is only
                // ever held by one plugin.
                if (actionProvider != null)
                {
                    actionProvider.Dispose();
                }
                actionProvider = value;
            }
        }

        /// <summary>
        /// Called to register the menu object
        /// </summary>
        /// <param name="menuManager">The MenuManager this extender is registered to</param>
        public void OnRegister(MenuManager menuManager)
        {
            // The field initializer already creates a provider; assigning through the property
            // disposes that one before the registered one takes its place.
            Provider = new Providers.ActionProvider();
            Provider.RegisterProvider(this, "ActionScript");
        }

        /// <summary>
        /// Called to allow the plugin to load menu constants from the settings file
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="language"></param>
        public void LoadXmlDocument(XmlDocument xmlDoc, Language.MenuLanguage language)
        {

        }

        /// <summary>
        /// When this menu is registered, called to allow the item to load in additional nodes from the xml for loading installed items
        /// </summary>
        /// <param name="menu">The base-menu that this extension is attached too</param>
        /// <param name="node">The xml node</param>
        /// <param name="language">The language to use for all loaded constants</param>
        /// <returns>A new custom menu extender reflecting some behaviour of this node - returns null if no need to load any additional xml nodes</returns>
        public IMenuExtension LoadMenuXml(Menu menu, XmlNode node, Language.MenuLanguage language)
        {
            // No implementation
            return null;
        }
        /// <summary>
        /// Returning null means this plugin never attaches an extension to action xml.
        /// </summary>
        public IMenuExtension LoadActionXml(ActionEventsBase menu, XmlNode node, Language.MenuLanguage language)
        {
            // No implementation
            return null;
        }

        /// <summary>
        /// Should this plugin return a schema to verify extra loading of this plugin for a generated Xsd settings Schema file 
        /// </summary>
        /// <returns></returns>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // Null means this plugin adds nothing to the generated settings schema.
            return null;
        }

        /// <summary>
        /// Returns whether this plugin handles opening the given menu - should be overriden to exclude certain menus
        /// </summary>
        /// <param name="stack">The current menu stack</param>
        /// <param name="menuId">The menu id requested</param>
        /// <returns></returns>
        public bool CanPushMenu(MenuStack stack, string menuId)
        {
            // This plugin never blocks a menu from opening.
            return true;
        }

        /// <summary>
        /// Set a custom property
        /// </summary>
        /// <param name="id">The id of the property to set</param>
        /// <param name="value">The boolean value to set</param>        
        [MenuAction("SetProperty.Boolean", typeof(IdFlagHandler), null, true)]
        public void SetProperty(string id, bool value)
        {
            Provider.SetProperty(id, value);
        }

        /// <summary>
        /// Set a custom property
        /// </summary>
        /// <param name="id">The id of the property to set</param>
        /// <param name="value">The int value to set</param>
        [MenuAction("SetProperty.Integer", typeof(IdIntegerHandler), null, true)]
        public void SetProperty(string id, int value)
        {
            Provider.SetProperty(id, value);
        }

        /// <summary>
        /// Set a custom property
        /// </summary>
        /// <param name="id">The id of the property to set</param>
        /// <param name="value">The float value to set</param>
        [MenuAction("SetProperty.Float", typeof(IdFloatHandler), null, true)]
        public void SetProperty(string id, float value)
        {
            Provider.SetProperty(id, value);
        }

        /// <summary>
        /// Set a custom property
        /// </summary>
        /// <param name="id">The id of the property to set</param>
        /// <param name="value">The double value to set</param>
        [MenuAction("SetProperty.Double", typeof(IdDoubleHandler), null, true)]
        public void SetProperty(string id, double value)
        {
            Provider.SetProperty(id, value);
        }

        /// <summary>
        /// Set a custom percentage property using a value 0-100, but store internally to property as 0.0f,1.0f precision
        /// </summary>
        /// <param name="id">The id of the property to set</param>
        /// <param name="value">The percentage value to set 0.0f - 100.0f</param>
        [MenuAction("SetProperty.Percentage", typeof(IdFloatHandler), null, true)]
        public void SetPropertyPercentage(string id, float value)
        {
            // Percentages are stored as fractions, for example 50 becomes 0.5. Nothing clamps the
            // input, so 150 is stored as 1.5.
            Provider.SetProperty(id, value / 100.0f);
        }

        /// <summary>
        /// Set a custom percentage property using a value 0-100, but store internally to property as 0.0f,1.0f precision
        /// </summary>
        /// <param name="id">The id of the property to set</param>
        /// <param name="value">The percentage value to set 0.0f - 100.0f</param>
        [MenuAction("SetProperty.Double.Percentage", typeof(IdDoubleHandler), null, true)]
        public void SetPropertyPercentage(string id, double value)
        {
            // Same scaling as the float version, for example 25 becomes 0.25.
            Provider.SetProperty(id, value / 100.0d);
        }

        /// <summary>
        /// Set a custom property
        /// </summary>
        /// <param name="id">The id of the property to set</param>
        /// <param name="value">The string value to set</param>
        [MenuAction("SetProperty.String", typeof(IdStringHandler), null, true)]
        public void SetProperty(string id, string value)
        {
            Provider.SetProperty(id, value);
        }

        /// <summary>
        /// Set a custom property
        /// </summary>
        /// <param name="id">The id of the property to set</param>
        /// <param name="value">The object value to set</param>
        [MenuAction("SetProperty", typeof(IdObjectHandler))]
        [MenuDebug(typeof(SetPropertyDebugger))]
        public void SetProperty(string id, object value)
        {
            Provider.SetProperty(id, value);
        }

        /// <summary>
        /// Set a custom property
        /// </summary>
        /// <param name="id">The id of the property to set</param>
        /// <param name="value">The enum/string value to set</param>
        [MenuAction("SetProperty.Enum", typeof(IdStringHandler), null, true)]
        public void SetEnumProperty(string id, string value)
        {
            // The enum type comes from the current value, so the property must already hold an
            // enum. A null or non-enum value makes this action do nothing.
            object enumValue = Provider.GetProperty(id).Value;
            if (enumValue is System.Enum)
            {
                // Enum.Parse is case-sensitive here and throws on an unknown name. It also accepts
                // numeric strings and comma-separated names.
                Provider.SetProperty(id, System.Enum.Parse(enumValue.GetType(), value));
            }
        }

        /// <summary>
        /// Set a custom property to the next value in an enumerated list
        /// </summary>
        /// <param name="propertyId">The id of the property to set</param>
        [MenuAction("ToggleProperty.Enum")]
        public void ToggleEnumProperty(string propertyId)
        {
            if (Provider.GetPropertyValue(propertyId) is System.Enum enumValue)
            {
                System.Array values = System.Enum.GetValues(enumValue.GetType());
                object nextEnum = PagedActionMenuBase.GetNextValue(enumValue, values);
                Provider.SetProperty(propertyId, nextEnum);
            }
        }

        /// <summary>
        /// Set a custom property to the next value in an enumerated list
        /// </summary>
        /// <param name="propertyId">The id of the property to set</param>
        /// <param name="filter">Filter of values within the enum values - all enum values will be checked against, if any match will not be selected, if `List` then use only values in the a comma separated list exactly. If the first letter of the list is an exclamation mark, only the entries not matching the exact list will be used</param>
        [MenuAction("ToggleProperty.Enum.Filtered")]
        public void ToggleEnumProperty(string propertyId, string filter)
        {
            // A null or empty filter falls back to the unfiltered toggle, so every enum value can
            // be chosen.
            if (string.IsNullOrEmpty(filter))
            {
                ToggleEnumProperty(propertyId);
            }
            else if (Provider.GetPropertyValue(propertyId) is System.Enum enumValue)
            {
                // Any "!" anywhere in the filter negates the whole list, not just a leading one.
                // All "!" marks are stripped before the list is split, so they never become part
                // of a value name.
                bool negated = filter.Contains("!");
                // Matching is against the enum value's ToString name, so the list must hold exact
                // member names, not numbers.
                HashSet<string> values = new HashSet<string>(ActionParameter.SplitStringList(filter.Replace("!", string.Empty), true));

                System.Array enumValues = System.Enum.GetValues(enumValue.GetType());
                object nextEnum = enumValue;
                // Each step moves to the next enum value and keeps going while its membership in
                // the list equals the negated flag. Without "!" it skips values not in the list;
                // with "!" it skips values that are in it. For example, with values A,B,C, current
                // A and filter "C", B is skipped and C is chosen. If no value passes, the walk
                // stops after one full cycle and the current value is kept.
                int remaining = enumValues.Length;
                while ((nextEnum = PagedActionMenuBase.GetNextValue(nextEnum, enumValues)) != null && values.Contains(nextEnum.ToString()) == negated)
                {
                    // Not allowed, skip to next                    
                    if (--remaining <= 0)
                    {
                        nextEnum = enumValue;
                        break;
                    }
                }

                // If GetNextValue ended the walk by returning null, null is written to the
                // property here.
                Provider.SetProperty(propertyId, nextEnum);
            }
        }

        private void ApplyFlagProperty(string id, string flags, bool set)
        {
            // The flag actions only work on a property that already holds an enum value; any other
            // value is left unchanged with no error.
            object enumValue = Provider.GetProperty(id).Value;
            if (enumValue is System.Enum)
            {
                // The unboxing cast succeeds only when the enum's underlying type is int; an enum
                // based on byte, long or another type throws InvalidCastException here.
                int value = (int)enumValue;
                // Names are split on '|' and trimmed, so "A | B" and "A|B" behave the same. An
                // empty segment such as "A||B" reaches Enum.Parse as an empty name and throws.
                foreach (string flag in flags.Split(new[] { '|' }))
                {
                    // A name that is not a member of the enum makes Enum.Parse throw, and the
                    // property keeps its old value because the write happens only after all names
                    // are applied.
                    int flagValue = (int)System.Enum.Parse(enumValue.GetType(), flag.Trim());
                    if (set)
                    {
                        value |= flagValue;
                    }
                    else
                    {
                        // Clearing keeps every bit outside the named flags. For example, value 7
                        // with flag 2 gives 7 & ~2 = 5.
                        value &= ~flagValue;
                    }
                }
                // ToObject turns the combined int back into the property's own enum type, so the
                // stored value keeps its type even when the bits match no single named member.
                Provider.SetProperty(id, System.Enum.ToObject(enumValue.GetType(), value));
            }
        }

        /// <summary>
        /// Sets a flag (enumerated setting where multiple enumber values can be set upon the property) upon a property, existing values are preserved
        /// </summary>
        /// <param name="id">The id of the property to set</param>
        /// <param name="flags">The flags to set, separated by |</param>
        [MenuAction("SetProperty.SetFlag", (string)null, true)]
        public void SetFlagProperty(string id, string flags)
        {
            ApplyFlagProperty(id, flags, true);
        }

        /// <summary>
        /// Clears a flag (enumerated setting where multiple enumber values can be set upon the property) upon a property, existing values are preserved, only the cleared flags are removed
        /// </summary>
        /// <param name="id">The id of the property to set</param>
        /// <param name="flags">The flags to clear, separated by |</param>
        [MenuAction("SetProperty.ClearFlag", typeof(IdStringHandler), null, true)]
        public void ClearFlagProperty(string id, string flags)
        {
            ApplyFlagProperty(id, flags, false);
        }

        /// <summary>
        /// Set the property to its default value
        /// </summary>
        /// <param name="id">The id of the property to set</param>
        /// <param name="value">The type of object to set</param>
        [MenuAction("SetProperty.Default", typeof(IdObjectHandler))]
        [MenuDebug(typeof(SetPropertyDebugger))]
        public void SetPropertyDefault(string id, object value)
        {
	        // This changes only the stored default; the current value stays as it is.
	        Provider.GetProperty(id).DefaultValue = value;
        }

        /// <summary>
        /// Returns the current property value (of the matching type - automatically handles object/nested-object handling and type conversions)
        /// </summary>
        /// <param name="id">The propertyId/variablePath of the property/nested property to get</param>
        /// <returns></returns>
        [MenuAction("GetProperty", TestVisible = true)]
        public object GetPropertyValue(string id)
        {
            return Provider.GetPropertyValue(id);
        }

        // Set as a String value (if it matches type PropertyString returns value - else will use ToStringMethod)
        [MenuAction("GetProperty.String", TestVisible = true)]
        public string GetPropertyString(string id)
        {
            // A null value gives null rather than an empty string.
            return Provider.GetPropertyValue(id)?.ToString();
        }

        // Get an int NOTE: if the value is not an integer will use ToInteger method to try and calculate an integer value
        [MenuAction("GetProperty.Integer", TestVisible = true)]
        public int GetPropertyInteger(string id)
        {
            return Provider.GetPropertyInteger(id);
        }

        // Get a float NOTE: if the value is not a float will use ToFloat to convert from integer or other value
        [MenuAction("GetProperty.Float", TestVisible = true)]
        public float GetPropertyFloat(string id)
        {
            return Provider.GetPropertyFloat(id);
        }

        // Get a boolean NOTE: if the value is not a Boolean... will use value.ToBoolean method to convert from any other type (e.g. string to true/false)
        [MenuAction("GetProperty.Boolean")]
        public bool GetPropertyBoolean(string id)
        {
            return Provider.GetPropertyBoolean(id);
        }

        /// <summary>
        /// Returns true if the value of the property is the same as the default value stored within the property
        /// </summary>
        /// <param name="propertyId">The property to check against it's default value</param>
        /// <returns>True if the value is equal to the default value</returns>
        [MenuAction("Test.IsDefault", (string)null, true)]
        [MenuDebug(typeof(SetPropertyDebugger))]
        public bool IsDefaultPropertyValue(string propertyId)
        {
            ActionParameter property = Provider.GetProperty(propertyId);
            // This compares by value, so two equal value-type values in separate boxes count as
            // default, as do two nulls.
            return object.Equals(property.Value, property.DefaultValue);
        }

        /// <summary>
        /// Determines if the supplied string value is null or empty
        /// </summary>
        /// <param name="outputPropertyId">The output property to set</param>
        /// <param name="value">The string to test</param>
        [MenuAction("String.IsNullOrEmpty", typeof(IdStringHandler))]
        public void StringIsNullOrEmpty(string outputPropertyId, string value)
        {
            Provider.SetProperty(outputPropertyId, string.IsNullOrEmpty(value));
        }

        /// <summary>
        /// Determines if the supplied string value is null or empty
        /// </summary>
        /// <param name="value">The string to test</param>
        [MenuAction("Test.String.IsNullOrEmpty", typeof(TestStringHandler))]
        public bool TestStringIsNullOrEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Determines if the supplied string value is not null or empty
        /// </summary>
        /// <param name="value">The string to test</param>
        [MenuAction("Test.String.IsNotNullOrEmpty", typeof(TestStringHandler))]
        public bool TestStringIsNotNullOrEmpty(string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        public delegate void IfElseHandler(object compare1, object compare2, string result, object trueResult, object falseResult);
        /// <summary>
        /// Helper method to allow a simplified construct of setting a property depending on if another value is compatible
        /// </summary>
        /// <param name="compare1">First item to compare</param>
        /// <param name="compare2">Second item to compare
        /// Will return True if...
        /// * Both are non-null and match
        /// * both are null</param>
        /// <param name="result">The property to set</param>
        /// <param name="trueResult">The value to set if they are equal</param>
        /// <param name="falseResult">The value to set if they are not equal</param>
        [MenuAction("Test.IfEqualElse", typeof(IfElseHandler))]
        [MenuDebug(typeof(VoidDebugger))]
        public void IfEqualElse(object compare1, object compare2, string result, object trueResult, object falseResult)
        {
            // Two nulls count as equal, so the true result is chosen.
            if (compare1 == null && compare2 == null)
            {
                // This calls the object overload of SetProperty, so the results keep whatever
                // runtime type they arrived with.
                SetProperty(result, trueResult);
            }
            else if (compare1 == null || compare2 == null)
            {
                SetProperty(result, falseResult); // One is null but not the other...so cant equal
            }
            else
            {
                // Object.Equals follows the runtime type, so a boxed int 1 and a boxed long 1 are
                // not equal.
                SetProperty(result, compare1.Equals(compare2) ? trueResult : falseResult);
            }
        }

        /// <summary>
        /// Returns the value held inside the menuProperty
        /// </summary>
        /// <param name="menuProperty">A reference to an actual menu property rather than a property path as a string</param>
        /// <returns></returns>
        [MenuAction("Reference.GetValue")]
        public object GetPropertyValue(MenuProperty menuProperty)
        {
            return menuProperty?.Value;
        }

        /// <summary>
        /// Resets a local property / reference property back to the default value
        /// </summary>
        /// <param name="menuProperty">A reference to an actual menu property rather than a property path as a string</param>
        [MenuAction("Reference.Reset")]
        public void ResetPropertyValue(MenuProperty menuProperty)
        {
            // The reset is recorded as a user change, the same credentials the negate action uses.
            menuProperty?.SetValue(menuProperty.DefaultValue, Property.MenuPropertyAuthorCredentials.User);
        }

        /// <summary>
        /// If a reference holds a numeric property test if it has a negative value as a minimum
        /// </summary>
        /// <param name="menuProperty">A reference to an actual menu property rather than a property path as a string</param>
        [MenuAction("Reference.HasNegativeRange")]
        public bool PropertyHasNegativeRange(MenuProperty menuProperty)
        {
            // Only double, float and int properties can report a negative minimum; any other type
            // or a null reference gives false.
            switch (menuProperty)
            {
                case MenuProperty<double> doubleProperty:
                    return doubleProperty.MinValue < 0.0;
                case MenuProperty<float> floatProperty:
                    return floatProperty.MinValue < 0.0f;
                case MenuProperty<int> integerProperty:
                    return integerProperty.MinValue < 0;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Negate a property (by multiplying its value by -1)
        /// </summary>
        /// <param name="menuProperty">A reference to an actual menu property rather than a property path as a string</param>
        [MenuAction("Reference.NegateProperty")]
        public void NegateProperty(MenuProperty menuProperty)
        {
            // Only double, float and int properties are negated; any other property, or null, is
            // left unchanged without an error.
            switch (menuProperty)
            {
                case MenuProperty<double> doubleProperty:
                    menuProperty.SetValue(doubleProperty.Value * -1.0d, Property.MenuPropertyAuthorCredentials.User);
                    break;
                case MenuProperty<float> floatProperty:
                    menuProperty.SetValue(floatProperty.Value * -1.0f, Property.MenuPropertyAuthorCredentials.User);
                    break;
                case MenuProperty<int> integerProperty:
                    // Negating int.MinValue overflows back to int.MinValue in an unchecked
                    // context.
                    menuProperty.SetValue(integerProperty.Value * -1, Property.MenuPropertyAuthorCredentials.User);
                    break;
            }
        }

        /// <summary>
        /// Get information about the type of value in the property
        /// </summary>
        /// <param name="menuProperty">A reference to an actual menu property rather than a property path as a string</param>
        [MenuAction("Reference.GetTypeName")]
        public string GetTypeName(MenuProperty menuProperty)
        {
            // A null reference gives null rather than throwing.
            return menuProperty?.GetValueType().ToString();
        }

        /// <summary>
        /// Allows an action to fire an internal event, calling event actions that are registered with the menu system
        /// </summary>
        /// <param name="eventId">The event to fire</param>
        [MenuAction("FireEvent", typeof(StringHandler))]
        public void FireEvent(string eventId)
        {
            Provider.FireEvent(eventId);
        }

        /// <summary>
        /// The Action property provider...
        /// </summary>
        protected Providers.ActionProvider actionProvider = new Providers.ActionProvider();
    }
}
