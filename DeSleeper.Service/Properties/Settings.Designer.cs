namespace DeSleeper.Service.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::DeSleeper.Service.Model.TargetCache TargetCache {
            get {
                return ((global::DeSleeper.Service.Model.TargetCache)(this["TargetCache"]));
            }
            set {
                this["TargetCache"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool WakeUpUnregisteredDestinations {
            get {
                return ((bool)(this["WakeUpUnregisteredDestinations"]));
            }
            set {
                this["WakeUpUnregisteredDestinations"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::DeSleeper.Library.CloudSettings CloudSettings {
            get {
                return ((global::DeSleeper.Library.CloudSettings)(this["CloudSettings"]));
            }
            set {
                this["CloudSettings"] = value;
            }
        }
    }
}
