using Weltezo.Acw.Titan.Show;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
  /// <summary>
  /// Represents the information returned by the server about a saving session.
  /// </summary>
  [DataContract(Name = "SaveShowProgressInformation", Namespace = NamespaceVariables.Namespace)]
  public class SaveShowProgressInformation
  {
    /// <summary>
    /// A new progress object reports all four steps as Ready. On the receiving side the constructor
    /// is not run, so a step left out of the message arrives as null. EmitDefaultValue = false
    /// omits a step set to null.
    /// </summary>
    public SaveShowProgressInformation()
    {
      this.BinarySave = new ShowOperationStatus();
      this.BinaryCompress = new ShowOperationStatus();
      this.XmlSave = new ShowOperationStatus();
      this.XmlCompress = new ShowOperationStatus();
    }
    /// <summary>
    /// Gets or sets information about the binary save state of the show.
    /// </summary>
    /// <value>
    /// Information about the binary save state of the show.
    /// </value>
    [DataMember(Name = "BinarySave", EmitDefaultValue = false)]
    public ShowOperationStatus BinarySave { get; set;}

    /// <summary>
    /// Gets or sets information about the the binary save compressed state of the show.
    /// </summary>
    /// <value>
    /// Information about the the binary save compressed state of the show.
    /// </value>
    [DataMember(Name = "BinaryCompress", EmitDefaultValue = false)]
    public ShowOperationStatus BinaryCompress { get; set; }

    /// <summary>
    /// Gets or sets information about the xml save state of the show.
    /// </summary>
    /// <value>
    /// Information about the xml save state of the show.
    /// </value>
    [DataMember(Name = "XmlSave", EmitDefaultValue = false)]
    public ShowOperationStatus XmlSave { get; set; }

    /// <summary>
    /// Gets or sets information about the xml save compressed of the show.
    /// </summary>
    /// <value>
    /// Information about the xml save compressed state of the show.
    /// </value>
    [DataMember(Name = "XmlCompress", EmitDefaultValue = false)]
    public ShowOperationStatus XmlCompress { get; set; }
  }
}
