/*
 * Escapes bytes so that the chosen range holds no value of 0xf0 or above except an escape marker.
 * Bytes before and after the range are copied unchanged. Inside the range, each byte of 0xf0 or
 * above becomes 0xf0 followed by that byte with its top bit cleared. This also keeps the Head and
 * Tail values out of the body.
 */
using System.IO;

namespace Pelbenix.Module.LinkService.Ipqms.Model
{
    public static class SpecificEncoder
    {
        public static byte[] Encode(byte[] src)
        {
            // Leaves the first and last byte as they are and escapes everything between them.
            return Encode(src, 1, src.Length - 2);
        }

        public static byte[] Encode(byte[] src, int startIndex, int size)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                for (int i = 0; i < startIndex; i++)
                {
                    ms.WriteByte(src[i]);
                }

                int len = startIndex + size;
                for (int i = startIndex; i < len; i++)
                {
                    var b = src[i];
                    // For example, 0xfd becomes 0xf0 0x7d, and 0xef is copied as it is.
                    if (b >= 0xf0)
                    {
                        ms.WriteByte(0xf0);
                        ms.WriteByte((byte)(b & 0x7f));
                    }
                    else
                    {
                        ms.WriteByte(b);
                    }
                }

                var index = startIndex + size;
                if (index < src.Length)
                {
                    for (int i = index; i < src.Length; i++)
                    {
                        ms.WriteByte(src[i]);
                    }
                }
                return ms.ToArray();
            }
        }
    }
}
