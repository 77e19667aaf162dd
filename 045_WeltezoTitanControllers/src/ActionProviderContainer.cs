namespace Weltezo.Titan.Controllers
{
	using System;

	using Menus.Providers;
	using Menus.Property;


	/// <summary>
	/// Implements <code>IActionProvider</code> and behind the scenes forwards
	/// actions onto the <code>ActionProvider</code>
	/// </summary>
	public abstract class ActionProviderContainer : IActionProvider, IDisposable
	{
		/// <summary>
		/// whether this instance has been disposed.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// This interface method finds all of the MenuAction attributed methods and
		/// registers them with the ActionProvider with the correct interface.
		/// </summary>
		public abstract void RegisterInterfaces();


		/// <summary>
		/// Reset all of the providers properties
		/// </summary>
		protected virtual void RefreshProperties()
		{
			// Uses Provider, so must not run after Dispose has set it to null. Each property is
			// reset with owner credentials.
			foreach (string index in this.Provider.RegisteredProperties)
			{
				this.Provider.GetProperty(index).Reset(MenuPropertyAuthorCredentials.Owner);
			}
		}


		/// <summary>
		/// Protected Dispose method
		/// </summary>
		/// <param name="disposing"></param>
		public virtual void Dispose(bool disposing)
		{
			// Only the first Dispose(true) acts. Dispose(false) does nothing.
			if (!this.disposed && disposing)
			{
				this.Provider = null;

				this.disposed = true;
			}
		}


		/// <summary>
		/// Dispose interface method
		/// </summary>
		public void Dispose()
		{
			// Dispose of all server API
			this.Dispose(true);

			// No need to get finalized
			GC.SuppressFinalize(this);
		}


		private ActionProvider actionProvider = new ActionProvider();


		/// <summary>
		/// Accessors for the Action Provider
		/// </summary>
		protected ActionProvider Provider
		{
			get
			{
				return this.actionProvider;
			}
			set
			{
				// Assigning a new provider disposes the previous one, so this container owns
				// whatever provider it holds. Dispose relies on this by assigning null.
				if (null != this.actionProvider)
				{
					this.actionProvider.Dispose();
				}

				this.actionProvider = value;
			}
		}
	}
}
