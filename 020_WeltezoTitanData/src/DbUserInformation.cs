/*
 * Maps a user to the Users table, adding a nullable property section id to the base entity columns
 * and making Legend unique in the schema. Loading from XML branches on the show file version, and
 * GetInfo produces an AcwUserInformation carrying the section id.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Data;
using Weltezo.Data.DbProperties;
using Weltezo.Data.SqlCommand;
using Weltezo.Acw;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Users;

namespace Weltezo.Titan.Data
{
	[DbObject("Users")]
	public class DbUserInformation : DbTitanEntityInformation
	{
		public const string NodeName = "AcwUserInformation";

		public const string PropertySectionIdPropertyId = "PropertySectionId";
		[DbField("PropertySectionId", Nullable = true)]
        private string propertySectionId = null;

        //Xml node name
        public override string XmlNodeName { get { return NodeName; } }

		/// <summary>
		/// Picked up through the DbSchemaAction attribute; it marks the inherited Legend field
		/// unique in this class's schema.
		/// </summary>
		[DbSchemaAction]
		private static void SetCustomSchemaProperties(DbSchema schema)
		{			
			schema[LegendPropertyId].FieldAttributeDecoration.Unique = true;
		}

		public void Load(XPathNavigator node, int showFileVersion, ILoadReporter loadReporter)
		{
			// Version 52 and later use the standard load. For 51 or earlier, every field except
			// PropertySectionId loads normally, and the section id comes from a lowercase
			// propertySectionId attribute.
			if (showFileVersion >= 52)
			{
				base.Load(node, loadReporter);
			}
			else
			{
				//Load the fields
				foreach (IDbFieldSchema field in schema.Fields)
				{
					//Only load fields against a property
					if(field.Id != PropertySectionIdPropertyId)
					{
						field.Load(node, this, loadReporter);
					}				
				}

				// GetAttribute returns an empty string when the attribute is missing, so old files
				// without it get an empty id rather than null. Going through the property records
				// the change when bound.
				PropertySectionId = node.GetAttribute("propertySectionId", string.Empty);
			}
		}

		//Property Section
		public string PropertySectionId
		{
			get { return propertySectionId; }
			set
			{
				//If bound update the value in a database transaction
				if (IsBound)
					SetPropertySectionId(TransactionContext.GetContextTransaction(), value);
				else
				{
					propertySectionId = value;
				}
			}
		}

		public void SetPropertySectionId(Transaction transaction, string propertySectionId)
		{
			Update(PropertySectionIdPropertyId, this.propertySectionId, propertySectionId, transaction);
			this.propertySectionId = propertySectionId;
		}

		public void SetPropertySectionId(InsertCommand insert, string propertySectionId)
		{
			this.propertySectionId = propertySectionId;
			Insert(insert, PropertySectionIdPropertyId, PropertySectionId);
		}

        //Convert to info object
		protected override AcwTitanEntityInformation CreateInfoObject() { return new AcwUserInformation(); }

        //Transfer properties
		protected override void TransferProperties(AcwTitanEntityInformation info)
        {
            //Call Base
            base.TransferProperties(info);

            //Cast and copy
			AcwUserInformation user = (AcwUserInformation)info;
            user.PropertySectionId = PropertySectionId;
        }

		public override void LoadInfo(ITitanEntity info, InsertCommand command)
		{
			//Call Base
			base.LoadInfo(info, command);
			
			//Set properties
			SetPropertySectionId(command, ((AcwUserInformation)info).PropertySectionId);

		}
    }
}
