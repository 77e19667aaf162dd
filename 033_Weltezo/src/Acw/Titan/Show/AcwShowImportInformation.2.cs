/*
 * Holds the collections a show import carries beyond the basic information, exposed as data
 * members for serialization. The default constructor starts every collection empty, while the
 * constructor that takes only basic information leaves them all null. The copying constructor
 * copies the basic part first, then copies each non-null collection of the source into a new
 * container. Adding or removing entries in the copy therefore leaves the source alone, yet the
 * entries themselves are shared. Properties hand out and accept the containers directly, so
 * callers must be ready for null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.Acw.Titan.Handles;
using System.Runtime.Serialization;
using Weltezo.General.Utilities.Internal;
using Weltezo.Acw.Titan.Users;

namespace Weltezo.Acw.Titan.Show
{
  [DataContract(Name = "ClientInformation", Namespace = NamespaceVariables.Namespace)]
  public class AcwShowImportInformation : AcwShowImportBasicInformation
  {
    private List<AcwFixtureModelInformation> fixturemodels;
    private Dictionary<int, FixtureInformation> fixtures;
    private Dictionary<int, PlaybackInformation> playbacks;
    private Dictionary<int, GroupInformation> groups;
    private Dictionary<int, PaletteInformation> palettes;
    private Dictionary<int, AcwUserInformation> users;
    /// <summary>
    /// Two-level lookup: the string key selects one set of entities, and the int key selects one
    /// entity within that set.
    /// </summary>
    private Dictionary<string, Dictionary<int, AcwGenericEntity>> genericEntities;

    /// <summary>
    /// Used when building an import by hand; every collection exists and is empty, so callers can
    /// add entries without null checks.
    /// </summary>
    public AcwShowImportInformation()
    {
      this.groups = new Dictionary<int, GroupInformation>();
      this.palettes = new Dictionary<int, PaletteInformation>();
      this.fixtures = new Dictionary<int, FixtureInformation>();
      this.PlaybackFixtures = new Dictionary<int, IEnumerable<int>>();
      this.playbacks = new Dictionary<int, PlaybackInformation>();
      this.Handles = new Dictionary<int, AcwHandleLocation>();
      this.users = new Dictionary<int, AcwUserInformation>();
      this.genericEntities = new Dictionary<string, Dictionary<int, AcwGenericEntity>>();
      this.fixturemodels = new List<AcwFixtureModelInformation>();

      this.GraphicIds = new Dictionary<int, int>();
    }
    

    /// <summary>
    /// Creates an AcwShowImportInformation only containing the information from the AcwShowImportBasicInformation.<br/>
    /// (See AcwShowImportInformation(AcwShowImportInformation source).)
    /// </summary>
    /// <param name="source">The object to copy the basic information from.</param>
    public AcwShowImportInformation(AcwShowImportBasicInformation source)
      : base(source)
    {
    }

    /// <summary>
    /// Creates a copy of the given AcwShowImportInformation instance.
    /// </summary>
    /// <param name="source">The object to copy from.</param>
    public AcwShowImportInformation(AcwShowImportInformation source)
      : this(source as AcwShowImportBasicInformation)
    {
      // The chained constructor leaves every collection null, so a source collection that is null
      // stays null in the copy rather than becoming empty.
      if (source.fixturemodels != null)
      {
        // The new list holds the same model objects as the source list, so editing a model through
        // the copy also changes the source.
        fixturemodels = new List<AcwFixtureModelInformation>(source.fixturemodels);
      }
      if (source.fixtures != null)
      {
        fixtures = new Dictionary<int, FixtureInformation>(source.fixtures);
      }
      if (source.playbacks != null)
      {
        playbacks = new Dictionary<int, PlaybackInformation>(source.playbacks);
      }
      if (source.groups != null)
      {
        groups = new Dictionary<int, GroupInformation>(source.groups);
      }
      if (source.palettes != null)
      {
        palettes = new Dictionary<int, PaletteInformation>(source.palettes);
      }
      if (source.Handles != null)
      {
        Handles = new Dictionary<int, AcwHandleLocation>(source.Handles);
      }
      if (source.PlaybackFixtures != null)
      {
        // Only the dictionary is new; each IEnumerable<int> value is the same object as in the
        // source, so a mutable list stored there is seen by both.
        PlaybackFixtures = new Dictionary<int, IEnumerable<int>>(source.PlaybackFixtures);
      }
      if (source.Users != null)
      {
        Users = new Dictionary<int, AcwUserInformation>(source.Users);
      }
      if (source.GenericEntities != null)
      {
        // The outer dictionary is copied but the inner per-key dictionaries are shared, so adding
        // an entity to an inner dictionary of the copy also adds it to the source.
        GenericEntities = new Dictionary<string, Dictionary<int, AcwGenericEntity>>(source.GenericEntities);
      }
      if (source.GraphicIds != null)
      {
        GraphicIds = new Dictionary<int, int>(source.GraphicIds);
      }
    }

    /// <summary>
    /// IsRequired = false lets a payload omit this member; DataContractSerializer does not run
    /// constructors when reading, so an omitted collection is null afterwards, not empty.
    /// </summary>
    [DataMember(Name = "FixtureModels", IsRequired = false)]
    public List<AcwFixtureModelInformation> FixtureModels
    {
      get
      {
        return this.fixturemodels;
      }
      // No null check and no copy: the given list becomes the stored one, and later changes made
      // by the caller show through.
      set
      {
        this.fixturemodels = value;
      }
    }

    [DataMember(Name = "Fixtures", IsRequired = false)]
    public Dictionary<int, FixtureInformation> Fixtures
    {
      get
      {
        return fixtures;
      }
      set
      {
        fixtures = value;
      }
    }

    [DataMember(Name = "Playbacks", IsRequired = false)]
    public Dictionary<int, PlaybackInformation> Playbacks
    {
      get
      {
        return playbacks;
      }
      set
      {
        playbacks = value;
      }
    }

    [DataMember(Name = "Groups", IsRequired = false)]
    public Dictionary<int, GroupInformation> Groups
    {
      get
      {
        return groups;
      }
      set
      {
        groups = value;
      }
    }

    [DataMember(Name = "Palettes", IsRequired = false)]
    public Dictionary<int, PaletteInformation> Palettes
    {
      get
      {
        return palettes;
      }
      set
      {
        palettes = value;
      }
    }

    /// <summary>
    /// Gets or sets the handle info collection.
    /// </summary>
    /// <value>The handle info collection.</value>
    [DataMember(Name = "HandleInfoCollection", EmitDefaultValue = false, IsRequired = false)]
    public Dictionary<int, AcwHandleLocation> Handles { get; set; }

    /// <summary>
    /// Gets or sets the playback fixtures.
    /// </summary>
    /// <value>The playback fixtures.</value>
    [DataMember(Name = "PlaybackFixtures", IsRequired = false)]
    public Dictionary<int, IEnumerable<int>> PlaybackFixtures { get; set; }

    [DataMember(Name = "Users", IsRequired = false)]
    public Dictionary<int, AcwUserInformation> Users
    {
      get
      {
        return users;
      }
      set
      {
        users = value;
      }
    }
    [DataMember(Name = "GenericEntities", IsRequired = false)]
    public Dictionary<string, Dictionary<int, AcwGenericEntity>> GenericEntities
    {
      get
      {
        return genericEntities;
      }
      set
      {
        genericEntities = value;
      }
    }

    /// <summary>
    /// Gets or sets the graphic ids.
    /// </summary>
    /// <value>The graphic ids.</value>
    [DataMember(Name="GraphicIds", IsRequired=false)]
    public Dictionary<int, int> GraphicIds { get; set; }
  }
}
