/*
 * A serialisable message naming one property change on one entity: the numeric id, the property
 * id, and the new value as an untyped object.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
  [DataContract]
  public class UpdateStoreInfoProperty
  {
    /// <summary>
    /// Fills all three fields; none is checked, so a null propertyId or value is kept as given.
    /// </summary>
    public UpdateStoreInfoProperty(int titanId, string propertyId, object value)
    {
      TitanId = titanId;
      PropertyId = propertyId;
      PropertyValue = value;
    }

    [DataMember]
    public int TitanId
    {
      get { return titanId; }
      set { titanId = value; }
    }

    [DataMember]
    public string PropertyId
    {
      get { return propertyId; }
      set { propertyId = value; }
    }

    [DataMember]
    public object PropertyValue
    {
      get { return propertyValue; }
      set { propertyValue = value; }
    }

    private int titanId;
    private string propertyId;
    private object propertyValue;
  }
}
