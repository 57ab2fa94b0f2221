// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
using System.Collections.Generic;
using System.IO;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// Constructed value holding other values in order.
    /// </summary>
    public sealed class Sequence : ISnmpData
    {
        private readonly List<ISnmpData> _items;

        public Sequence(IEnumerable<ISnmpData> items)
        {
            _items = new List<ISnmpData>(items);
        }

        public Sequence(params ISnmpData[] items)
            : this((IEnumerable<ISnmpData>)items)
        {
        }

        public int Length => _items.Count;

        public ISnmpData this[int index] => _items[index];

        public SnmpType TypeCode => SnmpType.Sequence;

        public void AppendBytesTo(Stream stream)
        {
            Ber.WriteTlv(stream, TypeCode, ContentOf(_items));
        }

        internal static byte[] ContentOf(IEnumerable<ISnmpData> items)
        {
            using (var content = new MemoryStream())
            {
                foreach (var item in items)
                {
                    item.AppendBytesTo(content);
                }
                return content.ToArray();
            }
        }

        public override string ToString()
        {
            return "Sequence (" + _items.Count + ")";
        }
    }
}
