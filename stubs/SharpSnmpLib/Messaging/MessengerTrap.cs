// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Lextm.SharpSnmpLib.Messaging
{
    public static partial class Messenger
    {
        /// <summary>
        /// Sends one SNMP v1 trap over UDP:
        /// SEQUENCE { version 0, community, Trap-PDU { enterprise, agent-addr, generic-trap,
        /// specific-trap, time-stamp, SEQUENCE OF varbind } }.
        /// </summary>
        public static void SendTrapV1(EndPoint receiver, IPAddress agent, OctetString community, ObjectIdentifier enterprise,
            GenericCode generic, int specific, uint timestamp, IList<Variable> variables)
        {
            var pdu = new List<byte>(Sequence.ContentOf(new ISnmpData[]
            {
                enterprise, new IP(agent.MapToIPv4().GetAddressBytes()), new Integer32((int)generic), new Integer32(specific)
            }));
            using (var ticks = new MemoryStream())
            {
                // TimeTicks: unsigned, so a leading zero byte keeps the top bit from reading as a sign.
                var bytes = new List<byte> { 0, (byte)(timestamp >> 24), (byte)(timestamp >> 16), (byte)(timestamp >> 8), (byte)timestamp };
                while (bytes.Count > 1 && bytes[0] == 0 && (bytes[1] & 0x80) == 0)
                {
                    bytes.RemoveAt(0);
                }
                Ber.WriteTlv(ticks, SnmpType.TimeTicks, bytes.ToArray());
                pdu.AddRange(ticks.ToArray());
            }
            pdu.AddRange(Ber.ToBytes(new Sequence(variables.Select(v => (ISnmpData)v.ToSequence()))));

            using (var message = new MemoryStream())
            {
                var content = new List<byte>(Sequence.ContentOf(new ISnmpData[] { new Integer32((int)VersionCode.V1), community }));
                using (var trap = new MemoryStream())
                {
                    Ber.WriteTlv(trap, SnmpType.TrapV1Pdu, pdu.ToArray());
                    content.AddRange(trap.ToArray());
                }
                Ber.WriteTlv(message, SnmpType.Sequence, content.ToArray());

                using (var socket = new Socket(receiver.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.SendTo(message.ToArray(), receiver);
                }
            }
        }
    }
}
