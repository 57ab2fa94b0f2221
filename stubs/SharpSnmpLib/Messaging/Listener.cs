// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lextm.SharpSnmpLib.Messaging
{
    /// <summary>
    /// UDP sockets bound to the added end points; each received datagram is handed to the engine.
    /// </summary>
    public sealed class Listener : IDisposable
    {
        private readonly List<IPEndPoint> _bindings = new List<IPEndPoint>();
        private readonly List<Socket> _sockets = new List<Socket>();

        public void AddBinding(IPEndPoint endpoint)
        {
            _bindings.Add(endpoint);
        }

        public bool Active
        {
            get { return _sockets.Count > 0; }
        }

        /// <summary>
        /// Binds every end point and receives on a background thread each; handler answers a
        /// datagram with the bytes to send back, or null for none.
        /// </summary>
        internal void Start(Func<byte[], int, byte[]> handler)
        {
            if (Active)
            {
                return;
            }
            foreach (var binding in _bindings)
            {
                var socket = new Socket(binding.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                socket.Bind(binding);
                lock (_sockets)
                {
                    _sockets.Add(socket);
                }
                new Thread(() => Receive(socket, handler)) { IsBackground = true, Name = "SNMP listener " + binding }.Start();
            }
        }

        private void Receive(Socket socket, Func<byte[], int, byte[]> handler)
        {
            var buffer = new byte[65535];
            while (true)
            {
                EndPoint remote = new IPEndPoint(socket.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                int count;
                try
                {
                    count = socket.ReceiveFrom(buffer, ref remote);
                }
                catch (SocketException)
                {
                    // An ICMP error from an earlier answer; stop only when the socket was closed.
                    lock (_sockets)
                    {
                        if (!_sockets.Contains(socket))
                        {
                            return;
                        }
                    }
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                byte[] response;
                try
                {
                    response = handler(buffer, count);
                }
                catch (Exception)
                {
                    // A datagram that is not an SNMP message is dropped.
                    continue;
                }

                if (response != null)
                {
                    try
                    {
                        socket.SendTo(response, remote);
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                    catch (SocketException)
                    {
                    }
                }
            }
        }

        public void Stop()
        {
            lock (_sockets)
            {
                foreach (var socket in _sockets)
                {
                    socket.Close();
                }
                _sockets.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
