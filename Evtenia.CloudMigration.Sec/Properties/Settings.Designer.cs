namespace Evtenia.CloudMigration.Sec.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=devhost1.example\\EVTENIA;Initial Catalog=SOPHOSTEST;Integrated Security=Tru" +
            "e;Encrypt=False;TrustServerCertificate=True")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        public string SOPHOSTESTConnectionString2 {
            get {
                return ((string)(this["SOPHOSTESTConnectionString2"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=devhost2.example\\SQLEXPRESS;Initial Catalog=SOPHOSTEST;Integrated Security=T" +
            "rue;Encrypt=False;TrustServerCertificate=True")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        public string SOPHOSTESTConnectionString {
            get {
                return ((string)(this["SOPHOSTESTConnectionString"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=devhost3.example\\SQLEXPRESS;Initial Catalog=SOPHOSTEST;Integrated Securi" +
            "ty=True;Encrypt=False;TrustServerCertificate=True")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        public string SOPHOSTESTConnectionString1 {
            get {
                return ((string)(this["SOPHOSTESTConnectionString1"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=buildhost.example\\Evtenia;Initial Catalog=EETest;Integrated Security=True")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        public string EETestConnectionString {
            get {
                return ((string)(this["EETestConnectionString"]));
            }
        }
    }
}
