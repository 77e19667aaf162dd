/*
 * Menu actions and properties for patch-level editing of the fixtures held in a dedicated
 * "PatchSelection" selection. The editor lists the masked controls of the selection's context
 * fixture as menu items, each tagged with its FixtureControlInformation. It applies invert,
 * freeze, pan/tilt swap, curve, limit, offset and reset changes to every selected fixture through
 * the fixture controller. Choosing a control makes it the context control and copies its name, id,
 * flags and curve into menu properties. The limit and offset change handlers compare edited values
 * against that cached context control and send only differences, then update the cache.
 * Handle-based variants resolve a control name through GetControlId and act on the handles passed
 * in instead of the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.General.Utilities;
using Weltezo.General.ExceptionHandling;
using Weltezo.Personality.Acw;
using Weltezo.Personality.Acw.Editors;
using Weltezo.Personality.Acw.Editors.Handles;
using Weltezo.Personality.Acw.Editors.Selection;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Notifications;

namespace Weltezo.Titan.Controllers
{
	[MenuProvider("Programmer.Editor.Fixtures.Patch")]
	public class PatchEditor : ProgrammerEditorItem
	{
		/// <summary>
		/// Mask id registered in the constructor; every attribute menu list filters the context
		/// fixture's controls through this mask, so it must be registered before any list is built.
		/// </summary>
		const string PatchMaskId = "Patch";

		private MaskController maskEditor;
		
		/// <summary>
		/// Selection owned by this editor and registered with the selection controller; all context
		/// lookups and selected fixture ids below come from it rather than from the selection
		/// passed to the base class.
		/// </summary>
		private readonly FixtureSelectionEditor PatchSelection;

		[MenuPropertyConverter("OffsetConverter")]
		private readonly OffsetConverter OffsetConverter = new OffsetConverter("%", 2);

		[MenuProperty("ContextAttributeName", false)]
		private readonly MenuProperty<string> contextAttributeName = new MenuProperty<string>(string.Empty);

		[MenuProperty("ContextAttributeId", false)]
		private readonly MenuProperty<int> contextAttributeId = new MenuProperty<int>(16);

		[MenuProperty("ContextAttributeInverted", false)]
		private readonly MenuProperty<bool> contextAttributeInverted = new MenuProperty<bool>(false);

		[MenuProperty("ContextAttributeFrozen", false)]
		private readonly MenuProperty<bool> contextAttributeFrozen = new MenuProperty<bool>(false);

		[MenuProperty("PanTiltSwapped", false)]
		private readonly MenuProperty<bool> panTiltSwapped = new MenuProperty<bool>(false);

		/// <summary>
		/// Curve name of the context control, set when the context changes and after SetCurve;
		/// CurveList highlights the library entry with this exact name.
		/// </summary>
		private string currentCurve;

		/// <summary>
		/// The coerce callback clamps any written value into 0..100, so 120 becomes 100 and -5
		/// becomes 0.
		/// </summary>
		[MenuProperty("UpperLimitValue", false)]
		protected readonly MenuProperty<float> upperLimitValue = new MenuProperty<float>(100)
		{
			DisplayName = "Upper Limit Value",
			FormatString = "0.##",
			DefaultValue = 100,
			MinValue = 0,
			MaxValue = 100,
			CoerceCallback = v => Math.Max(0, Math.Min(100, v))
		};

		[MenuProperty("LowerLimitValue", false)]
		protected readonly MenuProperty<float> lowerLimitValue = new MenuProperty<float>(0)
		{
			DisplayName = "Lower Limit Value",
			FormatString = "0.##",
			DefaultValue = 0,
			MinValue = 0,
			MaxValue = 100,
			CoerceCallback = v => Math.Max(0, Math.Min(100, v))
		};

		[MenuProperty("OffsetValue", false)]
		protected readonly MenuProperty<float> offsetValue = new MenuProperty<float>(0);


		public PatchEditor(FixtureController fixtures, ContextFixtureSelectionEditor selection, MaskController maskEditor, HandleController handles, FixtureSelectionController selectionController, PatchController patchController) : base(fixtures, selection)
		{
			// Patch is assigned before anything else reads CurveLibrary or a session token through
			// it.
			this.maskEditor = maskEditor;
			this.Patch = patchController;

			// The selection is created and registered under the same name before the editor
			// registers itself as a provider, so menu actions see it from the start.
			this.PatchSelection = new FixtureSelectionEditor("PatchSelection", handles, fixtures, selectionController.History);
			selectionController.RegisterSelection("PatchSelection", this.PatchSelection);

			this.RegisterInterfaces();

			this.maskEditor.RegisterMask(PatchMaskId, IpcgbesMask.MaskSelectionModes.Binary);
			// Clears PanTiltSwapped so a new editor starts with an unswapped display.
			this.RefreshProperties();
		}

		protected PatchController Patch { get; set; }

		/// <summary>
		/// Read through Patch on every access, so it reflects whatever library the patch controller
		/// holds at that moment.
		/// </summary>
		protected ICurveLibrary CurveLibrary
		{
			get { return this.Patch.TitanCurveLibrary; }
		}

		public override void RegisterInterfaces()
		{
			Provider.RegisterProvider(this);
		}

		/// <summary>
		/// Only PanTiltSwapped is cleared; the context control and its copied properties stay as
		/// they were.
		/// </summary>
		protected override void RefreshProperties()
		{
			this.PanTiltSwapped = false;
		}

		public override void Reset()
		{
			this.RefreshProperties();
		}

		#region Attribute Control
		#region Set Context Control Editor

		/// <summary>
		/// Does nothing without a context fixture. A not-found fault from the fixture service is
		/// logged at Information level and swallowed, leaving the previous context in place; other
		/// exceptions propagate.
		/// </summary>
		[MenuAction("SetAttributeForEditFromId", typeof(IntHandler))]
		public void SetAttributeForEditFromId(int controlId)
		{
			if (this.PatchSelection.ContextFixtureHandle != null)
			{
                try
                {
                    FixtureControlInformation info = null;
                    info = this.Fixtures.TitanFixtures.GetFixtureControl(this.PatchSelection.ContextFixtureHandle.FixtureId, controlId);
                    this.SetContextControlInformation(info);
                }
                catch (System.ServiceModel.FaultException<TitanFixtureNotFoundException> ex)
                {
                    ExceptionManager.LogException(ex,System.Diagnostics.TraceEventType.Information);
                }
			}
		}

		/// <summary>
		/// A null info is ignored so the current context survives. The stored object is the one the
		/// limit and offset handlers later update in place.
		/// </summary>
		private void SetContextControlInformation(FixtureControlInformation info)
		{
			if (info != null)
			{
				this.ContextControlInformation = info;
				this.ContextAttributeName = info.Name;
				this.ContextAttributeFrozen = info.Frozen;
				this.ContextAttributeInverted = info.Inverted;
				this.ContextAttributeId = info.Id;
				this.currentCurve = info.Curve;
			}
		}

		public string ContextAttributeName
		{
			get { return this.contextAttributeName.Value; }
			set { this.contextAttributeName.Value = value; }
		}

		public int ContextAttributeId
		{
			get { return this.contextAttributeId.Value; }
			set { this.contextAttributeId.Value = value; }
		}

		public FixtureControlInformation ContextControlInformation { get; set; }

		/// <summary>
		/// Expects the item's Tag to be a FixtureControlInformation, as set by the menu lists; any
		/// other tag yields null and changes nothing.
		/// </summary>
		[MenuAction("SetContextControlInformation", typeof(MenuItemHandler))]
		public void SetContextControlInformation(MenuItem item)
		{
			var info = item.Tag as FixtureControlInformation;
			this.SetContextControlInformation(info);
		}

		/// <summary>
		/// One item per masked control of the context fixture, with the control id as item id and
		/// the info as Tag; the list is empty when there is no context fixture.
		/// </summary>
		[MenuAction("InvertMenuList", typeof(MenuItemsHandler))]
		public List<MenuItem> InvertMenuList()
		{
			var menuItems = new List<MenuItem>();

			if (this.PatchSelection.ContextFixtureHandle != null)
			{
                List<FixtureControlInformation> attr = this.Fixtures.TitanFixtures.GetFixtureControls(this.PatchSelection.ContextFixtureHandle.FixtureId, this.maskEditor.GetAcwAttributeMask(PatchMaskId));

				foreach (FixtureControlInformation c in attr)
				{
					var item = new MenuItem(c.Id.ToString(), c.Name, c.Name) {Tag = c};
					
					// Inverted controls get a second caption line and a highlight so their state
					// shows in the menu.
					if (c.Inverted)
					{
                        item.Caption.Caption += "\nInverted";
						item.Highlight = true;
					}

					menuItems.Add(item);
				}
			}

			return menuItems;
		}

		/// <summary>
		/// Sends the negation of the clicked control's flag as it was when the list was built, so
		/// every selected fixture ends with the same value even if they differed before.
		/// </summary>
		[MenuAction("ToggleAttributeInvert", "Invert Attribute")]
		public void ToggleAttributeInvert(MenuItem item)
		{
			FixtureControlInformation info = item.Tag as FixtureControlInformation;

			if (info != null)
			{
				this.Fixtures.SetFixtureControlInverted(this.Patch.Session.CreateToken(null),
														this.PatchSelection.GetSelectedFixtureIds(),
														info.Id,
														!info.Inverted);
			}

			// Set even when the tag was not a control info, so the next selection replaces the
			// current one.
			this.PatchSelection.StartNewSelection = true;
		}

		/// <summary>
		/// A name matching a FixtureControlId member gives that member's value; otherwise the text
		/// is parsed as an integer. For example "12" gives 12, and text that is neither gives 0
		/// because TryParse sets the out value to 0 on failure.
		/// </summary>
		private int GetControlId(string controlName)
		{
			int controlId = 0;

			if (System.Enum.IsDefined(typeof(FixtureControlId), controlName))
			{
                controlId = (int)Enum.Parse(typeof(FixtureControlId), controlName);
			}
            else
            {
                int.TryParse(controlName, out controlId);
            }
			return controlId;
		}

		/// <summary>
		/// Answers from the handle's cached control map without querying the service; null handles
		/// and controls missing from the map give false.
		/// </summary>
		public delegate bool IsFixtureControlInvertedHandler(FixtureHandle handle, string controlName, string propertyId);
		[MenuAction("IsFixtureControlInverted", typeof(IsFixtureControlInvertedHandler))]
		public bool IsFixtureControlInverted(FixtureHandle handle, string controlName, string propertyId)
		{
			if (handle == null)
			{
				return false;
			}

			var controlId = this.GetControlId(controlName);

			if (!handle.Info.ControlMap.ContainsKey(controlId))
			{
				return false;
			}

			var flag = handle.Info.ControlMap[controlId].ControlInfo.Inverted;
            
            // When a property id is given, the flag is also pushed into that menu property so a
            // bound control can show it.
            if (!String.IsNullOrEmpty(propertyId))
			{
				Provider.SetProperty(propertyId, flag);
			}

			return flag;
		}

		public delegate void InvertFixtureControlsHandler(IEnumerable<Handle> handles, string controlName, bool invert);
		[MenuAction("InvertFixtureControls", "Invert Fixture Controls")]
		public void InvertFixtureControls(IEnumerable<Handle> handles, string controlName, bool invert)
		{
			// The typed range variable casts each handle, so any handle that is not a
			// FixtureHandle throws InvalidCastException.
			List<int> ids = (from FixtureHandle handle in handles
							 select handle.TitanId).ToList();

			this.Fixtures.SetFixtureControlInverted(this.Patch.Session.CreateToken(null), ids, this.GetControlId(controlName), invert);
		}

		public bool ContextAttributeInverted
		{
			get { return this.contextAttributeInverted.Value; }
			set { this.contextAttributeInverted.Value = value; }
		}

		/// <summary>
		/// Negates the inverted flag stored on the context control and applies it to all selected
		/// fixtures; does nothing to fixtures without a context control.
		/// </summary>
		[MenuAction("ToggleContextAttributeInvert", "invert context attribute")]
		public void ToggleContextAttributeInvert()
		{
			if (this.ContextControlInformation != null)
			{
				this.Fixtures.TitanFixtures.SetFixtureControlInverted(this.Fixtures.Session.CreateToken(null),
															   this.PatchSelection.GetSelectedFixtureIds(),
															   this.ContextControlInformation.Id,
															   !this.ContextControlInformation.Inverted);
			}

			this.PatchSelection.StartNewSelection = true;
		}
		#endregion

		#region Freeze Attributes

		/// <summary>
		/// Builds the same per-control list as InvertMenuList, marking frozen controls, then
		/// inserts a "FreezeAll" title item at the top. Its Tag records whether any control is
		/// frozen: with one of three controls frozen the caption reads "Unfreeze Fixture" and the
		/// Tag is true.
		/// </summary>
		[MenuAction("FreezeMenuList", typeof(MenuItemsHandler))]
		public List<MenuItem> FreezeMenuList()
		{
			var menuItems = new List<MenuItem>();

			if (this.PatchSelection.ContextFixtureHandle != null)
			{
				var anyFrozen = false;

                List<FixtureControlInformation> attr = this.Fixtures.TitanFixtures.GetFixtureControls(this.PatchSelection.ContextFixtureHandle.FixtureId, this.maskEditor.GetAcwAttributeMask(PatchMaskId));

				foreach (FixtureControlInformation c in attr)
				{
					var item = new MenuItem(c.Id.ToString(), c.Name, c.Name) {Tag = c};
					
					if (c.Frozen)
					{
                        item.Caption.Caption += "\nFrozen";
						item.Highlight = true;
						anyFrozen = true;
					}

					menuItems.Add(item);
				}

				var actionItem = new MenuItem("FreezeAll", "All", string.Format("{0} Fixture", anyFrozen ? "Unfreeze" : "Freeze"));
                actionItem.Tag = anyFrozen;
				actionItem.Caption.DisplayStyle = DisplayStyles.Title;
				menuItems.Insert(0, actionItem);
			}

			return menuItems;
		}

		/// <summary>
		/// A "FreezeAll" item with a bool Tag freezes or unfreezes whole fixtures, where Tag true
		/// means unfreeze. Any other item with a control-info Tag toggles that single control on
		/// all selected fixtures.
		/// </summary>
		[MenuAction("ToggleAttributeFreeze", "{0} {1}")]
		public void ToggleAttributeFreeze(MenuItem item)
		{
			if (item.Id == "FreezeAll" && item.Tag is bool)
			{
				// The annotation supplies the verb and the target for the action's description.
				ActionScript.AnnotateContextDescription(((bool)item.Tag ? "Unfreeze" : "Freeze"), "Fixtures");
				this.Fixtures.TitanFixtures.FreezeFixtures(this.Fixtures.Session.CreateToken(null),
				                                           this.PatchSelection.GetSelectedFixtureIds(),
				                                           !(bool) item.Tag);
			}
			else
			{
				var info = item.Tag as FixtureControlInformation;

				if (info != null)
				{
					ActionScript.AnnotateContextDescription((info.Frozen ? "Unfreeze" : "Freeze"), info.Name);

					this.Fixtures.TitanFixtures.FreezeFixtureControl(this.Fixtures.Session.CreateToken(null),
					                                                 this.PatchSelection.GetSelectedFixtureIds(),
					                                                 info.Id,
					                                                 !info.Frozen);
				}
			}

			this.PatchSelection.StartNewSelection = true;
		}

		public bool ContextAttributeFrozen
		{
			get { return this.contextAttributeFrozen.Value; }
			set { this.contextAttributeFrozen.Value = value; }
		}

		[MenuAction("ToggleContextAttributeFreeze", "{0} {1}")]
		public void ToggleContextAttributeFreeze()
		{
			if (this.ContextControlInformation != null)
			{
				ActionScript.AnnotateContextDescription((this.ContextControlInformation.Frozen ? "Unfreeze" : "Freeze"), this.ContextControlInformation.Name);

				this.Fixtures.TitanFixtures.FreezeFixtureControl(this.Fixtures.Session.CreateToken(null),
				                                          this.PatchSelection.GetSelectedFixtureIds(),
				                                          this.ContextControlInformation.Id,
				                                          !this.ContextControlInformation.Frozen);
			}

			this.PatchSelection.StartNewSelection = true;
		}

		/// <summary>
		/// True only if every control in the cached map is frozen; a handle with an empty control
		/// map also gives true, since All holds on an empty set.
		/// </summary>
		public delegate bool IsFixtureFrozenHandler(FixtureHandle handle, string propertyId);
		[MenuAction("IsFixtureFrozen", typeof(IsFixtureFrozenHandler))]
		public bool IsFixtureFrozen(FixtureHandle handle, string propertyId)
		{
			if (handle == null)
			{
				return false;
			}

			var flag = handle.Info.ControlMap.Values.All(c => c.ControlInfo.Frozen);

            if (!String.IsNullOrEmpty(propertyId))
			{
				Provider.SetProperty(propertyId, flag);
			}
			return flag;
		}

		/// <summary>
		/// Freezes or unfreezes whole fixtures for the given handles, with the description built
		/// from a single verb.
		/// </summary>
		[MenuAction("FreezeFixtures", "{0} fixtures")]
		public void FreezeFixtures(IEnumerable<Handle> handles, bool frozen)
		{
			ActionScript.AnnotateContextDescription((frozen ? "Freeze" : "Unfreeze"));

			List<int> ids = (from FixtureHandle handle in handles
							 select handle.TitanId).ToList();

			this.Fixtures.TitanFixtures.FreezeFixtures(this.Fixtures.Session.CreateToken(null), ids, frozen);
		}
		#endregion

		#region Pan Tilt Swap
		public bool PanTiltSwapped
		{
			get { return this.panTiltSwapped.Value; }
			set { this.panTiltSwapped.Value = value; }
		}

		/// <summary>
		/// Sets the given value rather than toggling, and only calls the service when at least one
		/// fixture is selected.
		/// </summary>
		[MenuAction("SwapPanTilt", "Swap Pan And Tilt")]
		public void SwapPanTilt(bool swapped)
		{
			if (this.PatchSelection.SelectedFixtures.Count > 0)
			{
				this.Fixtures.SetFixturePanTiltSwapped(this.Patch.Session.CreateToken(null),
				                                       this.PatchSelection.GetSelectedFixtureIds(),
				                                       swapped);
			}

			this.PatchSelection.StartNewSelection = true;
		}

		public delegate void SwapPanTiltFixturesHandler(IEnumerable<Handle> handles, bool swapped);

		[MenuAction("SwapPanTiltFixtures", "Swap Pan And Tilt")]
		public void SwapPanTiltFixtures(IEnumerable<Handle> handles, bool swapped)
		{
			List<int> ids = (from FixtureHandle handle in handles
							 select handle.TitanId).ToList();

			this.Fixtures.SetFixturePanTiltSwapped(this.Patch.Session.CreateToken(null), ids, swapped);
		}

		/// <summary>
		/// Refreshes the menu property from the service for the context fixture, or resets it to
		/// false when there is none.
		/// </summary>
		[MenuAction("UpdateSwapPanTilt", typeof(VoidHandler))]
		public void UpdateSwapPanTilt()
		{
			if (this.PatchSelection.ContextFixtureHandle != null)
			{
				this.PanTiltSwapped = this.Fixtures.TitanFixtures.GetFixturePanTiltSwapped(this.PatchSelection.ContextFixtureHandle.FixtureId);
			}
			else
			{
				this.PanTiltSwapped = false;
			}
		}

		/// <summary>
		/// Reads the cached fixture info on the handle, not the service, and optionally mirrors the
		/// value into a menu property.
		/// </summary>
		public delegate bool IsFixturePanTiltSwappedHandler(FixtureHandle handle, string propertyId);
		[MenuAction("IsFixturePanTiltSwapped", typeof(IsFixturePanTiltSwappedHandler))]
		public bool IsFixturePanTiltSwapped(FixtureHandle handle, string propertyId)
		{
			if (handle == null)
			{
				return false;
			}

			var flag = handle.Info.FixtureInfo.PanTiltSwapped;

            if (!String.IsNullOrEmpty(propertyId))
			{
				Provider.SetProperty(propertyId, flag);
			}

			return flag;

		}

		#endregion
		#region Curves
		[MenuAction("CurveAttributeMenuList", typeof(MenuItemsHandler))]
		public List<MenuItem> CurveAttributeMenuList()
		{
			var menuItems = new List<MenuItem>();

			if (this.PatchSelection.ContextFixtureHandle != null)
			{
                List<FixtureControlInformation> attr = this.Fixtures.TitanFixtures.GetFixtureControls(this.PatchSelection.ContextFixtureHandle.FixtureId, 
                    this.maskEditor.GetAcwAttributeMask(PatchMaskId));

				foreach (FixtureControlInformation c in attr)
				{
					var item = new MenuItem(c.Id.ToString(), c.Name, c.Name) {Tag = c};
					
					// Controls using "Linear" or an empty curve name count as unshaped; any other
					// curve is named on a second caption line and highlighted.
					if (c.Curve != "Linear" && c.Curve != "")
					{
                        item.Caption.Caption += "\n";
                        item.Caption.Caption += c.Curve;
						item.Highlight = true;
					}

					menuItems.Add(item);
				}
			}

			return menuItems;
		}

		[MenuAction("CurveList", typeof(MenuItemsHandler))]
		public List<MenuItem> CurveList()
		{
			var menuItems = new List<MenuItem>();

			// Lists every curve in the library, with the curve id as item id, so SetCurve can
			// parse it back.
			foreach (CurveInformation c in this.CurveLibrary.Curves)
			{
				var item = new MenuItem(c.Id.ToString(), c.Name, c.Name) {Tag = c};
				
				if (c.Name == this.currentCurve)
				{
					item.Highlight = true;
				}

				menuItems.Add(item);
			}

			return menuItems;
		}

		/// <summary>
		/// The id must be numeric, because int.Parse throws on other text, and it is looked up in
		/// Curves before the context check. The fixtures receive the curve's name, not its id.
		/// </summary>
		[MenuAction("SetCurve", typeof(StringHandler))]
		public void SetCurve(string curveId)
		{
			var id = int.Parse(curveId);
			var info = this.CurveLibrary.Curves[id];

			if (this.ContextControlInformation != null)
			{
				this.Fixtures.SetFixtureControlCurve(this.PatchSelection.GetSelectedFixtureIds(), this.ContextControlInformation.Id, info.Name);
				// Updated only after a send, so CurveList keeps highlighting the last applied
				// curve.
				this.currentCurve = info.Name;
			}

			this.PatchSelection.StartNewSelection = true;
		}

		#endregion

		#region Limits
		[MenuAction("LimitAttributeMenuList", typeof(MenuItemsHandler))]
		public List<MenuItem> LimitAttributeMenuList()
		{
			var menuItems = new List<MenuItem>();

			if (this.PatchSelection.ContextFixtureHandle != null)
			{
                List<FixtureControlInformation> attr = this.Fixtures.TitanFixtures.GetFixtureControls(this.PatchSelection.ContextFixtureHandle.FixtureId, 
                    this.maskEditor.GetAcwAttributeMask(PatchMaskId));

				foreach (FixtureControlInformation c in attr)
				{
					var item = new MenuItem(c.Id.ToString(), c.Name, c.Name) {Tag = c};
					
					// A limit of -1 means that limit is not set. Set limits are shown rounded to
					// two places, so an upper limit of 75.456 appears as "Upper = 75.46".
					if (c.UpperLimit != -1 || c.LowerLimit != -1)
					{
						if (c.UpperLimit != -1)
						{
                            item.Caption.Caption += "\n Upper = ";
                            item.Caption.Caption += Math.Round(c.UpperLimit, 2);
						}

						if (c.LowerLimit != -1)
						{
                            item.Caption.Caption += "\n Lower = ";
                            item.Caption.Caption += Math.Round(c.LowerLimit, 2);
						}

						item.Highlight = true;
					}

					menuItems.Add(item);
				}
			}

			return menuItems;
		}

		/// <summary>
		/// Writes with Owner credentials so the limit change handlers below skip these writes and
		/// send nothing back to the fixtures.
		/// </summary>
		[MenuAction("SetLimitValueFromContext")]
		public void SetLimitValueFromContext()
		{
			if (this.ContextControlInformation != null)
			{
				this.upperLimitValue.SetValue(this.ContextControlInformation.UpperLimit, MenuPropertyAuthorCredentials.Owner);
				this.lowerLimitValue.SetValue(this.ContextControlInformation.LowerLimit, MenuPropertyAuthorCredentials.Owner);
			}
		}

		/// <summary>
		/// The flag chooses which limit, upper or lower, is taken from the current value of the
		/// selected fixtures' context control.
		/// </summary>
		[MenuAction("SetLimitToCurrent")]
		public void SetLimitToCurrent(bool upperLimit)
		{
			if (this.ContextControlInformation != null)
			{
				this.Fixtures.SetFixtureControlLimitToCurrent(this.PatchSelection.GetSelectedFixtureIds(), this.ContextControlInformation.Id, upperLimit);
			}
		}

		/// <summary>
		/// Removes the upper limit when the flag is true, otherwise the lower one, for the context
		/// control on all selected fixtures.
		/// </summary>
		[MenuAction("RemoveLimit")]
		public void RemoveLimit(bool upperLimit)
		{
			if (this.ContextControlInformation != null)
			{
				this.Fixtures.RemoveFixtureControlLimit(this.PatchSelection.GetSelectedFixtureIds(), this.ContextControlInformation.Id, upperLimit);
			}
		}

		public float UpperLimitValue
		{
			get { return this.upperLimitValue.Value; }
			set { this.upperLimitValue.Value = value; }
		}

		/// <summary>
		/// Acts only on edits not authored by the owner, so loading values through
		/// SetLimitValueFromContext never resends them.
		/// </summary>
		[MenuPropertyChanged("UpperLimitValue")]
		protected void UpperLimitValue_ValueChanged(object sender, EventArgs e)
		{
			var args = e as ActionParameterChangedEventArgs;
			if (args != null)
			{
				if (args.Author != MenuPropertyAuthorCredentials.Owner && this.ContextControlInformation != null)
				{
					// The cached limit is rounded to two places away from zero before comparing,
					// so a stored 49.996 rounds to 50.00 and a property value of 50 sends nothing.
					float value = (float)Math.Round((decimal)this.ContextControlInformation.UpperLimit, 2, MidpointRounding.AwayFromZero);
					if (value != this.UpperLimitValue)
					{
						this.Fixtures.SetFixtureControlLimit(this.PatchSelection.GetSelectedFixtureIds(), this.ContextControlInformation.Id, true, this.UpperLimitValue);
						// Updating the cached context keeps a repeat of the same value from being
						// sent again.
						this.ContextControlInformation.UpperLimit = this.UpperLimitValue;
					}
				}
			}
		}

		public float LowerLimitValue
		{
			get { return this.lowerLimitValue.Value; }
			set { this.lowerLimitValue.Value = value; }
		}

		/// <summary>
		/// Mirrors the upper-limit handler for the lower limit, passing false to select the lower
		/// limit.
		/// </summary>
		[MenuPropertyChanged("LowerLimitValue")]
		protected void LowerLimitValue_ValueChanged(object sender, EventArgs e)
		{
			var args = e as ActionParameterChangedEventArgs;
			if (args != null)
			{
				if (args.Author != MenuPropertyAuthorCredentials.Owner && this.ContextControlInformation != null)
				{
					float value = (float)Math.Round((decimal)this.ContextControlInformation.LowerLimit, 2, MidpointRounding.AwayFromZero);
					if (value != this.LowerLimitValue)
					{
						this.Fixtures.SetFixtureControlLimit(this.PatchSelection.GetSelectedFixtureIds(), this.ContextControlInformation.Id, false, this.LowerLimitValue);
						this.ContextControlInformation.LowerLimit = this.LowerLimitValue;
					}
				}
			}
		}
		#endregion

		#region Offsets
		/// <summary>
		/// Pushes the raw offset into the property when an id is given, and reports whether the
		/// offset is non-zero; null handles and unknown controls give false.
		/// </summary>
		public delegate bool HasFixtureControlOffsetHandler(FixtureHandle handle, string controlName, string propertyId);
		[MenuAction("HasFixtureControlOffset", typeof(HasFixtureControlOffsetHandler))]
		public bool HasFixtureControlOffset(FixtureHandle handle, string controlName, string propertyId)
		{
			if (handle == null)
			{
				return false;
			}

			var controlId = this.GetControlId(controlName);

			if (!handle.Info.ControlMap.ContainsKey(controlId))
			{
				return false;
			}

			var offset = handle.Info.ControlMap[controlId].ControlInfo.Offset;

            if (!String.IsNullOrEmpty(propertyId))
			{
				Provider.SetProperty(propertyId, offset);
			}
			return offset != 0;
		}

		public delegate void OffsetFixtureControlsHandler(IEnumerable<Handle> handles, string controlName, float offsetValue);
		[MenuAction("OffsetFixtureControls", typeof(OffsetFixtureControlsHandler))]
		public void OffsetFixtureControls(IEnumerable<Handle> handles, string controlName, float offsetValue)
		{
			List<int> ids = (from FixtureHandle handle in handles
							 select handle.TitanId).ToList();

			// A zero offset removes the stored offset instead of setting it to zero.
			if (offsetValue == 0)
			{
				this.Fixtures.RemoveFixtureControlOffset(ids, this.GetControlId(controlName));
			}
			else
			{
				this.Fixtures.SetFixtureControlOffset(ids, this.GetControlId(controlName), offsetValue);
			}
		}

		/// <summary>
		/// Marks controls with a non-zero offset, showing it rounded to two places on a second
		/// caption line.
		/// </summary>
		[MenuAction("OffsetAttributeMenuList", typeof(MenuItemsHandler))]
		public List<MenuItem> OffsetAttributeMenuList()
		{
			var menuItems = new List<MenuItem>();

			if (this.PatchSelection.ContextFixtureHandle != null)
			{
                List<FixtureControlInformation> attr = this.Fixtures.TitanFixtures.GetFixtureControls(this.PatchSelection.ContextFixtureHandle.FixtureId, 
                    this.maskEditor.GetAcwAttributeMask(PatchMaskId));

				foreach (FixtureControlInformation c in attr)
				{
					var item = new MenuItem(c.Id.ToString(), c.Name, c.Name) {Tag = c};

					if (c.Offset != 0)
					{
                        item.Caption.Caption += "\n Offset = ";
                        item.Caption.Caption += Math.Round(c.Offset, 2);
						item.Highlight = true;
					}

					menuItems.Add(item);
				}
			}

			return menuItems;
		}

		public float OffsetValue
		{
			get { return this.offsetValue.Value; }
			set
			{
				// Rounds to two places away from zero through decimal, so 12.345 becomes 12.35,
				// and skips the write when the rounded value already matches.
				float roundedValue = (float)Math.Round((decimal)value, 2, MidpointRounding.AwayFromZero);
				if (this.offsetValue.Value != roundedValue)
				{
					this.offsetValue.Value = roundedValue;
				}
			}
		}

		/// <summary>
		/// Unlike the limit handlers there is no author check. It relies instead on comparing the
		/// rounded cached offset, so copying the context offset in typically sends nothing.
		/// </summary>
		[MenuPropertyChanged("OffsetValue")]
		protected void OffsetValue_ValueChanged(object sender, EventArgs args)
		{
			if (this.ContextControlInformation != null)
			{
				if ((float)Math.Round(this.ContextControlInformation.Offset, 2, MidpointRounding.AwayFromZero) != this.OffsetValue)
				{
					// Zero removes the offset, as in OffsetFixtureControls; the cached context
					// offset is then updated so the next comparison matches.
					if (this.OffsetValue == 0)
					{
						this.Fixtures.RemoveFixtureControlOffset(this.PatchSelection.GetSelectedFixtureIds(), this.ContextControlInformation.Id);
					}
					else
					{
						this.Fixtures.SetFixtureControlOffset(this.PatchSelection.GetSelectedFixtureIds(), this.ContextControlInformation.Id, this.OffsetValue);
					}
					this.ContextControlInformation.Offset = this.OffsetValue;
				}
			}
		}

		[MenuAction("SetContextControlOffsetInformation", typeof(VoidHandler))]
		public void SetContextControlOffsetInformation()
		{
			if (this.ContextControlInformation != null)
			{
				this.OffsetValue = this.ContextControlInformation.Offset;
			}
		}

		/// <summary>
		/// Only the sign of the argument matters: each call moves the offset by 0.05. It goes up
		/// only while below 100 and down only while between -100 and 100, and an argument of 0
		/// changes nothing.
		/// </summary>
		[MenuAction("IncrementOffsetValue", typeof(FloatHandler))]
		public void IncrementOffsetValue(float value)
		{
			if (value > 0 && this.OffsetValue < 100)
			{
				this.OffsetValue += 0.05f;
			}
			else if (value < 0 && this.OffsetValue > -100 && this.OffsetValue <= 100)
			{
				this.OffsetValue -= 0.05f;
			}
		}
		#endregion

		/// <summary>
		/// Resets the selected fixtures and skips the call entirely when nothing is selected.
		/// </summary>
		[MenuAction("ResetFixtures", typeof(VoidHandler))]
		public void ResetFixtures()
		{
			List<int> ids = this.PatchSelection.GetSelectedFixtureIds();
			if (ids.Count > 0)
			{
				this.Fixtures.ResetFixtures(ids);
			}
		}
		#endregion
	}
}
