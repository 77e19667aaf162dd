namespace Weltezo.Keyboard.Properties {
    
    
    /// <summary>
    /// The keyboard window's user settings: mode, mini mode, auto-show and its position in each size.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MiniMode {
            get {
                return ((bool)(this["MiniMode"]));
            }
            set {
                this["MiniMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Keyboard")]
        public global::Weltezo.Keyboard.KeyboardMode KeyboardMode {
            get {
                return ((global::Weltezo.Keyboard.KeyboardMode)(this["KeyboardMode"]));
            }
            set {
                this["KeyboardMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoShow {
            get {
                return ((bool)(this["AutoShow"]));
            }
            set {
                this["AutoShow"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0,0")]
        public global::System.Windows.Point Position {
            get {
                return ((global::System.Windows.Point)(this["Position"]));
            }
            set {
                this["Position"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0,0")]
        public global::System.Windows.Point PositionMini {
            get {
                return ((global::System.Windows.Point)(this["PositionMini"]));
            }
            set {
                this["PositionMini"] = value;
            }
        }
    }
}
