/*
 * Tracks an include state for each attribute group in one dictionary and turns button presses,
 * solo and all actions, bitmask or string input and XML loads into changes to it. Most changes end
 * in RefreshAttributeMaskProperties, which derives the combined include mask, a text summary and
 * three index lists into menu properties, then fires the "Changed" event named after the mask id.
 * The selection mode decides how a toggle moves a group between Exclude, Include,
 * IncludeProgrammer and IncludeAll. ContextGroup follows the group most recently switched on and
 * raises its own event when it changes. The id-taking constructors register the provider and its
 * events before calling Reset, whose refresh fires on them.
 */
namespace Weltezo.Titan.Controllers
{
  using System;
  using System.Collections.Generic;
  using System.Xml;
  using System.Linq;

  using Weltezo.Acw.Titan;
  using Weltezo.Menus;
  using Weltezo.Menus.Property;

  [MenuProvider("Attribute.Mask.Patch")]
  [MenuProvider("Attribute.Mask.EditTimes")]
  [MenuProvider("Attribute.Mask.OnOff")]
  [MenuProvider("Attribute.Mask.OnOffPlayback")]
  [MenuProvider("Attribute.Mask.TempRelease")]
  [MenuProvider("Attribute.Mask.Release")]
  [MenuProvider("Attribute.Mask.ReleasePlaybackGroup")]
  [MenuProvider("Attribute.Mask.Clear")]
  [MenuProvider("Attribute.Mask.Update")]
  [MenuProvider("Attribute.Mask.Record")]
  [MenuProvider("Attribute.Mask.Align")]
  [MenuProvider("Attribute.Mask.Include")]
  [MenuProvider("Attribute.Mask.Locate")]
  [MenuProvider("Attribute.Mask.Highlight")]
  [MenuProvider("Attribute.Mask.GlobalRelease")]
  [MenuProvider("Attribute.Mask.Palette")]
  [MenuProvider("Attribute.Mask.MaskFX")]
  public class IpcgbesMask : EditorItem, ISaveable
  {
    #region Mask Mode

    /// <summary>
    /// Defines what mode the mask should use to select or deselect attributes.
    /// </summary>
    public enum MaskSelectionModes
    {
      /// <summary>
      /// Each toggle flips one group between Include and Exclude.
      /// </summary>
      Binary,
      /// <summary>
      /// Toggles cycle a group through Exclude, IncludeAll and IncludeProgrammer.
      /// </summary>
      TriState,
      /// <summary>
      /// A toggle excludes every group and then includes only the pressed one.
      /// </summary>
      ExclusiveBinary,

      /// <summary>
      /// Resolved on each toggle to ExclusiveBinary when StartNewSelection is set and to Binary
      /// otherwise, clearing the flag.
      /// </summary>
      BinaryStartNewSelection
    }

    #endregion

    #region Static properties

    /// <summary>
    /// Element name that Save writes, exposed through XmlNodeName.
    /// </summary>
    public static string XmlName = "attributeMask";

    #endregion

    #region Private members

    /// <summary>
    /// Set only by the id-taking constructors; builds the provider name and the
    /// "Attribute.Mask.&lt;id&gt;" event names.
    /// </summary>
    private string maskId;
    private MaskSelectionModes selectionMode;

    /// <summary>
    /// Holds the GetIncludeMask result written by each refresh; changes authored by the distributed
    /// system flow back into the state through OnValueChanged.
    /// </summary>
    [MenuProperty("Value", false, MenuAPIVisibility.None)]
    private readonly MenuProperty<AcwRecordMask> maskValue = new MenuProperty<AcwRecordMask>(AcwRecordMask.None);

    /// <summary>
    /// Holds the non-aligned FormatAttributeMaskToText output of the last refresh.
    /// </summary>
    [MenuProperty("Text", false, MenuAPIVisibility.None)]
    private readonly MenuProperty<string> maskText = new MenuProperty<string>(string.Empty);

    [MenuProperty("ContextGroup", false, MenuAPIVisibility.None)]
    private readonly MenuProperty<AcwRecordMask> contextGroup = new MenuProperty<AcwRecordMask>(AcwRecordMask.All);

    /// <summary>
    /// Zero-based bank indexes of groups in Include or IncludeAll; null until the first refresh.
    /// </summary>
    [MenuProperty("IncludeIndexes", false, MenuAPIVisibility.None)]
    private readonly MenuProperty<List<int>> includeIndexes = new MenuProperty<List<int>>(null);

