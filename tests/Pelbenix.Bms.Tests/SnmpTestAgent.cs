using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

namespace Pelbenix.Bms.Tests
{
    /// <summary>
    /// An SNMP v1 device on UDP 161 of a loopback address: answers GETs from Values (noSuchName
    /// for others) and stores SETs into Values.
    /// </summary>
    internal sealed class SnmpTestAgent : IDisposable
    {
        public readonly ConcurrentDictionary<string, string> Values = new ConcurrentDictionary<string, string>();
        public int Requests;
        private readonly UdpClient _udp;

        public SnmpTestAgent(string address = "127.0.0.1")
        {
            _udp = new UdpClient(new IPEndPoint(IPAddress.Parse(address), 161));
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var data = _udp.Receive(ref from);
                    var request = SnmpMessage.Parse(data, data.Length);
                    Interlocked.Increment(ref Requests);
                    var variables = new List<Variable>();
                    var error = ErrorCode.NoError;
                    var index = 0;
                    for (var i = 0; i < request.Variables.Count && error == ErrorCode.NoError; i++)
                    {
                        var v = request.Variables[i];
                        if (request.PduType == SnmpType.SetRequestPdu)
                        {
                            Values[v.Id.ToString()] = v.Data.ToString();
                            variables.Add(v);
                        }
                        else if (Values.TryGetValue(v.Id.ToString(), out var text))
                        {
                            variables.Add(new Variable(v.Id, new OctetString(text)));
                        }
                        else
                        {
                            error = ErrorCode.NoSuchName;
                            index = i + 1;
                        }
                    }
                    var response = new SnmpMessage(request.Version, request.Community, SnmpType.GetResponsePdu, request.RequestId,
                        error, index, error == ErrorCode.NoError ? variables : request.Variables).ToBytes();
                    _udp.Send(response, response.Length, from);
                }
            }
            catch (Exception)
            {
                // Closed by Dispose.
            }
        }

        public void Dispose() => _udp.Close();
    }
}
