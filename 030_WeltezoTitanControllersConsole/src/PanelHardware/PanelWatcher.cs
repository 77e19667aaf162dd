using System;
using Weltezo.Menus;
using Weltezo.Menus.Providers;

namespace Weltezo.Titan.Controllers.Console.PanelHardware
{
    /// <summary>
    /// This panel item watches the other items of a type within a panel and expects to receive events
    /// from its own including Refresh and Connect/Disconnect smart events. The intention is to re-set all the
    /// other items of a type when the Connect or Refresh event happens. This frees us to disconnect and reconnect
    /// USB devices without knowing how to reset the hardware.
    /// </summary>
	public class PanelWatcher : PanelItem, IDisposable
    {
        /// <summary>
        /// Owned by this watcher: both Dispose and the Provider setter dispose it.
        /// </summary>
        private ActionProvider actionProvider = new ActionProvider();

        /// <summary>
        /// Returns the connected state of the panel item.
        /// </summary>
        [MenuProperty("Connected", false)]
        protected readonly MenuProperty<bool> connected = new MenuProperty<bool>(false);

        public PanelWatcher(PanelItem panel)
            : base(panel)
        {
        }

        /// <summary>
        /// Register the menus properties and actions.
        /// <para>
        /// Adds the element name and element number to the namespace if the element number is greater than 0.
        /// </para>
        /// </summary>
        /// <param name="menuNamespace">The leading namespace. Likely to be ledPanels</param>
        public void RegisterInterfaces(string menuNamespace)
        {
            string fullProviderName;
            // With namespace "ledPanels", class "panel" and Index 2, the name is
            // "ledPanels.panel2". With Index 0 or less the index is left out, giving
            // "ledPanels.panel".
            if (this.Index > 0)
            {
                fullProviderName = string.Format("{0}.{1}{2}", menuNamespace, ClassName, Index);
            }
            else
            {
                fullProviderName = string.Format("{0}.{1}", menuNamespace, ClassName);
            }
			
            // Checking for the Connected property stops a repeated call from registering the
            // properties twice under the same name.
            if(!this.Provider.PropertyExists(fullProviderName + ".Connected" ))
            {
                Provider.RegisterProperties(this, fullProviderName);
            }
        }

        /// <summary>
        /// Gets or sets the actionProvider.
        /// </summary>
        private ActionProvider Provider
        {
            get
            {
                return actionProvider;
            }

            set
            {
                // The old provider is disposed before the new one is stored, so a provider
                // assigned here becomes owned by this watcher.
                if (actionProvider != null)
                {
                    this.actionProvider.Dispose();
                }
                actionProvider = value;
            }
        }

        /// <summary>
        /// Connected flag.
        /// </summary>
        public bool Connected
        {
            get
            {
                return connected.Value;
            }
            set
            {
                connected.Value = value;
            }
        }

        /// <summary>
        /// Call to fire refresh the properties.
        /// </summary>
        public void Refresh()
        {
            // Fires the change event for Connected even when its value has not changed.
            Provider.FirePropertyChangedEvents(this.connected.Id);
        }

        /// <summary>
        /// Dispose of.
        /// </summary>
        public void Dispose()
        {
            this.Provider.Dispose();
        }
    }
}
