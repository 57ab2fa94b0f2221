/*
 * Settings for the SNMP agent module; the constructor fills in defaults that callers may
 * overwrite.
 */
using System.Collections.Generic;
using System.Text;
using Pelbenix.Module.Snmpd.Trap;

namespace Pelbenix.Module.Snmpd
{
    public class Option
    {
        public Option()
        {
            Off = false;
            // 161 is the standard SNMP agent port; both communities start as "public", and
            // Encoding takes the runtime's Encoding.Default.
            Port = 161;
            GetCommunity = "public";
            SetCommunity = "public";
            Encoding = System.Text.Encoding.Default;
            // TrapList starts empty rather than null, so callers can add traps without checking
            // for null first.
            TrapList = new List<Trap.Trap>();
        }

        /// <summary>
        /// 关闭模块
        /// </summary>
        public bool Off { get; set; }
        /// <summary>
        /// 监听端口
        /// </summary>
        public int Port { get; set; }
        public string GetCommunity { get; set; }
        public string SetCommunity { get; set; }
        /// <summary>
        /// 编码格式
        /// </summary>
        public Encoding Encoding { get; set; }
        /// <summary>
        /// trap
        /// </summary>
        public List<Trap.Trap> TrapList { get; set; }
    }
}
