using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Data;
using Weltezo.Data.DbProperties;
using Weltezo.Data.SqlCommand;

namespace Weltezo.Titan.Data
{
	/// <summary>
	/// Stores Handle to DB
	/// </summary>
	[DbObject("Handles")]
	public class DbHandle : DbObject
	{
		#region Constants

		/// <summary>
		/// The name of the Handle Db table
		/// </summary>
		public const string TableName = "Handles";

		/// <summary>
		/// This is the property id used to identify the INT TitanId
		/// </summary>
		public const string TitanIdPropertyId = "TitanId";

		/// <summary>
		/// This is the TitanId of this handle
		/// </summary>
		[DbField("TitanId")]
		private int titanId;

		/// <summary>
		/// This is the property id used to identify the WorldId so that
		/// we can check it for uniqueness since a world id is a guild in some
		/// true dbs
		/// </summary>
		public const string WorldIdPropertyId = "WorldId";

		/// <summary>
		/// This is the WorldIdId of this handle with primary key identifier
		/// </summary>
		[DbField("WorldId", PrimaryKey = true)]
		private string worldId;

		/// <summary>
		/// This is the property id used to identify the HandleGroup column.
		/// </summary>
		public const string GroupPropertyId = "HandleGroup";

		/// <summary>
		/// This is the group this handle resides in.
		/// </summary>
		[DbField("HandleGroup", PrimaryKey = true)]
		private string group;

		/// <summary>
		/// This is the property id used to identify the Page column.
		/// </summary>
		public const string PagePropertyId = "Page";

		/// <summary>
		/// This is the Page property commonly used to identify this handle on it's
		/// SideView view page. The combination of Page and Index must be unique
		/// within the Group (unenforced constraint)
		/// </summary>
		[DbField("Page", PrimaryKey = true)]
		private int page;

		/// <summary>
		/// This is the property id used to identify the Index column.
		/// </summary>
		public const string IndexPropertyId = "HandleIndex";

		/// <summary>
		/// This is the Index property commonly used to identify this handle on it's
		/// SideView view page. The combination of Page and Index must be unique
		/// within the Group (unenforced constraint)
		/// </summary>
		[DbField("HandleIndex", PrimaryKey = true)]
		private int index;

		/// <summary>
		/// This is the property id used to identify the Width column.
		/// </summary>
		public const string WidthPropertyId = "Width";

		/// <summary>
		/// This is the width of this handle on it's view page.
		/// </summary>
		[DbField("Width")]
		private int width = 1;

		/// <summary>
		/// This is the property id used to identify the Height column.
		/// </summary>
		public const string HeightPropertyId = "Height";

		/// <summary>
		/// This is the height of this handle on it's view page.
		/// </summary>
		[DbField("Height")]
		private int height = 1;

		/// <summary>
		/// This is the handle type of the handle type
		/// </summary>
		[DbField("Type")]
		private string handleType;

		/// <summary>
		/// This is the property id used to identify the Type column.
		/// </summary>
		public const string HandleTypePropertyId = "Type";

		/// <summary>
		/// This is the dictionary of all the properties
		/// </summary>
		[DbField("Properties", DbType = "blob", XmlSerializer = typeof(CustomXmlSerialiser))]
		private Dictionary<string, string> properties = new Dictionary<string, string>();

		/// <summary>
		/// This is the property id used to identify the Properties column
		/// </summary>
		public const string PropertiesPropertyId = "Properties";

		#endregion

		#region Constructor

		/// <summary>
		/// This is the default constructor
		/// </summary>
		public DbHandle()
		{

		}

		/// <summary>
		/// This constructor is mean't for use when parsing an XML file
		/// </summary>
		/// <param name="location">This is the location where this handle is
		/// located in.   This combination must be unique or else an
		/// exception will be thrown when saving to the DB</param>
		/// <param name="dimensions">This is the size of the handle</param>
		/// <param name="type">This is the type of the handle(jog,encoder, fader, etc.)</param>
		/// <param name="id">This is the unique identifier for this handle</param>
		/// <param name="properties">This is a dictionary of all the properties that should
		/// be associated with this handle in relation to the type</param>
		/// <param name="WorldId">This is the world id for this handle</param>
		public DbHandle(
			AcwHandleLocation location,
			AcwHandleDimensions dimensions,
			string type,
			int id,
			Dictionary<string, string> properties,
			string WorldId
			)
		{
			// Each property setter calls Update, so constructing a handle goes through the same
			// change tracking as a later edit.
			this.TitanId = id;
			this.WorldId = WorldId;
			this.Group = location.Group;
			this.Page = location.Page;
			this.Index = location.Index;
			this.HandleType = type;
			// Copies the caller's dictionary so later changes on either side do not affect the
			// other; a null dictionary throws here.
			this.properties = new Dictionary<string, string>(properties);
			// Set through the property so a zero width or height becomes one.
			Dimensions = dimensions;
		}

