using System;
using System.Collections.Generic;
using System.Xml;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Describes the characteristics of a handle group.
	/// </summary>
	public class HandleGroupDescription : ISaveable
	{
		/// <summary>
		/// Defines the physical arrangement of handle pages.
		/// </summary>
		public enum GroupTypes
		{
			/// <summary>
			/// Groups are arranged as a stack of handle pages.
			/// </summary>
			Pages,

			/// <summary>
			/// Groups are shown as a table of pages from a defined page length.
			/// </summary>
			Rollered,

			/// <summary>
			/// Handles from (Interlaced) group pages are arranged on another group, where page structure is unimportant.
			/// </summary>
			Interlaced
		}

		/// <summary>
		/// Physical arrangement of handle pages.
		/// </summary>
		private GroupTypes type;

		/// <summary>
		/// Group unique key.
		/// </summary>
		private string id;

		/// <summary>
		/// Starts empty rather than null, so a missing displayName attribute yields an empty label.
		/// </summary>
		private string displayName = string.Empty;

		/// <summary>
		/// Handle index displacement between pages.
		/// </summary>
		private int stride;

		/// <summary>
		/// Maximum number of pages in a (Rollered) group.
		/// </summary>
		private int maxPages;

		/// <summary>
		/// Handle page segmentation.
		/// </summary>
		private int segments = 1;

		/// <summary>
		/// Hold events are enabled on the group.
		/// </summary>
		private bool holdEnabled = true;

		/// <summary>
		/// Keys of created handles in child groups.
		/// </summary>
		private List<string> childGroups = new List<string>();

		/// <summary>
		/// List of handle keys to that should be shown within a group.
		/// </summary>
		private List<string> allowHandles = new List<string>();

		/// <summary>
		/// List of handle keys that should be hidden within a (Rollered) group.
		/// </summary>
		private List<string> denyHandles = new List<string>();

		/// <summary>
		/// Key needed by the plug-in architecture to identify the class type.
		/// </summary>
		public string XmlNodeName => HandleGroupDescription.XmlName;

		/// <summary>
		/// Key needed by the plug-in architecture to identify the class type.
		/// </summary>
		public static string XmlName => "group";

		/// <summary>
		/// Initialises a new instance of the <see cref="HandleGroupDescription"/> class.
		/// </summary>
		public HandleGroupDescription()
		{
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="HandleGroupDescription"/> class.
		/// </summary>
		/// <param name="node">Describes group characteristics.</param>
		public HandleGroupDescription( XmlNode node )
		{
			this.Load( node );
		}

		/// <summary>
		/// Gets or sets the physical arrangement of handle pages.
		/// </summary>
		public GroupTypes Type
		{
			get
			{
				return this.type;
			}
			set
			{
				this.type = value;
			}
		}

		/// <summary>
		/// Gets or sets the group unique key.
		/// </summary>
		public string Id
		{
			get
			{
				return this.id;
			}
			set
			{
				this.id = value;
			}
		}

		/// <summary>
		/// Gets or sets the human-readable label.
		/// </summary>
		public string DisplayName
		{
			get
			{
				return this.displayName;
			}
			set
			{
				this.displayName = value;
			}
		}

		/// <summary>
		/// Gets or sets the handle index displacement between pages.
		/// </summary>
		public int Stride
		{
			get
			{
				return this.stride;
			}
			set
			{
				this.stride = value;
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of pages in a (Rollered) group.
		/// </summary>
		public int MaxPages
		{
			get
			{
				return this.maxPages;
			}
			set
			{
				this.maxPages = value;
			}
		}

		/// <summary>
		/// Gets or sets the handle page segmentation.
		/// </summary>
		public int Segments
		{
			get
			{
				return this.segments;
			}
			set
			{
				this.segments = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether hold events are enabled on the group.
		/// </summary>
		public bool HoldEnabled
		{
			get
			{
				return this.holdEnabled;
			}
			set
			{
				this.holdEnabled = value;
			}
		}

		/// <summary>
		/// Gets or sets the keys of created handles in child groups.
		/// </summary>
		public List<string> ChildGroups
		{
			get
			{
				return this.childGroups;
			}
			set
			{
				this.childGroups = value;
			}
		}

		/// <summary>
		/// Gets or sets the list of handle keys to that should be shown within a group.
		/// </summary>
		public List<string> AllowHandles
		{
			get
			{
				return this.allowHandles;
			}
			set
			{
				this.allowHandles = value;
			}
		}

		/// <summary>
		/// Gets or sets the list of handle keys that should be hidden within a (Rollered) group.
		/// </summary>
		public List<string> DenyHandles
		{
			get
			{
				return this.denyHandles;
			}
			set
			{
				this.denyHandles = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the page index should be zero-based.
		/// </summary>
		public bool ZeroBasedPages
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether to hide the group user interface element.
		/// </summary>
		public bool Hidden
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether to allow the group to show in a group list in system mode.
		/// </summary>
		public bool AllowInSystem
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the group is excluded from synchronisation when the fader page bank is changed.
		/// </summary>
		public bool ExcludeFromPageSync
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether to disable hold events regardless of the HoldEnabled value.
		/// </summary>
		public bool HoldInhibited
		{
			get;
			set;
		}

		/// <summary>
		/// Export group descriptors to a session file.
		/// </summary>
		/// <param name="writer">Structure for Extended Markup Language output persistence.</param>
		public void Save( XmlWriter writer )
		{
			// Not used.
		}

		/// <summary>
		/// Import a group descriptor from an external structure.
		/// </summary>
		/// <param name="node">Group element.</param>
		public void Load( XmlNode node )
		{
			// A node with any other element name is ignored, and every field keeps its default.
			if ( node.Name == this.XmlNodeName )
			{
				XmlNode attribute = node.SelectSingleNode( "@type" );
				// Enum.IsDefined with a string matches member names only, case-sensitively.
				// Numeric or misspelt values leave Type at its default, Pages.
				if ( attribute != null && Enum.IsDefined( typeof( GroupTypes ), attribute.Value ) )
				{
					// Advanced console Pages, Rollered and Interlaced XmlManifest settings.
					this.Type = (GroupTypes)Enum.Parse( typeof( GroupTypes ), attribute.Value );
				}

				attribute = node.SelectSingleNode( "@id" );
				if ( attribute != null )
				{
					this.Id = attribute.Value;
				}

				attribute = node.SelectSingleNode( "@displayName" );
				if ( attribute != null )
				{
					this.DisplayName = attribute.Value;
				}

				attribute = node.SelectSingleNode( "@stride" );
				int value;
				// A missing or non-integer attribute keeps the current value. The defaults are
				// stride 0, segments 1 and maxPages 0.
				if ( attribute != null && Int32.TryParse( attribute.Value, out value ) )
				{
					this.Stride = value;
				}

				attribute = node.SelectSingleNode( "@segments" );
				if ( attribute != null && Int32.TryParse( attribute.Value, out value ) )
				{
					this.Segments = value;
				}

				attribute = node.SelectSingleNode( "@holdEnabled" );
				bool state;
				// Boolean.TryParse accepts only "true" or "false", ignoring case and surrounding
				// white space. Values such as "1" or "yes" keep the default: true for holdEnabled,
				// false for the auto-properties.
				if ( attribute != null && Boolean.TryParse( attribute.Value, out state ) )
				{
					this.HoldEnabled = state;
				}

				attribute = node.SelectSingleNode( "@maxPages" );
				if ( attribute != null && Int32.TryParse( attribute.Value, out value ) )
				{
					this.MaxPages = value;
				}

				attribute = node.SelectSingleNode( "@zeroBasedPages" );
				if ( attribute != null && Boolean.TryParse( attribute.Value, out state ) )
				{
					this.ZeroBasedPages = state;
				}

				attribute = node.SelectSingleNode( "@hidden" );
				if ( attribute != null && Boolean.TryParse( attribute.Value, out state ) )
				{
					this.Hidden = state;
				}

				attribute = node.SelectSingleNode( "@allowInSystem" );
				if ( attribute != null && Boolean.TryParse( attribute.Value, out state ) )
				{
					this.AllowInSystem = state;
				}

				attribute = node.SelectSingleNode( "@excludeFromPageSync" );
				if ( attribute != null && Boolean.TryParse( attribute.Value, out state ) )
				{
					this.ExcludeFromPageSync = state;
				}

				attribute = node.SelectSingleNode( "@holdInhibited" );
				if ( attribute != null && Boolean.TryParse( attribute.Value, out state ) )
				{
					this.HoldInhibited = state;
				}

				// Capture handle lists.
				XmlNodeList childList = node.SelectNodes( "allow/text()" );
				foreach ( XmlNode child in childList )
				{
					this.AllowHandles.Add( child.Value );
				}

				childList = node.SelectNodes( "deny/text()" );
				foreach ( XmlNode child in childList )
				{
					this.DenyHandles.Add( child.Value );
				}

				// Capture child group list.
				childList = node.SelectNodes( "children/group/text()" );
				foreach ( XmlNode child in childList )
				{
					this.childGroups.Add( child.Value );
				}
			}
		}
	}
}