    /// <summary>
    /// Raw mask values of groups in Include or IncludeAll, plus Time when Time is included.
    /// </summary>
    [MenuProperty("IncludeGroups", false, MenuAPIVisibility.None)]
    private readonly MenuProperty<List<int>> includeGroups = new MenuProperty<List<int>>(null);

    /// <summary>
    /// Zero-based bank indexes of groups in IncludeProgrammer.
    /// </summary>
    [MenuProperty("IncludeProgrammerIndexes", false, MenuAPIVisibility.None)]
    private readonly MenuProperty<List<int>> includeProgrammerIndexes = new MenuProperty<List<int>>(null);

    /// <summary>
    /// Makes Reset start from ExcludeAll instead of IncludeAll.
    /// </summary>
    private bool excludeOnReset = false;

    /// <summary>
    /// Groups with no entry count as included in GetIncludeMask and GetAttrbuteState; Reset
    /// replaces the whole dictionary.
    /// </summary>
    private Dictionary<AcwRecordMask, MaskStates> attributeMaskState = new Dictionary<AcwRecordMask, MaskStates>();

    #endregion

    #region Public properties

    public string MaskId
    {
      get
      {
        return this.maskId;
      }
    }

    /// <summary>
    /// Setting this writes the menu property only; the state dictionary follows just when the
    /// change is authored by the distributed system.
    /// </summary>
    public AcwRecordMask MaskValue
    {
      get
      {
        return this.maskValue.Value;
      }

      set
      {
        this.maskValue.Value = value;
      }
    }

    [MenuPropertyChanged("Value")]
    private void OnValueChanged(object sender, EventArgs e)
    {
      ActionParameterChangedEventArgs eventArgs = e as ActionParameterChangedEventArgs;

      // Applying only distributed-system changes keeps the user, owner and system refreshes, which
      // write this property themselves, from feeding back into SetAttributeMask.
      if (eventArgs != null && eventArgs.Author == MenuPropertyAuthorCredentials.DistributedSystem)
      {
        this.SetAttributeMask((AcwRecordMask)eventArgs.NewValue, eventArgs.Author);
      }
    }

    public string MaskText
    {
      get
      {
        return this.maskText.Value;
      }

      set
      {
        this.maskText.Value = value;
      }
    }

    public AcwRecordMask ContextGroup
    {
      get
      {
        return this.contextGroup.Value;
      }

      set
      {
        this.contextGroup.Value = value;
      }
    }

    [MenuPropertyChanged("ContextGroup")]
    private void OnContextGroupChanged(object sender, EventArgs e)
    {
      ActionParameterChangedEventArgs eventArgs = e as ActionParameterChangedEventArgs;
      if (eventArgs != null)
      {
        // Republishes the change with both the new and old group so listeners can compare them.
        this.Provider.FireEvent(
          "Attribute.Mask." + MaskId + ".ContextGroupChanged",
          new ActionParameter("Group", (AcwRecordMask)eventArgs.NewValue),
          new ActionParameter("OldGroup", (AcwRecordMask)eventArgs.OldValue));
      }
    }

    public List<int> IncludeIndexes
    {
      get { return this.includeIndexes.Value; }
      set { this.includeIndexes.Value = value; }
    }

    public List<int> IncludeGroups
    {
      get { return this.includeGroups.Value; }
      set { this.includeGroups.Value = value; }
    }

    public List<int> IncludeProgrammerIndexes
    {
      get { return this.includeProgrammerIndexes.Value; }
      set { this.includeProgrammerIndexes.Value = value; }
    }

    #endregion

    #region Selection mode

    public MaskSelectionModes SelectionMode
    {
      get
      {
        return this.selectionMode;
      }

      set
      {
        // Existing states are converted only on a real change of mode.
        if (this.selectionMode != value)
        {
          this.selectionMode = value;
          this.UpdateSelectionState();
        }
      }
    }

    /// <summary>
    /// If true then the next element selected will start a new attribute selection.
    /// </summary>
    public bool StartNewSelection
    {
      get;
      set;
    }

