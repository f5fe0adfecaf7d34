/*
 * Exposes one application-scoped setting, the community service's base address, through a shared
 * instance that callers read with Default.
 */
namespace CommunityServices.Client.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance for use from several threads; the static initializer
        /// creates it once, on first use of the class.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Read-only at run time; a value in the configuration takes the place of this default, and
        /// it is cast to Uri on each read.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://internal.services.example/community/v1/")]
        public global::System.Uri BaseUri {
            get {
                return ((global::System.Uri)(this["BaseUri"]));
            }
        }
    }
}
