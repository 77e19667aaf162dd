using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Weltezo.Menus;
using Weltezo.General.Collections;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Personality;
using Weltezo.Titan.Controllers.Sessions;
using Weltezo.General.Utilities;
using Weltezo.Screens.Layout;


namespace Weltezo.Titan.Controllers.Editor.Selection
{
  /// <summary>
  /// Menu provider named "SelectIf"; the "SelectIf." prefix on the Provider property keys below
  /// matches this name.
  /// </summary>
  [MenuProvider("SelectIf")]
  public class SelectIfEditor : ProgrammerEditorItem
  {
    private PlaybackController playbackController;
    private FixtureSelectionController selectionController;
    /// <summary>
    /// Fixture ids from a command-line filter that wait for a later palette or playback choice. The
    /// first choice that runs while LastCommandControlParseValid is true intersects with this list,
    /// then clears it to null.
    /// </summary>
    private List<int> bufferedCommandLineFixtureList;
    private bool lastCommandControlParseValid = false;

    
    /// <summary>
    /// Initializes a new instance of the <see cref="SelectIfEditor"/> class.
    /// </summary>
    /// <param name="fixtureController">The fixture controller.</param>
    /// <param name="selection">The selection.</param>
    /// <param name="selectionControl">The selection control.</param>
    /// <param name="playbacks">The playbacks.</param>
    public SelectIfEditor(
      FixtureController fixtureController,
      ContextFixtureSelectionEditor selection,
      FixtureSelectionController selectionControl,
      PlaybackController playbacks
      )
      : base(fixtureController, selection)
    {
      // Registers with the menu Provider before selectionController and playbackController are
      // assigned, so nothing reached through registration may touch them yet.
      RegisterInterfaces();
      this.selectionController = selectionControl;
      this.playbackController = playbacks;
    }

    /// <summary>
    /// Gets the playbacks.
    /// </summary>
    /// <value>The playbacks.</value>
    public Controllers.PlaybackController Playbacks
    {
      get
      {
        return playbackController;
      }
    }

    private ProgrammerController Programmers
    {
      get
      {
        return playbackController.Programmers;
      }
    }

    /// <summary>
    /// Selects if intensity range.
    /// </summary>
    [MenuAction("SelectByIntensity", "SELECTIF @ @")]
    public void SelectIfIntensityRangeFromMenu()
    {

      // The menu entry always selects at once, across the 0.01 to 1.00 span, so any fixture above
      // zero intensity is caught. The flag is then cleared so no buffered filter lingers.
      SelectIfTriggerSource = SelectIfTriggers.CommandLine;
      float minRange = 0.01f;
      float maxRange = 1.00f;

      SelectIfIntensityRange(minRange, maxRange);
      LastCommandControlParseValid = false;
    }

    /// <summary>
    /// Selects if intensity range.
    /// </summary>
    /// <param name="minRange">The min range.</param>
    /// <param name="maxRange">The max range.</param>
    public void SelectIfIntensityRange(float minRange, float maxRange)
    {

      // Starts from every known fixture id; the range query below narrows this list.
      List<int> fixtureIds = new List<int>();

      IList<FixtureInformation> allFixtures = Fixtures.GetAllFixtures();

      foreach (FixtureInformation fixtureInfo in allFixtures)
      {
        fixtureIds.Add(fixtureInfo.Id);
      }

      // Bounds are fractions, 0 to 1. A user value of 50 on a 0-100 scale must arrive as 0.5;
      // anything outside the bounds throws before the query runs.
      if ((minRange < 0.0f) || (minRange > 1.0f) || (maxRange < 0.0f) || (maxRange > 1.0f))
      {
        throw new ObvolinMenuErrorReportException("Intensity values out of range - check user settings for tens/units and restrict to 0-10 or 0-100.");
      }

      fixtureIds = Fixtures.TitanFixtures.GetFixtureIdsAtIntensityRange(fixtureIds, minRange, maxRange);

      // From the command line the result is added to the selection straight away. For any other
      // trigger it is only stored, and a later palette or playback choice narrows it.
      if (SelectIfTriggerSource == SelectIfTriggers.CommandLine)
      {
        selectionController.ContextSelection.AddSelectFixturesWithTitanIds(fixtureIds, new SelectionPattern());
        LastCommandControlParseValid = false;
      }
      else
      {
        bufferedCommandLineFixtureList = fixtureIds;
      }
    }

