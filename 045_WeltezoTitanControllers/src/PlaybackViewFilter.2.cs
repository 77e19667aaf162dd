/*
 * Wraps a generic Titan entity as a playback view column filter. The entity's Properties
 * dictionary holds the columns as one ';'-joined string, and the factory filter type as its enum
 * name. The wrapper keeps parsed copies of both in fields. Assigning Data re-parses those fields,
 * while the Columns and FactoryFilterType setters and LoadProperty write changes back to the
 * entity so the two stay in step. Filters sort with factory filters first, then user filters by
 * Titan id.
 */
using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    public class PlaybackViewFilter : IAcwGenericEntityWrapper, IComparable<PlaybackViewFilter>
    {
        public const string ColumnsPropertyId = "Columns";
        public const string FactoryFilterTypePropertyId = "FactoryFilterType";
        
        #region Private Members

        /// <summary>
        /// The wrapped entity; Titan id, legend, icon and halo are read and written straight
        /// through it.
        /// </summary>
        AcwGenericEntity data;

        /// <summary>
        /// Parsed column ids, kept in step with the Columns entry of data.Properties.
        /// </summary>
        private List<string> columns;

        private PlaybackViewFilterFactoryType factoryFilterType;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaybackViewFilter"/> class.
        /// </summary>
        /// <param name="entity"></param>
        public PlaybackViewFilter(AcwGenericEntity entity)
        {
            this.Data = entity;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="PlaybackViewFilter"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="columns">An optional list of columns to be in the filter, pass an empty list to denote all columns</param>
        public PlaybackViewFilter(string name, List<string> columns): this(name, columns, PlaybackViewFilterFactoryType.None)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaybackViewFilter"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="columns">The columns in the filter, the collection cannot be empty as Titan does not like empty collections in its properties</param>
        /// <param name="factoryFilterType">Type of the factory filter.</param>
        public PlaybackViewFilter(string name, List<string> columns, PlaybackViewFilterFactoryType factoryFilterType)
        {
            AcwGenericEntity entity = new AcwGenericEntity();
            entity.Legend = name;
            // For example, the columns ["Legend", "FadeIn"] are stored as "Legend;FadeIn".
            entity.Properties[ColumnsPropertyId] = string.Join(";", columns.ToArray());
            // None is stored as "None", so a user filter also carries this property.
            entity.Properties[FactoryFilterTypePropertyId] = factoryFilterType.ToString();
            this.Data = entity;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public AcwGenericEntity Data
        {
            get
            {
                return this.data;
            }
            set
            {
                // The value must not be null, because its Properties are read below.
                this.data = value;

                // Columns
                object columns;
                // A missing Columns entry gives an empty list.
                if (value.Properties.TryGetValue(ColumnsPropertyId, out columns))
                {
                    this.columns = ActionParameter.SplitStringList(columns.ToString(), true);
                }
                else
                {
                    this.columns = new List<string>();
                }

                // Factory Filter Type
                object factoryFilterType;
                if (value.Properties.TryGetValue(FactoryFilterTypePropertyId, out factoryFilterType))
                {
                    // The stored name must match a PlaybackViewFilterFactoryType member, or
                    // Enum.Parse throws; a missing entry means None.
                    this.factoryFilterType = (PlaybackViewFilterFactoryType)Enum.Parse(typeof(PlaybackViewFilterFactoryType), (string)factoryFilterType);
                }
                else
                {
                    this.factoryFilterType = PlaybackViewFilterFactoryType.None;
                }
            }
        }

        #region IAcwTitanEntityInformationStoreValue Members

        public int TitanId
        {
            get
            {
                return this.Data.Id;
            }
            set
            {
                this.Data.Id = value;
            }
        }

        public string Legend
        {
            get
            {
                return this.Data.Legend;
            }
            set
            {
                this.Data.Legend = value;
            }
        }

        public int IconId
        {
            get
            {
                return this.Data.IconId;
            }
            set
            {
                this.Data.IconId = value;
            }
        }
        public AcwColour Halo
        {
            get
            {
                return this.Data.Halo;
            }
            set
            {
                this.Data.Halo = value;
            }
        }

        public AcwUserNumber UserNumber
        {
            get
            {
                // Filters have no user number: -1 is always returned, and assignments are ignored.
                return (AcwUserNumber)(-1);
            }
            set
            {
                /* Not Implemented */
            }
        }

        #endregion

        public List<string> Columns
        {
            // Returns a copy, so changing the returned list touches neither the filter nor its
            // entity; assign the property to change the columns.
            get { return new List<string>(this.columns); }
            set 
            { 
                this.columns = value;
                // Keeps the entity's Columns string in step with the list.
                this.Data.Properties[ColumnsPropertyId] = string.Join(";", value.ToArray());
            }
        }

        public PlaybackViewFilterFactoryType FactoryFilterType
        {
            get { return this.factoryFilterType; }
            set
            {
                this.factoryFilterType = value;
                this.Data.Properties[FactoryFilterTypePropertyId] = value.ToString();
            }
        }

        public bool IsFactoryFilter
        {
            // Any factory type other than None marks a factory filter.
            get { return this.FactoryFilterType != PlaybackViewFilterFactoryType.None; }
        }

        /// <summary>
        /// Loads the line from a store value and its corresponding key...
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void LoadProperty(string key, object value)
        {
            // Values go through the property setters, so both the parsed field and the entity
            // property are updated.
            switch (key)
            {
                case ColumnsPropertyId:
                    this.Columns = ActionParameter.SplitStringList(value.ToString(), true);
                    break;
                case FactoryFilterTypePropertyId:
                    this.FactoryFilterType = (PlaybackViewFilterFactoryType)System.Enum.Parse(typeof(PlaybackViewFilterFactoryType), (string)value);
                    break;
                default:
                    // Keys other than Columns and FactoryFilterType are rejected.
                    throw new InvalidOperationException("This Property does not exist in this obcject, did you forget to add it?");
            }
        }

        public int CompareTo(PlaybackViewFilter other)
        {
            // Two factory filters compare by their enum values.
            if (this.IsFactoryFilter && other.IsFactoryFilter)
            {
                return this.FactoryFilterType.CompareTo(other.FactoryFilterType);
            }
            // A factory filter sorts before any user filter: factory against user gives -1, and
            // user against factory gives 1.
            if (this.IsFactoryFilter)
            {
                return -1;
            }
            if(other.IsFactoryFilter)
            {
                return 1;
            }
            // Two user filters are ordered by Titan id, e.g. 4 before 9.
            return this.TitanId.CompareTo(other.TitanId);
        }
        #endregion
    }
}
