namespace Pelbenix.Bms.Properties
{
    /// <summary>
    /// User-scoped settings of the alarm mail (Settings.settings); AlarmObserver loads them and
    /// writes them back with Save().
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EmailUse
        {
            get { return ((bool)(this["EmailUse"])); }
            set { this["EmailUse"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EmailHost
        {
            get { return ((string)(this["EmailHost"])); }
            set { this["EmailHost"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("25")]
        public int EmailPort
        {
            get { return ((int)(this["EmailPort"])); }
            set { this["EmailPort"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EmailId
        {
            get { return ((string)(this["EmailId"])); }
            set { this["EmailId"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EmailPassword
        {
            get { return ((string)(this["EmailPassword"])); }
            set { this["EmailPassword"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EmailUseSsl
        {
            get { return ((bool)(this["EmailUseSsl"])); }
            set { this["EmailUseSsl"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EmailSendAddress
        {
            get { return ((string)(this["EmailSendAddress"])); }
            set { this["EmailSendAddress"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EmailRecvAddress
        {
            get { return ((string)(this["EmailRecvAddress"])); }
            set { this["EmailRecvAddress"] = value; }
        }
    }
}