		/// <summary>
		/// This constructor is used when copying a handle or you want to
		/// create a new handle that mirrors an existing one.
		/// </summary>
		/// <param name="handle">This is the handle you wish to base the construction on</param>
		/// <param name="location">This is the location where this handle is
		/// located in.   This combination must be unique or else an
		/// exception will be thrown when saving to the DB</param>
		public DbHandle(
			DbHandle handle,
			AcwHandleLocation location
			)
			: this(location, handle.Dimensions, handle.HandleType, handle.TitanId, handle.Properties, handle.WorldId)
		{
		}

		/// <summary>
		/// Initialises a DbHandle from an AcwHandle
		/// </summary>
		/// <param name="handle">This is the handle that gets copied</param>
		/// <param name="handleWorldId">This is the world id for this handle</param>
		public DbHandle(AcwHandle handle, string handleWorldId)
			: this(handle.HandleLocation, handle.Dimensions, handle.Type, handle.TitanId, handle.Properties, handleWorldId)
		{
		}


		#endregion

		#region DbObject

		/// <summary>
		/// This method writes this handle in it's serialised form to the XmlWriter
		/// </summary>
		/// <param name="writer">This is the XmlWriter to write to</param>
		public override void Save(XmlWriter writer)
		{
			// The handle type is used as the element name, so it must be a valid XML name and must
			// not be null.
			writer.WriteStartElement(HandleType);
			// The finally blocks close each element even if writing a child throws, so the open
			// and close calls stay balanced.
			try
			{
				writer.WriteAttributeString("titanId", this.TitanId.ToString());
				writer.WriteStartElement("acwHandleLocation");
				try
				{
					writer.WriteAttributeString("group", this.Group);
					writer.WriteAttributeString("page", this.Page.ToString());
					writer.WriteAttributeString("index", this.Index.ToString());
					writer.WriteAttributeString("width", this.Width.ToString());
					writer.WriteAttributeString("height", this.Height.ToString());
				}
				finally
				{
					writer.WriteEndElement();
				}

				foreach (KeyValuePair<string, string> kvp in Properties)
				{
					writer.WriteStartElement("property");
					try
					{
						writer.WriteAttributeString("id", kvp.Key);
						// The property value is written as element text; the id attribute must
						// come before it because attributes can only be written before content.
						writer.WriteValue(kvp.Value);
					}
					finally
					{
						writer.WriteEndElement();
					}
				}
			}
			finally
			{
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// This method does nothing since we can't load a DbHandle from a file since they only
		/// exist in the DB.
		/// </summary>
		/// <param name="node">This is the node representing the Db</param>
		/// <param name="loadReporter">Interface specifying how a table element should report
		/// the load process.</param>
		public override void Load(XPathNavigator node, ILoadReporter loadReporter)
		{
			//No need to implement since we can't load DbHandles from XML
		}

		#endregion

		#region Interface

		/// <summary>
		/// This method gets an AcwItem
		/// </summary>
		/// <returns>A new AcwItem based on this one.</returns>
		public AcwHandle GetItemInfo()
		{
			// The handle is built from the current field values with no copy of Properties, so the
			// returned handle shares the same dictionary.
			return new AcwHandle(Location, Dimensions, HandleType, TitanId, Properties);
		}

		/// <summary>
		/// This property identifies the location of this handle
		/// </summary>
		public AcwHandleLocation Location => new AcwHandleLocation(Group, Page, Index);

		/// <summary>
		/// Returns the dimensions of this handle.
		/// </summary>
		public AcwHandleDimensions Dimensions
		{
			// The tuple cast depends on the conversion that AcwHandleDimensions provides from a
			// (width, height) pair.
			get => (AcwHandleDimensions)(Width, Height);
			set
			{
				// Goes through the Width and Height setters, so zero values are stored as one and
				// each change is tracked.
				Width = value.Width;
				Height = value.Height;
			}
		}

		/// <summary>
		/// Sets the value of this property.  Also returns the old value
		/// </summary>
		/// <param name="propertyKey">The property key.</param>
		/// <param name="propertyValue">The new value.</param>
		/// <param name="oldValue">The old value.</param>
		/// <returns>A value indicating whether the operations succeeded.</returns>
		public bool SetPropertyValue(string propertyKey, string propertyValue, out string oldValue)
		{
			// A key that was not present counts as a change even when the new value equals the
			// default.
			bool modified = !this.properties.TryGetValue(propertyKey, out oldValue) || oldValue != propertyValue;

			if (modified)
			{
				Dictionary<string, string> updated = new Dictionary<string, string>(this.properties);
				updated[propertyKey] = propertyValue;
				Properties = updated;
			}

			// The caller always gets an empty string rather than null when there was no previous
			// value.
			if (string.IsNullOrEmpty(oldValue))
			{
				oldValue = string.Empty;
			}

			return modified;
		}

		#endregion

		#region Properties

		/// <inheritdoc/>
		public override string XmlNodeName
		{
			get
			{
				// The XML node name follows the handle type, so changing the type changes the
				// element name in saved files.
				return this.HandleType;
			}
		}

		/// <summary>
		/// This is the titan id of this
		/// </summary>
		public int TitanId
		{
			get => this.titanId;
			set
			{
				Update(TitanIdPropertyId, this.titanId, value);
				this.titanId = value;
			}
		}

		/// <summary>
		/// Adds the property to an Insert command.
		/// </summary>
		/// <param name="insert">Insert command being created.</param>
		/// <param name="titanId">TitanId to store to this entity.</param>
		public void SetTitanId(InsertCommand insert, int titanId)
		{
			// The field is set first because Insert reads the value back through the property.
			this.titanId = titanId;
			Insert(insert, TitanIdPropertyId, this.TitanId);
		}

		/// <summary>
		/// This is the WorldId of this entity
		/// </summary>
		public string WorldId
		{
			get => this.worldId;
			set
			{
				Update(WorldIdPropertyId, this.worldId, value);
				this.worldId = value;
			}
		}

		/// <summary>
		/// Adds the property to an Insert command.
		/// </summary>
		/// <param name="insert">Insert command being created.</param>
		/// <param name="worldId">WorldId to store to this entity.</param>
		public void SetWorldId(InsertCommand insert, string worldId)
		{
			this.worldId = worldId;
			Insert(insert, WorldIdPropertyId, this.WorldId);
		}

		/// <summary>
		/// This is the Group of this entity
		/// </summary>
		public string Group
		{
			get => this.group;
			set
			{
				Update(GroupPropertyId, this.group, value);
				this.group = value;
			}
		}

		/// <summary>
		/// Adds the property to an Insert command.
		/// </summary>
		/// <param name="insert">Insert command being created.</param>
		/// <param name="group">Group to store to this entity.</param>
		public void SetGroup(InsertCommand insert, string group)
		{
			this.group = group;
			Insert(insert, GroupPropertyId, this.Group);
		}

		/// <summary>
		/// This is the Page of this entity
		/// </summary>
		public int Page
		{
			get => this.page;
			set
			{
				Update(PagePropertyId, this.page, value);
				this.page = value;
			}
		}

		/// <summary>
		/// Adds the property to an Insert command.
		/// </summary>
		/// <param name="insert">Insert command being created.</param>
		/// <param name="page">Page to store to this entity.</param>
		public void SetPage(InsertCommand insert, int page)
		{
			this.page = page;
			Insert(insert, PagePropertyId, this.Page);
		}

		/// <summary>
		/// This is the Index of this entity
		/// </summary>
		public int Index
		{
			get => this.index;
			set
			{
				Update(IndexPropertyId, this.index, value);
				this.index = value;
			}
		}

		/// <summary>
		/// Adds the property to an Insert command.
		/// </summary>
		/// <param name="insert">Insert command being created.</param>
		/// <param name="index">Index to store to this entity.</param>
		public void SetIndex(InsertCommand insert, int index)
		{
			this.index = index;
			Insert(insert, IndexPropertyId, this.Index);
		}

		/// <summary>
		/// This is the Width of this entity, a zero width is stored as one
		/// </summary>
		public int Width
		{
			get => this.width;
			set
			{
				// Zero is stored as one, so a handle always spans at least one cell; negative
				// values pass through unchanged.
				int val = value == 0 ? 1 : value;

				Update(WidthPropertyId, this.width, val);
				this.width = val;
			}
		}

		/// <summary>
		/// This is the Height of this entity, a zero height is stored as one
		/// </summary>
		public int Height
		{
			get => this.height;
			set
			{
				int val = value == 0 ? 1 : value;

				Update(HeightPropertyId, this.height, val);
				this.height = val;
			}
		}

		/// <summary>
		/// This is the type of this object.   This property will change
		/// if the handle type changes
		/// </summary>
		public string HandleType
		{
			get => this.handleType;
			set
			{
				Update(HandleTypePropertyId, this.handleType, value);
				this.handleType = value;
			}
		}

		/// <summary>
		/// Adds the property to an Insert command.
		/// </summary>
		/// <param name="insert">Insert command being created.</param>
		/// <param name="handleType">HandleType to store to this entity.</param>
		public void SetType(InsertCommand insert, string handleType)
		{
			this.handleType = handleType;
			Insert(insert, HandleTypePropertyId, this.HandleType);
		}

		/// <summary>
		/// This is the property collection of this object.
		/// </summary>
		public Dictionary<string, string> Properties
		{
			get => this.properties;
			set
			{
				// The new dictionary is stored as it is, so later changes made by the caller also
				// change this handle without being tracked.
				Update(PropertiesPropertyId, this.properties, value);
				this.properties = value;
			}
		}

		/// <summary>
		/// Adds the property to an Insert command.
		/// </summary>
		/// <param name="insert">Insert command being created.</param>
		/// <param name="properties">Properties to store to this entity.</param>
		public void SetProperties(InsertCommand insert, Dictionary<string, string> properties)
		{
			this.properties = properties;
			Insert(insert, PropertiesPropertyId, this.Properties);
		}

		#endregion
	}
}
