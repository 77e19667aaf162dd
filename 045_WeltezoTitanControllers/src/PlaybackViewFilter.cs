/*
 * Wraps a generic store entity whose property bag holds the columns as a semicolon-joined string
 * and the factory type as an enum name. The Data setter parses both into cached fields. The
 * Columns and FactoryFilterType setters update the cache and the bag together, so the two stay in
 * step. Legend, id, icon and halo read and write the entity directly. Sorting puts factory filters
 * first, ordered by factory type, and then the remaining filters by TitanId.
 */
using System;
using System.Collections.Generic;

using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Info;

using StringExtensions = Weltezo.General.Utilities.StringExtensions;

namespace Weltezo.Titan.Controllers
{
    public class PlaybackViewFilter : IAcwGenericEntityWrapper, IComparable<PlaybackViewFilter>, IAcwGenericEntityInfo
    {
        #region Constructors

        public PlaybackViewFilter(AcwGenericEntity entity)
        {
            Data = entity;
        }

        public PlaybackViewFilter(string name, List<string> columns) : this(name, columns, PlaybackViewFilterFactoryType.None)
        {
            
        }

        /// <summary>
        /// For example, name "Times" with columns Legend and FadeIn gives Legend "Times", Columns
        /// "Legend;FadeIn" and FactoryFilterType set to the given type's name.
        /// </summary>
        public PlaybackViewFilter(string name, List<string> columns, PlaybackViewFilterFactoryType factoryFilterType)
        {
            var entity = new AcwGenericEntity { Legend = name };
            entity.Properties[ColumnsPropertyId] = string.Join(";", columns.ToArray());
            entity.Properties[FactoryFilterTypePropertyId] = factoryFilterType.ToString();
            Data = entity;
        }

        #endregion

        #region Public Implementations of IAcwGenericEntityInfo

        /// <summary>
        /// Assigning Data reparses the bag. Missing columns give an empty list, a missing type
        /// gives None, and a type string that is not an enum name makes Enum.Parse throw.
        /// </summary>
        public AcwGenericEntity Data
        {
            get { return data; }
            set
            {
                data = value;
                object jsonColumns;
                if (value.Properties.TryGetValue(ColumnsPropertyId, out jsonColumns))
                {
                    columns = ActionParameter.SplitStringList(jsonColumns.ToString(), true);
                }
                else
                {
                    columns = new List<string>();
                }

                object factoryFilterType;
                if (value.Properties.TryGetValue(FactoryFilterTypePropertyId, out factoryFilterType))
                {
                    this.factoryFilterType = (PlaybackViewFilterFactoryType)Enum.Parse(typeof(PlaybackViewFilterFactoryType), (string)factoryFilterType);
                }
                else
                {
                    this.factoryFilterType = PlaybackViewFilterFactoryType.None;
                }
                
            }
        }

        public int TitanId
        {
            get { return Data.Id; }
            set { Data.Id = value; }
        }

        public string Legend
        {
            get { return Data.Legend; }
            set { Data.Legend = value; }
        }

        public int IconId
        {
            get { return Data.IconId; }
            set { Data.IconId = value; }
        }

        public AcwColour Halo
        {
            get { return Data.Halo; }
            set { Data.Halo = value; }
        }

        /// <summary>
        /// Fixed at -1, and assignments are ignored, because filters carry no user number.
        /// </summary>
        public AcwUserNumber UserNumber
        {
            get { return (AcwUserNumber)(-1); }
            set { }
        }

        #endregion

        #region Public Constants

        public const string ColumnsPropertyId = "Columns";

        #endregion

        #region Public Properties

        /// <summary>
        /// The getter returns a copy, so callers cannot change the cache except through the setter.
        /// The setter keeps the list it is given and rewrites the bag text.
        /// </summary>
        public List<string> Columns
        {
            get { return new List<string>(columns); }
            set { columns = value; Data.Properties[ColumnsPropertyId] = string.Join(";", value.ToArray()); }
        }

        public const string FactoryFilterTypePropertyId = "FactoryFilterType";

        public PlaybackViewFilterFactoryType FactoryFilterType
        {
            get { return factoryFilterType; }
            set
            {
                factoryFilterType = value;
                Data.Properties[FactoryFilterTypePropertyId] = value.ToString();
            }
        }

        public bool IsFactoryFilter => FactoryFilterType != PlaybackViewFilterFactoryType.None;

        #endregion

        #region Public Methods

        /// <summary>
        /// Applies one stored property through the matching setter, so the cache and the bag both
        /// change. An unknown key throws InvalidOperationException.
        /// </summary>
        public void LoadProperty(string key, object value)
        {
            switch (key)
            {
                case ColumnsPropertyId:
                    Columns = ActionParameter.SplitStringList(value.ToString(), true);
                    break;
                case FactoryFilterTypePropertyId:
                    FactoryFilterType = (PlaybackViewFilterFactoryType)Enum.Parse(typeof(PlaybackViewFilterFactoryType), (string)value);
                    break;
                default:
                    throw (new InvalidOperationException("This Property does not exist in this obcject, did you forget to add it?"));
            }
        }

        private AcwGenericEntity data;
        private List<string> columns;
        private PlaybackViewFilterFactoryType factoryFilterType;

        #endregion

        #region Public Virtual Methods

        /// <summary>
        /// Two factory filters compare by enum value. A factory filter sorts before a user filter,
        /// returning -1, or 1 when the order is reversed. Two user filters compare by TitanId, so
        /// id 3 sorts before id 7.
        /// </summary>
        public int CompareTo(PlaybackViewFilter other)
        {
            int compareTo;
            if (this.IsFactoryFilter && other.IsFactoryFilter)
            { 
                compareTo = this.FactoryFilterType.CompareTo(other.FactoryFilterType);
            }
            else if (this.IsFactoryFilter)
            {
                compareTo = -1;
            }
            else if (other.IsFactoryFilter)
            {
                compareTo = 1;
            }
            else
            {
                compareTo = TitanId.CompareTo(other.TitanId);
            }
            return compareTo;
        }

        public bool TryGetProperty(string key, out object value)
        {
            return Data.Properties.TryGetValue(key, out value);
        }
        #endregion

        /// <summary>
        /// Returns the wrapped entity itself, so the store description and this wrapper share one
        /// instance.
        /// </summary>
        public AcwGenericEntity CreateAcwEntityDescription()
        {
            return Data;
        }
    }
}
