/*
 * Exposes read-only application-scoped settings through one shared Default instance. The instance
 * is wrapped by ApplicationSettingsBase.Synchronized so access from several threads is serialized.
 * Each property returns the configured value, or the default in its attribute when none is
 * configured. FixtureDefinitionsFile holds placeholders that FixtureDefinitionsLoader replaces
 * with real paths. TitanAddress and CitpHubAddress default to named-pipe endpoints on the local
 * machine.
 */
namespace Weltezo.Citp.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.5.0" +
        ".0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Created once, when the class is first used, and returned by every Default read.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("{personalitiesPath}\\CitpFixtureMapping.xml")]
        public string FixtureDefinitionsFile {
            get {
                return ((string)(this["FixtureDefinitionsFile"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("net.pipe://localhost/Titan/")]
        public string TitanAddress {
            get {
                return ((string)(this["TitanAddress"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("net.pipe://localhost/Citp/Hub")]
        public string CitpHubAddress {
            get {
                return ((string)(this["CitpHubAddress"]));
            }
        }
    }
}
