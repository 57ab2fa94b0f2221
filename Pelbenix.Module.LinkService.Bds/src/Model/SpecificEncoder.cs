/*
 * Escapes a byte range so that no byte at or above 0xF0 remains inside it. Each such byte becomes
 * 0xF0 followed by the byte with its top bit cleared. Bytes before startIndex and after the range
 * are copied unchanged.
 */
using System.IO;

namespace Pelbenix.Module.LinkService.Bds.Model
{
    public static class SpecificEncoder
    {
        public static byte[] Encode(byte[] src)
        {
            // Leaves the first and last byte unescaped; a null src throws here.
            return Encode(src, 1, src.Length - 2);
        }

        public static byte[] Encode(byte[] src, int startIndex, int size)
        {
            using (var ms = new MemoryStream())
            {
                for (var i = 0; i < startIndex; i++)
                {
                    ms.WriteByte(src[i]);
                }

                int end;

                // end is assigned in the loop condition, so it holds startIndex + size even when
                // the body never runs.
                for (var i = startIndex; i < (end = startIndex + size); i++)
                {
                    var b = src[i];

                    if (b >= 0xf0)
                    {
                        ms.WriteByte(0xf0);
                        // Examples: 0xFD becomes 0xF0 0x7D, and 0xF0 itself becomes 0xF0 0x70.
                        ms.WriteByte((byte)(b & 0x7f));
                    }
                    else
                    {
                        ms.WriteByte(b);
                    }
                }

                if (end < src.Length)
                {
                    for (var i = end; i < src.Length; i++)
                    {
                        ms.WriteByte(src[i]);
                    }
                }

                return ms.ToArray();
            }
        }
    }
}
