/*
 * Serves fixture-editing menus for playback and palette cues, working on the cue and selection
 * held by a shared CueFixtureSelectionEditor. Each time that selection's context control changes,
 * two menu properties are recomputed from it: the kind of function its live level uses, and
 * whether that level is switched off. Menu actions turn the selected controls or fixtures of the
 * context cue into handles, ids or links and pass them with a fresh session token to the playback
 * controller or its cue library. Afterwards the selection is either flagged to start anew or
 * cleared; communication failures in the delete and on/off actions are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.ServiceModel;

using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Menus;
using Weltezo.General.Utilities;
using Weltezo.General.ExceptionHandling;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// One class is declared as menu provider for two paths, the playback and palette fixture
    /// editors, so both share the same actions and properties.
    /// </summary>
    [Weltezo.Menus.MenuProvider("Playbacks.Editor.Fixtures")]
    [Weltezo.Menus.MenuProvider("Palettes.Editor.Fixtures")]
    public class PlaybackFixtureEditor : CueEditorItem
    {
        #region Constructor

        public PlaybackFixtureEditor(string rootNamespace, FixtureController fixtures, PlaybackController playbacks,
            CueFixtureSelectionEditor selection)
            : base(fixtures, playbacks, selection)
        {

            // Registration uses the root namespace supplied by the caller; the event hook below
            // makes both menu properties follow the context control from then on.
            Provider.RegisterProvider(this, rootNamespace);

            CueFixtureSelection.ContextControlChanged += SelectedControls_FirstSelectedChanged;
        }

        #endregion

        #region Registering Interfaces

        public override void RegisterInterfaces()
        {

        }

        #endregion

        #region Controlling Context Menu Items

        #region Private Functions

        /// <summary>
        /// Starts as Fixed and changes only when the context control changes; a recomputation gives
        /// None when no live-level function can be resolved, so the initial value and the fallback
        /// differ.
        /// </summary>
        [MenuProperty("ContextAttribute.FunctionType", false)]
        private readonly MenuProperty<FixtureFunctionTypes> contextAttributeFunctionType = new MenuProperty<FixtureFunctionTypes>(FixtureFunctionTypes.Fixed);

        /// <summary>
        /// False until the first context change; afterwards true only while the context control's
        /// live level carries the Off flag.
        /// </summary>
        [MenuProperty("ContextAttribute.ValueOff", false)]
        private readonly MenuProperty<bool> contextAttributeValueOff = new MenuProperty<bool>(false);

        /// <summary>
        /// Null when the selection has no context control, so every caller below except the value
        /// getter checks for null first.
        /// </summary>
        private IControlStateInfo ContextControlInfo
        {
            get
            {
                return (CueFixtureSelection.ContextControl != null ? CueFixtureSelection.ContextControl.Info : null);
            }
        }

        public FixtureFunctionTypes ContextAttributeFunctionType
        {
            get { return contextAttributeFunctionType.Value; }
            private set { contextAttributeFunctionType.Value = value; }
        }

        public bool ContextAttributeValueOff
        {
            get { return contextAttributeValueOff.Value; }
            private set { contextAttributeValueOff.Value = value; }
        }

        protected override void RefreshProperties()
        {

        }

        /// <summary>
        /// Both properties are recomputed together so the menu never shows a function type and an
        /// off state taken from different controls.
        /// </summary>
        private void SelectedControls_FirstSelectedChanged(object sender, EventArgs e)
        {
            UpdateFunctionType();
            UpdateValueOff();
        }

        /// <summary>
        /// Works out the function type in steps: no context control, no ControlInfo, no live level,
        /// or a live-level function id missing from Functions each leave the type at None.
        /// </summary>
        private void UpdateFunctionType()
        {
            var selected = ContextControlInfo;

            var avalibleFunctionType = FixtureFunctionTypes.None;

            if (selected != null)
            {
                if (selected.ControlInfo != null)
                {
                    // HasLiveLevel guards the LiveLevel access, and the function id must also be a
                    // key of this control's Functions dictionary before it is indexed.
                    if ((selected.ControlInfo.HasLiveLevel() ? selected.Functions.ContainsKey(selected.ControlInfo.LiveLevel.FunctionId) : false))
                    {
                        // A new FixtureFunction is filled from the dictionary entry by SetValues,
                        // and its HasRange, MinValue and MaxValue then decide the type.
                        FixtureFunction function = new FixtureFunction();
                        function.SetValues(selected.Functions[selected.ControlInfo.LiveLevel.FunctionId]);

                        if (function.HasRange)
                        {
                            // Only an exact 0 to 100 range counts as a percentage: 0..100 gives
                            // Percentage, while 0..255 or 1..100 give Range.
                            if ((function.MinValue == 0) && (function.MaxValue == 100))
                                avalibleFunctionType = FixtureFunctionTypes.Percentage;
                            else
                                avalibleFunctionType = FixtureFunctionTypes.Range;
                        }
                        else
                        {
                            avalibleFunctionType = FixtureFunctionTypes.Fixed;
                        }
                    }
                }
            }

            // The result is written once at the end, so every path, including the None fallbacks,
            // updates the menu property.
            ContextAttributeFunctionType = avalibleFunctionType;
        }

        private void UpdateValueOff()
        {
            IControlStateInfo selected = ContextControlInfo;
            if ((selected != null) && (selected.ControlInfo != null) && (selected.ControlInfo.LiveLevel != null))
            {
                // Source is tested as a flag set, so the result is true whenever the Off bit is
                // present, whatever other bits are set alongside it.
                if ((selected.ControlInfo.LiveLevel.Source & ValueSource.Off) == ValueSource.Off)
                {
                    ContextAttributeValueOff = true;
                }
                else
                {
                    ContextAttributeValueOff = false;
                }
            }
            else
            {
                ContextAttributeValueOff = false;
            }
        }

        #endregion

        #region Attribute Menu Related Methods

        /// <summary>
        /// Sends a function id with a null value, while ContextAttributeSetFunctionValue sends a
        /// value with a null function, so one playback call serves both kinds of edit.
        /// </summary>
        [MenuAction("ContextAttribute.SetFunction", "Set Attribute Function", false)]
        public void ContextAttributeSetFunction(int functionId)
        {
            List<CueControlHandle> handles = new List<CueControlHandle>();

            // Each selected control is resolved to a handle within the context cue by fixture and
            // control id; ContextCue must be set, and an empty selection still sends an empty
            // list.
            foreach (FixtureControlHandle h in CueFixtureSelection.SelectedControls)
                handles.Add(Playbacks.CueController.CueFixtureController.CueControlController.GetHandle(CueFixtureSelection.ContextCue.CueId, h.FixtureId, h.ControlId));

            Playbacks.SetCueControlValue(Session.CreateToken(), handles, functionId, null);

            // The selection is flagged to start afresh instead of being cleared, unlike the delete
            // and on/off actions, which call Clear.
            CueFixtureSelection.StartNewSelection = true;

            // Only the function type is recomputed after the change; the value-off property is
            // left as it was.
            UpdateFunctionType();
        }

        [MenuAction("ContextAttribute.SetFunctionValue", "Set Attribute Value", false)]
        public void ContextAttributeSetFunctionValue(float value)
        {
            List<CueControlHandle> handles = new List<CueControlHandle>();

            foreach (FixtureControlHandle h in CueFixtureSelection.SelectedControls)
                handles.Add(Playbacks.CueController.CueFixtureController.CueControlController.GetHandle(CueFixtureSelection.ContextCue.CueId, h.FixtureId, h.ControlId));

            // The float is cast to a nullable float to fill the value argument, and the function
            // id is left null.
            Playbacks.SetCueControlValue(Session.CreateToken(), handles, null, (float?)value);

            CueFixtureSelection.StartNewSelection = true;
        }

        /// <summary>
        /// The tag's type depends on which branch of ContextAttributeGetFunctionOptions built the
        /// item: an int function id or a float percentage. The conditions here mirror that method
        /// so the unboxing cast matches; casting a boxed int to float would throw
        /// InvalidCastException.
        /// </summary>
        [MenuAction("ContextAttribute.SetFunctionByMenuItem", "Set Attribute Value", false)]
        public void ContextAttributeSetFunctionByMenuItem(object menuItemTag)
        {
            var selected = ContextControlInfo;
            if ((selected != null) ? selected.Functions.Count > 1 : false)
            {
                ContextAttributeSetFunction((int)menuItemTag);
            }
            else if (ContextAttributeFunctionType == FixtureFunctionTypes.Percentage)
            {
                // For example, the "Percent_50" item carries 50f, which becomes the value 50 sent
                // to every selected control.
                ContextAttributeSetFunctionValue((float)menuItemTag);
            }
        }

        /// <summary>
        /// FloatValueHandler, declared at the end of this class, is named in the attribute as this
        /// action's handler type.
        /// </summary>
        [MenuAction("ContextAttribute.GetFunctionValue", typeof(FloatValueHandler))]
        public float ContextAttributeGetFunctionValue()
        {
            // Requires a context control whose ControlInfo and LiveLevel are set; it returns the
            // display form of the live level's range value.
            return ContextControlInfo.ControlInfo.LiveLevel.RangeValue.DisplayValue;
        }

        [MenuAction("ContextAttribute.GetFunctionOptions", typeof(MenuItemsStringHandler))]
        public List<MenuItem> ContextAttributeGetFunctionOptions(string filterText)
        {
            var retVal = new List<MenuItem>();

            var selected = ContextControlInfo;

            if ((selected != null) ? selected.Functions.Count > 1 : false)
            {
                // The escaped text must begin at a word boundary or right where a letter is
                // followed by a digit, ignoring case: "2" matches "Gobo2" and "Color 2", "gob"
                // matches "Gobo", but "obo" does not.
                Regex filterRegEx = new Regex(@"(\b|((?<=[a-zA-Z])(?=[0-9])))" + Regex.Escape(filterText), RegexOptions.IgnoreCase);

                // An empty filter lists every function; filterText must not be null, because
                // Regex.Escape runs before this check.
                bool nofilter = (filterText == "");

                foreach (var function in selected.Functions.Values)
                {
                    if (nofilter || filterRegEx.Match(function.Name).Success)
                    {
                        // The item id is the function id as text, and every function item gets the
                        // same SortIndex of 50.
                        var menuItem = new MenuItem(function.Id.ToString(), function.Name, function.Name) { SortIndex = 50 };
                        // Boxed as an int so that the (int) unboxing in
                        // ContextAttributeSetFunctionByMenuItem succeeds.
                        int theValue = function.Id;
                        menuItem.Tag = theValue;
                        retVal.Add(menuItem);
                    }
                }
            }
            else if (ContextAttributeFunctionType == FixtureFunctionTypes.Percentage)
            {
                // Steps of 25 from 0 through 100 give five items: 0, 25, 50, 75 and 100.
                for (int i = 0; i <= 100; i += 25)
                {
                    string name = String.Format("Percent_{0}", i);
                    // The id and name are "Percent_25" style text, while the label shown is "25%".
                    var menuItem = new MenuItem(name, name, String.Format("{0}%", i)) { SortIndex = 50 };
                    // Boxed as a float to match the (float) unboxing in
                    // ContextAttributeSetFunctionByMenuItem.
                    float theValue = i;
                    menuItem.Tag = theValue;
                    retVal.Add(menuItem);
                }
            }

            return retVal;
        }

        #endregion

        [MenuAction("DeleteFixturesFromCue","Delete Fixtures From Cue",false)]
        public void DeleteFixturesFromCue()
        {
            // Nothing happens at all while the cue library is not connected.
            if (Playbacks.CueLibraryConnected)
            {
                try
                {
                    int cueId = CueFixtureSelection.ContextCue.CueId;
                    int playbackId = CueFixtureSelection.ContextCue.PlaybackId;
                    List<int> fixtures = new List<int>();
                    // Works on the selected fixtures, not the selected controls, and collects
                    // their fixture ids.
                    foreach (FixtureHandle h in CueFixtureSelection.SelectedFixtures)
                    {
                        fixtures.Add(h.FixtureId);
                    }

                    // The cue is identified by its playback and cue id pair.
                    Playbacks.TitanCueLibrary.RemoveFixturesFromCue(Session.CreateToken(), new AcwPlaybackIdPair(playbackId, cueId), fixtures);

                    // Clear runs only after a successful call; on a CommunicationException the
                    // catch skips it, so the selection stays as it was.
                    CueFixtureSelection.Clear();
                }
                catch (System.ServiceModel.CommunicationException ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);	
                }
            }
        }

        [MenuAction("OffSelectedControls","Switch Off Selected Controls",false)]
        public void OffSelectedControls(Weltezo.Titan.Controllers.Editor.ControlTimes selectedControlValuetoOff)
        {
            if (Playbacks.CueLibraryConnected)
            {
                try
                {
                    int cueId = CueFixtureSelection.ContextCue.CueId;
                    List<CueControlLink> cueLinks = new List<CueControlLink>();
                    List<int> fixtures = new List<int>();
                    List<int> controls = new List<int>();
                    CueControlLink.AcwCueControlProperty prop = CueControlLink.AcwCueControlProperty.Value;
                    // Maps the chosen time to the cue property to switch off: None to Value, Delay
                    // to Delay, Fade to Fade; any other value keeps the default Value.
                    switch (selectedControlValuetoOff)
                    {
                        case ControlTimes.None:
                            prop = CueControlLink.AcwCueControlProperty.Value;
                            break;
                        case ControlTimes.Delay:
                            prop = CueControlLink.AcwCueControlProperty.Delay;
                            break;
                        case ControlTimes.Fade:
                            prop = CueControlLink.AcwCueControlProperty.Fade;
                            break;
                    }
                    
                    // Fixture and control ids are de-duplicated separately: selecting (F1,C1),
                    // (F1,C2) and (F2,C1) gives fixtures [1,2] and controls [1,2].
                    foreach (FixtureControlHandle h in CueFixtureSelection.SelectedControls)
                    {
                        if (!fixtures.Contains(h.FixtureId))
                            fixtures.Add(h.FixtureId);
                        if (!controls.Contains(h.ControlId))
                            controls.Add(h.ControlId);
                    }

                    foreach (int i in controls)
                    {
                        // Every link gets the same fixtures list instance, so in that example both
                        // controls are sent for both fixtures, including the unselected pair
                        // (F2,C2).
                        cueLinks.Add(new CueControlLink(cueId, i, fixtures));
                    }

                    Playbacks.SwitchOffCueFixtureControls(Session.CreateToken(), cueLinks, prop);

                    CueFixtureSelection.Clear();
                }
                catch (System.ServiceModel.CommunicationException ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Builds its links and chooses its property exactly as OffSelectedControls does, but sends
        /// them to SwitchOnCueFixtureControls.
        /// </summary>
        [MenuAction("OnSelectedControls", "Switch On Selected Controls", false)]
        public void OnSelectedControls(Weltezo.Titan.Controllers.Editor.ControlTimes selectedControlValuetoOn)
        {
            if (Playbacks.CueLibraryConnected)
            {
                try
                {
                    int cueId = CueFixtureSelection.ContextCue.CueId;
                    List<CueControlLink> cueLinks = new List<CueControlLink>();
                    List<int> fixtures = new List<int>();
                    List<int> controls = new List<int>();
                    CueControlLink.AcwCueControlProperty prop = CueControlLink.AcwCueControlProperty.Value;

                    switch (selectedControlValuetoOn)
                    {
                        case ControlTimes.None:
                            prop = CueControlLink.AcwCueControlProperty.Value;
                            break;
                        case ControlTimes.Delay:
                            prop = CueControlLink.AcwCueControlProperty.Delay;
                            break;
                        case ControlTimes.Fade:
                            prop = CueControlLink.AcwCueControlProperty.Fade;
                            break;
                    }
                    
                    foreach (FixtureControlHandle h in CueFixtureSelection.SelectedControls)
                    {
                        if (!fixtures.Contains(h.FixtureId))
                            fixtures.Add(h.FixtureId);
                        if (!controls.Contains(h.ControlId))
                            controls.Add(h.ControlId);
                    }

                    foreach (int i in controls)
                    {
                        cueLinks.Add(new CueControlLink(cueId, i, fixtures));
                    }

                    Playbacks.SwitchOnCueFixtureControls(Session.CreateToken(), cueLinks, prop);

                    CueFixtureSelection.Clear();
                }
                catch (System.ServiceModel.CommunicationException ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Its signature matches OffSelectedControls and OnSelectedControls, which each take a
        /// single ControlTimes value.
        /// </summary>
        public delegate void ControlTimesHandler(ControlTimes index);
        /// <summary>
        /// Its signature matches ContextAttributeGetFunctionValue, which names it in its menu
        /// action attribute.
        /// </summary>
        public delegate float FloatValueHandler();

        #endregion

    }
}
