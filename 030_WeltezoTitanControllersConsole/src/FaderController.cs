/*
 * Keeps a set of fader group views, keyed by renderer id, in step with whatever the current menu
 * of the primary menu stack asks for. OnRegister attaches to that stack. On each MenuChanged, the
 * current menu's FaderViewMenuExtension is read. Views are built for new renderer ids, rebuilt
 * when a renderer's type or output socket changes, updated in place for other changes, and
 * disposed when the menu no longer lists them. BuildView stores a view only when the named handle
 * group, the menu's hardware group and its input socket all exist. Dispose releases every view and
 * detaches from the stack.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

using Weltezo.Menus;
using Weltezo.Menus.Language;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Console.HardwareRenderers.Faders;
using Weltezo.Titan.Controllers.Console.FaderView;
using Weltezo.Titan.Controllers.Console.LedView;

namespace Weltezo.Titan.Controllers.Console
{

	/// <summary>
	/// Controls the Faders.
	/// </summary>
	public class FaderController : Controller, IMenuPlugin
	{
		private Weltezo.Titan.Controllers.Handles.HandleController handles;
		private PanelItemDecoder panel;
		private bool disposed = false;

		#region Properties

		Weltezo.Titan.Controllers.Handles.HandleController Handles
		{
			get { return handles; }
			set { handles = value; }
		}

		PanelItemDecoder Panel
        {
			get { return panel; }
			set { panel = value; }
        }

		Dictionary<string, FaderHandleGroupView> FaderRenderers
        {
			get { return handleGroupViews; }
			set { handleGroupViews = value; }
        }

		#endregion

		/// <summary>
		/// Renderer id to view. Each view is owned here: it is disposed when it is replaced, when
		/// it goes stale, or when the controller is disposed.
		/// </summary>
		Dictionary<string, FaderHandleGroupView> handleGroupViews = new Dictionary<string, FaderHandleGroupView>();

		public FaderController(Weltezo.Titan.Controllers.Handles.HandleController handleController, PanelItemDecoder panel)
		{
            Handles = handleController;
            Panel = panel;
		}

		public override void RegisterInterfaces()
		{
			//Not used in this context
		}

		protected override void RefreshProperties()
		{
			// No Properties
		}

		#region XML Loading & Saving

		public override string XmlNodeName
        {
			get { return "faderController"; }
		}

		#endregion

		public override void Reset()
		{
			RefreshProperties();
		}

		public override void Dispose(bool disposing)
		{
			try
			{
				// The flag is set in the finally block, so a second Dispose skips releasing the
				// views but still reaches base.Dispose.
				if (disposing && !disposed)
				{
					foreach (var view in this.FaderRenderers.Values)
					{
						view.Dispose();
					}

					// Going through the Stack setter unhooks MenuChanged, so a disposed controller
					// stops reacting to menu changes.
					this.Stack = null;
				}
			}
			finally
			{
				disposed = true;

				base.Dispose(disposing);
			}
		}

		#region Events

		private MenuStack menuSystem;

		public MenuStack Stack
		{
			get { return menuSystem; }
			set
			{
				// The handler is removed from the old stack before the new one is assigned, so it
				// stays attached only to the current stack.
				if (menuSystem != value)
				{
					if (menuSystem != null)
					{
						menuSystem.MenuChanged -= this.menuSystem_MenuChanged;
					}
					menuSystem = value;
					if (menuSystem != null)
					{
						menuSystem.MenuChanged += this.menuSystem_MenuChanged;
					}
				}
			}
		}
		#endregion

		#region Menu Changed Event handeling

		private void menuSystem_MenuChanged(object sender, EventArgs e)
		{
			// The handler expects the current menu to be a Menu that carries a
			// FaderViewMenuExtension under the FaderController type key. LoadMenuXml is where such
			// extensions are built.
			Menu sourceMenu = (Menu)Stack.CurrentMenu;
			FaderViewMenuExtension faderView = sourceMenu.Extensions[typeof(FaderController)] as FaderViewMenuExtension;

			// Every existing id starts out marked stale, and each id the menu lists is removed.
			// For example, with views A and B and a menu listing B and C, C is built, B is
			// checked, and A is disposed below.
			List<string> stalelyRenderer = new List<string>(this.FaderRenderers.Keys);
			foreach (HardwareRendererDescription renderer in faderView.GetFaderRenderers().Values)
			{
				//Mark as Not Stale
				stalelyRenderer.Remove(renderer.Id);

				if (FaderRenderers.ContainsKey(renderer.Id) == false)
				{
					//Can't find it - build a new one
					Dictionary<string, HardwareGroup> faderGroups = faderView.GetFaderGroups();
					this.BuildView(faderGroups, renderer);
				}
				else if (!object.ReferenceEquals(FaderRenderers[renderer.Id].RendererDescription, renderer))
				{
					//Changed
					var oldDescription = this.FaderRenderers[renderer.Id].RendererDescription;
					
					// The description is a different object for an existing id. Only a different
					// Type or OutputSocketName rebuilds the view; otherwise the view is kept and
					// gets the new properties and description. The same object, by reference,
					// leads to no work at all.
					if (oldDescription.Type != renderer.Type ||
						oldDescription.OutputSocketName != renderer.OutputSocketName)
					{
						//The renderer has changed - rebuild the fader
						Dictionary<string, HardwareGroup> faderGroups = faderView.GetFaderGroups();
						this.BuildView(faderGroups, renderer);
					}
					else
					{
						//Only other changes to the renderer - no need to rebuild
						FaderRenderers[renderer.Id].Properties = renderer.Properties;
						FaderRenderers[renderer.Id].RendererDescription = renderer;
					}
				}
			}

			//Clean the stale
			foreach (string staleRenderer in stalelyRenderer)
			{
				// Ids here came from the dictionary's own keys and were not listed by the menu, so
				// each one is still present to dispose and remove.
				FaderRenderers[staleRenderer].Dispose();
				FaderRenderers.Remove(staleRenderer);
			}
		}

		#endregion

		public void OnRegister(Weltezo.Menus.MenuManager menuManager)
		{
			// The controller attaches to the manager's primary stack, which starts MenuChanged
			// handling.
			Stack = menuManager.PrimaryStack;
		}

		public void LoadXmlDocument (XmlDocument xmlDoc, MenuLanguage language)
		{
			// We don't need to do anything.
		}

		public IMenuExtension LoadMenuXml(Menu menu, XmlNode node, MenuLanguage language)
		{
			FaderViewMenuExtension extension = new FaderViewMenuExtension(menu);
			// The extension gets this controller's Provider before its XML is loaded.
			extension.Provider = this.Provider;
			extension.LoadXml(node, language);
			return extension;
		}

		private void BuildView(Dictionary<string, HardwareGroup> menuFaderGroups, HardwareRendererDescription renderer)
		{
			string groupName = renderer.Properties["HandleGroup"].Value as string;
			
			HardwareGroup hardwareGroup;
			// If either group is missing, no view is built, and during a rebuild the old view for
			// this id stays in place.
			if (Handles.Groups.ContainsKey(groupName) && menuFaderGroups.TryGetValue(renderer.OutputGroupId, out hardwareGroup))
			{
				// The panel decoder is handed to the hardware group before the socket lookup.
				hardwareGroup.Panel = Panel;

				HardwareGroup.InputSocket input = hardwareGroup.GetSocket(renderer.OutputSocketId);
				if (input != null)
				{
					HandleGroup group = Handles.Group(groupName);

					FaderHandleGroupView view = new FaderHandleGroupView(Handles, group, 0, true, 0, input);
					view.RendererDescription = renderer;
					view.Properties = renderer.Properties;

					//Width
					int width;
					ActionParameter widthParamater;
					// A Width property overrides the handle group's VisibleWidth. Its value is
					// cast to int, so it must hold a boxed int.
					if (renderer.Properties.TryGetValue("Width", out widthParamater))
					{
						width = (int)widthParamater.Value;
					}
					else
					{
						width = group.VisibleWidth;
					}
					view.CreateAllViews(width);

					//The last thing we do is make sure it's available for other code to use by storing it in the dictionary.
					FaderHandleGroupView existingView;
					// On the rebuild path the old view is still stored, so it is disposed here
					// before being replaced.
					if (this.FaderRenderers.TryGetValue(renderer.Id, out existingView))
					{
						existingView.Dispose();
					}
					this.FaderRenderers[renderer.Id] = view;
				}
			}
		}

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		public IMenuExtension LoadActionXml(ActionEventsBase item, XmlNode node, MenuLanguage language)
		{
			return null;
		}

		#region IMenuPlugin Members

		public bool CanPushMenu(MenuStack stack, string menuId)
		{
			// Pushing a menu is never refused by this plugin.
			return true;
		}

		#endregion
	}
}
