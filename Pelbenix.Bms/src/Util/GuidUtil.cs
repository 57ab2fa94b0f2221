/*
 * Maps a long into the first eight bytes of an otherwise zero Guid and reads it back, so
 * GuidToInt(IntToGuid(n)) returns n.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Pelbenix.Bms.Util
{
    public class GuidUtil
    {
        public static Guid IntToGuid(long source)
        {
            var buf = new byte[16];
            BitConverter.GetBytes(source).CopyTo(buf, 0);
            return new Guid(buf);
        }

        public static long GuidToInt(Guid source)
        {
            var buf = source.ToByteArray();
            return BitConverter.ToInt64(buf, 0);
        }
    }
}
