namespace Weltezo.VirtualPanel.Properties
{
    using System.CodeDom.Compiler;
    using System.Configuration;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;

    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.5.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)SettingsBase.Synchronized(new Settings()));

        public Settings()
        {
        }

        public static Settings Default
        {
            get
            {
                return null;
            }
        }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("0, 0")]
        public Point PanelLocation
        {
            get
            {
                return default(Point);
            }
            set
            {
            }
        }

        [UserScopedSetting, DefaultSettingValue("704, 486"), DebuggerNonUserCode]
        public Size PanelSize
        {
            get
            {
                return default(Size);
            }
            set
            {
            }
        }

        [DebuggerNonUserCode, UserScopedSetting, DefaultSettingValue("Normal")]
        public FormWindowState PanelState
        {
            get
            {
                return default(FormWindowState);
            }
            set
            {
            }
        }

        [UserScopedSetting, DefaultSettingValue("True"), DebuggerNonUserCode]
        public bool PanelTopMost
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
    }
}