    private void UpdateSelectionState()
    {
      // Keys are copied into a list first because the loop writes entries back into the same
      // dictionary.
      foreach (AcwRecordMask key in new List<AcwRecordMask>(this.attributeMaskState.Keys))
      {
        switch (SelectionMode)
        {
          case MaskSelectionModes.TriState:
            // Example: TriState to Binary and back turns IncludeAll into Include and then
            // IncludeProgrammer, so IncludeAll is not restored.
            if (this.attributeMaskState[key] == MaskStates.Include)
            {
              this.attributeMaskState[key] = MaskStates.IncludeProgrammer;
            }

            break;

          case MaskSelectionModes.BinaryStartNewSelection:
          case MaskSelectionModes.Binary:
          case MaskSelectionModes.ExclusiveBinary:
            // Binary modes know only Include and Exclude, so both programmer and all states
            // collapse to Include.
            if (this.attributeMaskState[key] == MaskStates.IncludeProgrammer ||
                this.attributeMaskState[key] == MaskStates.IncludeAll)
            {
              this.attributeMaskState[key] = MaskStates.Include;
            }

            break;
        }
      }

      this.RefreshAttributeMaskProperties(MenuPropertyAuthorCredentials.User);
    }

    public void SetTriStateMode()
    {
      this.SelectionMode = MaskSelectionModes.TriState;
    }

    public void SetBinaryStateMode()
    {
      this.SelectionMode = MaskSelectionModes.Binary;
    }

    public void SetBinaryExclusiveMode()
    {
      this.SelectionMode = MaskSelectionModes.ExclusiveBinary;
    }

    #endregion

    #region Mask state handling

    public Dictionary<AcwRecordMask, MaskStates> AttributeMaskState
    {
      get { return this.attributeMaskState; }
    }

    public MaskStates GetAttrbuteState(AcwRecordMask key)
    {
      // Missing entries default to the same state IncludeAll would give them in the current mode.
      if (this.attributeMaskState.ContainsKey(key))
      {
        return this.attributeMaskState[key];
      }

      if (this.SelectionMode == MaskSelectionModes.TriState)
      {
        return MaskStates.IncludeProgrammer;
      }
      else
      {
        return MaskStates.Include;
      }
    }

    public static AcwRecordMask MaskFromString(string value)
    {
      // Enum.Parse throws ArgumentException for a name it cannot match.
      return (AcwRecordMask)Enum.Parse(typeof(AcwRecordMask), value);
    }

    public static string ToString(MaskStates state)
    {
      // Display labels; any value not listed here yields "Error".
      switch (state)
      {
        case MaskStates.Exclude:
          return "Exclude";

        case MaskStates.Include:
          return "Include";
        case MaskStates.IncludeProgrammer:
          return "In Programmer";

        case MaskStates.IncludeAll:
          return "All";

        default:
          return "Error";
      }
    }

    public void BankButtonPressed(int bankButtonIndex)
    {
      // Buttons are zero-based while bank values start one higher, so button 0 maps to bank value
      // 1; the refresh subtracts that one again for IncludeIndexes.
      this.ToggleMaskAttributeState(AttributeGroup.AcwAttributeMaskFromAttributeGroup((AttributeBankNames)(bankButtonIndex + 1)));
    }

    public void GroupButtonPressed(int bankButtonIndex)
    {
      // The argument is used as a raw mask value, not as a bank index.
      this.ToggleMaskAttributeState((AcwRecordMask)bankButtonIndex);
    }

    public void TimeButtonPressed()
    {
      this.ToggleMaskAttributeState(AcwRecordMask.Time);
    }

    [MenuAction("SetSoloAttribute", typeof(IntHandler))]
    public void SetSoloAttribute(int bankButtonIndex)
    {
      // Setting AcwAttributeMask runs SetAttributeMask, which includes only this group, excludes
      // the rest and refreshes before ContextGroup moves.
      var group = AttributeGroup.AcwAttributeMaskFromAttributeGroup((AttributeBankNames)(bankButtonIndex + 1));
      this.AcwAttributeMask = group;
      this.ContextGroup = group;
    }

    [MenuAction("SetSoloGroup", typeof(IntHandler))]
    public void SetSoloGroup(int groupIndex)
    {
      var group = (AcwRecordMask)groupIndex;
      this.AcwAttributeMask = group;
      this.ContextGroup = group;
    }

    [MenuAction("SetAllGroups", typeof(VoidHandler))]
    public void SetAllGroups()
    {
      // Every entry becomes Include, or IncludeProgrammer in TriState, through SetAttributeMask.
      var allMask = AcwRecordMask.All;
      this.AcwAttributeMask = allMask;
      this.ContextGroup = allMask;
      this.RefreshAttributeMaskProperties(MenuPropertyAuthorCredentials.User);
    }