    /// <summary>
    /// Selects if palette selected.
    /// </summary>
    /// <param name="handle">The handle.</param>
    [MenuAction("PaletteSelected", "SELECTIF PALETTE {0}")]
    public void SelectIfPaletteSelected(Handle handle)
    {
      // The menu passes a generic Handle, so the palette type is checked here before the cast
      // below.
      if (!(handle is PaletteHandle))
      {
        throw new ArgumentOutOfRangeException("handle", "Menu forwarded the wrong type of handle to the function. Should be a Palette handle");
      }

      int PaletteId = ((PaletteHandle)handle).TitanId;

      // Annotation comes before selecting, so the action description is set even if the query
      // throws.
      ActionScript.AnnotateContextDescription(handle.GetDescription(true));

      if (!LastCommandControlParseValid)
      {
        // Select all fixtures that have the memory/preset as an element of their values.
        List<int> selectedFixtureIds = Fixtures.TitanFixtures.GetFixtureIdsWithActivePalette(Programmers.CurrentProgrammerIds,

                                                                                            PaletteId);
        selectionController.ContextSelection.AddSelectFixturesWithTitanIds(selectedFixtureIds, new SelectionPattern());
      }
      else
      {
        // Select all fixtures that are in the buffered commmand line list and have the memory/preset as an element of their values.
        IEnumerable<int> selectedFixtureIds = Fixtures.TitanFixtures.GetFixtureIdsWithActivePalette(Programmers.CurrentProgrammerIds, PaletteId).Intersect(bufferedCommandLineFixtureList);
        // Intersect yields distinct ids in the palette list's order. For example, palette ids
        // {3,5,8} with buffered ids {5,8,9} give {5,8}.
        selectionController.ContextSelection.AddSelectFixturesWithTitanIds(selectedFixtureIds, new SelectionPattern());

        // Clearing both together means the buffered filter applies to one choice only; the next
        // choice selects unfiltered.
        LastCommandControlParseValid = false;
        bufferedCommandLineFixtureList = null;
      }
    }

