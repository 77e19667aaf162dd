/*
 * Abstract base for a physical entity whose identity and display data live in menu properties: id,
 * legend, icon, halo colour, user number and capture reference. Each is a readonly MenuProperty
 * field tagged with an attribute carrying its id constant, exposed both as the property object and
 * as a typed wrapper that reads and writes its Value. Only the legend is given display settings;
 * the rest are hidden. Copying between instances goes through the inherited Sync, which replays
 * properties by id.
 */
using Weltezo.Acw.Titan.Entities;
using Weltezo.Menus;
using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
  public abstract class PhysicalInfo : PhysicalElement, ITitanEntity
  {
    /// <summary>
    /// Ids passed to the MenuProperty attributes below; the icon's id is "IconId", matching the
    /// wrapper property name rather than the constant's name.
    /// </summary>
    public const string IdPropertyId = "Id";
    public const string LegendPropertyId = "Legend";
    public const string IconPropertyId = "IconId";
    public const string HaloPropertyId = "Halo";
    public const string UserNumberPropertyId = "UserNumber";
    public const string CaptureReferencePropertyId = "CaptureReference";

    /// <summary>
    /// Hidden and starting at 0.
    /// </summary>
    [MenuProperty(IdPropertyId, false)]
    protected readonly MenuProperty<int> idProperty = new MenuProperty<int>(0) { Visible = VisibilityMode.Hidden };
    public MenuProperty<int> IdProperty
    {
      get { return idProperty; }
    }
    /// <summary>
    /// The setter stores the value first and then calls CheckPath, so CheckPath sees the new id.
    /// </summary>
    public override int Id
    {
      get { return this.idProperty.Value; }
      set { this.idProperty.Value = value; CheckPath(); }
    }

    /// <summary>
    /// The only property given display settings here: shown under the name Legend in the "Basic
    /// Info" group at index 0, starting as an empty string.
    /// </summary>
    [MenuProperty(LegendPropertyId, false)]
    protected readonly MenuProperty<string> legendProperty = new MenuProperty<string>(string.Empty) { DisplayName = LegendPropertyId, DisplayGroup = "Basic Info", DisplayIndex = 0 };
    public MenuProperty<string> LegendProperty
    {
      get
      {
        return legendProperty;
      }
    }
    public string Legend
    {
      get { return this.legendProperty.Value; }
      set { this.legendProperty.Value = value; }
    }

    /// <summary>
    /// Hidden and starting at 0.
    /// </summary>
    [MenuProperty(IconPropertyId, false)]
    protected readonly MenuProperty<int> iconProperty = new MenuProperty<int>(0) { Visible = VisibilityMode.Hidden };
    public MenuProperty<int> IconProperty
    {
      get { return iconProperty; }
    }
    public int IconId
    {
      get { return this.iconProperty.Value; }
      set { this.iconProperty.Value = value; }
    }
    /// <summary>
    /// Hidden and starting as AcwColour.Empty.
    /// </summary>
    [MenuProperty(HaloPropertyId, false)]
    protected readonly MenuProperty<AcwColour> haloProperty = new MenuProperty<AcwColour>(AcwColour.Empty) { Visible = VisibilityMode.Hidden };
    public MenuProperty<AcwColour> HaloProperty
    {
      get { return this.haloProperty; }
    }
    public AcwColour Halo
    {
      get { return this.haloProperty.Value; }
      set { this.haloProperty.Value = value; }
    }

    /// <summary>
    /// Hidden and starting as AcwUserNumber.Empty.
    /// </summary>
    [MenuProperty(UserNumberPropertyId, false)]
    protected readonly MenuProperty<AcwUserNumber> userNumberProperty = new MenuProperty<AcwUserNumber>(AcwUserNumber.Empty) { Visible = VisibilityMode.Hidden };
    public MenuProperty<AcwUserNumber> UserNumberProperty
    {
      get { return userNumberProperty; }
    }
    public AcwUserNumber UserNumber
    {
      get { return this.userNumberProperty.Value; }
      set { this.userNumberProperty.Value = value; }
    }
    
    /// <summary>
    /// Hidden and starting as Guid.Empty.
    /// </summary>
    [MenuProperty(CaptureReferencePropertyId, false)]
    protected readonly MenuProperty<Guid> captureReferenceProperty = new MenuProperty<Guid>(Guid.Empty) { Visible = VisibilityMode.Hidden };
    public MenuProperty<Guid> CaptureReferenceProperty
    {
      get
      {
        return captureReferenceProperty;
      }
    }
    public Guid CaptureReference
    {
      get { return this.captureReferenceProperty.Value; }
      set { this.captureReferenceProperty.Value = value; }
    }


    /// <summary>
    /// Holds an ExtensionDataObject, the type data-contract serialisation uses to keep members it
    /// does not recognise; here the value is only stored and returned.
    /// </summary>
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData 
    {
      get { return this.extensionDataField; }
      set { this.extensionDataField = value; }
    }
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
  }
}
