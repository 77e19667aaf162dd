/*
 * Copies a Workspace's fields into a settable snapshot, and the subclass adds three handle fields
 * from a FactoryWorkspace. The base constructor runs first, so a factory snapshot holds both sets.
 */
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Screens.Layout.Stack;

namespace Weltezo.Titan.Controllers
{
	public class WorkspaceInformation
	{
		/// <summary>
		/// Leaves every property at its default, so Halo stays null.
		/// </summary>
		public WorkspaceInformation()
		{
		}

		public WorkspaceInformation(Workspace space)
		{
			this.Id = space.Id;
			this.Name = space.Name;
			this.UserNumber = space.UserNumber;
			// Mode comes from the workspace's Origin, which is what IsFactory checks.
			this.Mode = space.Origin;
			this.Icon = space.Icon;
			this.Halo = new AcwColour(space.Halo);
		}

		public int							Id { get; set; }

		public string						Name { get; set; }

		public int							Icon { get; set; }

		public int							UserNumber { get; set; }

		public WorkspaceOrigin				Mode { get; set; }

		public bool IsFactory
		{
			get
			{
				// Recomputed on each read, so it follows later changes to Mode.
				return this.Mode == WorkspaceOrigin.FactoryJostled || this.Mode == WorkspaceOrigin.FactoryReadOnly;
			}
		}

		public AcwColour					Halo { get; set; }
	}

	public class FactoryWorkspaceInformation : WorkspaceInformation 
	{
		public FactoryWorkspaceInformation(FactoryWorkspace space) : base(space)
		{
			this.HandleGroup	= space.HandleGroup;
			this.HandlePage		= space.HandlePage;
			this.HandleIndex	= space.HandleIndex;
		}

		public string		HandleGroup { get; set; }

		public int			HandlePage { get; set; }

		public int			HandleIndex { get; set; }
	}
}
