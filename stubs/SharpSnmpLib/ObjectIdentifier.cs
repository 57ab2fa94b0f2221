// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// Dotted object identifier such as "1.3.6.1.4.1.33558.1.2.3".
    /// </summary>
    public sealed class ObjectIdentifier : ISnmpData, IEquatable<ObjectIdentifier>
    {
        private readonly uint[] _ids;

        public ObjectIdentifier(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            _ids = text.Trim().TrimStart('.').Split('.').Select(uint.Parse).ToArray();
            if (_ids.Length < 2 || _ids[0] > 2 || _ids[0] < 2 && _ids[1] > 39)
            {
                throw new ArgumentException("invalid object identifier: " + text, nameof(text));
            }
        }

        public ObjectIdentifier(uint[] numerical)
            : this(string.Join(".", numerical))
        {
        }

        internal ObjectIdentifier(byte[] content)
        {
            if (content.Length == 0)
            {
                throw new InvalidDataException("BER: empty OBJECT IDENTIFIER");
            }

            // Each arc is base-128, high bit set on all but its last byte; the first value holds
            // the first two arcs as 40 * a + b.
            var arcs = new List<uint>();
            uint value = 0;
            foreach (var b in content)
            {
                value = (value << 7) | (uint)(b & 0x7F);
                if ((b & 0x80) == 0)
                {
                    arcs.Add(value);
                    value = 0;
                }
            }

            var first = arcs[0];
            var head = first < 80 ? first / 40 : 2;
            arcs[0] = first - head * 40;
            arcs.Insert(0, head);
            _ids = arcs.ToArray();
        }

        public SnmpType TypeCode => SnmpType.ObjectIdentifier;

        public uint[] ToNumerical()
        {
            return (uint[])_ids.Clone();
        }

        public void AppendBytesTo(Stream stream)
        {
            var content = new List<byte>();
            AppendArc(content, _ids[0] * 40 + _ids[1]);
            for (var i = 2; i < _ids.Length; i++)
            {
                AppendArc(content, _ids[i]);
            }
            Ber.WriteTlv(stream, TypeCode, content.ToArray());
        }

        private static void AppendArc(List<byte> content, uint arc)
        {
            var bytes = new Stack<byte>();
            bytes.Push((byte)(arc & 0x7F));
            arc >>= 7;
            while (arc > 0)
            {
                bytes.Push((byte)(0x80 | (arc & 0x7F)));
                arc >>= 7;
            }
            content.AddRange(bytes);
        }

        public bool Equals(ObjectIdentifier other)
        {
            return other != null && _ids.SequenceEqual(other._ids);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ObjectIdentifier);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return string.Join(".", _ids);
        }
    }
}
