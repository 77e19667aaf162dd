/*
 * Applies fixture-editor menu actions to the programmer: setting, touching, clearing, locating and
 * switching off selected fixture controls, setting their cue fade and delay times, and editing
 * fixture physical properties. It also keeps the cached ContextAttribute* properties in step with
 * the current context attribute. Most control actions follow the same sequence: create an undo
 * restore point, group the selected control handles by control id, make one engine call per
 * control with all of that control's fixtures, record the last edited attribute, then set
 * Selection.StartNewSelection. The menu items built by ContextAttributeGetFunctionOptions carry
 * tags that SetSelectedControlsValueByMenuItem later reads back. Physical rotation edits move
 * fixture positions around their common centre and send all changes in one fired event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Activities;
using Weltezo.Acw.Titan.Audio;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.AnalogueInputs;
using Weltezo.Titan.Controllers.Browsers.Resources;
using Weltezo.Titan.Controllers.Browsers.Resources.DMX;
using Weltezo.Titan.Controllers.Browsers.Resources.Fixtures;
using Weltezo.Titan.Controllers.Browsers.Resources.Groups;
using Weltezo.Titan.Controllers.Browsers.Resources.ImagePalettes;
using Weltezo.Titan.Controllers.Browsers.Resources.Shows.FlexiShows;
using Weltezo.Titan.Controllers.Browsers.Resources.Snapshots;
using Weltezo.Titan.Controllers.Browsers.Resources.Sounds;
using Weltezo.Titan.Controllers.Browsers.Resources.SpecialPurpose.GridData;
using Weltezo.Titan.Controllers.Browsers.Resources.SpecialPurpose.Layout;
using Weltezo.Titan.Controllers.Browsers.Resources.System;
using Weltezo.Titan.Controllers.Browsers.Resources.Toolbar;
using Weltezo.Titan.Controllers.Browsers.Resources.WebBrowsers;
using Weltezo.Titan.Controllers.Data;
using Weltezo.Titan.Controllers.Editor.Programmer.Fan;
using Weltezo.Titan.Controllers.Editor.Programmer.FixtureEditor;
using Weltezo.Titan.Controllers.Editor.Programmer.PhysicalEditor;
using Weltezo.Titan.Controllers.Events;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Layout.Elements;
using Weltezo.Titan.Controllers.MagicSheets.PatchingSheet;
using Weltezo.Titan.Controllers.Menus;
using Weltezo.Titan.Controllers.Preferences;
using Weltezo.Titan.Controllers.Resources;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Shows.TimeCodeShows;
using Weltezo.Titan.Controllers.Undo;
using Weltezo.Titan.Controllers.Worksurface;
using Weltezo.Titan.Controllers.WorksurfaceResource;
using Weltezo.Titan.Layout;
using Weltezo.Titan.Login;
using Weltezo.Titan.Menus.Layout;
using Weltezo.Titan.Menus.Properties;
using Weltezo.Titan.Menus.StringInput;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.Playback;
using Weltezo.Titan.RuntimeInformation;
using Weltezo.Titan.Screens.Layout;
using Weltezo.Titan.Screens.Menus.StringInput;
using Weltezo.Titan.Screens.SettingsMenus;
using Weltezo.Titan.SocketSupport.Session;
using Weltezo.Titan.UiModules;
using Weltezo.Titan.UiModules.ArtNetIn;
using Weltezo.Titan.UiModules.MapperEditor;
using Weltezo.Titan.UiModules.UniverseList;
using Weltezo.Titan.UiModules.Visualiser;
using Microsoft.Practices.ServiceLocation;
using Wintellect.PowerCollections;
using MDictionary=Wintellect.PowerCollections.MultiDictionary<int, int>;
using Point=System.Drawing.Point;
using Weltezo.Titan.Controllers.Handles.Custom;


namespace Weltezo.Titan.Controllers
{
    public partial class FixtureEditor : ProgrammerEditorItem, IUndoController, IDistributedMenuProperties
    {
        /// <summary>
        /// Copies the context attribute's selected function type and id, wheel index, name,
        /// attribute id, negative-range flag and boolean flag into the ContextAttribute*
        /// properties. When there is no attribute or no selected function, every one of these is
        /// reset to none, empty, false or -1, so no value from an earlier attribute is left behind.
        /// ContextAttributeFunctionType, set here, is what the menu option builder and the
        /// menu-item setter below branch on.
        /// </summary>
        private void UpdateContextAttributeInfo()
        {
            // ContextAttribute is read once into a local, so every field below comes from the same
            // value of the property.
            IAttribute currentAttribute = ContextAttribute;

            if (currentAttribute != null && currentAttribute.SelectedFunction != null)
            {
                ContextAttributeFunctionType = currentAttribute.SelectedFunction.GetFunctionType();
                ContextAttributeFunctionId = currentAttribute.SelectedFunction.AttributeId;

                // CurrentWheel is the index that WheelAttributes finds for this attribute; the
                // else branch uses -1 when there is no attribute.
                CurrentWheel = WheelAttributes.FindWheelIndex(currentAttribute);
                ContextAttributeDescription = currentAttribute.Name;
                ContextAttributeAttributeId = currentAttribute.AttributeId;
                ContextAttributeHasNegativeRange = currentAttribute.HasNegativeRange;
                // This is true only for MenuPropertyBoolAttribute instances; every other attribute
                // type reports false.
                ContextAttributeIsBooleanValue = currentAttribute is MenuPropertyBoolAttribute;
            }
            else
            {
                CurrentWheel = -1;
                ContextAttributeFunctionType = FixtureFunctionTypes.None;
                ContextAttributeFunctionId = string.Empty;
                ContextAttributeAttributeId = string.Empty;
                ContextAttributeDescription = string.Empty;
                ContextAttributeHasNegativeRange = false;
                ContextAttributeIsBooleanValue = false;
            }

            // call change handler to update live values
            ContextAttribute_ProgrammerChanged(this, EventArgs.Empty);

            // The value text is refreshed last, after the change handler.
            // UpdateContextAttributeValue reads ContextAttribute again and repeats its own null
            // checks, so it can also be called on its own.
            UpdateContextAttributeValue();
        }

        /// <summary>
        /// Builds ContextAttributeValue in one of three ways: empty text when there is no attribute
        /// or selected function; the range's display value formatted to the function's precision
        /// when it is a fixture attribute whose selected function has a range; otherwise the
        /// function's own ValueAsString.
        /// </summary>
        private void UpdateContextAttributeValue()
        {
            IAttribute currentAttribute = ContextAttribute;

            if (currentAttribute == null || currentAttribute.SelectedFunction == null)
            {
                ContextAttributeValue = string.Empty;
            }
            else if (currentAttribute is IFixtureAttribute && ((IFixtureAttribute)currentAttribute).SelectedFunction.HasRange)
            {
                // Precision is cast to int and used as the digit count of an "F" format string
                // with the invariant culture. For example, precision 1 and display value 12.34
                // give "12.3". The decimal separator is always '.' whatever the UI culture.
                ContextAttributeValue = ((IFixtureAttribute)currentAttribute).SelectedFunction.Range.DisplayValue
                    .ToString(string.Format("F{0}", (int)((IFixtureAttribute)currentAttribute).SelectedFunction.Precision), CultureInfo.InvariantCulture);
            }
            else
            {
                ContextAttributeValue = currentAttribute.SelectedFunction.ValueAsString;
            }
        }

        /// <summary>
        /// Returns menu items for the context attribute's function picker. A fixture attribute with
        /// several functions gives one item per function whose name matches the filter, each tagged
        /// with its function id as an int. If there is no such attribute and the cached type is
        /// Percentage, it gives fixed percentage steps tagged with strings. Otherwise the list is
        /// empty. SetSelectedControlsValueByMenuItem depends on these two tag types.
        /// </summary>
        [MenuAction("ContextAttribute.GetFunctionOptions", typeof(MenuItemsStringHandler))]
        public List<MenuItem> ContextAttributeGetFunctionOptions(string filterText)
        {
            var options = new List<MenuItem>();

            var attribute = ContextAttribute as IFixtureAttribute;

            // An attribute with a single function falls through to the percentage check, so it
            // only gets options when its cached function type is Percentage.
            if (attribute != null && attribute.Functions.Count > 1)
            {
                // The escaped filter must start at a word boundary or where a letter meets a
                // digit, ignoring case. For example, filter "2" matches "Gobo2" (the 'o' to '2'
                // transition) and "Gobo 2", but filter "obo" does not match "Gobo", because 'G' to
                // 'o' is neither a boundary nor a letter-digit change.
                var filterRegex = new Regex(@"(\b|((?<=[a-zA-Z])(?=[0-9])))" + Regex.Escape(filterText), RegexOptions.IgnoreCase);

                // An empty filter skips the regex and lists every function.
                var nofilter = filterText == string.Empty;

                foreach (var fixtureFunc in attribute.Functions)
                {
                    if (nofilter || filterRegex.Match(fixtureFunc.Name).Success)
                    {
                        // The item's id is the function id as text and its name and label are the
                        // function name. Highlight marks the currently selected function. The
                        // boxed int Tag is unboxed with (int) when the item is chosen.
                        var menuItem = new MenuItem(fixtureFunc.Id.ToString(), fixtureFunc.Name, fixtureFunc.Name)
                        {
                            SortIndex = 50,
                            Highlight = fixtureFunc == attribute.SelectedFunction,
                            Tag = (int)fixtureFunc.Id,
                        };

                        options.Add(menuItem);
                    }
                }
            }
            else if (ContextAttributeFunctionType == FixtureFunctionTypes.Percentage)
            {
                // The loop gives 0, 25, 50, 75 and 100, so there are five items with ids
                // "Percent_0" to "Percent_100" and labels "0%" to "100%".
                for (int percentIndex = 0; percentIndex <= 100; percentIndex += 25)
                {
                    string description = string.Format("Percent_{0}", percentIndex);

                    // The Tag is the percentage as an invariant string, such as "25", because
                    // SetSelectedControlsValue parses it as text.
                    var menuItem = new MenuItem(description, description, string.Format("{0}%", percentIndex))
                    {
                        SortIndex = 50,
                        Tag = percentIndex.ToString(CultureInfo.InvariantCulture),
                    };

                    options.Add(menuItem);
                }
            }

            return options;
        }

        /// <summary>
        /// Groups the selected control handles by control id, each key holding the fixture ids
        /// selected for that control. For example, handles (control 5, fixture 1), (5, 2) and (7,
        /// 1) give {5: [1, 2], 7: [1]}, so the callers make two engine calls instead of three.
        /// </summary>
        private MDictionary GetSelectedControlsGroupedByControlId()
        {
            // The false argument is PowerCollections' allowDuplicateValues, so the same fixture
            // added twice under one control is stored only once.
            MDictionary grouped = new MDictionary(false);

            // Each selected control must be a FixtureControlHandle; the foreach casts each item,
            // and any other type would throw InvalidCastException.
            foreach (FixtureControlHandle controlHandle in Selection.SelectedControls)
            {
                grouped.Add(controlHandle.ControlId, controlHandle.FixtureId);
            }

            return grouped;
        }

        /// <summary>
        /// Sets the selected controls on fixures to the specified value
        /// </summary>
        /// <param name="stringValue">The range value as a string</param>
        [MenuAction("SetSelectedControlsValue", "Set Attribute Value")]
        public void SetSelectedControlsValue(string stringValue)
        {
            // The restore point is made before parsing, so it exists even when the text does not
            // parse and no control is changed.
            history.CreateRestorePoint(AcwRestoreType.SetControlValue);

            float newValue = 0;

            // NumberStyles.Any with the invariant culture accepts surrounding whitespace,
            // thousands separators, signs and exponents, with '.' as the decimal point. For
            // example, "50" parses to 50.
            if (float.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out newValue))
            {
                foreach (var item in GetSelectedControlsGroupedByControlId())
                {
                    // The parsed number is a display value, converted with FromDisplayValue,
                    // unlike the scaled 0–1 setters below. Each control id gets one call carrying
                    // all of its fixtures as a new list.
                    TitanFixtures.SetFixtureControlFunctionValue(
                        Programmers.CurrentProgrammerIds,
                        new List<int>(item.Value),
                        item.Key,
                        AcwRangeValue.FromDisplayValue(newValue),
                        true,
                        Session.ClientId);
                    SetLastEditedAttribute(item.Value.ToList(), item.Key);
                }

                // StartNewSelection is set only when the value parsed.
                Selection.StartNewSelection = true;
            }
        }

        /// <summary>
        /// Set selected controls based on the selected menu item
        /// </summary>
        /// <param name="menuItemTag">Name of the menu item</param>
        [MenuAction("SetSelectedControlsValueByMenuItem", "Set Attribute Value")]
        public void SetSelectedControlsValueByMenuItem(object menuItemTag)
        {
            // Uses the same branch order as ContextAttributeGetFunctionOptions, so a
            // multi-function attribute's tag must be the int function id and a percentage tag must
            // be a string. When neither branch applies, nothing happens and no restore point is
            // made.
            var multifunctionContextAttribute = ContextAttribute as IFixtureAttribute;
            if (multifunctionContextAttribute != null && multifunctionContextAttribute.Functions.Count > 1)
            {
                // Choosing a function from the menu always sets scaled value 0 within that
                // function.
                SetSelectedControlsFunction((int)menuItemTag, 0);
            }
            else if (ContextAttributeFunctionType == FixtureFunctionTypes.Percentage)
            {
                // A percentage tag such as "25" goes through SetSelectedControlsValue and is
                // applied as display value 25.
                SetSelectedControlsValue((string)menuItemTag);
            }
        }

        /// <summary>
        /// Sets the selected controls based on the value scale between 0 and 1.
        /// Works with all controls as the range is adjusted to the controls' range
        /// </summary>
        /// <param name="scaledValue">The value, between 0 and 1.</param>
        [MenuAction("SetSelectedControlsToScaledValue", "Set Attribute {0:P0}")]
        public void SetSelectedControlsToScaledValue(float scaledValue)
        {
            // update context description
            ActionScript.AnnotateContextDescription(scaledValue);

            // There is no parsing here, so the restore point and the writes always happen. With no
            // selected controls, only the restore point is made.
            history.CreateRestorePoint(AcwRestoreType.SetControlValue);

            foreach (var item in GetSelectedControlsGroupedByControlId())
            {
                var fixtureIds = item.Value.ToList();

                // The same fixtureIds list is passed to the engine and to SetLastEditedAttribute.
                TitanFixtures.SetFixtureControlFunctionValue(
                    Programmers.CurrentProgrammerIds,
                    fixtureIds,
                    item.Key,
                    AcwRangeValue.FromScaledValue(scaledValue),
                    true,
                    Session.ClientId);

                SetLastEditedAttribute(fixtureIds, item.Key);
            }

            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Sets the selected controls on fixures to the specified function id
        /// </summary>
        /// <param name="functionId"> The function id </param>
        /// <param name="value">The scaled range value</param>
        [MenuAction("SetSelectedControlsFunction", "Set Attribute Function")]
        public void SetSelectedControlsFunction(int functionId, float value)
        {
            // Uses SetFixtureControlCurrentValue with a ControlValue that holds both the function
            // id and a scaled value, so the function and its value are sent together. The same
            // functionId is sent for every control group in the selection.
            history.CreateRestorePoint(AcwRestoreType.SetControlValue);

            foreach (var item in GetSelectedControlsGroupedByControlId())
            {
                var fixtureIds = item.Value.ToList();

                TitanFixtures.SetFixtureControlCurrentValue(
                    Programmers.CurrentProgrammerIds,
                    fixtureIds,
                    item.Key,
                    new ControlValue(functionId, AcwRangeValue.FromScaledValue(value)),
                    true,
                    Session.ClientId);

                SetLastEditedAttribute(fixtureIds, item.Key);
            }

            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Sets the fade time on selected controls for playbacks of the current cue
        /// Fixtures are clustered in the controls engine so this information is used
        /// to send the correct playback cue data to the controls engine
        /// </summary>
        /// <param name="stringValue">The fade string</param>
        [MenuAction("SetSelectedControlsFade", "Set Fade Times On Controls")]
        public void SetSelectedControlsFade(string stringValue)
        {
            // Writes a fade time into the cue control information for the current programmer's
            // playback and cue. It sends one entry per selected fixture for each selected control.
            history.CreateRestorePoint(AcwRestoreType.SetControlValue);

            float seconds = 0;

            if (float.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out seconds))
            {
                // One script token is shared by every SetCueControlInformation call made by this
                // action.
                var token = Session.CreateScriptToken();

                foreach (var item in GetSelectedControlsGroupedByControlId())
                {
                    var info = new PlaybackCueControlInformation();

                    // A parsed value of exactly -1 (for example "-1" or "-1.0") uses
                    // AcwTimeUsage.TimeOn instead of a number of seconds. Every other value,
                    // including 0 and other negatives, is stored as seconds.
                    if (seconds == -1.0f)
                    {
                        info.Times.Fade = new AttributeTime(AcwTimeUsage.TimeOn);
                    }
                    else
                    {
                        info.Times.Fade = new AttributeTime(seconds);
                    }
                    // The playback, cue and control id are set once on a template that is then
                    // copied for each fixture.
                    info.ActivePlayback = Programmers.CurrentProgrammerIds.PlaybackId;
                    info.ActiveCue = Programmers.CurrentProgrammerIds.CueId;
                    info.Id = item.Key;

                    var multi = new List<PlaybackCueControlInformation>();

                    foreach (int fixtureId in item.Value.ToList())
                    {
                        // The copy constructor clones the template, so each entry differs only in
                        // FixtureId. For example, control 5 with fixtures 1 and 2 gives two
                        // entries sent in one call.
                        var thisFixture = new PlaybackCueControlInformation(info);
                        thisFixture.FixtureId = fixtureId;

                        multi.Add(thisFixture);
                    }

                    // There is one SetCueControlInformation call per control group, sent through
                    // the programmer's ABOutputStream.
                    CueLibrary.SetCueControlInformation(token, multi, Programmers.ABOutputStream, Session.ClientId);
                    SetLastEditedAttribute(item.Value.ToList(), item.Key);
                }

                Selection.StartNewSelection = true;
            }
        }

        /// <summary>
        /// Sets the delay time on selected controls for playbacks of the current cue
        /// Fixtures are clustered in the controls engine so this information is used
        /// to send the correct playback cue data to the controls engine
        /// </summary>
        /// <param name="stringValue">The delay string</param>
        [MenuAction("SetSelectedControlsDelay", "Set Delay Time On Controls")]
        public void SetSelectedControlsDelay(string stringValue)
        {
            // Works like SetSelectedControlsFade but writes Times.Delay, and its special value is
            // -3. Here -1 is stored as a literal number of seconds.
            history.CreateRestorePoint(AcwRestoreType.SetControlValue);

            float seconds = 0;

            if (float.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out seconds))
            {
                var token = Session.CreateScriptToken();

                foreach (var item in GetSelectedControlsGroupedByControlId())
                {
                    var info = new PlaybackCueControlInformation();

                    if (seconds == -3f)
                    {
                        info.Times.Delay = new AttributeTime(AcwTimeUsage.TimeOn);
                    }
                    else
                    {
                        info.Times.Delay = new AttributeTime(seconds);
                    }
                    info.ActivePlayback = Programmers.CurrentProgrammerIds.PlaybackId;
                    info.ActiveCue = Programmers.CurrentProgrammerIds.CueId;
                    info.Id = item.Key;

                    var multi = new List<PlaybackCueControlInformation>();

                    foreach (int fixtureId in item.Value.ToList())
                    {
                        var thisFixture = new PlaybackCueControlInformation(info);
                        thisFixture.FixtureId = fixtureId;

                        multi.Add(thisFixture);
                    }

                    CueLibrary.SetCueControlInformation(token, multi, Programmers.ABOutputStream, Session.ClientId);
                    SetLastEditedAttribute(item.Value.ToList(), item.Key);
                }

                Selection.StartNewSelection = true;
            }
        }

        /// <summary>
        /// Sets the specified attribute of movement on the fixures' rotation values
        /// to the specified value
        /// </summary>
        /// <param name="attributeId">The attribute ID.</param>
        /// <param name="stringValue">The value as a string.</param>
        [MenuAction("SetSelectedAttributesValue", "Set Attribute Value")]
        public void SetSelectedAttributesValue(string attributeId, string stringValue)
        {
            // Sets a physical property either through the editor's own Provider property or on
            // each selected fixture's physical info. Which path runs depends on whether Provider
            // has a property with this id. All changes are collected in newValues and sent in one
            // UpdatePhysicalProperties event.
            history.CreateRestorePoint(AcwRestoreType.SetControlValue);

            var newValues = new List<UpdateStoreInfoProperty>();

            float newVal = 0;
            // The text is parsed both ways. "0.5" is only a float and "true" is only a bool, so at
            // most one of the double and bool branches below writes anything.
            bool isFloat = float.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out newVal);

            bool boolVal = false;
            bool isBool = bool.TryParse(stringValue, out boolVal);

            ActionParameter actionParameter;
            // If Provider holds the property, only the three rotation ids do anything. Otherwise
            // each fixture's physical info is searched for the id.
            Provider.TryGetProperty(attributeId, out actionParameter);

            if (actionParameter != null)
            {
                var otherMenuProp = actionParameter as MenuProperty<double>;

                // On this path, any other id, a property that is not a double, or text that is not
                // numeric changes nothing, but the event below still fires with an empty list.
                if (otherMenuProp != null && isFloat)
                {
                    switch (attributeId)
                    {
                        // RotateX sets the rotation property, then rotates the fixtures' Z and Y
                        // positions about their average point. RotateY uses X and Z, and RotateZ
                        // uses X and Y.
                        case "Programmer.Editor.Fixtures.RotateX":
                            otherMenuProp.SetValue(newVal, MenuPropertyAuthorCredentials.User);
                            SetRelatedVisualiserProperties(newVal, "PositionZ", "PositionY", newValues);
                            break;

                        case "Programmer.Editor.Fixtures.RotateY":
                            otherMenuProp.SetValue(newVal, MenuPropertyAuthorCredentials.User);
                            SetRelatedVisualiserProperties(newVal, "PositionX", "PositionZ", newValues);
                            break;

                        case "Programmer.Editor.Fixtures.RotateZ":
                            otherMenuProp.SetValue(newVal, MenuPropertyAuthorCredentials.User);
                            SetRelatedVisualiserProperties(newVal, "PositionX", "PositionY", newValues);
                            break;
                    }
                }
            }
            else
            {
                double? multiplyer = null;
                // Fixtures are visited in fan order, which sets the order of the entries in
                // newValues.
                var fixtureOrderForFan = GetFixtureOrderForFan(
                    Selection.PatternFilteredSelection.GetHandleOrder(),
                    GroupOptions,
                    SegmentCount,
                    FanModeEnabled);

                foreach (var fixture in fixtureOrderForFan.Fixtures)
                {
                    // Fixtures without fixture info or physical info are skipped.
                    var fixtureInfo = Fixtures.GetFixtureInfo(fixture.Id);

                    if (fixtureInfo != null && fixtureInfo.PhysicalInfo != null)
                    {
                        // The actionParameter is overwritten for each fixture, replacing the null
                        // left by the Provider lookup.
                        fixtureInfo.PhysicalInfo.TryGetProperty(attributeId, out actionParameter);
                        var menuProp = actionParameter as MenuProperty<double>;

                        // Value can be set from the P/T's or from a type-in setting range 0-1
                        if (menuProp != null)
                        {
                            if (isFloat)
                            {
                                // The multiplier is worked out once, from the first fixture with a
                                // double property, and reused for all fixtures, so every fixture
                                // gets the same value whatever its own format string.
                                if (!multiplyer.HasValue)
                                {
                                    // For example, "50" with a format string containing "%"
                                    // becomes 0.5, while without "%" it stays 50. A value of 0 is
                                    // used as it is.
                                    if (newVal != 0 && menuProp.FormatString.Contains("%"))
                                    {
                                        multiplyer = newVal / 100d;
                                    }
                                    else
                                    {
                                        multiplyer = newVal;
                                    }
                                }

                                menuProp.SetValue(multiplyer.Value, MenuPropertyAuthorCredentials.User);
                                // The update carries menuProp.Value read back after SetValue, not
                                // the requested number.
                                newValues.Add(new UpdateStoreInfoProperty(fixtureInfo.PhysicalInfo.PhysicalId, menuProp.Id, menuProp.Value));
                            }
                        }

                        var menuPropBool = actionParameter as MenuProperty<bool>;

                        // Value can be set from the toggle buttons setting true or false
                        if (menuPropBool != null)
                        {
                            // bool.TryParse accepts only "true" or "false", in any case; "1" and
                            // "0" are not bools here.
                            if (isBool)
                            {
                                menuPropBool.SetValue(boolVal, MenuPropertyAuthorCredentials.User);
                                newValues.Add(
                                    new UpdateStoreInfoProperty(fixtureInfo.PhysicalInfo.PhysicalId, menuPropBool.Id, menuPropBool.Value));
                            }
                        }
                    }
                }
            }

            // Update values in the showfile
            Provider.BeginFireEvent("Programmer.Editor.Fixtures.UpdatePhysicalProperties",
                                    new ActionParameter("physicalProperties", newValues), new ActionParameter("newTransaction", true));

            // The event above fires on every path, even when newValues is empty, and asks for a
            // new transaction.
            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Rotates the positions of the selected fixtures in the plane of the two given linear
        /// properties, around their average point, by angleValue degrees, and appends each changed
        /// value to newValues. The angle is applied to the current positions, so each call rotates
        /// them by the full angle again.
        /// </summary>
        private void SetRelatedVisualiserProperties(double angleValue, string linearPropertry1Id, string linearPropertry2Id, List<UpdateStoreInfoProperty> newValues)
        {
            var fixtureOrderForFan = GetFixtureOrderForFan(
                Selection.PatternFilteredSelection.GetHandleOrder(),
                GroupOptions,
                SegmentCount,
                FanModeEnabled);

            var physicalInfoObjects = new List<PhysicalInfo>();
            foreach (var fixture in fixtureOrderForFan.Fixtures)
            {
                var fixtureInfo = Fixtures.GetFixtureInfo(fixture.Id);

                if (fixtureInfo != null && fixtureInfo.PhysicalInfo != null)
                {
                    // Only fixtures with physical info take part in the average and the rotation.
                    physicalInfoObjects.Add(fixtureInfo.PhysicalInfo.Info);
                }
            }

            // Returning here keeps Enumerable.Average from throwing on an empty sequence.
            if (physicalInfoObjects.Count == 0)
            {
                return;
            }

            // Get the average values of the two linear properties
            double averageValue1 = physicalInfoObjects.Average(p => (double)p.GetPropertyValue(linearPropertry1Id));
            // Each property's value must be castable to double for these averages.
            double averageValue2 = physicalInfoObjects.Average(p => (double)p.GetPropertyValue(linearPropertry2Id));

            // Perform the rotation calculations
            double angleInRadians = NumericExtensions.DegreesToRadians(angleValue);
            // The cos and sin below form a standard 2D rotation matrix, turning from the first
            // property's axis toward the second.
            double cos = Math.Cos(angleInRadians);
            double sin = Math.Sin(angleInRadians);

            // Work out the new values and add them to the update properties collection
            foreach (var physicalValue in physicalInfoObjects)
            {
                // Each collected Info object must be a PhysicalLocationInformation, or this cast
                // throws.
                var physicalInfo = (PhysicalLocationInformation)physicalValue;
                ActionParameter actionParameter;
                physicalInfo.TryGetProperty(linearPropertry1Id, out actionParameter);
                var menuProp1 = actionParameter as MenuProperty<double>;
                physicalInfo.TryGetProperty(linearPropertry2Id, out actionParameter);
                var menuProp2 = actionParameter as MenuProperty<double>;

                if (menuProp1 != null && menuProp2 != null)
                {
                    // Both new values are computed before either SetValue, because value2 needs
                    // the unrotated menuProp1.Value. For example, with average (1, 1), point (2,
                    // 1) and 90 degrees (cos 0, sin 1), value1 = 0·1 − 1·0 + 1 = 1 and value2 =
                    // 1·1 + 0·0 + 1 = 2, giving (1, 2).
                    var value1 = cos * (menuProp1.Value - averageValue1) - sin * (menuProp2.Value - averageValue2) + averageValue1;
                    var value2 = sin * (menuProp1.Value - averageValue1) + cos * (menuProp2.Value - averageValue2) + averageValue2;
                    menuProp1.SetValue(value1, MenuPropertyAuthorCredentials.User);
                    newValues.Add(new UpdateStoreInfoProperty(physicalInfo.Id, menuProp1.Id, menuProp1.Value));
                    menuProp2.SetValue(value2, MenuPropertyAuthorCredentials.User);
                    newValues.Add(new UpdateStoreInfoProperty(physicalInfo.Id, menuProp2.Id, menuProp2.Value));
                }
            }
        }

        /// <summary>
        /// Touches the selected controls on fixures to the beginning of the move
        /// </summary>
        [MenuAction("TouchSelectedControls", "Touch Attribute")]
        public void TouchSelectedControls()
        {
            // Makes an undo point, then touches each selected control group and records it as last
            // edited.
            history.CreateRestorePoint(AcwRestoreType.SetControlValue);
            
            foreach (var item in GetSelectedControlsGroupedByControlId())
            {
                // Goes through IncrementFixtureControlValue, not a set call. It passes a zero
                // float argument, FanCurve.Flat and AcwAccelerationOptions.None, and here the
                // client id comes first in the argument list.
                TitanFixtures.IncrementFixtureControlValue(
                    Session.ClientId,
                    Programmers.CurrentProgrammerIds,
                    new FixtureSelection(item.Value),
                    item.Key, 0f, 1d, true, FanCurve.Flat, 0, AcwAccelerationOptions.None);
                SetLastEditedAttribute(item.Value.ToList(), item.Key);
            }

            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Clears the selected controls on fixures
        /// </summary>
        [MenuAction("ClearSelectedControls", "Clear Attributes")]
        public void ClearSelectedControls(bool release, AcwTimeSpan releaseTime)
        {
            // Clears the selected controls from the current programmer with one ClearProgrammer
            // call per control id, optionally releasing over releaseTime.
            history.CreateRestorePoint(AcwRestoreType.Clear);

            var clustered = GetSelectedControlsGroupedByControlId();

            foreach (var item in clustered)
            {
                // New options are created for each group, so the ControlIds and FixtureIds of one
                // control never carry into the next call.
                var clearOptions = Programmers.CreateClearOptionsForCurrentProgrammer();

                clearOptions.ControlIds.Add(item.Key);
                if (release)
                {
                    // A release goes to Home when playbackController.ReleaseToHome is set and to
                    // NextCue otherwise. Without a release, Off is used.
                    clearOptions.Release = playbackController.ReleaseToHome ? AcwReleaseOverride.Home : AcwReleaseOverride.NextCue;
                }
                else
                {
                    clearOptions.Release = AcwReleaseOverride.Off;
                }

                // For example, a release with a 2-second releaseTime gives FadeTime 2. When
                // release is false, FadeTime is 0 and releaseTime is ignored.
                clearOptions.FadeTime = release ? releaseTime.TotalSeconds : 0;
                clearOptions.FixtureIds.AddRange(item.Value);

                TitanProgrammers.ClearProgrammer(clearOptions, Session.ClientId);
            }

            // Values flattens all groups and Distinct removes repeats, so a fixture selected under
            // several controls is reset once, after all clears have been sent.
            foreach (FixtureHandle fixtureHandle in Fixtures.GetFixtureHandles(clustered.Values.Distinct()))
            {
                fixtureHandle.ZeroedSinceClear = false;
            }

            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Locates the selected controls on fixures
        /// </summary>
        [MenuAction("LocateSelectedControls", "Locate Attribute")]
        public void LocateSelectedControls()
        {
            history.CreateRestorePoint(AcwRestoreType.Locate);

            foreach (var item in GetSelectedControlsGroupedByControlId())
            {
                var fixtures = item.Value.ToList();

                // ToEnumerable wraps the single control id into a one-element list, so there is
                // one locate call per control.
                TitanProgrammers.LocateFixtureControls(fixtures, item.Key.ToEnumerable<int>().ToList(), Programmers.CurrentProgrammerIds);
                SetLastEditedAttribute(fixtures, item.Key);
            }

            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Sets the selected controls on fixures on/off
        /// </summary>
        [MenuAction("SetSelectedControlsOff", "Off Attribute")]
        public void SetSelectedControlsOff(bool offFlag)
        {
            // offFlag is passed straight through for every group. Unlike the set methods, this one
            // does not record a last edited attribute.
            history.CreateRestorePoint(AcwRestoreType.SetControlOff);

            foreach (var item in GetSelectedControlsGroupedByControlId())
            {
                TitanFixtures.SetFixtureControlOff(
                    Programmers.CurrentProgrammerIds,
                    item.Value.ToList(),
                    item.Key,
                    offFlag);
            }

            Selection.StartNewSelection = true;
        }

        /// <summary>
        /// Sets a wheel control (Level, Fade or Delay) of wheels with off (explicitly or conditionally)..
        /// </summary>
        [MenuAction("SetWheelControlOnOff", "Switch Wheel Control")]
        public void SetWheelControlOnOff(int wheelIndex, bool on)
        {
            // Acts on the attribute of the given wheel, using its one control id for all fixtures
            // in Selection.GetSelectedFixtureIds, not for the selected control handles.
            var attr = WheelAttributes.SelectedWheelAttribute(wheelIndex) as IFixtureAttribute;
            // Without a fixture attribute and selected function, only StartNewSelection is set.
            // Otherwise the restore point type follows the on flag.
            if (attr != null && attr.SelectedFunction != null)
            {
                history.CreateRestorePoint(on ? AcwRestoreType.SetControlOn : AcwRestoreType.SetControlOff);

                var times = new List<AttributeTimes>();
                // WheelsControlAttribute chooses what is switched. Any value other than Level,
                // Fade or Delay leaves only the restore point.
                switch (WheelsControlAttribute)
                {
                    case AttributeElement.Level:
                        if (on)
                        {
                            // The Level element switches the control on or off for all selected
                            // fixtures in one call.
                            TitanFixtures.SetFixtureControlOn(
                                Programmers.CurrentProgrammerIds,
                                Selection.GetSelectedFixtureIds(),
                                attr.ControlId,
                                true);
                        }
                        else
                        {
                            TitanFixtures.SetFixtureControlOff(
                                Programmers.CurrentProgrammerIds,
                                Selection.GetSelectedFixtureIds(),
                                attr.ControlId,
                                true);
                        }
                        break;

                    case AttributeElement.Fade:
                        // Builds one AttributeTimes per selected fixture and sends them all in one
                        // SetCueAttributeTimes call with a new token.
                        foreach (var fid in Selection.GetSelectedFixtureIds())
                        {
                            var time = new AttributeTimes(Programmers.CurrentProgrammerIds, fid, attr.ControlId);
                            AcwTimeSpan ft;
                            // With no fade on the attribute, a plain On or Off span is used.
                            // Otherwise the fade keeps its time, or zero when it has none, and is
                            // marked SwitchToOnTimes or SwitchToOffTimes. For example, a 3-second
                            // fade switched off becomes SwitchToOffTimes with 3 seconds.
                            if (attr.Fade == null)
                            {
                                ft = on ? AcwTimeSpan.On : AcwTimeSpan.Off;
                            }
                            else
                            {
                                ft = new AcwTimeSpan(
                                    on ? AcwTimeUsage.SwitchToOnTimes : AcwTimeUsage.SwitchToOffTimes,
                                    attr.Fade.Time.HasValue ? attr.Fade.Time.TimeValue : TimeSpan.Zero);
                            }
                            time.Fade = new AttributeTime(ft);
                            times.Add(time);
                        }
                        CueLibrary.SetCueAttributeTimes(Session.CreateToken(), times, Programmers.ABOutputStream, Session.ClientId);
                        break;

                    case AttributeElement.Delay:
                        // Matches the Fade case but reads attr.Delay and writes time.Delay.
                        foreach (var fid in Selection.GetSelectedFixtureIds())
                        {
                            var time = new AttributeTimes(Programmers.CurrentProgrammerIds, fid, attr.ControlId);
                            AcwTimeSpan ft;
                            if (attr.Delay == null)
                            {
                                ft = on ? AcwTimeSpan.On : AcwTimeSpan.Off;
                            }
                            else
                            {
                                ft = new AcwTimeSpan(
                                    on ? AcwTimeUsage.SwitchToOnTimes : AcwTimeUsage.SwitchToOffTimes,
                                    attr.Delay.Time.HasValue ? attr.Delay.Time.TimeValue : TimeSpan.Zero);
                            }
                            time.Delay = new AttributeTime(ft);
                            times.Add(time);
                        }
                        CueLibrary.SetCueAttributeTimes(Session.CreateToken(), times, Programmers.ABOutputStream, Session.ClientId);
                        break;
                }
            }

            // This runs even when no wheel attribute was found.
            Selection.StartNewSelection = true;
        }
    }
}