    /// <summary>
    /// Selects the last playback selected from the command line
    /// </summary>
    [MenuAction("LastPlaybackSelected", "SELECTIF PLAYBACK {0}")]
    public void SelectIfLastPlaybackSelected()
    {
      List<int> selectedFixtureIds;

      // Get the handle from the Id
      int playbackId = playbackController.GetLastFiredPlaybackId();
      Handle h = playbackController.GetHandleFromId(playbackId);

      if (h != null)
      {
        // A null handle skips annotation; none of the type tests below match null, so nothing is
        // selected.
        ActionScript.AnnotateContextDescription(h.Legend);
      }

      // A memory has a single cue, so its fixtures come from the memory record, not a step.
      if (h is MemoryHandle)
      {
        // Get the preset/memory info
        PlaybackCueInformation memoryInfo = CueLibrary.GetPlaybackMemory(playbackId);

        // Select all fixtures that have the memory/preset as an element of their values.
        selectedFixtureIds = memoryInfo.FixturesInThisCue.Select(loc => loc.Id).ToList();

        if (!LastCommandControlParseValid)
        {
          selectionController.ContextSelection.AddSelectFixturesWithTitanIds(selectedFixtureIds, new SelectionPattern());
        }
        else
        {
          // Select all fixtures that are in the buffered commmand line list and have the memory/preset as an element of their values.
          IEnumerable<int> fixtures = selectedFixtureIds.Intersect(bufferedCommandLineFixtureList);
          selectionController.ContextSelection.AddSelectFixturesWithTitanIds(fixtures, new SelectionPattern());

          LastCommandControlParseValid = false;
          bufferedCommandLineFixtureList = null;
        }

        return;
      }

      if (h is ChaseHandle)
      {

        SteppedPlaybackStateInfo chaseInfo = ((ChaseHandle)h).Info;
        List<PlaybackCueInformation> cues = chaseInfo.Cues;

        // From this we need to select the current fixtures in a playback
        if (chaseInfo.CurrentStepIndex == -1)
        {
          throw new ArgumentOutOfRangeException("handle", "Call made to Select If for a stopped cuelist or chase. Should be prevented by menu system condition on IsLastSteppedPlaybackStopped()");
        }

        // The step index indexes Cues in order. The cue's Id, not its displayed number, is what
        // the cue library lookup needs.
        int PlaybackCueId = cues[chaseInfo.CurrentStepIndex].Id;

        // Now get the fixtures in that cue
        PlaybackCueInformation cueInfo = CueLibrary.GetPlaybackCue(playbackId, PlaybackCueId);
        
        selectedFixtureIds = cueInfo.FixturesInThisCue.Select(loc => loc.Id).ToList();

        if (!LastCommandControlParseValid)
        {
          selectionController.ContextSelection.AddSelectFixturesWithTitanIds(selectedFixtureIds, new SelectionPattern());
        }
        else
        {
          // Select all fixtures that are in the buffered commmand line list and have the memory/preset as an element of their values.
          IEnumerable<int> matchingFixtureIds = selectedFixtureIds.Intersect(bufferedCommandLineFixtureList);

          selectionController.ContextSelection.AddSelectFixturesWithTitanIds(matchingFixtureIds, new SelectionPattern());

          LastCommandControlParseValid = false;
          bufferedCommandLineFixtureList = null;
        }

        return;
      }

      // Same handling as the chase branch; a cue list reports its step state through the same info
      // type.
      if (h is CueListHandle)
      {
        SteppedPlaybackStateInfo chaseInfo = ((CueListHandle)h).Info;
        List<PlaybackCueInformation> cues = chaseInfo.Cues;

        // From this we need to select the current fixtures in a playback
        if (chaseInfo.CurrentStepIndex == -1)
        {
          throw new ArgumentOutOfRangeException("handle", "Call made to Select If for a stopped cuelist or chase. Should be prevented by menu system condition on IsLastSteppedPlaybackStopped()");
        }

        int PlaybackCueId = cues[chaseInfo.CurrentStepIndex].Id;

        // Now get the fixtures in that cue
        PlaybackCueInformation cueInfo = CueLibrary.GetPlaybackCue(playbackId, PlaybackCueId);

        selectedFixtureIds = cueInfo.FixturesInThisCue.Select(loc => loc.Id).ToList();

        if (!LastCommandControlParseValid)
        {
          selectionController.ContextSelection.AddSelectFixturesWithTitanIds(selectedFixtureIds, new SelectionPattern());
        }
        else
        {
          // Select all fixtures that are in the buffered commmand line list and have the memory/preset as an element of their values.
          IEnumerable<int> matchingFixtureIds = selectedFixtureIds.Intersect(bufferedCommandLineFixtureList);
          selectionController.ContextSelection.AddSelectFixturesWithTitanIds(matchingFixtureIds, new SelectionPattern());

          LastCommandControlParseValid = false;
          bufferedCommandLineFixtureList = null;
        }


      }
    }



