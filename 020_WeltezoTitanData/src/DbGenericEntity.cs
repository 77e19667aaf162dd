using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Data;
using Weltezo.Data.DbProperties;
using Weltezo.Data.SqlCommand;
using System.Runtime.Serialization;

namespace Weltezo.Titan.Data
{
	/// <summary>
	/// Saves or Loads an container of generic named entities.
	/// </summary>
	[DbObject("GenericEntities")]
	public class DbGenericEntity : DbTitanEntityInformation
	{

		#region Setup

		/// <summary>
		/// The Xml name of the node for the table information
		/// </summary>
		public const string NodeName = "AcwGenericEntity";

		/// <summary>
		/// This is the xml node name for the dictionary of generic properties.
		/// </summary>
		public const string PropertiesPropertyId = "Properties";

		/// <summary>
		/// Id used to update the EntityType property when bound.
		/// </summary>
		public const string EntityTypePropertyId = "EntityType";

		#endregion

		#region DbObject

		/// <inheritdoc/>
		public override string XmlNodeName => NodeName;

		/// <summary>
		/// Overrides the table schema defaults for NetworkId to allow multiple for this entity.
		/// </summary>
		/// <param name="schema">Db Schma being managed</param>
		[DbSchemaAction]
		protected static void SetCustomSchemaProperties(DbSchema schema)
		{
			// User numbers are unique by default in the schema; clearing the flag lets several
			// generic entities share the same user number.
			schema[UserNumberPropertyId].FieldAttributeDecoration.Unique = false;
		}

		#region Save

		/// <inheritdoc/>
		protected override void SaveProperties(XmlWriter writer)
		{
			base.SaveProperties(writer);

			// Serializing as object writes each value with its type information, so mixed value
			// types in one dictionary survive the round trip to the show file.
			DataContractSerializer serializer = new DataContractSerializer(typeof(object));

			// The element name must match the "Properties/value" path read back in LoadProperties.
			writer.WriteStartElement(PropertiesPropertyId);
			foreach (KeyValuePair<string, object> customProperty in this.Properties)
			{
				writer.WriteStartElement(@"value");

				writer.WriteAttributeString(@"id", customProperty.Key);

				// Each value becomes a child element of its own value element, which is why
				// loading moves to the first child before reading.
				serializer.WriteObject(writer, customProperty.Value);

				writer.WriteEndElement();

			}

			writer.WriteEndElement();
		}

		#endregion

		#region Load

		/// <inheritdoc/>
		protected override void LoadProperties(XPathNavigator node, ILoadReporter loadReporter)
		{
			base.LoadProperties(node, loadReporter);
			// Loading always starts from an empty dictionary, so properties absent from the file
			// are dropped rather than kept from an earlier state.
			Properties = new Dictionary<string, object>();

			DataContractSerializer serializer = new DataContractSerializer(typeof(object));

			foreach (XPathNavigator customValue in node.Select(@"Properties/value"))
			{
				XPathNavigator idAtrib = customValue.SelectSingleNode(@"@id");
				// A value element without an id cannot be keyed and is skipped rather than failing
				// the whole load.
				if (null == idAtrib)
				{
					continue;
				}

				// The serializer must read the serialized value itself, not the wrapping value
				// element that carries the id.
				customValue.MoveToFirstChild();

				string id = idAtrib.Value;
				object value = serializer.ReadObject(customValue.ReadSubtree());

				// Indexer assignment means a duplicate id overwrites the earlier value instead of
				// throwing.
				Properties[id] = value;

			}
		}

		#endregion

		#region Interface

		/// <inheritdoc/>
		protected override AcwTitanEntityInformation CreateInfoObject()
		{
			return new AcwGenericEntity();
		}

		#region Properties

		/// <summary>
		/// This is the dictionary of generic properties from the info object.
		/// </summary>
		[DbField("Properties", DbType = "blob", XmlSerializer = typeof(CustomXmlSerialiser))]
		private Dictionary<string, object> properties = new Dictionary<string, object>();

