/*
 * Exposes menu actions and properties for editing how fixtures are patched: invert, freeze,
 * pan/tilt swap, curve, limits, offset and reset. It keeps its own fixture selection, registered
 * as "PatchSelection", and each list builder reads the controls of that selection's context
 * fixture, filtered through the "Patch" attribute mask. Picking a control copies its
 * FixtureControlInformation into the context state. The context toggles and value handlers then
 * apply to every selected fixture, using that cached copy. The handle-based query actions read
 * cached handle data and can also push the result into a named menu property via
 * Provider.SetProperty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles ;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Makes the menu actions and properties below reachable under this provider name, once
    /// RegisterInterfaces hands the instance to Provider.
    /// </summary>
    [MenuProvider("Programmer.Editor.Fixtures.Patch")]
    public class PatchEditor : ProgrammerEditorItem
    {
        #region Private attributes

        /// <summary>
        /// Separate from the base class's context selection; the actions here read selected fixture
        /// ids and the context fixture handle from this one, and many set StartNewSelection on it
        /// after acting.
        /// </summary>
        private readonly FixtureSelectionEditor PatchSelection;

        /// <summary>
        /// Supplies the attribute mask stored under PatchMaskId, which decides which controls
        /// appear in each attribute menu list.
        /// </summary>
        private MaskController maskEditor;
        /// <summary>
        /// Name of the context control's curve; set by SetContextControlInformation and SetCurve
        /// and read by CurveList to highlight the matching entry, where null or empty highlights
        /// "No Curve".
        /// </summary>
        private string currentCurve;

        #region progressive details attributes

        /// <summary>
        /// Key of the mask registered in the constructor and passed to GetAcwAttributeMask by every
        /// attribute menu list builder.
        /// </summary>
        private const string PatchMaskId = "Patch";

        /// <summary>
        /// Exposed to the menu under the name "OffsetConverter"; readonly, so the instance built in
        /// the constructor is the only one.
        /// </summary>
        [MenuPropertyConverter("OffsetConverter")]
        private readonly OffsetConverter OffsetConverter;
        #endregion

        #endregion

        #region Public methods - setup

        /// <summary>
        /// Patch is assigned before anything reads CurveLibrary through it, and the selection is
        /// registered before the editor registers itself with Provider. The mask is registered
        /// before any menu list asks for it, and RefreshProperties runs last so PanTiltSwapped
        /// starts false.
        /// </summary>
        public PatchEditor(FixtureController fixtures, ContextFixtureSelectionEditor selection, MaskController maskEditor, HandleController handles, FixtureSelectionController selectionController, PatchController patchController)
            : base(fixtures, selection)
        {
            OffsetConverter = new OffsetConverter("%", 2);
            this.maskEditor = maskEditor;
            Patch = patchController;

            // Shares the selection controller's history, so the undo history is shared with the
            // controller's other selections.
            PatchSelection = new FixtureSelectionEditor("PatchSelection", handles, Fixtures, selectionController.History);
            selectionController.RegisterSelection("PatchSelection", PatchSelection);

            RegisterInterfaces();

            // Binary mode is passed to the mask editor when the patch mask is registered.
            this.maskEditor.RegisterMask(PatchMaskId, IpcgbesMask.MaskSelectionModes.Binary);

            RefreshProperties();
        }

        protected PatchController Patch { get; set; }

        /// <summary>
        /// Resolved through Patch on every access, so it always reflects the library Patch
        /// currently holds.
        /// </summary>
        protected Acw.Titan.ICurveLibrary CurveLibrary { get { return Patch.TitanCurveLibrary; } }

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
        }

        /// <summary>
        /// Only clears PanTiltSwapped; the context attribute name, id, frozen and inverted
        /// properties and ContextControlInformation keep their values.
        /// </summary>
        protected override void RefreshProperties()
        {
            PanTiltSwapped = false;
        }

        public override void Reset()
        {
            RefreshProperties();
        }

        #endregion

        #region Handles

        #region Context Attribute

        /// <summary>
        /// Queryable by menu clients; filled from the picked control by
        /// SetContextControlInformation.
        /// </summary>
        [MenuProperty("ContextAttributeName", false, MenuAPIVisibility.Queryable)]
        private readonly MenuProperty<string> contextAttributeName = new MenuProperty<string>(String.Empty);
        public string ContextAttributeName
        {
            get { return contextAttributeName.Value; }
            set
            {
                contextAttributeName.Value = value;
            }
        }

        /// <summary>
        /// Starts at 16 until a context control is picked, then holds that control's Id.
        /// </summary>
        [MenuProperty("ContextAttributeId", false, MenuAPIVisibility.Queryable)]
        private readonly MenuProperty<int> contextAttributeId = new MenuProperty<int>(16);
        public int ContextAttributeId
        {
            get { return contextAttributeId.Value; }
            set
            {
                contextAttributeId.Value = value;
            }
        }

        /// <summary>
        /// The control that the context toggles, curve, limit and offset actions act on. It is null
        /// until a control is picked, and those actions skip their service call while it is null.
        /// </summary>
        public FixtureControlInformation ContextControlInformation { get; set; }
        #endregion

        #region Contex Attribute

        /// <summary>
        /// Looks up a control of the context fixture by id and makes it the context control; with
        /// no context fixture it does nothing.
        /// </summary>
        [MenuAction("SetAttributeForEditFromId", typeof(IntHandler))]
        public void SetAttributeForEditFromId(int controlId)
        {
            if (PatchSelection.ContextFixtureHandle != null)
            {
                try
                {
                    FixtureControlInformation info = null;

                    // Goes to the fixture service, which reports an unknown fixture as a
                    // FaultException; that fault is logged at Information level below and the
                    // context stays as it was.
                    info = Fixtures.TitanFixtures.GetFixtureControl(PatchSelection.ContextFixtureHandle.FixtureId, controlId);

                    SetContextControlInformation(info);
                }
                catch (FaultException<TitanFixtureNotFoundException> ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Information);
                }
            }
        }

        /// <summary>
        /// A null info is ignored, so the previous context control and its mirrored menu properties
        /// stay in place.
        /// </summary>
        private void SetContextControlInformation(FixtureControlInformation info)
        {
            if (info != null)
            {
                // Copies each field into its menu property so queryable clients see the picked
                // control's name, id, frozen and inverted state, and CurveList sees its curve.
                ContextControlInformation = info;
                ContextAttributeName = info.Name;
                ContextAttributeFrozen = info.Frozen;
                ContextAttributeInverted = info.Inverted;
                ContextAttributeId = info.Id;
                currentCurve = info.Curve;
            }
        }
        #endregion

        #region Invert

        /// <summary>
        /// Used when a control is picked from one of the attribute menus; a Tag that is not a
        /// FixtureControlInformation becomes null through "as" and leaves the context unchanged.
        /// </summary>
        [MenuAction("SetContextControlInformation", typeof(MenuItemHandler))]
        public void SetContextControlInformation(MenuItem item)
        {
            var info = item.Tag as FixtureControlInformation;

            SetContextControlInformation(info);
        }

        /// <summary>
        /// Builds one item per masked control of the context fixture, tagged with its
        /// FixtureControlInformation. Inverted controls get a second caption line and a highlight.
        /// With no context fixture the list is empty.
        /// </summary>
        [MenuAction("InvertMenuList", typeof(MenuItemsHandler))]
        public List<MenuItem> InvertMenuList()
        {
            List<MenuItem> menu = new List<MenuItem>();
            if (PatchSelection.ContextFixtureHandle != null)
            {
                IEnumerable<FixtureControlInformation> controls = Fixtures.TitanFixtures.GetFixtureControls(
                    PatchSelection.ContextFixtureHandle.FixtureId, maskEditor.GetAcwAttributeMask(PatchMaskId));

                foreach (var control in controls)
                {
                    MenuItem item = new MenuItem(control.Id.ToString(), control.Name, control.Name);
                    item.Tag = control;
                    if (control.Inverted)
                    {
                        item.Caption.Caption += "\nInverted";
                        item.Highlight = true;
                    }
                    menu.Add(item);
                }
            }
            return menu;
        }

        /// <summary>
        /// Flips the control's inverted state on every selected fixture, based on the Inverted
        /// value captured when the menu list was built.
        /// </summary>
        [MenuAction("ToggleAttributeInvert", "Invert Attribute")]
        public void ToggleAttributeInvert(MenuItem item)
        {
            var control = item.Tag as FixtureControlInformation;
            if (control != null)
            {
                Fixtures.SetFixtureControlInverted(PatchSelection.GetSelectedFixtureIds(), control.Id, !control.Inverted);
            }
            // Set even when the item carries no control, so the next pick starts a fresh
            // selection.
            PatchSelection.StartNewSelection = true;
        }

        /// <summary>
        /// Gets the numeric value of a control.
        /// This can be a control name or direct number.
        /// </summary>
        /// <param name="controlName"></param>
        /// <returns></returns>
        private int GetControlId(string controlName)
        {
            // Example: "12" is not an enum name, so TryParse gives 12; "abc" fails TryParse, which
            // leaves 0, so unknown names resolve to control id 0.
            int result = 0;
            // With a string argument IsDefined matches enum member names only, case-sensitively,
            // so numeric strings always fall through to TryParse.
            if (Enum.IsDefined(typeof(FixtureControlId), controlName))
            {
                result = (int)Enum.Parse(typeof(FixtureControlId), controlName);
            }
            else
            {
                int.TryParse(controlName, out result);
            }

            return result;
        }

        /// <summary>
        /// Signature that the menu binding uses to invoke IsFixtureControlInverted.
        /// </summary>
        public delegate bool IsFixtureControlInvertedHandler(FixtureHandle handle, string controlName, string propertyId);
        /// <summary>
        /// Queried if an attribute is inverted or not.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="controlName"></param>
        /// <param name="propertyId"></param>
        /// <returns></returns>
        [MenuAction("IsFixtureControlInverted", typeof(IsFixtureControlInvertedHandler))]
        public bool IsFixtureControlInverted(FixtureHandle handle, string controlName, string propertyId)
        {
            // A null handle and an unknown control both return false, so callers cannot tell "not
            // inverted" from "not found".
            if (handle == null)
            {
                return false;
            }

            int controlId = GetControlId(controlName);
            // Reads the handle's cached ControlMap rather than querying the fixture service, so
            // the answer is only as fresh as the handle.
            if (!handle.Info.ControlMap.ContainsKey(controlId))
            {
                return false;
            }

            bool value = handle.Info.ControlMap[controlId].ControlInfo.Inverted;
            // The property id is optional; when given, the same value is also published to that
            // menu property.
            if (!String.IsNullOrEmpty(propertyId))
            {
                Provider.SetProperty(propertyId, value);
            }
            return value;
        }

        /// <summary>
        /// Inverts fixture attributes.
        /// </summary>
        /// <param name="handles"></param>
        /// <param name="controlName"></param>
        /// <param name="invert"></param>
        public delegate void InvertFixtureControlsHandler(IEnumerable<Handle> handles, string controlName, bool invert);
        /// <summary>
        /// The annotation "Invert Attribute" describes this action; the explicit FixtureHandle
        /// range variable casts each element, so every handle passed must be a FixtureHandle or the
        /// cast throws.
        /// </summary>
        [MenuAction("InvertFixtureControls", "Invert Attribute")]
        public void InvertFixtureControls(IEnumerable<Handle> handles, string controlName, bool invert)
        {
            var fixtures = (from FixtureHandle handle in handles
                            select handle.TitanId).ToList();
            // The same invert value is applied to the named control on all listed fixtures; a name
            // that does not resolve targets control id 0.
            Fixtures.SetFixtureControlInverted(fixtures, GetControlId(controlName), invert);
        }
        #endregion

        #region Context Attribute Invert

        /// <summary>
        /// Mirrors the context control's Inverted flag for menu queries; written only by
        /// SetContextControlInformation.
        /// </summary>
        [MenuProperty("ContextAttributeInverted", false, MenuAPIVisibility.Queryable)]
        private readonly MenuProperty<bool> contextAttributeInverted = new MenuProperty<bool>(false);

        public bool ContextAttributeInverted
        {
            get
            {
                return contextAttributeInverted.Value;
            }
            set
            {
                contextAttributeInverted.Value = value;
            }
        }

        /// <summary>
        /// Flips the cached context control's inverted state on all selected fixtures, calling
        /// TitanFixtures directly rather than the Fixtures wrapper used by ToggleAttributeInvert.
        /// </summary>
        [MenuAction("ToggleContextAttributeInvert", "Invert Context Attribute")]
        public void ToggleContextAttributeInvert()
        {
            if (ContextControlInformation != null)
            {
                Fixtures.TitanFixtures.SetFixtureControlInverted(PatchSelection.GetSelectedFixtureIds(),
                    ContextControlInformation.Id, !ContextControlInformation.Inverted);
            }
            PatchSelection.StartNewSelection = true;
        }

        #endregion

        #region Freeze

        /// <summary>
        /// Like InvertMenuList, but each frozen control gets a "Frozen" line and a highlight, and
        /// an "All" item is placed first.
        /// </summary>
        [MenuAction("FreezeMenuList", typeof(MenuItemsHandler))]
        public List<MenuItem> FreezeMenuList()
        {
            List<MenuItem> menu = new List<MenuItem>();
            if (PatchSelection.ContextFixtureHandle != null)
            {
                // Becomes true if any listed control is frozen, not only when all are.
                bool freezeAll = false;

                IEnumerable<FixtureControlInformation> controls = Fixtures.TitanFixtures.GetFixtureControls(
                    PatchSelection.ContextFixtureHandle.FixtureId, maskEditor.GetAcwAttributeMask(PatchMaskId));

                foreach (var control in controls)
                {
                    MenuItem item = new MenuItem(control.Id.ToString(), control.Name, control.Name);
                    item.Tag = control;
                    if (control.Frozen)
                    {
                        item.Caption.Caption += "\nFrozen";
                        item.Highlight = true;
                        freezeAll = true;
                    }
                    menu.Add(item);
                }

                // Example: three controls with one frozen gives freezeAll true, so the item reads
                // "Unfreeze Fixture" and its Tag is true; ToggleAttributeFreeze then calls
                // FreezeFixtures with false.
                MenuItem allItem = new MenuItem("FreezeAll", "All", String.Format("{0} Fixture",
                    freezeAll ? "Unfreeze" : "Freeze"));
                allItem.Tag = freezeAll;
                allItem.Caption.DisplayStyle = DisplayStyles.IconOnly;
                menu.Insert(0, allItem);
            }
            return menu;
        }

        /// <summary>
        /// The "{0} {1}" description is filled by AnnotateContextDescription, e.g. "Freeze
        /// Fixtures" or "Unfreeze" plus the control name.
        /// </summary>
        [MenuAction("ToggleAttributeFreeze", "{0} {1}")]
        public void ToggleAttributeFreeze(MenuItem item)
        {
            // The "All" item is recognised by its id and a bool Tag; its Tag holds freezeAll, so
            // the fixtures are frozen when it is false and unfrozen when it is true.
            if (item.Id == "FreezeAll" && item.Tag is bool)
            {
                ActionScript.AnnotateContextDescription((bool)item.Tag ? "Unfreeze" : "Freeze", "Fixtures");
                Fixtures.TitanFixtures.FreezeFixtures(
                    PatchSelection.GetSelectedFixtureIds(), !(bool)item.Tag);
            }
            else
            {
                // Per-control items flip that control's frozen state on all selected fixtures,
                // based on the Frozen value captured when the list was built.
                var control = item.Tag as FixtureControlInformation;
                if (control != null)
                {
                    ActionScript.AnnotateContextDescription(control.Frozen ? "Unfreeze" : "Freeze", control.Name);
                    Fixtures.TitanFixtures.FreezeFixtureControl(PatchSelection.GetSelectedFixtureIds(), control.Id, !control.Frozen);
                }
            }
            PatchSelection.StartNewSelection = true;
        }

        /// <summary>
        /// Signature that the menu binding uses to invoke IsFixtureFrozen.
        /// </summary>
        public delegate bool IsFixtureFrozenHandler(FixtureHandle handle, string propertyId);
        /// <summary>
        /// Queried if a fixture is completely frozen.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        [MenuAction("IsFixtureFrozen", typeof(IsFixtureFrozenHandler))]
        public bool IsFixtureFrozen(FixtureHandle handle, string propertyId)
        {
            if (handle == null)
            {
                return false;
            }

            // True only if every cached control is frozen; All returns true on an empty sequence,
            // so a handle with no controls counts as frozen.
            bool result = (from FixtureControlStateInfo control in handle.Info.ControlMap.Values
                           select control.ControlInfo.Frozen).All(frozen => frozen);

            // When a property id is given, the result is also published to that menu property.
            if (!String.IsNullOrEmpty(propertyId))
            {
                Provider.SetProperty(propertyId, result);
            }
            return result;
        }

        /// <summary>
        /// Freezes fixtures.
        /// </summary>
        /// <param name="handles"></param>
        /// <param name="frozen"></param>
        public delegate void FreezeFixturesHandler(IEnumerable<Handle> handles, bool frozen);
        /// <summary>
        /// Fills the "{0} fixtures" description with Freeze or Unfreeze; each handle must be a
        /// FixtureHandle for the query's cast to succeed.
        /// </summary>
        [MenuAction("FreezeFixtures", "{0} fixtures")]
        public void FreezeFixtures(IEnumerable<Handle> handles, bool frozen)
        {
            ActionScript.AnnotateContextDescription(frozen ? "Freeze" : "Unfreeze");

            var fixtures = (from FixtureHandle handle in handles
                            select handle.TitanId).ToList();
            Fixtures.TitanFixtures.FreezeFixtures(fixtures, frozen);
        }
        #endregion

        #region Context Attribute Freeze

        /// <summary>
        /// Mirrors the context control's Frozen flag for menu queries; written only by
        /// SetContextControlInformation.
        /// </summary>
        [MenuProperty("ContextAttributeFrozen", false, MenuAPIVisibility.Queryable)]
        private readonly MenuProperty<bool> contextAttributeFrozen = new MenuProperty<bool>(false);

        public bool ContextAttributeFrozen
        {
            get
            {
                return contextAttributeFrozen.Value;
            }
            set
            {
                contextAttributeFrozen.Value = value;
            }
        }

        /// <summary>
        /// Flips the cached context control's frozen state on all selected fixtures; with no
        /// context control neither the description nor the service is touched.
        /// </summary>
        [MenuAction("ToggleContextAttributeFreeze", "{0} {1}")]
        public void ToggleContextAttributeFreeze()
        {
            if (ContextControlInformation != null)
            {
                ActionScript.AnnotateContextDescription(ContextControlInformation.Frozen ? "Unfreeze" : "Freeze", ContextControlInformation.Name);
                Fixtures.TitanFixtures.FreezeFixtureControl(PatchSelection.GetSelectedFixtureIds(),
                    ContextControlInformation.Id, !ContextControlInformation.Frozen);
            }
            PatchSelection.StartNewSelection = true;
        }
        #endregion

        #region Pan Tilt Swap

        /// <summary>
        /// Reflects the context fixture's swap state as loaded by UpdateSwapPanTilt;
        /// RefreshProperties clears it to false.
        /// </summary>
        public bool PanTiltSwapped
        {
            get { return panTiltSwapped.Value; }
            set
            {
                panTiltSwapped.Value = value;
            }
        }

        [MenuProperty("PanTiltSwapped", false, MenuAPIVisibility.Queryable)]
        private readonly MenuProperty<bool> panTiltSwapped = new MenuProperty<bool>(false);

        /// <summary>
        /// Sets, rather than toggles, the given swap state on the selected fixtures, with a fresh
        /// session token created for each call; nothing is sent for an empty selection.
        /// </summary>
        [MenuAction("SwapPanTilt", "Swap Pan And Tilt")]
        public void SwapPanTilt(bool swapped)
        {
            if (PatchSelection.SelectedFixtures.Count > 0)
            {
                Fixtures.SetFixturePanTiltSwapped(Patch.Session.CreateToken(), PatchSelection.GetSelectedFixtureIds(), swapped);
            }
            PatchSelection.StartNewSelection = true;
        }

        public delegate void SwapPanTiltFixturesHandler(IEnumerable<Handle> handles, bool swapped);
        /// <summary>
        /// Swaps pan and tilt.
        /// </summary>
        /// <param name="handles"></param>
        /// <param name="swapped"></param>
        [MenuAction("SwapPanTiltFixtures", "Swap Pan And Tilt")]
        public void SwapPanTiltFixtures(IEnumerable<Handle> handles, bool swapped)
        {
            var fixtures = (from FixtureHandle handle in handles
                            select handle.TitanId).ToList();
            Fixtures.SetFixturePanTiltSwapped(Patch.Session.CreateToken(), fixtures, swapped);
        }

        /// <summary>
        /// Queries the service for the context fixture's swap state; with no context fixture it
        /// falls back to false.
        /// </summary>
        [MenuAction("UpdateSwapPanTilt", typeof(VoidHandler))]
        public void UpdateSwapPanTilt()
        {
            if (PatchSelection.ContextFixtureHandle != null)
            {
                PanTiltSwapped = Fixtures.TitanFixtures.GetFixturePanTiltSwapped(PatchSelection.ContextFixtureHandle.FixtureId);
            }
            else
            {
                PanTiltSwapped = false;
            }
        }

        /// <summary>
        /// Signature that the menu binding uses to invoke IsFixturePanTiltSwapped.
        /// </summary>
        public delegate bool IsFixturePanTiltSwappedHandler(FixtureHandle handle, string propertyId);
        /// <summary>
        /// Queried if pan and tilt are swapped on a particular fixture.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        [MenuAction("IsFixturePanTiltSwapped", typeof(IsFixturePanTiltSwappedHandler))]
        public bool IsFixturePanTiltSwapped(FixtureHandle handle, string propertyId)
        {
            if (handle == null)
            {
                return false;
            }

            bool result = handle.Info.FixtureInfo.PanTiltSwapped;
            if (!String.IsNullOrEmpty(propertyId))
            {
                Provider.SetProperty(propertyId, result);
            }
            return result;
        }
        #endregion

        #region Curve

        /// <summary>
        /// Lists the masked controls of the context fixture. A control whose curve is neither
        /// "Linear" nor null/empty gets the curve name on a second line and a highlight.
        /// </summary>
        [MenuAction("CurveAttributeMenuList", typeof(MenuItemsHandler))]
        public List<MenuItem> CurveAttributeMenuList()
        {
            List<MenuItem> menu = new List<MenuItem>();
            if (PatchSelection.ContextFixtureHandle != null)
            {
                IEnumerable<FixtureControlInformation> controls = Fixtures.TitanFixtures.GetFixtureControls(
                    PatchSelection.ContextFixtureHandle.FixtureId, maskEditor.GetAcwAttributeMask(PatchMaskId));

                foreach (var control in controls)
                {
                    MenuItem item = new MenuItem(control.Id.ToString(), control.Name, control.Name);
                    item.Tag = control;
                    if (control.Curve != "Linear" && !String.IsNullOrEmpty(control.Curve))
                    {
                        item.Caption.Caption += "\n";
                        item.Caption.Caption += control.Curve;
                        item.Highlight = true;
                    }
                    menu.Add(item);
                }
            }
            return menu;
        }


        /// <summary>
        /// The first entry, id "-1" with a null Tag, stands for no curve; the rest carry each
        /// library curve's Id and are highlighted by name against currentCurve.
        /// </summary>
        [MenuAction("CurveList", typeof(MenuItemsHandler))]
        public List<MenuItem> CurveList()
        {
            List<MenuItem> menu = new List<MenuItem>();

            menu.Add(new MenuItem("-1", "No Curve", "No Curve") { Tag = null, Highlight = String.IsNullOrEmpty(currentCurve) });

            foreach (var curve in CurveLibrary.Curves)
            {
                MenuItem item = new MenuItem(curve.Id.ToString(), curve.Name, curve.Name);
                item.Tag = curve;
                if (curve.Name == currentCurve)
                {
                    item.Highlight = true;
                }
                menu.Add(item);
            }
            return menu;
        }

        [MenuAction("SetCurve", typeof(StringHandler))]
        public void SetCurve(string curveId)
        {
            // int.Parse throws on text that is not a number. The parsed id is then used as a
            // position in Curves, so this relies on each curve's Id matching its index there.
            var curveIndex = int.Parse(curveId);

            string curve = null;

            // Any negative id, such as the "-1" entry, leaves curve null so the control's curve is
            // cleared.
            if (curveIndex >= 0)
            {
                curve = CurveLibrary.Curves[curveIndex].Name;
            }

            // The curve is applied to every selected fixture's context control, and currentCurve
            // is updated only when that call is made.
            if (ContextControlInformation != null)
            {
                Fixtures.SetFixtureControlCurve(PatchSelection.GetSelectedFixtureIds(),
                    ContextControlInformation.Id, curve);
                currentCurve = curve;
            }
            PatchSelection.StartNewSelection = true;
        }
        #endregion

        #region Attribute Limit

        /// <summary>
        /// Lists the masked controls of the context fixture; a limit of -1 means that limit is
        /// unset, and only set limits are appended.
        /// </summary>
        [MenuAction("LimitAttributeMenuList", typeof(MenuItemsHandler))]
        public List<MenuItem> LimitAttributeMenuList()
        {
            List<MenuItem> menu = new List<MenuItem>();
            if (PatchSelection.ContextFixtureHandle != null)
            {
                IEnumerable<FixtureControlInformation> controls = Fixtures.TitanFixtures.GetFixtureControls(
                    PatchSelection.ContextFixtureHandle.FixtureId, maskEditor.GetAcwAttributeMask(PatchMaskId));

                foreach (var control in controls)
                {
                    MenuItem item = new MenuItem(control.Id.ToString(), control.Name, control.Name);
                    item.Tag = control;
                    // Example: UpperLimit 80.456 and LowerLimit -1 gives the caption line "Upper =
                    // 80.46" and a highlight, with no Lower line.
                    if (control.UpperLimit != -1 || control.LowerLimit != -1)
                    {
                        if (control.UpperLimit != -1)
                        {
                            item.Caption.Caption += "\n Upper = ";
                            item.Caption.Caption += Math.Round(control.UpperLimit,2).ToString();
                        }
                        if (control.LowerLimit != -1)
                        {
                            item.Caption.Caption += "\n Lower = ";
                            item.Caption.Caption += Math.Round(control.LowerLimit, 2).ToString();
                        }
                        item.Highlight = true;
                    }
                    menu.Add(item);
                }
            }
            return menu;
        }

        /// <summary>
        /// Skips changes authored by Owner, which is how SetLimitValueFromContext loads context
        /// values without writing them back. It also skips when the new value equals the context
        /// limit rounded to two places, e.g. 80.456 against 80.46. Otherwise it sends the upper
        /// limit (flag true) for all selected fixtures and updates the cache so the next compare
        /// matches.
        /// </summary>
        [MenuPropertyChanged("UpperLimitValue")]
        protected void UpperLimitValue_ValueChanged(object sender, EventArgs e)
        {
            var args = e as ActionParameterChangedEventArgs;

            if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner && ContextControlInformation != null && (float)Math.Round((decimal)ContextControlInformation.UpperLimit, 2, MidpointRounding.AwayFromZero) != UpperLimitValue)
            {
                Fixtures.SetFixtureControlLimit(PatchSelection.GetSelectedFixtureIds(),
                    ContextControlInformation.Id, true, UpperLimitValue);
                ContextControlInformation.UpperLimit = UpperLimitValue;
            }
        }

        /// <summary>
        /// Same guards as the upper limit handler, but sends the value with the upper flag false
        /// and updates the cached LowerLimit.
        /// </summary>
        [MenuPropertyChanged("LowerLimitValue")]
        protected void LowerLimitValue_ValueChanged(object sender, EventArgs e)
        {
            var args = e as ActionParameterChangedEventArgs;

            if (args != null && args.Author != MenuPropertyAuthorCredentials.Owner && ContextControlInformation != null && (float)Math.Round((decimal)ContextControlInformation.LowerLimit, 2, MidpointRounding.AwayFromZero) != LowerLimitValue)
            {
                Fixtures.SetFixtureControlLimit(PatchSelection.GetSelectedFixtureIds(),
                    ContextControlInformation.Id, false, LowerLimitValue);
                ContextControlInformation.LowerLimit = LowerLimitValue;
            }
        }

        /// <summary>
        /// Loads the context control's limits into the two value properties with Owner credentials,
        /// so the changed handlers ignore them.
        /// </summary>
        [MenuAction("SetLimitValueFromContext")]
        public void SetLimitValueFromContext()
        {
            if (ContextControlInformation != null)
            {
                upperLimitValue.SetValue(ContextControlInformation.UpperLimit,
                    MenuPropertyAuthorCredentials.Owner);
                lowerLimitValue.SetValue(ContextControlInformation.LowerLimit,
                    MenuPropertyAuthorCredentials.Owner);
            }
        }

        /// <summary>
        /// The flag picks the upper or lower limit; ContextControlInformation is not updated here,
        /// so the cached limits may differ from the fixtures afterwards.
        /// </summary>
        [MenuAction("SetLimitToCurrent")]
        public void SetLimitToCurrent(bool upperLimit)
        {
            if (ContextControlInformation != null)
            {
                Fixtures.SetFixtureControlLimitToCurrent(PatchSelection.GetSelectedFixtureIds(),
                        ContextControlInformation.Id, upperLimit);
            }
        }

        /// <summary>
        /// The flag picks which limit to remove; as with SetLimitToCurrent the cached limits are
        /// left as they were.
        /// </summary>
        [MenuAction("RemoveLimit")]
        public void RemoveLimit(bool upperLimit)
        {
            if (ContextControlInformation != null)
            {
                Fixtures.RemoveFixtureControlLimit(PatchSelection.GetSelectedFixtureIds(),
                        ContextControlInformation.Id, upperLimit);
            }
        }

        /// <summary>
        /// Range 0 to 100, enforced by CoerceCallback clamping, e.g. 120 becomes 100 and -5 becomes
        /// 0; default 100.
        /// </summary>
        [MenuProperty("UpperLimitValue")]
        protected readonly MenuProperty<float> upperLimitValue = new MenuProperty<float>(100)
        {
            DisplayName = "Upper Limit Value",
            FormatString = "0.##",
            DefaultValue = 100,
            MinValue = 0,
            MaxValue = 100,
            CoerceCallback = v => Math.Max(0, Math.Min(100, v))
        };
        public float UpperLimitValue
        {
            get
            {
                return upperLimitValue.Value;
            }
            set
            {
                upperLimitValue.Value = value;
            }
        }
        /// <summary>
        /// Same 0 to 100 clamp as the upper value, with a default of 0.
        /// </summary>
        [MenuProperty("LowerLimitValue")]
        protected readonly MenuProperty<float> lowerLimitValue = new MenuProperty<float>(0)
        {
            DisplayName = "Lower Limit Value",
            FormatString = "0.##",
            DefaultValue = 0,
            MinValue = 0,
            MaxValue = 100,
            CoerceCallback = v => Math.Max(0, Math.Min(100, v))
        };
        public float LowerLimitValue
        {
            get
            {
                return lowerLimitValue.Value;
            }
            set
            {
                lowerLimitValue.Value = value;
            }
        }
        #endregion

        #region Attribute Offset

        /// <summary>
        /// Signature that the menu binding uses to invoke HasFixtureControlOffset.
        /// </summary>
        public delegate bool HasFixtureControlOffsetHandler(FixtureHandle handle, string controlName, string propertyId);
        /// <summary>
        /// Checks if the specified fixture attribute has an offset.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="controlName"></param>
        /// <param name="propertyId"></param>
        /// <returns></returns>
        [MenuAction("HasFixtureControlOffset", typeof(HasFixtureControlOffsetHandler))]
        public bool HasFixtureControlOffset(FixtureHandle handle, string controlName, string propertyId)
        {
            if (handle == null)
            {
                return false;
            }

            int controlId = GetControlId(controlName);
            if (!handle.Info.ControlMap.ContainsKey(controlId))
            {
                return false;
            }

            float value = handle.Info.ControlMap[controlId].ControlInfo.Offset;
            if (!String.IsNullOrEmpty(propertyId))
            {
                Provider.SetProperty(propertyId, value);
            }
            return value != 0;
        }

        public delegate void OffsetFixtureControlsHandler(IEnumerable<Handle> handles, string controlName, float offsetValue);
        /// <summary>
        /// Each handle must be a FixtureHandle; an offset of exactly 0 removes the offset rather
        /// than storing zero.
        /// </summary>
        [MenuAction("OffsetFixtureControls", typeof(OffsetFixtureControlsHandler))]
        public void OffsetFixtureControls(IEnumerable<Handle> handles, string controlName, float offsetValue)
        {
            var fixtures = (from FixtureHandle handle in handles
                            select handle.TitanId).ToList();
            if (offsetValue == 0)
            {
                Fixtures.RemoveFixtureControlOffset(fixtures, GetControlId(controlName));
            }
            else
            {
                Fixtures.SetFixtureControlOffset(fixtures, GetControlId(controlName), offsetValue);
            }
        }

        /// <summary>
        /// Lists the masked controls of the context fixture; a non-zero offset is shown rounded to
        /// two places, e.g. 3.456 as "Offset = 3.46", and highlighted.
        /// </summary>
        [MenuAction("OffsetAttributeMenuList", typeof(MenuItemsHandler))]
        public List<MenuItem> OffsetAttributeMenuList()
        {
            List<MenuItem> menu = new List<MenuItem>();
            if (PatchSelection.ContextFixtureHandle != null)
            {
                IEnumerable<FixtureControlInformation> controls = Fixtures.TitanFixtures.GetFixtureControls(
                    PatchSelection.ContextFixtureHandle.FixtureId, maskEditor.GetAcwAttributeMask(PatchMaskId));

                foreach (var control in controls)
                {
                    MenuItem item = new MenuItem(control.Id.ToString(), control.Name, control.Name);
                    item.Tag = control;
                    if (control.Offset != 0)
                    {
                        item.Caption.Caption += "\n Offset = ";
                        item.Caption.Caption += Math.Round(control.Offset, 2).ToString();
                        item.Highlight = true;
                    }
                    menu.Add(item);
                }
            }
            return menu;
        }


        /// <summary>
        /// Assigning through OffsetValue rounds the value first; if this raises
        /// OffsetValue_ValueChanged, the rounded context offset already equals OffsetValue and
        /// nothing is sent.
        /// </summary>
        [MenuAction("SetContextControlOffsetInformation", typeof(VoidHandler))]
        public void SetContextControlOffsetInformation()
        {
            if (ContextControlInformation != null)
            {
                OffsetValue = ContextControlInformation.Offset;
            }
        }
        [MenuProperty("OffsetValue")]
        protected readonly MenuProperty<float> offsetValue = new MenuProperty<float>(0);

        public float OffsetValue
        {
            get
            {
                return offsetValue.Value;
            }
            set
            {
                // Rounds to two places away from zero via decimal, e.g. 12.345 becomes 12.35. The
                // stored value is only written when it differs, which avoids a redundant change.
                var newValue = (float)Math.Round((decimal)value, 2, MidpointRounding.AwayFromZero);
                if (offsetValue.Value != newValue)
                {
                    offsetValue.Value = newValue;
                }
            }
        }

        [MenuPropertyChanged("OffsetValue")]
        protected void OffsetValue_ValueChanged(object sender, EventArgs args)
        {
            // Unlike the limit handlers this has no author check and relies only on the comparison
            // against the rounded context offset to skip loaded values.
            if (ContextControlInformation != null && (float)Math.Round(ContextControlInformation.Offset, 2, MidpointRounding.AwayFromZero) != OffsetValue)
            {
                // Zero removes the offset on the selected fixtures instead of setting it to 0,
                // matching OffsetFixtureControls.
                if (OffsetValue == 0)
                {
                    Fixtures.RemoveFixtureControlOffset(PatchSelection.GetSelectedFixtureIds(),
                       ContextControlInformation.Id);
                }
                else
                {
                    Fixtures.SetFixtureControlOffset(PatchSelection.GetSelectedFixtureIds(),
                        ContextControlInformation.Id, OffsetValue);
                }
                // Caches the new offset so later comparisons and
                // SetContextControlOffsetInformation see it.
                ContextControlInformation.Offset = OffsetValue;
            }
        }

        /// <summary>
        /// Only the sign of value matters and each call steps by 0.05, e.g. 0.10 becomes 0.15 after
        /// rounding. Raising requires the current value below 100, lowering requires it above -100
        /// and at most 100, and a value of 0 does nothing.
        /// </summary>
        [MenuAction("IncrementOffsetValue", typeof(FloatHandler))]
        public void IncrementOffsetValue(float value)
        {
            if (value > 0 && OffsetValue < 100)
            {
                OffsetValue += 0.05f;
            }
            else if (value < 0 && OffsetValue > -100 && OffsetValue <= 100)
            {
                OffsetValue -= 0.05f;
            }
        }

        #endregion

        #region Reset

        /// <summary>
        /// Resets all selected fixtures; nothing is sent for an empty selection, and
        /// StartNewSelection is left unchanged here.
        /// </summary>
        [MenuAction("ResetFixtures", typeof(VoidHandler))]
        public void ResetFixtures()
        {
            var fixtures = PatchSelection.GetSelectedFixtureIds();
            if (fixtures.Count > 0)
            {
                Fixtures.ResetFixtures(fixtures);
            }
        }
        #endregion

        #endregion
    }
}