    /// <summary>
    /// Selects if the input playback handle is the value in any of it's active outputs
    /// </summary>
    /// <param name="handle">The handle.</param>
    [MenuAction("PlaybackSelected", "SELECTIF PLAYBACK {0}")]
    public void PlaybackSelected(Handle handle)
    {

      if (handle is PlaybackHandle)
      {
        ActionScript.AnnotateContextDescription(handle.Legend);

        // Stored so that SelectStep and StepNumberChanged can work on this playback once the user
        // picks a step.
        SelectedPlayback = handle as PlaybackHandle;

        // Memories and unfolded steps hold one cue, so they are selected at once. Stepped
        // playbacks instead set up a step range for the user.
        if ((handle is MemoryHandle) || (handle is UnfoldedPlaybackStepHandle))
        {
          int playbackId = ((PlaybackHandle)handle).TitanId;

          // Get the preset/memory info
          PlaybackCueInformation memoryInfo = CueLibrary.GetPlaybackMemory(playbackId);

          List<int> fixtureIds;

          // Select all fixtures that have the memory/preset as an element of their values.
          if (!LastCommandControlParseValid)
          {
            fixtureIds = memoryInfo.FixturesInThisCue.Select(loc => loc.Id).ToList();
            selectionController.ContextSelection.AddSelectFixturesWithTitanIds(fixtureIds, new SelectionPattern());
          }
          else
          {
            // Select all fixtures that are in the buffered commmand line list and have the memory/preset as an element of their values.
            IEnumerable<int> matchingFixtureIds = memoryInfo.FixturesInThisCue.Select(loc => loc.Id)
                                                                              .ToList().Intersect(bufferedCommandLineFixtureList);

            selectionController.ContextSelection.AddSelectFixturesWithTitanIds(matchingFixtureIds, new SelectionPattern());

            LastCommandControlParseValid = false;
            bufferedCommandLineFixtureList = null;
          }
        }
        else if ((handle is ChaseHandle) || (handle is CueListHandle))
        {

          SteppedPlaybackHandle playbackHandle = (SteppedPlaybackHandle)handle;
          SteppedPlaybackStateInfo playbackInfo = playbackHandle.Info;

          // Check for null as these may not be available if the connection is stale and has just come online
          if ((playbackInfo != null) && (playbackInfo.Cues != null))
          {
            List<PlaybackCueInformation> cues = playbackInfo.Cues;

            if (cues.Count == 0)
            {
              throw new ObvolinMenuErrorReportException("There are no cues in that playback");
            }

            // With a single cue there is nothing to choose, so the step is set and selected
            // immediately. This relies on SelectedPlayback having been set above.
            if (cues.Count == 1)
            {
              // If the selected playback is a chase and there is only one cue, select that step.
              float StepNumber = cues[0].CueNumber;
              MinAvailableStepNumber = StepNumber;
              MaxAvailableStepNumber = StepNumber;
              CurrentStepNumber = StepNumber;

              SelectStep();
            }
            else
            {
              // Otherwise set the min to the first step and max to the last step and set current to the first step
              MinAvailableStepNumber = cues[0].CueNumber;
              MaxAvailableStepNumber = cues[cues.Count - 1].CueNumber;
              CurrentStepNumber = MinAvailableStepNumber;
            }

          } // End if((playbackInfo != null) && (playbackInfo.Cues != null)) 

          else
          {
            // Reached when the playback info or its cue list is missing, as after a stale
            // connection comes back online.
            throw new ObvolinExpertPanelException("Couldn't get cue numbers for a chase or cue list");
          }
        }
      } // End if(handle is PlaybackHandle)
      else if (handle == null)
      {
        throw new ObvolinMenuErrorReportException("That handle is empty. Please select a playback.");
      }
      else
      {
        throw new ObvolinMenuErrorReportException(handle.Description + " is not a playback handle");
      }
    }

