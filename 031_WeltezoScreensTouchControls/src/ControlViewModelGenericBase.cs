using System;
using Weltezo.Acw;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Shell;
using Weltezo.Acw.Titan;

namespace Weltezo.Screens.Touch.Controls
{
	/// <summary>
	/// Base for fixture control view models. It tracks the control state info and the fixture
	/// handle, and keeps Frozen in step with the info.
	/// </summary>
	public abstract class ControlViewModelGenericBase : ViewModelBase
	{
		protected IControlStateInfo control;
		protected FixtureControlHandle controlHandle;

		private bool frozen = false;

		public ControlViewModelGenericBase()
		{
		}
		
		public IControlStateInfo ControlInfo
		{
			get { return this.control; }
			set 
			{
				// Handlers move from the old info to the new one before the refresh, so a null
				// info still triggers a refresh.
				if( this.control != value )
				{
					if( this.control != null )
					{
						this.control.Updated -= this.OnControlUpdated;
					}

					this.control = value;

					if( this.control != null )
					{
						this.control.Updated += this.OnControlUpdated;
					}

					this.OnControlUpdated();
				}
			}
		}

		public FixtureControlHandle ControlHandle
		{
			get { return this.controlHandle; }
			set 
			{
				// Ensure we are setting a new handle. 
				if( this.controlHandle != value )
				{
					// Remove the handlers.
					if( this.controlHandle != null )
					{
						this.controlHandle.SelectedChanged -= this.controlHandle_SelectedChanged;
					}

					// Set the handle. 
					this.controlHandle = value;

					// Add the handlers. 
					if( this.controlHandle != null )
					{
						// Subscribed only after the field is set, so the handler always sees the
						// new handle.
						this.controlHandle.SelectedChanged += this.controlHandle_SelectedChanged;
					}

					// Update the properties. 
					this.UpdateSelected();

					// Update the control information.
					// Update our information about the control. 
					this.OnControlUpdated();
				}
			}
		}

		/// <summary>
		/// Called when the selected status has changed or the handle itself has changed. Update the vm state with this information. 
		/// </summary>
		protected virtual void UpdateSelected()
		{
		}

		protected virtual void controlHandle_SelectedChanged( object sender, EventArgs e )
		{
			this.UpdateSelected();
		}

		private void OnControlUpdated( object sender, EventArgs e )
		{
			// Pass to the other handler. 
			this.OnControlUpdated();
		}

		protected virtual void OnControlUpdated()
		{
			// Update the information about this control. 
			if( this.ControlInfo != null && this.ControlInfo.ControlInfo != null )
			{
				// Frozen keeps its last value when either level of info is null.
				this.Frozen = this.ControlInfo.ControlInfo.Frozen;
			}
		}
		
		
		public bool Frozen
		{
			get { return this.frozen; }
			set 
			{
				if( this.frozen != value )
				{
					this.frozen = value;
					this.OnPropertyChanged( "Frozen" );
				}
			}
		}

		protected override void OnDispose()
		{
			try
			{
				// Setting both to null unhooks the event handlers. base.OnDispose runs in finally
				// so it still happens if unhooking throws.
				this.ControlInfo = null;
				this.ControlHandle = null;
			}
			finally
			{
				base.OnDispose();
			}
		}
	}
}
