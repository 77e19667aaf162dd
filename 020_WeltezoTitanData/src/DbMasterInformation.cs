/*
 * Holds one master's database row, mapped to the Masters table through DbField attributes, and
 * keeps each field in step with the database. Each property setter calls Update with the old and
 * new values before storing the new one. Each Set method taking an InsertCommand stores the value
 * first and then adds it to the insert through the property getter. GetInfo, inherited from
 * DbTitanEntityInformation, builds a MasterInformation and fills it through TransferProperties.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Data;
using Weltezo.Data.DbProperties;
using Weltezo.Data.SqlCommand;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;

namespace Weltezo.Titan.Data
{
	[DbObject("Masters")]
    public class DbMasterInformation : DbTitanEntityInformation
	{				
		public const string NodeName = "AcwMasterInformation";
        public const string TableName = "Masters";

		//Master Type
		public const string MasterTypePropertyId = "MasterType";
		[DbField("MasterType", DbType = "blob", Unique = true)]
		AcwMaster masterType = AcwMaster.Empty;
        
		//Scale
		public const string ScalePropertyId = "Scale";
        /// <summary>
        /// Defaults until loaded or set: scale 1, speed multiplier 1, speed multiplier scale 3,
        /// level 0 and output scale 1.
        /// </summary>
        [DbField("Scale")]
		float scale = 1.0f;

		//Speed Multiplier
		public const string SpeedMultiplierPropertyId = "SpeedMultiplier";
		[DbField("SpeedMultiplier")]
		double dbSpeedMultiplier = 1.0;

		//Speed Multiplier Scale
		public const string SpeedMultiplierScalePropertyId = "SpeedMultiplierScale";
		[DbField("SpeedMultiplierScale")]
		double speedMultiplierScale = 3;

		//Speed Multiplier On Fader
		public const string SpeedMultiplierOnFaderPropertyId = "SpeedMultiplierOnFader";
		[DbField("SpeedMultiplierOnFader")]
		bool speedMultiplierOnFader = false;

		//Reset Speed Multiplier On Sync
		public const string ResetSpeedMultiplierOnSyncPropertyId = "ResetSpeedMultiplierOnSync";
		[DbField("ResetSpeedMultiplierOnSync")]
		bool resetSpeedMultiplierOnSync;

		//Level
		public const string LevelPropertyId = "Level";
		[DbField("Level")]
		float dbLevel = 0;

		//Output Scale
		public const string OutputScalePropertyId = "OutputScale";
		[DbField("OutputScale")]
		double outputScale = 1;

		//Xml node name
		public override string XmlNodeName { get { return NodeName; } }

		//Master Type
		public AcwMaster MasterType
		{
			get { return masterType; }
			set
			{
				// Update receives the still-unchanged field as the old value, so the field must be
				// assigned only after this call.
				Update(MasterTypePropertyId, masterType, value, null);
				masterType = value;
			}
		}

		public void SetMasterType(InsertCommand insert, AcwMaster masterType)
		{
            // The field is set before Insert because Insert reads the value back through the
            // MasterType getter.
            this.masterType = masterType;
            Insert(insert, MasterTypePropertyId, MasterType);
		}

        //Scale
        public float Scale
        {
            get { return scale; }
            set
            {
                Update(ScalePropertyId, scale, value, null);
                scale = value;
            }
        }

        public void SetScale(InsertCommand insert, float scale)
        {
            this.scale = scale;
            Insert(insert, ScalePropertyId, Scale);
        }
		
		//Speed Multiplier
		public double DbSpeedMultiplier
		{
			get { return dbSpeedMultiplier; }
			set
			{
				Update(SpeedMultiplierPropertyId, dbSpeedMultiplier, value, null);
				dbSpeedMultiplier = value;
			}
		}

		public void SetSpeedMultiplier(InsertCommand insert, double multiplier)
		{
			dbSpeedMultiplier = multiplier;
			Insert(insert, SpeedMultiplierPropertyId, DbSpeedMultiplier);
		}

		//Speed Multiplier Scale
		public double SpeedMultiplierScale
		{
			get { return speedMultiplierScale; }
			set
			{
				Update(SpeedMultiplierScalePropertyId, speedMultiplierScale, value, null);
				speedMultiplierScale = value;
			}
		}

		/// <summary>
		/// This double overload writes SpeedMultiplierScale, not Scale. Overload resolution picks
		/// by argument type, so a float or int argument goes to the float SetScale and changes
		/// Scale instead.
		/// </summary>
		public void SetScale(InsertCommand insert, double scale)
		{
			speedMultiplierScale = scale;
			Insert(insert, SpeedMultiplierScalePropertyId, SpeedMultiplierScale);
		}

		//Speed Multiplier On Fader
		public bool SpeedMultiplierOnFader
		{
			get { return speedMultiplierOnFader; }
			set
			{
				Update(SpeedMultiplierOnFaderPropertyId, speedMultiplierOnFader, value, null);
				speedMultiplierOnFader = value;
			}
		}

		public void SetSpeedMultiplierOnFader(InsertCommand insert, bool onFader)
		{
			speedMultiplierOnFader = onFader;
			Insert(insert, SpeedMultiplierOnFaderPropertyId, SpeedMultiplierOnFader);
		}

		//Reset Speed Multiplier On Sync
		public bool ResetSpeedMultiplierOnSync
		{
			get { return resetSpeedMultiplierOnSync; }
			set
			{
				Update(ResetSpeedMultiplierOnSyncPropertyId, resetSpeedMultiplierOnSync, value, null);
				resetSpeedMultiplierOnSync = value;
			}
		}

		public void SetResetSpeedMultiplierOnSync(InsertCommand insert, bool reset)
		{
			resetSpeedMultiplierOnSync = reset;
			Insert(insert, ResetSpeedMultiplierOnSyncPropertyId, ResetSpeedMultiplierOnSync);
		}

		//Level
		public float DbLevel
		{
			get { return dbLevel; }
			set
			{
				Update(LevelPropertyId, dbLevel, value, null);
				dbLevel = value;
			}
		}

		public void SetLevel(InsertCommand insert, float level)
		{
			dbLevel = level;
			Insert(insert, LevelPropertyId, DbLevel);
		}

		//Output Scale
		public double OutputScale
		{
			get { return outputScale; }
			set
			{
				// Unlike the other setters, an unchanged value skips Update entirely, so assigning
				// the current output scale records nothing.
				if (outputScale != value)
				{
					Update(OutputScalePropertyId, outputScale, value, null);
					outputScale = value;
				}
			}
		}

		public void SetOutputScale(InsertCommand insert, double outputScale)
		{
			this.outputScale = outputScale;
			Insert(insert, OutputScalePropertyId, OutputScale);
		}
	
		//Convert to info object
		protected override AcwTitanEntityInformation CreateInfoObject() { return new MasterInformation(); }
			
		//Transfer properties
		protected override void TransferProperties(AcwTitanEntityInformation info)
		{
			//Call Base
			base.TransferProperties(info);

			//Cast
			MasterInformation master = (MasterInformation)info;

			//Assign properties
			master.MasterType = MasterType;
			// Only master type, level and scale are passed to the info object, and they are
			// assigned directly without CloneValue. The speed-multiplier and output-scale values
			// stay on this object.
			master.Level = DbLevel;
			master.Scale = Scale;
		}
	}
}
