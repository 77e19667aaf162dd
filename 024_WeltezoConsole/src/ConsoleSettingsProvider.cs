#region Using Directives

using Weltezo.General.ExceptionHandling;

using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;

using Weltezo.Acw.Titan.Show;

using Weltezo.Titan.Controllers;
#endregion

namespace Weltezo.Console
{
  /// <summary>
  /// A settings provider that uses Properties.Settings.Default
  /// </summary>
  public class ConsoleSettingsProvider : IConsoleSettingsProvider
  {
    /// <summary>
    /// Internal panel GUID for this hardware session
    /// This will remain the same even if the show is changed
    /// In cases like having two programmers connected to one node device we need this so that the node device can
    /// distinguish the difference between the two programmers, which may have the same show.
    /// </summary>
    private static string panelGuid = string.Empty;
    
    /// <summary>
    /// Panel Guid - For per panel persistance
    /// </summary>       

    protected internal static string PanelGuid
    {
      get
      {
        // Read or created once per process, then cached in the static field. It is stored under
        // HKEY_CURRENT_USER, so it is per Windows user and survives show changes and restarts.
        if (string.IsNullOrEmpty(panelGuid))
        {
          try
          {
            //Get the ProgrammerPanelGuid
            var avosettingsrootkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Weltezo\Desk\ProgrammerGuid");
            if (avosettingsrootkey == null)
            {
                //create the guid if it doesnt exit
                panelGuid = Guid.NewGuid().ToString();
                avosettingsrootkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Weltezo\Desk\ProgrammerGuid");
                avosettingsrootkey.SetValue("ProgrammerPanelGuid", panelGuid);
            }
            else
            {
              panelGuid = avosettingsrootkey.GetValue("ProgrammerPanelGuid").ToString();
              if (panelGuid == null || panelGuid == string.Empty)
              {
                throw new InvalidOperationException("Failed to get the ProgrammerPanelGuid registry value from the ProgrammerGuid registry key");
              }
            }
          }
          catch (Exception exx)
          {
            //Log the error reading or setting the registry to avoid crash 
            panelGuid = Guid.NewGuid().ToString();
            // Any registry failure falls back to a fresh GUID. That GUID is cached for this
            // process only and never written, so the next start may get a different one.
            ExceptionManager.LogException(exx, TraceEventType.Error);
          }
        }
        return panelGuid;
      }
    }

    /// <summary>
    /// Offers up a list of show options for new shows
    /// </summary>
    public AcwShowParts NewShowOptions
    {
      get { return Weltezo.Console.Properties.Settings.Default.NewShowOptions; }
      set { Weltezo.Console.Properties.Settings.Default.NewShowOptions = value; OnSettingChanged();}
    }

    /// <summary>
    /// A list of drives (eg "C:\") to ignore when searching for eg USB sticks etc
    /// </summary>
    public System.Collections.Generic.IList<string> IgnoreDrives
    {
      // Returns a new list on each call, so editing it changes nothing stored. Assign through the
      // setter to persist a change.
      get { return Weltezo.Console.Properties.Settings.Default.IgnoreDrives.Cast<string>().ToList(); }
      set {
        // Replaces the whole collection rather than merging into it. A null value throws after the
        // stored list has already been emptied in memory and before anything is saved.
        Weltezo.Console.Properties.Settings.Default.IgnoreDrives = new System.Collections.Specialized.StringCollection();
        Weltezo.Console.Properties.Settings.Default.IgnoreDrives.AddRange(value.ToArray());
        OnSettingChanged();
      }
    }

    /// <summary>
    /// Length, in ms, of the time period a mains power loss event must be present before considered valid
    /// and emitted to interested parties.
    /// </summary>
    public int UpsPowerLossWarningDebouncePeriod
    {
      get { return Weltezo.Console.Properties.Settings.Default.UpsPowerLossWarningDebouncePeriod; }
      set { Weltezo.Console.Properties.Settings.Default.UpsPowerLossWarningDebouncePeriod = value; OnSettingChanged(); }
    }

    /// <summary>
    /// Should save any settings changes immediately to enable automatability
    /// </summary>
    void OnSettingChanged()
    {
      // Each property set costs one write of the user settings file.
      Weltezo.Console.Properties.Settings.Default.Save();  
    }

    /// <summary>
    /// Loads titan options
    /// </summary>
    public void Load()
    {
      UpgradeUserSettings();
    }

    /// <summary>
    /// Does the necessary handling in the case where the user settings XML file
    /// has been corrupted.
    /// </summary>
    public static void UpgradeUserSettings()
    {
      try
      {
        // CallUpgrade defaults to True, so a new settings file triggers Upgrade once to copy the
        // previous version's user values. Saving False keeps it from running again.
        if (Weltezo.Console.Properties.Settings.Default.CallUpgrade)
        {
          Weltezo.Console.Properties.Settings.Default.Upgrade();
          Weltezo.Console.Properties.Settings.Default.CallUpgrade = false;
          Weltezo.Console.Properties.Settings.Default.Save();
        }
      }
      catch (ConfigurationErrorsException e)
      {
        // Detect the innermost exception, as this is what may have the filename written
        while (e.InnerException is ConfigurationErrorsException)
          e = (ConfigurationErrorsException)e.InnerException;

        // Delete the corrupted file
        if (System.IO.File.Exists(e.Filename))
          System.IO.File.Delete(e.Filename);

        // After the delete, Reload falls back to defaults and Save writes a fresh file in its
        // place.
        Weltezo.Console.Properties.Settings.Default.Reload();
        Weltezo.Console.Properties.Settings.Default.Save();

        // Thrown after the repair so the caller restarts with the rebuilt settings. Only
        // ConfigurationErrorsException is handled; other exceptions propagate.
        throw new ObvolinPanelRestartException("The settings file has been repaired after becoming corrupted. This may result in the lose of user settings. This error can sometimes result from an incorrect shutdown of the software.", e);
      }
    }

    /// <summary>
    /// Resets console application settings to their default values
    /// </summary>
    public void ResetToDefaults()
    {
      Weltezo.Console.Properties.Settings.Default.Reset();
    }

    ///<summary>
    ///Whether automatable
    ///</summary>
    public bool Automatable
    {
        get
        {
            return Weltezo.Console.Properties.Settings.Default.Automatable;
        }
    }
  }
}