    /// <summary>
    /// Lives the cue selected.
    /// </summary>
    /// <param name="handle">The handle.</param>
    [MenuAction("LiveCueSelected", "SELECTIF LIVE CUE PLAYBACK {0}")]
    public void LiveCueSelected(Handle handle)
    {
      if (handle is PlaybackHandle)
      {
        ActionScript.AnnotateContextDescription(handle.Legend);
        SelectedPlayback = handle as PlaybackHandle;

        if ((handle is MemoryHandle) || (handle is UnfoldedPlaybackStepHandle))
        {
          // Single-cue playbacks have no separate live cue, so the ordinary playback path handles
          // them, buffered filter included.
          PlaybackSelected(SelectedPlayback);
        }
        else if ((handle is ChaseHandle) || (handle is CueListHandle))
        {
          SteppedPlaybackHandle playbackHandle = (SteppedPlaybackHandle)handle;
          SteppedPlaybackStateInfo playbackInfo = playbackHandle.Info;

          // Check for null as these may not be available if the connection is stale and has just come online
          if ((playbackInfo != null) && (playbackInfo.Cues != null) && (playbackInfo.Cues.Count > 0))
          {
            LivePlaybackInformation livePlayBackInfo = playbackInfo.LivePlaybackInfo;

            // A LiveCue of 0 is treated as no live cue, and nothing is selected. This path never
            // reads or clears the buffered command-line list.
            if ((livePlayBackInfo != null) && (livePlayBackInfo.LiveCue != 0))
            {
              PlaybackCueInformation liveCueInformation = CueLibrary.GetPlaybackCue(livePlayBackInfo.Id, livePlayBackInfo.LiveCue);
              List<int> selectedFixtureIds = liveCueInformation.FixturesInThisCue.Select(loc => loc.Id).ToList();

              selectionController.ContextSelection.AddSelectFixturesWithTitanIds(selectedFixtureIds, new SelectionPattern());
            }
          }
        }
      }
    }

    #region DataBound Properties
    /// <summary>
    /// Gets or sets a value indicating whether [last command control parse valid].
    /// </summary>
    /// <value><c>true</c> if [last command control parse valid]; otherwise, <c>false</c>.</value>
    public bool LastCommandControlParseValid
    {
      get { return lastCommandControlParseValid; }
      set { lastCommandControlParseValid = value; }
    }

    [MenuProperty("SelectIfTrigger", false)]
    readonly MenuProperty<SelectIfTriggers> selectIfTriggerSource = new MenuProperty<SelectIfTriggers>(SelectIfTriggers.CommandLine);

    /// <summary>
    /// Gets or sets the select if trigger source.
    /// </summary>
    /// <value>The select if trigger source.</value>
    SelectIfTriggers SelectIfTriggerSource
    {
      get
      {
        return selectIfTriggerSource.Value;
      }
      set
      {
        selectIfTriggerSource.Value = value;
      }
    }

    [MenuProperty("CurrentStepNumber", false)]
    readonly MenuProperty<float> currentStepNumber = new MenuProperty<float>(0.0f);
    
    /// <summary>
    /// Gets or sets the current step number.
    /// </summary>
    /// <value>The current step number.</value>
    public float CurrentStepNumber
    {
      get
      {
        return currentStepNumber.Value;
      }
      set
      {
        currentStepNumber.Value = value;
      }
    }

    [MenuProperty("StepNumberIsValid", false)]
    readonly MenuProperty<bool> stepNumberIsValid = new MenuProperty<bool>(false);

      /// <summary>
      /// Signature the menu system uses for boolean condition actions such as
      /// LastSteppedPlaybackStopped.
      /// </summary>
      public delegate bool BoolTestHandler();
    
    /// <summary>
    /// Gets or sets a value indicating whether [step number is valid].
    /// </summary>
    /// <value><c>true</c> if [step number is valid]; otherwise, <c>false</c>.</value>
    public bool StepNumberIsValid
    {
      get
      {
        return stepNumberIsValid.Value;
      }
      set
      {
        stepNumberIsValid.Value = value;
      }
    }

    [MenuProperty("SelectedPlayback", false)]
    readonly MenuProperty<PlaybackHandle> selectedPlayback = new MenuProperty<PlaybackHandle>(null);

    /// <summary>
    /// Gets or sets the selected playback.
    /// </summary>
    /// <value>The selected playback.</value>
    public PlaybackHandle SelectedPlayback
    {
      get
      {
        return selectedPlayback.Value;
      }
      set
      {
        selectedPlayback.Value = value;

      }
    }

    [MenuProperty("MinAvailableStepNumber", false)]
    readonly MenuProperty<float> minAvailableStepNumber = new MenuProperty<float>(0.0f);

