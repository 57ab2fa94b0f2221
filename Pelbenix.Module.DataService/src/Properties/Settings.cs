namespace Pelbenix.Module.DataService.MariadbMybatis.Properties
{
    /// <summary>
    /// Connection settings of the four databases. constr is a server spec used as
    /// "data source={constr}" to create the databases; the others are full connection strings
    /// put into the SqlMap configs. The defaults point at a MariaDB on this machine.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("127.0.0.1;port=3306;user id=pelbenix;password=pelbenix;charset=utf8mb4")]
        public string constr
        {
            get { return (string)this["constr"]; }
            set { this["constr"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("data source=127.0.0.1;port=3306;database=info;user id=pelbenix;password=pelbenix;charset=utf8mb4")]
        public string InfoConnectionString
        {
            get { return (string)this["InfoConnectionString"]; }
            set { this["InfoConnectionString"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("data source=127.0.0.1;port=3306;database=history;user id=pelbenix;password=pelbenix;charset=utf8mb4")]
        public string HistoryConnectionString
        {
            get { return (string)this["HistoryConnectionString"]; }
            set { this["HistoryConnectionString"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("data source=127.0.0.1;port=3306;database=mem;user id=pelbenix;password=pelbenix;charset=utf8mb4")]
        public string memConnectionString
        {
            get { return (string)this["memConnectionString"]; }
            set { this["memConnectionString"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("data source=127.0.0.1;port=3306;database=discharge;user id=pelbenix;password=pelbenix;charset=utf8mb4")]
        public string DischargeConnectionString
        {
            get { return (string)this["DischargeConnectionString"]; }
            set { this["DischargeConnectionString"] = value; }
        }
    }
}
