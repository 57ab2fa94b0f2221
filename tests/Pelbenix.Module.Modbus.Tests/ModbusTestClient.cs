using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using NUnit.Framework;

namespace Pelbenix.Module.Modbus.Tests
{
    /// <summary>A Modbus TCP master for the tests, on 127.0.0.1.</summary>
    internal static class ModbusTestClient
    {
        /// <summary>One Modbus TCP request to unit 1 on 127.0.0.1; returns the response PDU.</summary>
        public static byte[] Request(int port, byte function, int start, int count, params ushort[] values)
        {
            var pdu = new List<byte> { function, (byte)(start >> 8), (byte)start, (byte)(count >> 8), (byte)count };
            if (values.Length > 0)
            {
                pdu.Add((byte)(values.Length * 2));
                pdu.AddRange(values.SelectMany(v => new[] { (byte)(v >> 8), (byte)v }));
            }
            var frame = new List<byte> { 0, 7, 0, 0, (byte)((pdu.Count + 1) >> 8), (byte)(pdu.Count + 1), 1 };
            frame.AddRange(pdu);
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, port);
                client.ReceiveTimeout = 3000;
                var stream = client.GetStream();
                stream.Write(frame.ToArray(), 0, frame.Count);
                var header = ReadExactly(stream, 7);
                Assert.That(header[1], Is.EqualTo(7), "transaction id echoed");
                return ReadExactly(stream, ((header[4] << 8) | header[5]) - 1);
            }
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                var n = stream.Read(buffer, read, count - read);
                Assert.That(n, Is.GreaterThan(0), "connection closed early");
                read += n;
            }
            return buffer;
        }

        public static ushort[] Read(int port, byte function, int start, int count)
        {
            var pdu = Request(port, function, start, count);
            Assert.That(pdu[0], Is.EqualTo(function), "exception response");
            return Enumerable.Range(0, count).Select(i => (ushort)((pdu[2 + 2 * i] << 8) | pdu[3 + 2 * i])).ToArray();
        }
    }
}