    /// <summary>
    /// Gets or sets the min available step number.
    /// </summary>
    /// <value>The min available step number.</value>
    public float MinAvailableStepNumber
    {
      // Min and max go through the Provider's keyed store rather than the MenuProperty fields
      // declared beside them.
      get
      {
        return Provider.GetPropertyFloat("SelectIf.MinAvailableStepNumber");
      }
      set
      {
        Provider.SetProperty("SelectIf.MinAvailableStepNumber", value);
      }
    }

    [MenuProperty("MaxAvailableStepNumber", false)]
    readonly MenuProperty<float> maxAvailableStepNumber = new MenuProperty<float>(0.0f);

    /// <summary>
    /// Gets or sets the max available step number.
    /// </summary>
    /// <value>The max available step number.</value>
    public float MaxAvailableStepNumber
    {
      get
      {
        return Provider.GetPropertyFloat("SelectIf.MaxAvailableStepNumber");
      }
      set
      {
        Provider.SetProperty("SelectIf.MaxAvailableStepNumber", value);
      }
    }

    #endregion

    /// <summary>
    /// Steps the number changed.
    /// </summary>
    [MenuAction("StepNumberChanged", typeof(VoidHandler))]
    public void StepNumberChanged()
    {
      // Called as the user edits the step, so the menu can enable or disable selection before
      // SelectStep is tried.
      StepNumberIsValid = IsStepNumberValid(CurrentStepNumber, SelectedPlayback);
    }



