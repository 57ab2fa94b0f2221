// Stand-in for the NModbus library (namespaces Modbus.Data / Modbus.Device), written from this project's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Modbus.Device
{
    /// <summary>
    /// Modbus TCP slave: MBAP header (transaction id, protocol id 0, length, unit id) followed by the PDU.
    /// </summary>
    public class ModbusTcpSlave : ModbusSlave
    {
        private readonly TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private Thread _acceptThread;
        private volatile bool _disposed;

        private ModbusTcpSlave(byte unitId, TcpListener listener) : base(unitId)
        {
            _listener = listener;
        }

        public static ModbusTcpSlave CreateTcp(byte unitId, TcpListener tcpListener)
        {
            return new ModbusTcpSlave(unitId, tcpListener);
        }

        public override void Listen()
        {
            if (_disposed || _acceptThread != null)
            {
                return;
            }
            _listener.Start();
            _acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "ModbusTcpSlave" };
            _acceptThread.Start();
        }

        private void AcceptLoop()
        {
            while (!_disposed)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_clients)
                {
                    _clients.Add(client);
                }
                new Thread(() => Serve(client)) { IsBackground = true, Name = "ModbusTcpSlave client" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    var header = new byte[7];
                    while (!_disposed)
                    {
                        if (!ReadFully(stream, header, 7))
                        {
                            return;
                        }
                        int length = (header[4] << 8) | header[5];
                        if (length < 2)
                        {
                            return;
                        }
                        // frame = unit id + PDU
                        var frame = new byte[length];
                        frame[0] = header[6];
                        if (!ReadFully(stream, frame, length - 1, 1))
                        {
                            return;
                        }

                        byte[] response = ApplyRequest(frame);

                        var output = new byte[6 + response.Length];
                        output[0] = header[0];
                        output[1] = header[1];
                        output[4] = (byte)(response.Length >> 8);
                        output[5] = (byte)response.Length;
                        Array.Copy(response, 0, output, 6, response.Length);
                        stream.Write(output, 0, output.Length);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
            finally
            {
                lock (_clients)
                {
                    _clients.Remove(client);
                }
            }
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int count, int offset = 0)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, offset + read, count - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        public override void Dispose()
        {
            _disposed = true;
            _listener.Stop();
            lock (_clients)
            {
                foreach (var client in _clients)
                {
                    client.Close();
                }
                _clients.Clear();
            }
        }
    }
}
