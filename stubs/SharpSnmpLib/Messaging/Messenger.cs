// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lextm.SharpSnmpLib.Messaging
{
    /// <summary>
    /// Client side: one request over UDP, waiting for the response with the same request id.
    /// </summary>
    public static partial class Messenger
    {
        private static int _lastRequestId = Environment.TickCount & 0x7FFF;

        public static IList<Variable> Get(VersionCode version, IPEndPoint endpoint, OctetString community,
            IList<Variable> variables, int timeout)
        {
            return Request(SnmpType.GetRequestPdu, version, endpoint, community, variables, timeout);
        }

        public static IList<Variable> Set(VersionCode version, IPEndPoint endpoint, OctetString community,
            IList<Variable> variables, int timeout)
        {
            return Request(SnmpType.SetRequestPdu, version, endpoint, community, variables, timeout);
        }

        /// <summary>
        /// Throws TimeoutException when no matching response comes within timeout milliseconds,
        /// and SnmpException when the agent answers with an error status.
        /// </summary>
        private static IList<Variable> Request(SnmpType pduType, VersionCode version, IPEndPoint endpoint,
            OctetString community, IList<Variable> variables, int timeout)
        {
            var requestId = Interlocked.Increment(ref _lastRequestId);
            var request = new SnmpMessage(version, community, pduType, requestId, ErrorCode.NoError, 0, variables);
            var bytes = request.ToBytes();
            var deadline = DateTime.UtcNow.AddMilliseconds(timeout);

            using (var socket = new Socket(endpoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.Bind(new IPEndPoint(endpoint.AddressFamily == AddressFamily.InterNetworkV6
                    ? IPAddress.IPv6Any : IPAddress.Any, 0));
                socket.SendTo(bytes, endpoint);

                var buffer = new byte[65535];
                while (true)
                {
                    var left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0 || !socket.Poll(left * 1000, SelectMode.SelectRead))
                    {
                        throw new TimeoutException($"SNMP: no response from {endpoint} within {timeout} ms");
                    }

                    EndPoint from = new IPEndPoint(endpoint.AddressFamily == AddressFamily.InterNetworkV6
                        ? IPAddress.IPv6Any : IPAddress.Any, 0);
                    int count;
                    try
                    {
                        count = socket.ReceiveFrom(buffer, ref from);
                    }
                    catch (SocketException)
                    {
                        // An ICMP port-unreachable from an earlier datagram; keep waiting.
                        continue;
                    }

                    SnmpMessage response;
                    try
                    {
                        response = SnmpMessage.Parse(buffer, count);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    if (response.PduType != SnmpType.GetResponsePdu || response.RequestId != requestId)
                    {
                        continue;
                    }

                    if (response.ErrorStatus != ErrorCode.NoError)
                    {
                        throw new SnmpException(response.ErrorStatus, response.ErrorIndex);
                    }

                    return response.Variables;
                }
            }
        }
    }
}