    /// <summary>
    /// Determines whether [is last stepped playback stopped].
    /// </summary>
    /// <returns></returns>
    [MenuAction("LastSteppedPlaybackStopped", typeof(BoolTestHandler))]
    public bool IsLastSteppedPlaybackStopped()
    {
        // Reassigns the stored controller from Fixtures before reading, so later actions in this
        // class use this instance too.
        playbackController = Fixtures.Playbacks;

        // Get the handle from the Id
        int playbackId = playbackController.GetLastFiredPlaybackId();
        Handle h = playbackController.GetHandleFromId(playbackId);

        if ((h is ChaseHandle) || (h is CueListHandle))
        {
            SteppedPlaybackStateInfo playbackInfo = ((SteppedPlaybackHandle)h).Info;

            // Menu condition: true only for a chase or cue list whose step index is -1. Any other
            // handle, null included, gives false.
            if ((playbackInfo != null) && (playbackInfo.CurrentStepIndex == -1))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Selects the step
    /// </summary>
    [MenuAction("SelectStep", typeof(VoidHandler))]
    public void SelectStep()
    {
      // If the values don't exist in the dictionary or the handle type is wrong, throw an exception.
      if (!IsStepNumberValid(CurrentStepNumber, SelectedPlayback))
      {
        throw new ObvolinMenuErrorReportException(SelectedPlayback.Description + " doesn't have a step " + CurrentStepNumber);
      }

      List<int> includedFixtureIds;

      // Get the cue id from the current step number and the map
      int cueId = GetCueIdForSelectedStep();

      // get the id of the playback;
      int playbackId = SelectedPlayback.TitanId;

      // Get the cue info for that cue
      PlaybackCueInformation cueInfo = CueLibrary.GetPlaybackCue(playbackId, cueId);

      // Select the appropriate fixtures
      if (!LastCommandControlParseValid)
      {
        includedFixtureIds = cueInfo.FixturesInThisCue.Select(loc => loc.Id).ToList();
        selectionController.ContextSelection.AddSelectFixturesWithTitanIds(includedFixtureIds, new SelectionPattern());
      }
      else
      {
        // Select all fixtures that are in the buffered commmand line list and have the memory/preset as an element of their values.
        IEnumerable<int> matchingFixtureIds = cueInfo.FixturesInThisCue.Select(loc => loc.Id)
                                                          .ToList().Intersect(bufferedCommandLineFixtureList);

        selectionController.ContextSelection.AddSelectFixturesWithTitanIds(matchingFixtureIds, new SelectionPattern());

        LastCommandControlParseValid = false;
        bufferedCommandLineFixtureList = null;
      }
    }

    /// <summary>
    /// Determines whether [is step number valid] [the specified step number].
    /// </summary>
    /// <param name="stepNumber">The step number.</param>
    /// <param name="selectedPlayback">The selected playback.</param>
    /// <returns>
    /// 	<c>true</c> if [is step number valid] [the specified step number]; otherwise, <c>false</c>.
    /// </returns>
    private bool IsStepNumberValid(float stepNumber, PlaybackHandle selectedPlayback)
    {
      // Check it's the right type of handle.
      if (selectedPlayback is SteppedPlaybackHandle)
      {
        SteppedPlaybackStateInfo thisPlaybackInfo = ((SteppedPlaybackHandle)selectedPlayback).Info;

        // Check for null as these may not be available if the connection is stale and has just returned.
        if (thisPlaybackInfo != null)
        {
          // Extract the dictionary of cue number to playback cue mappings
          Dictionary<float, PlaybackCueInformation> CueMap = thisPlaybackInfo.CueNumberMap;
          if (CueMap != null)
          {
            // Check if it contains the new step
            if (CueMap.ContainsKey(stepNumber))
            {
              return true;
            }
          }
        }
      }

      // Otherwise return false
      return false;
    }

    /// <summary>
    /// Gets the cue id of the step in the playback cue info
    /// </summary>
    /// <returns></returns>
    private int GetCueIdForSelectedStep()
    {
      if ((SelectedPlayback is MemoryHandle) || (SelectedPlayback is UnfoldedPlaybackStepHandle))
      {
        // A memory or unfolded step holds one cue, so the first cue id is taken whatever the step
        // number.
        PlaybackInformation info = CueLibrary.GetPlayback(SelectedPlayback.PlaybackId);

        return info.Cues[0];
      }
      else if (SelectedPlayback is SteppedPlaybackHandle) // Chases and cue lists
      {
        SteppedPlaybackStateInfo playbackInfo = ((SteppedPlaybackHandle)SelectedPlayback).Info;

        if (playbackInfo != null)
        {
          Dictionary<float, PlaybackCueInformation> CueMap = playbackInfo.CueNumberMap;

          // Assumes CueNumberMap is present and holds CurrentStepNumber, which SelectStep checks
          // before calling here.
          return (CueMap[CurrentStepNumber].Id);
        }
        else
        {
          throw new ObvolinExpertPanelException("Error geting playback info to derive include cue id");
        }

      }
      else
      {
        throw new Exception("The method or operation is not implemented.");
      }
    }


    #region initial programmer action
    /// <summary>
    /// Selects if all values for a single playback cue are a particular value
    /// </summary>
    /// <param name="playbackId">The playback id.</param>
    /// <param name="cueId">The cue id.</param>
    [MenuAction("SelectIfPlaybackCue", "SELECTIF PLAYBACK CUE {0}")]
    public void SelectIfPlaybackCue(int playbackId, int cueId)
    {
      PlaybackCueInformation PlaybackCue = CueLibrary.GetPlaybackCue(playbackId, cueId);

      ActionScript.AnnotateContextDescription(PlaybackCue.GetDescription());

      // clear the current selection
      selectionController.ContextSelection.SetStartNewSelection();

      // Select fixtures included in the playback cue information
      selectionController.ContextSelection.AddSelectFixturesWithTitanIds(PlaybackCue.FixturesInThisCue, new SelectionPattern());
    }
    #endregion initial programmer action


    /// <summary>
    /// Follows the titan-specific property/menu system registration pattern.
    /// </summary>
    public override void RegisterInterfaces()
    {
      Provider.RegisterProvider(this);
    }

    /// <summary>
    /// Calls the refresh event handler: updates the databinding properties of the object.
    /// </summary>
    protected override void RefreshProperties()
    {
    }

    /// <summary>
    /// Gets the cue library.
    /// </summary>
    /// <value>The cue library.</value>
    protected virtual ICueLibrary CueLibrary
    {
      get
      {
        return Playbacks.TitanCueLibrary;
      }
    }


  }

}
