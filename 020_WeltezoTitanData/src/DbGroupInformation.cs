using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Data;
using Weltezo.Data.DbProperties;
using Weltezo.Data.SqlCommand;

namespace Weltezo.Titan.Data
{
	/// <summary>
	/// This Db field stores the core information about a group.
	/// </summary>
	[DbObject("Groups")]
	public class DbGroupInformation : DbTitanEntityInformation
	{
		#region Constants

		/// <summary>
		/// The node name used to store the Xml attributes and children in.
		/// </summary>
		public const string NodeName = "AcwGroupInformation";

		/// <summary>
		/// Id used to update FixtureLocations property when bound.
		/// </summary>
		public const string FixtureLocationsPropertyId = "FixtureLocations";

		/// <summary>
		/// Id used to update Width property when bound.
		/// </summary>
		public const string WidthPropertyId = "Width";

		/// <summary>
		/// The width used by everyone.
		/// </summary>
		[DbField("Width")]
		private int width;

		/// <summary>
		/// Id used to update the Height property when bound.
		/// </summary>
		public const string HeightPropertyId = "Height";

		/// <summary>
		/// The height used by everyone.
		/// </summary>
		[DbField("Height")]
		private int height;

		/// <summary>
		/// Id used to update the master info when titan updates it.
		/// </summary>
		public const string MasterInfoPropertyId = "MasterInfo";

		/// <summary>
		/// Id used to update the fixture model id property when titan changes it.
		/// </summary>
		public const string FixtureModelIdPropertyId = "FixtureModelId";

		/// <summary>
		/// The fixture model that this group represents.
		/// </summary>
		[DbField("FixtureModelId", DbType = "blob", XmlSerializer = typeof(CustomXmlSerialiser), Nullable = true)]
		private AcwTypeGroupKey fixtureModelId;

		/// <summary>
		/// Number of output streams the master level is held for.
		/// </summary>
		private const int OutputStreamCount = 3;

		#endregion

		#region DbObject Overrides

		/// <inheritdoc/>
		public override string XmlNodeName => NodeName;

		/// <inheritdoc/>
		protected override void LoadProperties(XPathNavigator node, ILoadReporter loadReporter)
		{
			base.LoadProperties(node, loadReporter);
			// Files without this attribute leave FixtureModelId unset, so the group loads as a
			// non-model group.
			XPathNavigator attNavigator = node.SelectSingleNode(@"@fixtureModelId");
			if (attNavigator != null)
			{
				int forCells;
				bool isForCells;

				// ValueAsInt throws if the attribute is not an integer.
				forCells = attNavigator.ValueAsInt;

				XPathNavigator tempCheck = node.SelectSingleNode("@fixtureTypeGroupForCells");

				// A missing or unparsable cells flag falls back to false rather than failing the
				// load.
				if (tempCheck != null && bool.TryParse(tempCheck.Value, out isForCells) && isForCells)
				{
					this.FixtureModelId = new AcwTypeGroupKey(forCells, isForCells);
				}
				else
				{
					this.FixtureModelId = new AcwTypeGroupKey(forCells, false);
				}
			}

			// Every Fixture element needs id, x, y and angle; a missing attribute throws, and a
			// repeated id throws on Add.
			foreach (XPathNavigator fixtureXmlNav in node.Select("Fixture"))
			{
				AcwFixtureLocation fixtureLocation = new AcwFixtureLocation
				{
					Id = fixtureXmlNav.SelectSingleNode(@"@id").ValueAsInt,
					XPosition = float.Parse(fixtureXmlNav.SelectSingleNode(@"@x").Value, CultureInfo.InvariantCulture),
					YPosition = float.Parse(fixtureXmlNav.SelectSingleNode(@"@y").Value, CultureInfo.InvariantCulture),
					Angle = float.Parse(fixtureXmlNav.SelectSingleNode(@"@angle").Value, CultureInfo.InvariantCulture)
				};
				// Entries are added to the existing dictionary, so locations loaded by the base
				// class or set earlier are kept.
				this.FixtureLocations.Add(fixtureLocation.Id, fixtureLocation);
			}

			XPathNavigator masterNav = node.SelectSingleNode(@"master");
			// Without a master element the master info keeps its defaults.
			if (null == masterNav)
			{
				return;
			}

			// The single saved level is copied to every output stream, since only the live level
			// is written on save.
			float masterLevel = float.Parse(masterNav.SelectSingleNode(@"@level").Value, CultureInfo.InvariantCulture);

			// Steps through the first three stream values in order; for example 0, 1 and 2 all
			// receive the same level.
			for (AcwOutputStream stream = 0; (int)stream < OutputStreamCount; stream++)
			{
				MasterInfo.Levels[stream].Level = masterLevel;
			}

			MasterInfo.Scale = float.Parse(masterNav.SelectSingleNode(@"@scale").Value, CultureInfo.InvariantCulture);
			// Enum.Parse is case sensitive here and throws on an unknown type name.
			MasterInfo.Type = (AcwGroupMasterType)Enum.Parse(typeof(AcwGroupMasterType), masterNav.SelectSingleNode(@"@type").Value);

			XPathNavigator timeNav = masterNav.SelectSingleNode(@"@fadeIn");
			
			// Fade times are optional; a missing or unparsable value leaves the current fade time
			// unchanged.
			if (timeNav != null && AcwTimeSpan.TryParse(timeNav.Value, out AcwTimeSpan timeSpan))
			{
				MasterInfo.FadeIn = timeSpan;
			}

			timeNav = masterNav.SelectSingleNode(@"@fadeOut");
			if (timeNav != null && AcwTimeSpan.TryParse(timeNav.Value, out timeSpan))
			{
				MasterInfo.FadeOut = timeSpan;
			}
		}

