namespace Jalbeno.WCF.Common.Properties
{
    using System.CodeDom.Compiler;
    using System.Configuration;
    using System.Diagnostics;
    using Jalbeno.Framework.Authentication;

    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.6.0.0")]
    public sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("bso")]
        public string Database => (string)this["Database"];

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("dbserver.example")]
        public string Server => (string)this["Server"];

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string User => (string)this["User"];

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string Password => (string)this["Password"];

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool UseSSPI => (bool)this["UseSSPI"];

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        public JalbenoDataServiceOptionsConfiguration DataServiceOptionsConfiguration => (JalbenoDataServiceOptionsConfiguration)this["DataServiceOptionsConfiguration"];

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool AllowPublicAccess => (bool)this["AllowPublicAccess"];

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool EnableTLS => (bool)this["EnableTLS"];

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool PublishServiceMetadata => (bool)this["PublishServiceMetadata"];

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool IncludeExceptionDetailInFaults => (bool)this["IncludeExceptionDetailInFaults"];

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("Mtom")]
        public string MessageEncoding => (string)this["MessageEncoding"];

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string WindowsAuthenticationMode => (string)this["WindowsAuthenticationMode"];
    }
}