    [MenuAction("SetStartNewSelection", typeof(BooleanHandler))]
    public void SetStartNewSelection(bool state)
    {
      this.StartNewSelection = state;
    }

    public void ToggleMaskAttributeState(AcwRecordMask attribute)
    {
      // A local copy lets BinaryStartNewSelection act as Binary or ExclusiveBinary for this press
      // without changing the stored mode.
      var selectionMode = this.SelectionMode;

      // Handle start new selection..
      if (selectionMode == MaskSelectionModes.BinaryStartNewSelection)
      {
        selectionMode = this.StartNewSelection ? MaskSelectionModes.ExclusiveBinary : MaskSelectionModes.Binary;
        // Clearing the flag here means the block below never runs for this mode; the fresh start
        // comes from ExclusiveBinary instead.
        this.StartNewSelection = false;
      }
      
      // In Binary a new selection first excludes everything, so the pressed group ends up the only
      // one included; TriState only clears the flag.
      if (this.StartNewSelection)
      {
        if (selectionMode == MaskSelectionModes.Binary)
        {
          this.ExcludeAll(MenuPropertyAuthorCredentials.User);
        }
        else if (selectionMode == MaskSelectionModes.ExclusiveBinary)
        {
          this.IncludeAll(0, MenuPropertyAuthorCredentials.User);
        }

        this.StartNewSelection = false;
      }

      switch (selectionMode)
      {
        // Cycle: no entry goes to IncludeProgrammer, then Exclude to IncludeAll to
        // IncludeProgrammer to Exclude; Include also goes to Exclude. ContextGroup moves on every
        // step except into Exclude.
        case MaskSelectionModes.TriState:
          if (!this.attributeMaskState.ContainsKey(attribute))
          {
            this.attributeMaskState[attribute] = MaskStates.IncludeProgrammer;
            this.ContextGroup = attribute;
          }
          else if (this.attributeMaskState[attribute] == MaskStates.Exclude)
          {
            this.attributeMaskState[attribute] = MaskStates.IncludeAll;
            this.ContextGroup = attribute;
          }
          else if (this.attributeMaskState[attribute] == MaskStates.IncludeAll)
          {
            this.attributeMaskState[attribute] = MaskStates.IncludeProgrammer;
            this.ContextGroup = attribute;
          }
          else
          {
            this.attributeMaskState[attribute] = MaskStates.Exclude;
          }

          break;

        case MaskSelectionModes.ExclusiveBinary:
          // Pressing the same group twice keeps it included, because it is always the one set back
          // to Include.
          foreach (var attr in AcwRecordMaskExtensions.AllMaskEntries)
          {
            this.attributeMaskState[attr] = MaskStates.Exclude;
          }

          this.attributeMaskState[attribute] = MaskStates.Include;
          this.ContextGroup = attribute;
          break;

        case MaskSelectionModes.Binary:
          // A group with no entry is switched on by its first press.
          if (!this.attributeMaskState.ContainsKey(attribute) || this.attributeMaskState[attribute] == MaskStates.Exclude)
          {
            this.attributeMaskState[attribute] = MaskStates.Include;
            this.ContextGroup = attribute;
          }
          else
          {
            this.attributeMaskState[attribute] = MaskStates.Exclude;
          }

          break;
      }

      this.RefreshAttributeMaskProperties(MenuPropertyAuthorCredentials.User);
    }

    public static string FormatAttributeMaskToText(AcwRecordMask mask)
    {
      var maskStates = new Dictionary<AcwRecordMask, MaskStates>();
      // Each entry sharing any bit with the mask is Include, the rest Exclude, then formatted
      // column-aligned as Binary.
      foreach (AcwRecordMask att in AcwRecordMaskExtensions.AllMaskEntries)
      {
        if ((att & mask) > 0)
        {
          maskStates.Add(att, MaskStates.Include);
        }
        else
        {
          maskStates.Add(att, MaskStates.Exclude);
        } 
      }

      return FormatAttributeMaskToText(MaskSelectionModes.Binary, maskStates, true);
    }

