using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers
{
	[MenuProvider( "Compatibility" )]
	public class CompatibilityController : Controller
	{
		private HandleController handles;

		public HandleController Handles
		{
			get
			{
				return this.handles;
			}
		}

		public CompatibilityController( HandleController handleController )
		{
			this.handles = handleController;
			this.RegisterInterfaces();
		}

		/// <summary>
		/// Returns one shared cursor per target group, created at page 0, index 0 on first use.
		/// GetNextVacantHandle moves it in place, so the next handle for that group starts
		/// searching where the last one stopped.
		/// </summary>
		private HandleReference GetGroupPosition( Dictionary<string, HandleReference> groupPosition, string groupName )
		{
			if ( !groupPosition.ContainsKey( groupName ) )
			{
				groupPosition[groupName] = new HandleReference( groupName, 0, 0 );
			}
			return groupPosition[groupName];
		}

		/// <summary>
		/// Moves handleRef in place until Vacant reports true. Index comes first and rolls to the
		/// next page at PageWidth: with width 10, page 0 index 9 occupied gives page 1 index 0.
		/// </summary>
		private void GetNextVacantHandle( HandleReference handleRef )
		{
			while ( !this.Handles.Groups[handleRef.Group].Vacant( handleRef.Page, handleRef.Index, true, true ) )
			{
				handleRef.Index += 1;
				if ( handleRef.Index >= this.Handles.Groups[handleRef.Group].PageWidth )
				{
					handleRef.Page += 1;
					handleRef.Index = 0;
				}
			}
		}

		[MenuAction("MoveHandlesToWorkspaceWindows", "Move Handle To Workspace Window")]
		public void MoveHandlesToWorkspaceWindows( string groupName )
		{
			// Titan 14 to Titan 13 backwards compatibility.
			// Moves handles from specified group to equivalent workspace window groups.
			// Mapping to groups in 13 can be ambiguous, but is done on a best attempt basis.

			// Abort if there is no appropriate group in the workspace description.
			if ( !this.Handles.Groups.ContainsKey( groupName ) )
			{
				return;
			}

			// Store handles from the source group in a list.
			List<Handle> handles = this.Handles.Groups[groupName].AllHandles();

			// Sort the handle list according to their position.
			handles.Sort( ( Handle a, Handle b ) =>
			{
				// Sorts by linear position page * width + index. With width 10, page 2 index 3
				// ranks 23, so order is page first, then index.
				return ( this.Handles.Groups[groupName].PageWidth * a.Page + a.Index ) - ( this.Handles.Groups[groupName].PageWidth * b.Page + b.Index );
			} );

			// Target positions are cached because the target positions should not be validated against the source group.
			Dictionary<string, HandleReference> groupPosition = new Dictionary<string, HandleReference>();

			// One token is shared by every move in the loop below.
			AcwTransactionToken token = this.Handles.Session.CreateScriptToken( null, false );
			foreach ( Handle handle in handles )
			{
				// Establish target group.
				HandleReference handleRef = null;

				if ( handle is FixtureHandle && this.Handles.Groups.ContainsKey( "Fixtures" ) )
				{
					handleRef = GetGroupPosition( groupPosition, "Fixtures" );
				}
				else if ( handle is PlaybackHandle && this.Handles.Groups.ContainsKey( "PlaybackWindow" ) )
				{
					handleRef = GetGroupPosition( groupPosition, "PlaybackWindow" );
				}
				else if ( handle is GroupHandle && this.Handles.Groups.ContainsKey( "Groups" ) )
				{
					handleRef = GetGroupPosition( groupPosition, "Groups" );
				}
				else if ( handle is MacroHandle && this.Handles.Groups.ContainsKey( "Macros" ) )
				{
					handleRef = GetGroupPosition( groupPosition, "Macros" );
				}
				else if ( handle is WorkspaceHandle && this.Handles.Groups.ContainsKey( "Workspaces" ) )
				{
					// NB: Titan 13 workspace windows.
					handleRef = GetGroupPosition( groupPosition, "Workspaces" );
				}
				else if ( handle is PaletteHandle )
				{
					// Handle can be beam, position or colour.
					PaletteHandle paletteHandle = handle as PaletteHandle;

					// Position is tested before colour, so a palette with both flags goes to
					// Positions. Palettes with neither go to Beams.
					if ( ( paletteHandle.Info.PaletteInfo.AttributeGroups & AcwRecordMask.Position ) > 0 && this.Handles.Groups.ContainsKey( "Positions" ) )
					{
						handleRef = GetGroupPosition( groupPosition, "Positions" );
					}
					else if ( ( paletteHandle.Info.PaletteInfo.AttributeGroups & AcwRecordMask.Colour ) > 0 && this.Handles.Groups.ContainsKey( "Colours" ) )
					{
						handleRef = GetGroupPosition( groupPosition, "Colours" );
					}
					else if ( this.Handles.Groups.ContainsKey( "Beams" ) )
					{
						handleRef = GetGroupPosition( groupPosition, "Beams" );
					}
				}

				// Handles with no matching target group are left in the source group.
				if ( handleRef != null )
				{
					// Determine if target group has a vacant position.
					GetNextVacantHandle( handleRef );

					// Transfer handle.
					this.Handles.MoveHandle( token, handle, handleRef.Group, handleRef.Page, handleRef.Index, false );
				}
			}
		}

		public override void RegisterInterfaces()
		{
			Provider.RegisterProvider( this );
		}

		protected override void RefreshProperties()
		{
		}

		public override string XmlNodeName => "compatibilityController";
	}
}
