/*
 * Holds shared application settings as public static fields and enums, and turns enum values into
 * display text through their Description attributes. The program type, customer and logo settings
 * can be reassigned at run time, so each reader sees the value that was last assigned.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Resources;
using System.Windows;

namespace Pelbenix.Bms.Util
{
    public class Definitions
    {
        /// <summary>
        /// Each member carries a Description whose text GetDescriptionFromEnumValue returns in
        /// place of the member name.
        /// </summary>
        public enum Authorization
        {
            [System.ComponentModel.Description("User Management")]
            사용자관리,
            [System.ComponentModel.Description("Add / Delete Site or Bank")]
            뱅크사이트추가,
            [System.ComponentModel.Description("Setup Email Alerts")]
            이메일설정,
            [System.ComponentModel.Description("Change Temperature Value")]
            온도단위베터리메인화면,
            [System.ComponentModel.Description("Send Start / Stop Command")]
            계측기시작종료명령전송,
            [System.ComponentModel.Description("Change Measurement Interval")]
            계측기측정주기변경,
            [System.ComponentModel.Description("Change Alarm Values")]
            계측기알람기준값변경,
            [System.ComponentModel.Description("Change Device Type and IP Address")]
            계측기TypeIp변경,
            [System.ComponentModel.Description("Change Device Info")]
            계측기Info,
            [System.ComponentModel.Description("Change External Alarms Setting")]
            외부장비,
        }
         
        public enum eProgramType
        {
            Korea,
            EEPS,
            Client_0,
            MONSTER_STRING,
            MONSTER_BMS,
            ems
        }
        public enum eCustomer

        {
            Normal,
            HDRenritec,
            DordaLix,
            CENT
        }

        public enum eLogo
        {
            Default,
            Pelbenix,
            Vietnam
        }

        public static eProgramType ProgramType = eProgramType.EEPS;

        public static eCustomer Customer = eCustomer.Normal;
        public static eLogo Logo = eLogo.Default;

        /// <summary>
        /// The path is built from the application's base directory, not from the current working
        /// directory.
        /// </summary>
        public static string logoDirectory = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logoImage");

        #region DEBUGGING
        /// <summary>
        /// This is true only when the first interface reported as up has the given physical address
        /// and the host's first IPv4 address also matches. With no interface up, the left side is
        /// null and the result is false. First throws if the host has no IPv4 address. Each read
        /// queries the network again.
        /// </summary>
        public static bool Junhodebugging => NetworkInterface.GetAllNetworkInterfaces().Where(r => r.OperationalStatus == OperationalStatus.Up).FirstOrDefault()?.GetPhysicalAddress().ToString() == "7085C252BB47" && Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(r => r.AddressFamily == AddressFamily.InterNetwork).ToString() == "192.168.0.120";
        public static bool ju_debugging => NetworkInterface.GetAllNetworkInterfaces().Where(r => r.OperationalStatus == OperationalStatus.Up).FirstOrDefault()?.GetPhysicalAddress().ToString() == "A85E45E29F7A" && Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(r => r.AddressFamily == AddressFamily.InterNetwork).ToString() == "192.168.0.125";
        #endregion


        public static int MaxModbusBank = 16;


        public static string DeviceCommunity = "YOUR_SNMP_COMMUNITY";

        public static string GetDescriptionFromEnumValue(Enum value)
        {
            // Looks up the enum field named by ToString and reads its DescriptionAttribute. A
            // value with no matching named field, such as an undefined cast integer, makes
            // GetField return null, and the chain then throws.
            var attribute = value.GetType()
                .GetField(value.ToString())
                .GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false)
                .SingleOrDefault() as System.ComponentModel.DescriptionAttribute;
            // For example, eLogo.Vietnam has no attribute and yields "Vietnam", while
            // Authorization.이메일설정 yields "Setup Email Alerts".
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}