    public static string FormatAttributeMaskToText(MaskSelectionModes maskSelectionMode, Dictionary<AcwRecordMask, MaskStates> maskStates, bool columnAligned)
    {
      var allAttributesText = "";

      foreach (var attribute in AcwRecordMaskExtensions.AllMaskEntries)
      {
        // Outside TriState a missing entry prints with the "a" prefix, as IncludeAll does; in
        // TriState it prints plainly.
        if (!maskStates.ContainsKey(attribute) ? maskSelectionMode != MaskSelectionModes.TriState : maskStates[attribute] == MaskStates.IncludeAll)
        {
          // a*
          allAttributesText += "a" + attribute.ToString() + " ";
        }
        else if ((maskSelectionMode == MaskSelectionModes.TriState && !maskStates.ContainsKey(attribute)) || maskStates[attribute] == MaskStates.Include || maskStates[attribute] == MaskStates.IncludeProgrammer)
        {
          allAttributesText += attribute.ToString() + " ";
        }
        else
        {
          // Example: with alignment an excluded entry prints as "-" and two spaces, except raw
          // values 1 and 2, which get one.
          allAttributesText += "- ";
          if (columnAligned && attribute != (AcwRecordMask)1 && attribute != (AcwRecordMask)2)
          {
            allAttributesText += " ";
          }
        }
      }

      // Trim drops the trailing separator space.
      return allAttributesText.Trim();
    }

    private void RefreshAttributeMaskProperties(MenuPropertyAuthorCredentials author)
    {
      // The include mask is published first, then the text and lists derived from the same state.
      this.maskValue.SetValue(this.GetIncludeMask(), author);

      string allAttributesText = FormatAttributeMaskToText(this.SelectionMode, this.attributeMaskState, false);

      this.maskText.SetValue(allAttributesText.Trim(), author);

      List<int> tempIIndexes = new List<int>();
      List<int> tempGIndexes = new List<int>();
      List<int> tempPIndexes = new List<int>();
      foreach (AttributeBankNames attrGroup in System.Enum.GetValues(typeof(AttributeBankNames)))
      {
        AcwRecordMask mask = AttributeGroup.AcwAttributeMaskFromAttributeGroup(attrGroup);

        // Only include the entry if it has a valid status
        if (this.attributeMaskState.ContainsKey(mask))
        {
          // Groups without an entry appear in none of the lists, even though GetIncludeMask counts
          // them as included.
          if (attributeMaskState[mask] == MaskStates.Include || AttributeMaskState[mask] == MaskStates.IncludeAll)
          {
            // IncludeAll groups share the plain include lists; only IncludeProgrammer goes to the
            // programmer list.
            tempIIndexes.Add((int)attrGroup - 1);

            tempGIndexes.Add((int)mask);
          }
          else
          {
            if (AttributeMaskState[mask] == MaskStates.IncludeProgrammer)
            {
              tempPIndexes.Add((int)attrGroup - 1);
            }
          }
        }
      }

      // Add any groups that are currently included in the list with non-standard attribute banks.
      AcwRecordMask maskTimeOther = AcwRecordMask.Time;
      if (attributeMaskState.ContainsKey(maskTimeOther))
      {
        // Time only adds to the group list, never to either bank index list.
        if (attributeMaskState[maskTimeOther] == MaskStates.Include || AttributeMaskState[maskTimeOther] == MaskStates.IncludeAll)
        {
          tempGIndexes.Add((int)maskTimeOther);
        }
      }

      // Fresh lists replace the old ones rather than being edited in place.
      this.IncludeIndexes = tempIIndexes;
      this.IncludeGroups = tempGIndexes;
      this.IncludeProgrammerIndexes = tempPIndexes;

      // The event carries the include mask and the author type so listeners can tell where the
      // change came from.
      this.Provider.BeginFireEvent(
        "Attribute.Mask." + MaskId + ".Changed",
        new ActionParameter("Mask", this.GetIncludeMask()),
        new ActionParameter("author", author.AuthorType));
    }

    public void ExcludeAll(MenuPropertyAuthorCredentials author)
    {
      foreach (AcwRecordMask key in AcwRecordMaskExtensions.AllMaskEntries)
      {
        attributeMaskState[key] = MaskStates.Exclude;
      }

      // With nothing included there is no context group.
      this.ContextGroup = AcwRecordMask.None;

      this.RefreshAttributeMaskProperties(author);
    }

