// Stand-in for the EasyModbus library (EasyModbus.ModbusServer), written from this project's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace EasyModbus
{
    /// <summary>
    /// Modbus TCP server answering read input registers (function 4) from <see cref="inputRegisters"/>.
    /// The register at wire address N is kept at inputRegisters[N + 1].
    /// </summary>
    public class ModbusServer
    {
        private const byte ReadInputRegisters = 0x04;

        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private TcpListener _listener;

        public ModbusServer()
        {
            Port = 502;
            inputRegisters = new InputRegisters();
        }

        public int Port { get; set; }

        public InputRegisters inputRegisters;

        public class InputRegisters
        {
            public readonly short[] localArray = new short[65536];

            public short this[int index]
            {
                get { return localArray[index]; }
                set { localArray[index] = value; }
            }
        }

        /// <summary>
        /// Starts a listener thread on <see cref="Port"/> and returns.
        /// </summary>
        public void Listen()
        {
            if (_listener != null)
            {
                return;
            }
            var listener = new TcpListener(IPAddress.Any, Port);
            listener.Start();
            _listener = listener;
            new Thread(() => AcceptLoop(listener)) { IsBackground = true, Name = "EasyModbus server" }.Start();
        }

        public void StopListening()
        {
            var listener = _listener;
            _listener = null;
            if (listener != null)
            {
                listener.Stop();
            }
            lock (_clients)
            {
                foreach (var client in _clients)
                {
                    client.Close();
                }
                _clients.Clear();
            }
        }

        private void AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_clients)
                {
                    _clients.Add(client);
                }
                new Thread(() => Serve(client)) { IsBackground = true, Name = "EasyModbus client" }.Start();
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
                    while (ReadFully(stream, header, 0, 7))
                    {
                        int length = (header[4] << 8) | header[5];
                        if (length < 2)
                        {
                            return;
                        }
                        var pdu = new byte[length - 1];
                        if (!ReadFully(stream, pdu, 0, pdu.Length))
                        {
                            return;
                        }
                        byte[] response = Answer(pdu);
                        var output = new byte[7 + response.Length];
                        Array.Copy(header, output, 4);
                        output[4] = (byte)((response.Length + 1) >> 8);
                        output[5] = (byte)(response.Length + 1);
                        output[6] = header[6];
                        Array.Copy(response, 0, output, 7, response.Length);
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

        private byte[] Answer(byte[] pdu)
        {
            if (pdu[0] != ReadInputRegisters)
            {
                return new byte[] { (byte)(pdu[0] | 0x80), 1 };
            }
            if (pdu.Length < 5)
            {
                return new byte[] { (byte)(pdu[0] | 0x80), 3 };
            }
            int start = (pdu[1] << 8) | pdu[2];
            int count = (pdu[3] << 8) | pdu[4];
            if (count < 1 || count > 125)
            {
                return new byte[] { (byte)(pdu[0] | 0x80), 3 };
            }
            if (start + count + 1 > inputRegisters.localArray.Length)
            {
                return new byte[] { (byte)(pdu[0] | 0x80), 2 };
            }
            var response = new byte[2 + count * 2];
            response[0] = pdu[0];
            response[1] = (byte)(count * 2);
            for (int i = 0; i < count; i++)
            {
                short value = inputRegisters[start + i + 1];
                response[2 + i * 2] = (byte)(value >> 8);
                response[3 + i * 2] = (byte)value;
            }
            return response;
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int offset, int count)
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
    }
}
