namespace Weltezo.Titan.Controllers.Console.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.1" +
        ".0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DumbScreen")]
        public string sapphireWingAConnectionMode {
            get {
                return ((string)(this["sapphireWingAConnectionMode"]));
            }
            set {
                this["sapphireWingAConnectionMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DumbScreen")]
        public string sapphireWingBConnectionMode {
            get {
                return ((string)(this["sapphireWingBConnectionMode"]));
            }
            set {
                this["sapphireWingBConnectionMode"] = value;
            }
        }
        
        /// <summary>
        ///Trigger template actions
        ///</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Weltezo.Titan.Controllers.Console.Triggers.TriggerActions.xml")]
        public string triggerTemplates
        {
            get {
                return ((string)(this["triggerTemplates"]));
            }
        }

        /// <summary>
        ///The embedded patches library
        ///</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Weltezo.Titan.Controllers.Console.Triggers.FactoryPatches")]
        public string triggerLibrary
        {
            get {
                return ((string)(this["triggerLibrary"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Auto")]
        public string expertWingConnectionMode {
            get {
                return ((string)(this["expertWingConnectionMode"]));
            }
            set {
                this["expertWingConnectionMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool externalVduEnabled {
            get {
                return ((bool)(this["externalVduEnabled"]));
            }
            set {
                this["externalVduEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool showLicenseAgreement {
            get {
                return ((bool)(this["showLicenseAgreement"]));
            }
            set {
                this["showLicenseAgreement"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("net.pipe://localhost/TitanPanel")]
        public string actionScriptServerUrl {
            get {
                return ((string)(this["actionScriptServerUrl"]));
            }
        }
    }
}
