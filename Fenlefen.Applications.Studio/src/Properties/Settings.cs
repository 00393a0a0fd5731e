/*
 * Holds two application-scoped integers, a display width and height, read from configuration
 * through one shared instance reached via Default; neither has a setter.
 */
namespace Fenlefen.Applications.Studio.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Created once when the type initializes; Synchronized wraps it so access from several
        /// threads is serialized, and Default always returns this wrapper.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public Settings()
        {
        }

        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e)
        {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e)
        {
        }
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("640")]
        public int DisplayWidth {
            get {
                // The indexer looks the value up by property name and returns object; with no
                // configured entry the 640 from the attribute above is used.
                return ((int)(this["DisplayWidth"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("480")]
        public int DisplayHeight {
            get {
                // Same lookup as DisplayWidth, falling back to 480.
                return ((int)(this["DisplayHeight"]));
            }
        }
    }
}
