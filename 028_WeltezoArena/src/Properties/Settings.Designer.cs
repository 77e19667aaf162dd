namespace Weltezo.Arena.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.1.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Weltezo.Arena.PanelMap.ArenaPanelItems")]
        public string panelMap {
            get {
                return ((string)(this["panelMap"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Weltezo.Console.Menus.Common;\r\nWeltezo.Console.Menus.Windows;\r\nWeltezo.Console.Menus.Screen;\r\n" +
            "Weltezo.Arena.Menus;")]
        public string menuIncludes {
            get {
                return ((string)(this["menuIncludes"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Weltezo.Arena.UserSettings.Skins.Factory Skin")]
        public string FactorySkin {
            get {
                return ((string)(this["FactorySkin"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Weltezo.Console.Menus.Workspaces")]
        public string workspaceIncludes {
            get {
                return ((string)(this["workspaceIncludes"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Weltezo.Titan.Controllers.Menus.Languages.{language};")]
        public string languageIncludes {
            get {
                return ((string)(this["languageIncludes"]));
            }
        }
    }
}
