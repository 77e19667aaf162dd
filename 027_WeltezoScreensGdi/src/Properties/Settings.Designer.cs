using System.CodeDom.Compiler;
using System.Configuration;
using System.ComponentModel;

namespace Weltezo.Screens.Gdi.Properties
{
 [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.1.0.0")]
 internal sealed class Settings : ApplicationSettingsBase
 {
  public static Settings Default {
   get { return defaultInstance; }
  }

  private void SettingChangingEventHandler(object sender, SettingChangingEventArgs e)
  {
  }

  private void SettingsSavingEventHandler(object sender, CancelEventArgs e)
  {
  }

  private static Settings defaultInstance = (Settings)((ApplicationSettingsBase)(SettingsBase.Synchronized(new Settings())));

  public Settings()
  {
  }
 }
}