    public void IncludeAll(AcwRecordMask exclude, MenuPropertyAuthorCredentials author)
    {
      foreach (AcwRecordMask key in AcwRecordMaskExtensions.AllMaskEntries)
      {
        // TriState ignores the exclude argument and only lifts missing or Exclude entries to
        // IncludeProgrammer, keeping Include and IncludeAll.
        if (this.SelectionMode == MaskSelectionModes.TriState)
        {
          if (!this.attributeMaskState.ContainsKey(key) || this.attributeMaskState[key] == MaskStates.Exclude)
          {
            this.attributeMaskState[key] = MaskStates.IncludeProgrammer;
          }
        }
        else
        {
          // Entries sharing any bit with exclude are excluded; with exclude 0 every entry becomes
          // Include.
          this.attributeMaskState[key] = (key & exclude) == 0 ? MaskStates.Include : MaskStates.Exclude;
        }
      }

      // With exclude 0 this is AcwRecordMask.All, the same value contextGroup starts with.
      this.ContextGroup = AcwRecordMask.All & ~exclude;

      this.RefreshAttributeMaskProperties(author);
    }

    public void ToggleAll()
    {
      // ExclusiveBinary always keeps exactly one group, so toggling all is skipped.
      if (this.SelectionMode == MaskSelectionModes.ExclusiveBinary)
      {
        return;
      }

      foreach (AcwRecordMask key in AcwRecordMaskExtensions.AllMaskEntries)
      {
        // Any entry present and not excluded counts as a selection and clears everything; missing
        // entries do not count, so an empty dictionary leads to IncludeAll.
        if (this.attributeMaskState.ContainsKey(key) && this.attributeMaskState[key] != MaskStates.Exclude)
        {
          this.ExcludeAll(MenuPropertyAuthorCredentials.User);
          return;
        }
      }
 
      this.IncludeAll(0, MenuPropertyAuthorCredentials.User);
    }

    #endregion

    #region Compatibility Properties and functions

    public AcwRecordMask AcwAttributeMask
    {
      get
      {
        return this.GetIncludeMask();
      }

      set
      {
        // Writes go through SetAttributeMask as a user change, so the state and all derived
        // properties refresh.
        this.SetAttributeMask(value, MenuPropertyAuthorCredentials.User);
      }
    }

    /// <summary>
    /// Combines every attribute group that is not excluded into one mask.
    /// </summary>
    /// <returns>The current include mask.</returns>
    public AcwRecordMask GetIncludeMask()
    {
      AcwRecordMask includeMask = AcwRecordMask.None;

      foreach (AcwRecordMask mask in AcwRecordMaskExtensions.AllMaskEntries)
      {
        // Missing entries count as included; an empty dictionary yields the OR of every entry.
        if (!(this.attributeMaskState.ContainsKey(mask) && this.attributeMaskState[mask] == MaskStates.Exclude))
        {
          includeMask |= mask;
        }
      }

      return includeMask;
    }

    public void SetAttributeMask(AcwRecordMask value, MenuPropertyAuthorCredentials author)
    {
      foreach (AcwRecordMask mask in AcwRecordMaskExtensions.AllMaskEntries)
      {
        // Every entry gets an explicit state, so none stay missing after this call.
        if ((value & mask) != 0)
        {
          // A set bit becomes IncludeProgrammer in TriState and Include in the other modes.
          if (this.SelectionMode == MaskSelectionModes.TriState)
          {
            this.AttributeMaskState[mask] = MaskStates.IncludeProgrammer;
          }
          else
          {
            this.AttributeMaskState[mask] = MaskStates.Include;
          }
        }
        else
        {
          this.AttributeMaskState[mask] = MaskStates.Exclude;
        }
      }

      this.RefreshAttributeMaskProperties(author);
    }

    public void SetAttributeMask(string stringMask)
    {
      // An exact match to the string form of AcwRecordMask.All sets that mask directly.
      if (stringMask == AcwRecordMask.All.ToString())
      {
        SetAttributeMask(AcwRecordMask.All, MenuPropertyAuthorCredentials.User);
        return;
      }

      foreach (AcwRecordMask mask in AcwRecordMaskExtensions.AllMaskEntries)
      {
        // Matching is by substring, so any text containing an entry's name includes that entry.
        if (stringMask.Contains(mask.ToString()))
        {
          if (this.SelectionMode == MaskSelectionModes.TriState)
          {
            this.AttributeMaskState[mask] = MaskStates.IncludeProgrammer;
          }
          else
          {
            this.AttributeMaskState[mask] = MaskStates.Include;
          }
        }
        else
        {
          this.AttributeMaskState[mask] = MaskStates.Exclude;
        }
      }

      this.RefreshAttributeMaskProperties(MenuPropertyAuthorCredentials.User);
    }

