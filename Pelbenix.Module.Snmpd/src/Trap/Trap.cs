/*
 * Describes one trap destination with its endpoint, community, text encoding and off switch; a new
 * instance starts switched off with community "public" and the system default encoding.
 */
using System.Net;
using System.Text;

namespace Pelbenix.Module.Snmpd.Trap
{
    public class Trap
    {
        public Trap()
        {
            Off = true;
            Community = "public";
            Encoding = Encoding.Default;
        }

        /// <summary>
        /// A target left with a null endpoint is skipped when traps are sent.
        /// </summary>
        public IPEndPoint IpEndPoint { get; set; }
        public string Community { get; set; }
        public Encoding Encoding { get; set; }
        public bool Off { get; set; }
    }
}
