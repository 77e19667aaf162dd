/*
 * Base database object for Titan entities, mapping id, legend, icon, halo colour and user number
 * to columns. GetInfo asks the virtual CreateInfoObject for an instance of the right type and then
 * fills it through the virtual TransferProperties. Subclasses extend TransferProperties by calling
 * the base first and then casting the info object to their own type. LoadInfo goes the other way,
 * copying an entity's base properties into an InsertCommand for a new row.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Data;
using Weltezo.Data.DbProperties;
using Weltezo.Data.SqlCommand;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;

namespace Weltezo.Titan.Data
{
	[DbObject("TitanEntitys")]
	public class DbTitanEntityInformation : DbObject, IDbEntityObject, ITitanEntity
	{
		public const string NodeName = "AcwTitanEntityInformation";

		public const string IdPropertyId = "Id";
		[DbField("Id", PrimaryKey=true)]
		int id = 0;

		public const string LegendPropertyId = "Legend";
		[DbField("Legend", Nullable=true)]
		string legend = null;

		public const string IconIdPropertyId = "IconId";
		[DbField("IconId")]
		int iconId = 0;

		public const string HaloPropertyId = "Halo";
		[DbField("Halo", DbType = "blob", Nullable = true)]
		AcwColour halo = AcwColour.Empty;

		public const string UserNumberPropertyId = "UserNumber";		
		[DbField("UserNumber", DbType = "blob", Nullable = true, Unique = true)]
		AcwUserNumber userNumber = AcwUserNumber.Empty;

		//Xml node name
		public override string XmlNodeName { get { return NodeName; } }

		//Id
		public int Id
		{
			get { return id; }
			set
			{
				// The plain setter always records the change with a null transaction; SetId with a
				// Transaction records it in the transaction given.
				Update(IdPropertyId, id, value, null);
				id = value;
			}
		}

		public void SetId(Transaction transaction, int id)
		{
			Update(IdPropertyId, this.id, id, transaction);
			this.id = id;
		}

		public void SetId(InsertCommand insert, int id)
		{
			this.id = id;
			Insert(insert, IdPropertyId, Id);
		}

		//Legend
		public string Legend
		{
			get { return legend; }
			set
			{
				Update(LegendPropertyId, legend, value, null);
				legend = value;
			}
		}

		public void SetLegend(InsertCommand insert, string legend)
		{
			this.legend = legend;
			Insert(insert, LegendPropertyId, Legend);
		}

		//Icon Id
		public int IconId
		{
			get { return iconId; }
			// IconId, Halo and UserNumber share this pattern: while bound, the change is recorded
			// in the context transaction. Otherwise only the field changes and Update is never
			// called.
			set
			{
				//If bound update the value in a database transaction
				if (IsBound)
					SetIconId(TransactionContext.GetContextTransaction(), value);
				else
				{
					iconId = value;
				}
			}
		}

		public void SetIconId(Transaction transaction, int iconId)
		{
			// The old value is read from the field before it is overwritten, which is why the
			// assignment follows Update.
			Update(IconIdPropertyId, this.iconId, iconId, transaction);
			this.iconId = iconId;
		}

		public void SetIconId(InsertCommand insert, int iconId)
		{
			this.iconId = iconId;
			Insert(insert, IconIdPropertyId, IconId);
		}

		//Halo
		public AcwColour Halo
		{
			get { return halo; }
			set
			{
				//If bound update the value in a database transaction
				if (IsBound)
					SetHalo(TransactionContext.GetContextTransaction(), value);
				else
				{
					halo = value;
				}
			}
		}

		public void SetHalo(Transaction transaction, AcwColour halo)
		{
			Update(HaloPropertyId, this.halo, halo, transaction);
			this.halo = halo;
		}

		public void SetHalo(InsertCommand insert, AcwColour halo)
		{
			this.halo = halo;
			Insert(insert, HaloPropertyId, Halo);
		}

		//UserNumber
		public AcwUserNumber UserNumber
		{
			get { return userNumber; }
			set
			{
				//If bound update the value in a database transaction
				if (IsBound)
					SetUserNumber(TransactionContext.GetContextTransaction(), value);
				else
				{
					userNumber = value;
				}
			}
		}

		public void SetUserNumber(Transaction transaction, AcwUserNumber userNumber)
		{
			Update(UserNumberPropertyId, this.userNumber, userNumber, transaction);
			this.userNumber = userNumber;
		}

		public void SetUserNumber(InsertCommand insert, AcwUserNumber userNumber)
		{
			this.userNumber = userNumber;
			Insert(insert, UserNumberPropertyId, UserNumber);
		}

		//Info
		public ITitanEntity GetInfo()
		{
            // CreateInfoObject decides the concrete type, so the casts in subclass
            // TransferProperties overrides hold only when those subclasses also override
            // CreateInfoObject.
            AcwTitanEntityInformation info = CreateInfoObject();
			TransferProperties(info);

			return info;
		}

		//Convert to info object
		protected virtual AcwTitanEntityInformation CreateInfoObject() { return new AcwTitanEntityInformation(); }

		//Transfer properties
		protected virtual void TransferProperties(AcwTitanEntityInformation info)
		{
			info.Id = CloneValue(Id, IdPropertyId);
			info.Legend = CloneValue(Legend, LegendPropertyId);
			info.IconId = CloneValue(IconId, IconIdPropertyId);
			info.Halo = CloneValue(Halo, HaloPropertyId);

			info.UserNumber = CloneValue(UserNumber, UserNumberPropertyId);
		}

		public virtual void LoadInfo(ITitanEntity info, InsertCommand command)
		{
			// Each Set call stores the field and adds it to the same insert command, so all five
			// base columns end up in one insert.
			SetId(command, info.Id);
			SetLegend(command, info.Legend);
			SetIconId(command, info.IconId);			
			SetHalo(command, info.Halo);
			SetUserNumber(command, info.UserNumber);
		}
	}
}
