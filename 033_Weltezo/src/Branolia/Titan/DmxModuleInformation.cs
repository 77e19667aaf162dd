/*
 * Serializable description of one DMX module: its id, the owning node id, its name, its node type
 * and a list of typed properties. The backing fields give objects created with new the defaults
 * -1, an empty name, DmxNodeTypes.None and an empty property list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Branolia.Titan
{
  [DataContract]
  public class DmxModuleInformation : IExtensibleDataObject
  {
    [DataMember]
    public int Id { get { return this.id; } set { this.id = value; } }
    private int id = -1;

    [DataMember]
    public string DfeNodeId { get; set; }

    [DataMember]
    public string Name { get { return this.name; } set { this.name = value; } }
    private string name = string.Empty;

    private DmxNodeTypes type = DmxNodeTypes.None;

    [DataMember]
    public DmxNodeTypes Type { get { return this.type; } set { this.type = value; } }

    [DataMember]
    public List<TitanProperty<DmxModuleProperties>> Properties { get { return this.properties; } set { this.properties = value; } }
    private List<TitanProperty<DmxModuleProperties>> properties = new List<TitanProperty<DmxModuleProperties>>();

		/// <summary>
		/// Holds contract members this class does not declare, exposed through ExtensionData.
		/// </summary>
		private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

		public ExtensionDataObject ExtensionData
		{
			get { return this.extensionDataField; }
			set { this.extensionDataField = value; }
		}
  }
}