    public AcwRecordMask GetIncludeAllMask()
    {
      AcwRecordMask includeMask = AcwRecordMask.None;

      foreach (AcwRecordMask mask in AcwRecordMaskExtensions.AllMaskEntries)
      {
        // Only explicit IncludeAll entries count; unlike GetIncludeMask, missing entries are left
        // out.
        if (this.attributeMaskState.ContainsKey(mask) && this.attributeMaskState[mask] == MaskStates.IncludeAll)
        {
          includeMask |= mask;
        }
      }

      return includeMask;
    }

    #endregion

    #region ISaveable Implementation

    public string XmlNodeName
    {
      get
      {
        return XmlName;
      }
    }

    public void Save(XmlWriter writer)
    {
      writer.WriteStartElement(XmlNodeName);

      // need to write id attribute, so we know at reading time what mask we are reading
      writer.WriteAttributeString("id", MaskId);

      // One state element per stored entry, with the group name as id and the state name as text;
      // missing entries are not written and keep their defaults on load.
      foreach (KeyValuePair<AcwRecordMask, MaskStates> kvp in this.AttributeMaskState)
      {
        writer.WriteStartElement("state");

        writer.WriteAttributeString("id", kvp.Key.ToString());
        writer.WriteValue(kvp.Value.ToString());

        writer.WriteEndElement();
      }

      writer.WriteEndElement();
    }

    public void Load(XmlNode node)
    {
      // Loaded entries are merged into the current dictionary, so groups absent from the XML keep
      // their present state.
      foreach (XmlNode stateNode in node.SelectNodes("state"))
      {
        XmlNode id = stateNode.SelectSingleNode("@id");
        XmlNode value = stateNode.SelectSingleNode("text()");

        if (id != null && value != null)
        {
          // Enum.Parse throws ArgumentException on a name it cannot match, ending the load
          // part-way.
          this.AttributeMaskState[(AcwRecordMask)Enum.Parse(typeof(AcwRecordMask), id.Value)] = (MaskStates)Enum.Parse(typeof(MaskStates), value.Value);
        }
      }

      // Owner authorship marks the refresh as coming from loaded settings rather than user input.
      this.RefreshAttributeMaskProperties(MenuPropertyAuthorCredentials.Owner);
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Leaves maskId null, skips registration and Reset, and keeps an empty state dictionary.
    /// </summary>
    public IpcgbesMask()
      : base(null)
    {
    }

    /// <summary>
    /// Defaults to Binary selection with no exclusion on reset.
    /// </summary>
    public IpcgbesMask(string maskId)
      : this(maskId, MaskSelectionModes.Binary)
    {
    }

    public IpcgbesMask(string maskId, MaskSelectionModes selectionMode, bool excludeOnReset = false)
      : base(null)
    {
      this.maskId = maskId;
      this.selectionMode = selectionMode;
      this.excludeOnReset = excludeOnReset;

      // Example: id "Main" gives the display name "Main Mask".
      this.maskValue.DisplayName = string.Format("{0} Mask", maskId);

      // Registration must come before Reset, whose refresh fires events on names built from
      // maskId.
      this.RegisterInterfaces();

      this.Reset();
    }

    public override void RegisterInterfaces()
    {
      this.Provider.RegisterProvider(this, "Attribute.Mask." + MaskId);
      this.Provider.RegisterEvent("Attribute.Mask." + MaskId + ".Changed");
      this.Provider.RegisterEvent("Attribute.Mask." + MaskId + ".ContextGroupChanged");
    }

    protected override void RefreshProperties()
    {
      // System authorship marks refreshes started by the editor itself.
      this.RefreshAttributeMaskProperties(MenuPropertyAuthorCredentials.System);
    }

    #endregion

    #region IEditorItem implementation

    public override void Reset()
    {
      // A new dictionary drops every entry, including groups only set by Load or toggles.
      this.attributeMaskState = new Dictionary<AcwRecordMask, MaskStates>();

      if (this.excludeOnReset)
      {
        // Both branches refresh themselves, and RefreshProperties below refreshes again with
        // System authorship.
        this.ExcludeAll(MenuPropertyAuthorCredentials.Owner);
      }
      else
      {
        this.IncludeAll(0, MenuPropertyAuthorCredentials.Owner);
      }

      this.RefreshProperties();
    }

    #endregion
  }
}
