/*
 * Keeps one hardware renderer for each renderer description in the current menu of the primary
 * menu stack, and rebuilds them when that menu changes. Setting Stack, which OnRegister does,
 * subscribes to MenuChanged. On each change the handler reads descriptions from the menu's
 * LedViewMenuExtension. It builds renderers for new ids, rebuilds those whose type or socket name
 * changed, swaps the description into the rest, and disposes any whose id the menu no longer
 * lists. LoadMenuXml creates the extensions that the handler later reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Weltezo.Menus;
using Weltezo.Menus.Language;
using System.Xml.Schema;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Titan.Controllers.Console.HardwareRenderers;
using Weltezo.Titan.Controllers.Console;
using System.ComponentModel;
using Wintellect.PowerCollections;

namespace Weltezo.Titan.Controllers.Console
{
    public class LedController : Controller, IMenuPlugin
    {
        bool disposed;
        private HandleController handles;
        private PanelItemDecoder panel;
        private MenuStack menuSystem;
        /// <summary>
        /// Keyed by renderer description Id. This controller owns every value and disposes it when
        /// it is replaced, when its id leaves the menu, or on Dispose.
        /// </summary>
        private Dictionary<string, IHardwareGroupRenderer> ledHandleGroupViews = new Dictionary<string, IHardwareGroupRenderer>();

        public LedController(HandleController handleController, PanelItemDecoder panel)
        {
            Handles = handleController;
            Panel = panel;
        }

        /// <summary>Registers interfaces with the various managers for cross-communication</summary>
        public override void RegisterInterfaces()
        {
        }

        /// <summary>Returns the name of the module's node in the startup XML document, used for restoring from disc</summary>
        public override string XmlNodeName
        {
            get { return "ledController"; }
        }

        public override void Reset()
        {
            RefreshProperties();
        }

        /// <summary>
        /// The finally block marks the controller disposed and calls the base even if a renderer's
        /// Dispose throws, so a second call skips the renderer loop.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && disposed == false)
                {
                    foreach (var renderer in LedHandleGroupViews.Values)
                    {
                        renderer.Dispose();
                    }

                    // Assigning through the property detaches the MenuChanged handler, so no
                    // rebuild runs after disposal.
                    Stack = null;
                }
            }
            finally { disposed = true; base.Dispose(disposing); }
        }

        protected override void RefreshProperties()
        {

        }

        private HandleController Handles { get => handles; set => handles = value; }
        private PanelItemDecoder Panel { get => panel; set => panel = value; }
        private Dictionary<string, IHardwareGroupRenderer> LedHandleGroupViews { get => ledHandleGroupViews; set => ledHandleGroupViews = value; }

        /// <summary>
        /// Does nothing if OutputGroupId is not among the menu's groups or the group has no socket
        /// for OutputSocketId; any existing renderer for that Id is then kept. The new renderer is
        /// created before the old one is disposed, so if creation throws, the old one stays
        /// registered.
        /// </summary>
        private void BuildView(Dictionary<string, HardwareGroup> menuLedGroups, HardwareRendererDescription renderer)
        {
            var handleGroupName = String.Empty;
            ActionParameter ap;

            if (renderer.Properties.TryGetValue("HandleGroup", out ap))
            {
                // Without a HandleGroup property the name stays empty, which makes
                // CreateRendererGroupObject return a single-item renderer.
                handleGroupName = ap.Value as string;
            }


            HardwareGroup menuLedGroup;
            if (menuLedGroups.TryGetValue(renderer.OutputGroupId, out menuLedGroup))
            {
                // The group receives this controller's panel decoder before its socket is looked
                // up.
                menuLedGroup.Panel = this.Panel;
                var socket = menuLedGroup.GetSocket(renderer.OutputSocketId);
                if (socket != null)
                {
                    
                    var newRenderer = CreateRendererGroupObject(renderer, handleGroupName, socket);

                    IHardwareGroupRenderer oldRenderer;
                    if (LedHandleGroupViews.TryGetValue(renderer.Id, out oldRenderer))
                    {
                        oldRenderer.Dispose();
                    }

                    LedHandleGroupViews[renderer.Id] = newRenderer;
                    
                }
            }
        }

        /// <summary>
        /// A non-empty handle group id must be a key in Handles.Groups, otherwise this throws. An
        /// empty id gives an LedItemRenderer bound to the socket.
        /// </summary>
        private IHardwareGroupRenderer CreateRendererGroupObject(HardwareRendererDescription renderer, string handleGroupId, HardwareGroup.InputSocket socket)
        {
            if (handleGroupId != String.Empty)
            {
                if (Handles.Groups.ContainsKey(handleGroupId))
                {
                    var group = Handles.Group(handleGroupId);

                    var newRenderer = new LedHandleGroupView(Handles, group, 0, true, 0, socket)
                    {
                        RendererDescription = renderer,
                        Properties = renderer.Properties
                    };
                    int width;
                    ActionParameter ap;

                    if (renderer.Properties.TryGetValue("Width", out ap))
                    {
                        // Unboxing cast: the property value must be a boxed int, otherwise this
                        // throws InvalidCastException.
                        width = ((int)ap.Value);
                    }
                    else
                    {
                        // With no Width property the group's own visible width is used. For
                        // example, a Width of 8 on a group with VisibleWidth 16 passes 8, and no
                        // property passes 16.
                        width = group.VisibleWidth;
                    }
                    newRenderer.CreateAllViews(width);

                    return newRenderer;
                }
                throw new ObvolinExpertPanelException("Tried to create an LED handle group renderer for " + handleGroupId + " that didn't exist in Handles.Groups");

            }

            else
            {
                return new LedItemRenderer(socket, renderer);
            }
        }

        #region API

        /// <summary>
        /// Assigning the same instance is ignored, so the handler is never attached twice.
        /// Replacing the stack unhooks the old one first.
        /// </summary>
        public MenuStack Stack
        {
            get { return menuSystem; }
            set
            {
                if (menuSystem != value)
                {
                    if (menuSystem != null)
                        menuSystem.MenuChanged -= new EventHandler<MenuChangedEventArgs>(menuSystem_MenuChanged);
                    this.menuSystem = value;
                    if (menuSystem != null)
                        menuSystem.MenuChanged += new EventHandler<MenuChangedEventArgs>(menuSystem_MenuChanged);
                }
            }
        }

        public void OnRegister(Weltezo.Menus.MenuManager menuManager)
        {
            this.Stack = menuManager.PrimaryStack;
        }

        public void LoadXmlDocument(XmlDocument xmlDoc, MenuLanguage language)
        {
        }
        /// <summary>
        /// Each menu gets its own extension carrying this controller's Provider. The MenuChanged
        /// handler fetches it back under the LedController type key.
        /// </summary>
        public IMenuExtension LoadMenuXml(Menu menu, XmlNode node, MenuLanguage language)
        {
            var ext = new LedViewMenuExtension(menu) { Provider = this.Provider };
            ext.LoadXml(node, language);
            return ext;
        }
        public IMenuExtension LoadActionXml(ActionEventsBase item, XmlNode node, MenuLanguage language)
        {
            return null;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }
        public bool CanPushMenu(MenuStack stack, string menuId)
        {
            return true;
        }

        #endregion

        private void menuSystem_MenuChanged(object sender, EventArgs e)
        {


            var ext = Stack.CurrentMenu.Extensions[typeof(LedController)] as LedViewMenuExtension;
            // Starts with every current id, and each id the new menu lists is removed. What is
            // left at the end is the set of renderers the new menu no longer describes.
            var redundantRenderers = new List<string>(LedHandleGroupViews.Keys);

            foreach (var renderer in ext.GetLedRenderers().Values)
            {
                redundantRenderers.Remove(renderer.Id);
                // A new id is built only when its RendererPage is set, and the page's
                // OnEnteringMenu runs before BuildView.
                if (LedHandleGroupViews.ContainsKey(renderer.Id) == false)
                {
                    var menuLedGroups = ext.GetLedGroups();

                    // If we've got a new renderer description, it should have a page
                    // to build itself from, so this should never be null
                    if (renderer.RendererPage != null)
                    {
                        ((ActionMenuBase)renderer.RendererPage).OnEnteringMenu();
                        BuildView(menuLedGroups, renderer);
                    }
                }
                else if (LedHandleGroupViews[renderer.Id].RendererDescription != renderer)
                {
                    var desc = LedHandleGroupViews[renderer.Id].RendererDescription;

                    // If the type or socket name is different, we'll need to make a whole new
                    // HandleGroup / ItemRenderer object - but if the type is the same we can
                    // effectively re-use the old one
                    if (desc.Type != renderer.Type || desc.OutputSocketName != renderer.OutputSocketName)
                    {
                        var menuLedGroups = ext.GetLedGroups();
                        ((ActionMenuBase)renderer.RendererPage).OnEnteringMenu();
                        BuildView(menuLedGroups, renderer);
                    }
                    else
                    {
                        // Type and socket name match, so the existing renderer is kept and only
                        // its description is replaced.
                        LedHandleGroupViews[renderer.Id].RendererDescription = renderer;
                        ((ActionMenuBase)renderer.RendererPage).OnEnteringMenu();
                    }
                }
            }

            // Stale renderers are removed only after the loop, so lookups inside the loop see the
            // full dictionary.
            foreach (var id in redundantRenderers)
            {
                LedHandleGroupViews[id].Dispose();
                LedHandleGroupViews.Remove(id);
            }


        }
    }
}
