using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using Weltezo.Acw.Titan.Entities;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A titan group
    /// </summary>
    [DataContract]
    public class GroupInformation : AcwTitanEntityInformation
    {
        public GroupInformation()
        {
            // DataContract deserialization runs no constructors or field initializers.
            // FixtureLocations and MasterInfo can therefore be null after loading, which is why
            // FixtureIds and the Id setter check for null.
            FixtureLocations = new Dictionary<int, FixtureLocation>();
            MasterInfo = new GroupMasterInfo();
            
        }

        /// <summary>
        /// Get/set the id 
        /// </summary>
        public override int Id
        {
            get
            {
                return base.Id;
            }
            set
            {
                // Keeps MasterInfo.GroupId in step with the group id. A MasterInfo assigned later
                // is not updated, so set Id after replacing it.
                base.Id = value;
                if (MasterInfo != null)
                {
                    MasterInfo.GroupId = value;
                }
            }
        }

        public string Name
        {
            // The name is stored in Legend; this property is not a data member itself.
            get { return Legend; }
            set { Legend = value; }
        }

        public IEnumerable<int> FixtureIds
        {
            get
            {
                return FixtureLocations == null ? Enumerable.Empty<int>() : FixtureLocations.Keys;
            }
        }

        /// <summary>Get/set the locations of fixtures in this group</summary>
        [DataMember]
        public Dictionary<int, FixtureLocation> FixtureLocations { get; set; }

        /// <summary>
        /// Get/set the width of the group
        /// <para>Corresponds to <see cref="Dimension.Width"/></para>
        /// </summary>
        [DataMember]
        public int Width { get; set; }

        /// <summary>
        /// Get/set the height of the group
        /// <para>Corresponds to <see cref="Dimension.Height"/></para>
        /// </summary>
        [DataMember]
        public int Height { get; set; }

        private GroupMasterInfo masterinfo = new GroupMasterInfo();
        /// <summary>Get/set the group master info</summary>
        [DataMember]
        public GroupMasterInfo MasterInfo
        {
            get { return masterinfo; }
            set { masterinfo = value; }
        }

        [DataMember]
        public AcwTypeGroupKey FixtureModelId { get; set; }
        /// <summary>
        /// A FixtureModelId of 0 counts as no model.
        /// </summary>
        public bool IsModelGroup { get { return this.FixtureModelId != null && this.FixtureModelId.FixtureModelId != 0; } }
    }
}
