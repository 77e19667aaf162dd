/*
 * Holds the variables declared for one menu or action and resets the non-static ones each time the
 * menu is built. Links arriving with parameters are queued by AddIncomingLink and later applied in
 * arrival order by SetLinkParameters, which empties the queue. Disposing raises the Disposed
 * event, which VariablesMenuPlugin handles by deregistering these variables from the executor; the
 * remaining IMenuExtension callbacks do nothing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus.Language;
using Weltezo.Menus.Providers;

namespace Weltezo.Menus.Variables
{
    public class MenuVariables : IMenuExtension, IDisposable
    {
        /// <summary>
        /// Stores the list reference passed to the constructor, so changes the caller makes to that
        /// list show up here.
        /// </summary>
        private readonly List<ActionParameter> localVariables;
        public List<ActionParameter> LocalVariables
        {
            get { return this.localVariables; }
        }

        /// <summary>
        /// Pending links with their parameters, kept first in, first out until SetLinkParameters
        /// drains them.
        /// </summary>
        private readonly Queue<Tuple<MenuLink, ActionParameter[]>> incomingLinks = new Queue<Tuple<MenuLink, ActionParameter[]>>();

        public MenuVariables(List<ActionParameter> variables)
        {
            this.localVariables = variables;
        }

        #region IMenuExtension Members

        public void OnMenuLoaded(XmlNode node)
        {

        }

        public void OnEnteringMenu()
        {

        }

        public void OnLeavingMenu()
        {
        }

        public void LoadXml(XmlNode node, MenuLanguage language)
        {
        }

        public void OnItemPageChange(PageChangedEventArgs e)
        {

        }

        public void OnBuild(MenuLanguage language)
        {
            // Reset the variables to their initial value.
            foreach (var variable in LocalVariables)
            {
                // Static variables keep their value across builds; every other variable is reset
                // through ActionParameter.Reset.
                if (!variable.IsStatic)
                {
                    variable.Reset();
                }
            }
        }

        public void AddIncomingLink(MenuLink link, ActionParameter[] parameters)
        {
            var tuple = new Tuple<MenuLink, ActionParameter[]>(link, parameters);
            this.incomingLinks.Enqueue(tuple);
        }

        public void SetLinkParameters()
        {
            // Loops until the queue is empty, so each queued link has its parameters applied
            // exactly once, using the shared ProviderBase.Executor.
            while (this.incomingLinks.Count > 0)
            {
                var linkAndParameters = this.incomingLinks.Dequeue();
                linkAndParameters.Item1.SetParameters(ProviderBase.Executor, linkAndParameters.Item2);
            }
        }

        #endregion

        #region IDisposable Members

        public event EventHandler Disposed;

        public void Dispose()
        {
            // With no subscribers nothing happens; the variable list itself is left untouched.
            if (this.Disposed != null)
            {
                this.Disposed(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
