/*
 * Represents a fixture row in the channel grid. It creates a ControlViewModel for each control and
 * gives each one a control handle looked up through FixtureController. InProgrammer mirrors the
 * fixture info's context-programmer flag each time the fixture info updates. FixtureController
 * must be set before control models are configured, because handle lookup goes through it.
 */
using Weltezo.Screens.Touch.Controls.FixtureChannelGrid;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;
using System.Windows.Input;

namespace Weltezo.Screens.Touch.Controls.FixtureChannelGrid
{
	public class FixtureViewModel : FixtureViewModelBase
	{
		#region Member Variables

		private FixtureController fixtureController;
		private bool inProgrammer = false;

		#endregion Member Variables

		#region Constructor

		/// <summary>
		/// Constructor for FixtureViewModel
		/// </summary>
		public FixtureViewModel()
			: base()
		{
		}

		#endregion Constructor

		#region Properties

		public FixtureController FixtureController
		{
			get
			{
				return this.fixtureController;
			}
			set
			{
				if(this.fixtureController != value)
				{
					this.fixtureController = value;
				}
			}
		}

		public bool InProgrammer
		{
			get
			{
				return this.inProgrammer;
			}
			set
			{
				if(this.inProgrammer != value)
				{
					this.inProgrammer = value;
					this.OnPropertyChanged("InProgrammer");
				}
			}
		}

		#endregion Properties

		#region Methods

		protected override void OnFixtureInfoUpdated()
		{
			base.OnFixtureInfoUpdated();
			// Null fixture info leaves InProgrammer unchanged.
			var fixtureInfo = this.FixtureInfo == null ? null : this.FixtureInfo.FixtureInfo;
			if(fixtureInfo != null)
			{
				this.InProgrammer = fixtureInfo.IsInContextProgrammer;
			}
		}

		protected override void OnDispose()
		{
			base.OnDispose();
		}

		protected override ControlViewModelBase CreateControlViewModel()
		{
			// New control models copy TimeCodeDisplayMode once, at creation.
			return new ControlViewModel() { TimeCodeDisplayMode = this.TimeCodeDisplayMode };
		}

		protected override void SetControlViewModelProperties(ControlViewModelBase controlModel, IControlStateInfo controlInfo)
		{
			if(controlInfo != null)
			{
				// The handle is assigned before the base call, so the base configuration already
				// sees it; null control info clears the handle.
				controlModel.ControlHandle = this.FixtureController.Controls.GetHandle(this.FixtureInfo.FixtureId, controlInfo.ControlInfo.Id);
			}
			else
			{
				controlModel.ControlHandle = null;
			}

			base.SetControlViewModelProperties(controlModel, controlInfo);
		}
		#endregion Methods
	}
}