		/// <summary>
		/// Sets or retrieves the properties value. Automatically writes transactions
		///  or reads the transaction context if bound.
		/// </summary>
		public Dictionary<string, object> Properties
		{
			get => this.properties;
			set
			{
				if (IsBound)
				{
					// When bound, the change goes through the ambient transaction so it is
					// recorded and can be undone.
					SetProperties(TransactionContext.GetContextTransaction(), value);
				}
				else
				{
					this.properties = value;
				}
			}
		}

		/// <summary>
		/// Sets the properties value with a transaction.
		/// </summary>
		/// <param name="transaction">Transaction of the operation.</param>
		/// <param name="properties">properties to store to this entity.</param>
		public void SetProperties(Transaction transaction, Dictionary<string, object> properties)
		{
			// Update is given the old dictionary before the field is replaced, so the transaction
			// holds both the previous and the new value.
			Update(PropertiesPropertyId, this.properties, properties, transaction);
			this.properties = properties;
		}

		/// <summary>
		/// Adds the property to an Insert command.
		/// </summary>
		/// <param name="insert">Insert command being created.</param>
		/// <param name="properties">properties to store to this entity.</param>
		public void SetProperties(InsertCommand insert, Dictionary<string, object> properties)
		{
			this.properties = properties;
			// The field is assigned before the insert because Insert reads the value back through
			// the property.
			Insert(insert, PropertiesPropertyId, this.Properties);
		}

		#endregion

		#region Entity Type

		/// <summary>
		/// This is the type name of the generic entity from the info object.
		/// </summary>
		[DbField("EntityType")]
		private string entityType;

		/// <summary>
		/// Sets or retrieves the entityType value. Automatically writes transactions
		///  or reads the transaction context if bound.
		/// </summary>
		public string EntityType
		{
			get => this.entityType;
			set
			{
				if (IsBound)
				{
					SetEntityType(TransactionContext.GetContextTransaction(), value);
				}
				else
				{
					this.entityType = value;
				}
			}
		}

		/// <summary>
		/// Sets the entityType value with a transaction.
		/// </summary>
		/// <param name="transaction">Transaction of the operation.</param>
		/// <param name="entityType">entityType to store to this entity.</param>
		public void SetEntityType(Transaction transaction, string entityType)
		{
			Update(EntityTypePropertyId, this.entityType, entityType, transaction);
			this.entityType = entityType;
		}

		/// <summary>
		/// Adds the entityType to an Insert command.
		/// </summary>
		/// <param name="insert">Insert command being created.</param>
		/// <param name="entityType">entityType to store to this entity.</param>
		public void SetEntityType(InsertCommand insert, string entityType)
		{
			this.entityType = entityType;
			Insert(insert, EntityTypePropertyId, this.EntityType);
		}

		#endregion

		/// <inheritdoc />
		protected override void TransferProperties(AcwTitanEntityInformation info)
		{
			base.TransferProperties(info);

			AcwGenericEntity entityInfo = (AcwGenericEntity)info;
			// Values are cloned so the info object does not share the dictionary instance with
			// this database row.
			entityInfo.Properties = CloneValue(Properties, PropertiesPropertyId);
			entityInfo.EntityType = CloneValue(EntityType, EntityTypePropertyId);
		}

		/// <inheritdoc/>
		public override void LoadInfo(ITitanEntity info, InsertCommand command)
		{
			base.LoadInfo(info, command);
			AcwGenericEntity containerInfo = (AcwGenericEntity)info;
			// The cast requires the info object's properties to be an actual Dictionary of string
			// to object; any other implementation throws here.
			SetProperties(command, (Dictionary<string, object>)containerInfo.Properties);
			SetEntityType(command, containerInfo.EntityType);
		}

		#endregion


		#endregion
	}
}
