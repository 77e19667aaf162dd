using System;
using Weltezo.Menus;
using System.Reflection;
using Weltezo.Menus.Providers;

namespace Weltezo.Titan.Controllers
{
    public abstract class ActionProviderContainer : IActionProvider, IDisposable
    {
        private ActionProvider actionProvider = new ActionProvider();
        private bool disposed;

        public abstract void RegisterInterfaces();

        /// <summary>
        /// Gets or sets the underlying provider.
        /// This is where all the actions and parameters are stored.
        /// </summary>
        /// <value>
        /// The provider object.
        /// </value>
        protected ActionProvider Provider
        {
            get { return actionProvider; }
            set 
            { 
                // The replaced store is always disposed before the new value is kept, and null
                // leaves no store.
                if (actionProvider != null)
                    actionProvider.Dispose();
                actionProvider = value; 
            }
        }

        /// <summary>
        /// Refreshes the properties.
        ///   Resets all Action Parameters.
        /// </summary>
        protected virtual void RefreshProperties()
        {
            // Resets every parameter registered in the current store.
            foreach (string propertyString in Provider.RegisteredProperties)
            {
                ActionParameter property = Provider.GetProperty(propertyString);
                property.Reset();
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        public virtual void Dispose(bool disposing)
        {
            // Only a call with disposing true sets the flag, so later calls do nothing.
            if (!disposed)
            {
                if (disposing)
                {
                    // Assigning null goes through the setter, so this disposes the current store;
                    // after disposal Provider is null and RefreshProperties would throw.
                    Provider = null;
                    disposed = true;
                }
            }
        }


        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
