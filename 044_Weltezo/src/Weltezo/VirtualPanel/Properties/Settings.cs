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
                return defaultInstance;
            }
        }

        [UserScopedSetting, DebuggerNonUserCode, DefaultSettingValue("0, 0")]
        public Point PanelLocation
        {
            get
            {
                return ((Point)(this["PanelLocation"]));
            }
            set
            {
                this["PanelLocation"] = value;
            }
        }

        [UserScopedSetting, DefaultSettingValue("704, 486"), DebuggerNonUserCode]
        public Size PanelSize
        {
            get
            {
                return ((Size)(this["PanelSize"]));
            }
            set
            {
                this["PanelSize"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting, DefaultSettingValue("Normal")]
        public FormWindowState PanelState
        {
            get
            {
                return ((FormWindowState)(this["PanelState"]));
            }
            set
            {
                this["PanelState"] = value;
            }
        }

        [UserScopedSetting, DefaultSettingValue("True"), DebuggerNonUserCode]
        public bool PanelTopMost
        {
            get
            {
                return ((bool)(this["PanelTopMost"]));
            }
            set
            {
                this["PanelTopMost"] = value;
            }
        }
    }
}