		/// <inheritdoc/>
		protected override void SaveProperties(XmlWriter writer)
		{
			base.SaveProperties(writer);
			// Both attributes are written together so that LoadProperties can rebuild the key with
			// its cells flag.
			if (!(this.FixtureModelId is null))
			{
				writer.WriteAttributeString("fixtureModelId", this.FixtureModelId.FixtureModelId.ToString());
				writer.WriteAttributeString("fixtureTypeGroupForCells", this.FixtureModelId.ForCells.ToString());
			}

			foreach (AcwFixtureLocation fixtureLocation in FixtureLocations.Values)
			{
				writer.WriteStartElement(@"Fixture");
				writer.WriteAttributeString(@"id", fixtureLocation.Id.ToString());
				// Invariant culture keeps the decimal separator stable, so files saved on any
				// locale parse in LoadProperties.
				writer.WriteAttributeString(@"x", fixtureLocation.XPosition.ToString(CultureInfo.InvariantCulture));
				writer.WriteAttributeString(@"y", fixtureLocation.YPosition.ToString(CultureInfo.InvariantCulture));
				writer.WriteAttributeString(@"angle", fixtureLocation.Angle.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();
			}

			writer.WriteStartElement("master");
			// Only the live level is saved, so different levels per stream are not kept in the
			// file.
			writer.WriteAttributeString("level", MasterInfo.LiveLevel.Level.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("scale", MasterInfo.Scale.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("type", MasterInfo.Type.ToString());
			writer.WriteAttributeString("fadeIn", MasterInfo.FadeIn.ToString());
			writer.WriteAttributeString("fadeOut", MasterInfo.FadeOut.ToString());
			writer.WriteEndElement();
		}

		#endregion

		#region Derived Properties

		/// <summary>
		/// Gets a value indicating whether this group represents a fixture model.
		/// </summary>
		public bool IsModelGroup => !(this.FixtureModelId is null) && this.FixtureModelId.FixtureModelId != 0;

		/// <summary>
		/// Gets or sets the fire source of this group
		/// </summary>
		public AcwControlSource FireSource { get; set; }

		/// <summary>
		/// Retrieves the fixture ids of this groups
		/// </summary>
		public IEnumerable<int> FixtureIds => (IEnumerable<int>)FixtureLocations?.Keys ?? Enumerable.Empty<int>();

		/// <summary>
		/// Identifies the flash level (where set)
		/// </summary>
		public float FlashLevel { get; set; }

		/// <summary>
		/// Returns the higher of the flash level and the master level of the stream.
		/// </summary>
		public float LevelOrFlash(in AcwOutputStream stream)
		{
			// Flash only lifts the output: with flash 0.8 and master 0.5 this returns 0.8, and
			// with flash 0 it returns 0.5.
			return Math.Max(this.FlashLevel, this.MasterInfo.Levels[stream].Level);
		}

		#endregion

		#region Properties

		/// <summary>
		/// A dictionary of the fixtures in the group keyed by fixture id.
		/// </summary>
		[DbField("FixtureLocations", DbType = "blob", XmlSerializer = typeof(CustomXmlSerialiser))]
		private Dictionary<int, AcwFixtureLocation> fixtureLocations = new Dictionary<int, AcwFixtureLocation>();

		/// <summary>
		/// Stores the fixture locations of fixtures in this group.
		/// </summary>
		public Dictionary<int, AcwFixtureLocation> FixtureLocations
		{
			get => this.fixtureLocations;
			set
			{
				if (IsBound)
				{
					SetFixtureLocations(TransactionContext.GetContextTransaction(), value);
				}
				else
				{
					this.fixtureLocations = value;
				}
			}
		}

		/// <summary>
		/// This method stores a mapping of fixture and their locations.
		/// </summary>
		public void SetFixtureLocations(Transaction transaction, Dictionary<int, AcwFixtureLocation> fixtureLocations)
		{
			Update(FixtureLocationsPropertyId, this.fixtureLocations, fixtureLocations, transaction);
			this.fixtureLocations = fixtureLocations;
		}

		/// <summary>
		/// Adds the dictionary of fixtures in this group to the insert command.
		/// </summary>
		public void SetFixtureLocations(InsertCommand insert, Dictionary<int, AcwFixtureLocation> fixtureLocations)
		{
			this.fixtureLocations = fixtureLocations;
			Insert(insert, FixtureLocationsPropertyId, this.FixtureLocations);
		}

		/// <summary>
		/// Stores the max width of the group when it was created.  This is used by everyone/cmd/...
		/// </summary>
		public int Width
		{
			get => this.width;
			set
			{
				if (IsBound)
				{
					// The current width is passed explicitly as the old value so the transaction
					// records the change from it.
					SetWidth(TransactionContext.GetContextTransaction(), this.width, value);
				}
				else
				{
					this.width = value;
				}
			}
		}

		/// <summary>
		/// This method stores the width of this group.
		/// </summary>
		public void SetWidth(Transaction transaction, int oldValue, int width)
		{
			Update(WidthPropertyId, oldValue, width, transaction);
			this.width = width;
		}

		/// <summary>
		/// Adds the width to the insert command.
		/// </summary>
		public void SetWidth(InsertCommand insert, int width)
		{
			this.width = width;
			Insert(insert, WidthPropertyId, this.Width);
		}

		/// <summary>
		/// Stores the max height of the group when it was created.  This is used by everyone/cmd/...
		/// </summary>
		public int Height
		{
			get => this.height;
			set
			{
				if (IsBound)
				{
					SetHeight(TransactionContext.GetContextTransaction(), value);
				}
				else
				{
					this.height = value;
				}
			}
		}

		/// <summary>
		/// This method stores the height of this group.
		/// </summary>
		public void SetHeight(Transaction transaction, int height)
		{
			Update(HeightPropertyId, this.height, height, transaction);
			this.height = height;
		}

		/// <summary>
		/// Adds the height to the insert command.
		/// </summary>
		public void SetHeight(InsertCommand insert, int height)
		{
			this.height = height;
			Insert(insert, HeightPropertyId, this.Height);
		}

		/// <summary>
		/// Stores the master info of the group.
		/// </summary>
		[DbField("MasterInfo", DbType = "blob", XmlSerializer = typeof(CustomXmlSerialiser))]
		private GroupMasterInfo masterInfo = new GroupMasterInfo();

		/// <summary>
		/// Gets or sets the master info for this group.
		/// </summary>
		public GroupMasterInfo MasterInfo
		{
			get => this.masterInfo;
			set
			{
				if (IsBound)
				{
					SetMasterInfo(TransactionContext.GetContextTransaction(), value);
				}
				else
				{
					this.masterInfo = value;
				}
			}
		}

		/// <summary>
		/// Sets the MasterInfo value with a transaction.
		/// </summary>
		/// <param name="transaction">Transaction of the operation.</param>
		/// <param name="masterInfo">MasterInfo to store to this entity.</param>
		public void SetMasterInfo(Transaction transaction, GroupMasterInfo masterInfo)
		{
			Update(MasterInfoPropertyId, this.masterInfo, masterInfo, transaction);
			this.masterInfo = masterInfo;
		}

		/// <summary>
		/// Adds the MasterInfo to an Insert command.
		/// </summary>
		/// <param name="insert">Insert command being created.</param>
		/// <param name="masterInfo">MasterInfo to store to this entity.</param>
		public void SetMasterInfo(InsertCommand insert, GroupMasterInfo masterInfo)
		{
			this.masterInfo = masterInfo;
			Insert(insert, MasterInfoPropertyId, this.MasterInfo);
		}

		/// <summary>
		/// Gets or sets the fixture model key this group represents.
		/// </summary>
		public AcwTypeGroupKey FixtureModelId
		{
			get => this.fixtureModelId;
			set
			{
				if (IsBound)
				{
					SetFixtureModelId(TransactionContext.GetContextTransaction(), value);
				}
				else
				{
					this.fixtureModelId = value;
				}
			}
		}

		/// <summary>
		/// Sets the FixtureModelId value with a transaction.
		/// </summary>
		/// <param name="transaction">Transaction of the operation.</param>
		/// <param name="fixtureModelId">Fixture model key to store to this entity.</param>
		public void SetFixtureModelId(Transaction transaction, AcwTypeGroupKey fixtureModelId)
		{
			Update(FixtureModelIdPropertyId, this.fixtureModelId, fixtureModelId, transaction);
			this.fixtureModelId = fixtureModelId;
		}

		/// <summary>
		/// Adds the FixtureModelId to an Insert command.
		/// </summary>
		/// <param name="insert">Insert command being created.</param>
		/// <param name="fixtureModelId">Fixture model key to store to this entity.</param>
		public void SetFixtureModelId(InsertCommand insert, AcwTypeGroupKey fixtureModelId)
		{
			this.fixtureModelId = fixtureModelId;
			Insert(insert, FixtureModelIdPropertyId, this.FixtureModelId);
		}
		#endregion

		#region Load / Save

		/// <inheritdoc/>
		protected override AcwTitanEntityInformation CreateInfoObject()
		{
			// The info type created here must match the GroupInformation cast in
			// TransferProperties and LoadInfo.
			return new GroupInformation();
		}

		/// <inheritdoc />
		protected override void TransferProperties(AcwTitanEntityInformation info)
		{
			base.TransferProperties(info);

			GroupInformation groupInfo = (GroupInformation)info;

			groupInfo.FixtureLocations = CloneValue(FixtureLocations, FixtureLocationsPropertyId);
			groupInfo.Width = CloneValue(Width, WidthPropertyId);
			groupInfo.Height = CloneValue(Height, HeightPropertyId);
			groupInfo.MasterInfo = CloneValue(MasterInfo, MasterInfoPropertyId);
			groupInfo.FixtureModelId = CloneValue(FixtureModelId, FixtureModelIdPropertyId);
		}

		/// <inheritdoc/>
		public override void LoadInfo(ITitanEntity info, InsertCommand command)
		{
			base.LoadInfo(info, command);
			GroupInformation groupInfo = (GroupInformation)info;
			SetFixtureLocations(command, groupInfo.FixtureLocations);
			SetWidth(command, groupInfo.Width);
			SetHeight(command, groupInfo.Height);
			SetMasterInfo(command, groupInfo.MasterInfo);
			SetFixtureModelId(command, groupInfo.FixtureModelId);
		}

		#endregion
	}
}
