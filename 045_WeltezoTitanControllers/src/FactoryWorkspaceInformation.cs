/*
 * Copies a FactoryWorkspace's handle group, page and index alongside what the WorkspaceInformation
 * base records.
 */
using Weltezo.Screens.Layout.Stack;

namespace Weltezo.Titan.Controllers
{
	public class FactoryWorkspaceInformation : WorkspaceInformation
	{
		public FactoryWorkspaceInformation(FactoryWorkspace space) :
			base(space)
		{
			// Values are copied once here, so later changes to the workspace don't show up in
			// these properties.
			HandleGroup = space.HandleGroup;
			HandlePage = space.HandlePage;
			HandleIndex = space.HandleIndex;
		}

		public string HandleGroup { get; set; }

		public int HandlePage { get; set; }

		public int HandleIndex { get; set; }
	}
}
