/*
 * Scans a byte range for 16-byte serial frames (head, two ID bytes, 12-byte CAN record, tail) and
 * wraps each valid record as a CanBuffer over the caller's array. remain reports how many trailing
 * bytes, counted from the last unfinished head, the caller should keep for the next call.
 */
using System.Collections.Generic;
using NLog;

namespace Pelbenix.Can
{
  /// <summary>
  /// シリアルデータをCanSerial形式のバッファから、parseした結果をCanDataにして格納
  /// </summary>
  public sealed class CanSerialDecoder
    : ICanDecoder
  {
    static readonly Logger log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// CanSeriaBufferにCanBufferを作る
    /// </summary>
    /// <param name="buffer">CanSerialBufferの格納Buffer</param>
    /// <param name="offset">CanSerialBufferの格納オフセット</param>
    /// <param name="size">CanSerialBufferのサイズ</param>
    /// <param name="datas">デコードしたCanBuffer群。デコード失敗時NULL</param>
    /// <param name="remain">余りバッファサイズ。</param>
    /// <returns>デコードに成功した場合TRUE、失敗した場合FALSE</returns>
    public bool TryDecode(byte[] buffer, int offset, int size, out CanBuffer[] datas, out int remain)
    {
      datas = null;
      remain = size;
      var end = offset + remain;

      if (buffer == null)
      {
        log.Warn("canBuffer is null.");

        remain = 0;
        return false;
      }

      if (offset < 0)
      {
        log.Warn("offset({0}) is under 0.", offset);
        return false;
      }

      if (buffer.Length < end)
      {
        log.Warn("canBuffer size({0} is under offset({1}) + size({2}", buffer.Length, offset, remain);
        return false;
      }

      // Fewer than 16 bytes cannot hold a frame, so remain stays at size and the caller keeps
      // every byte.
      if (remain < CanSerial.Size)
      {
        log.Trace("canBuffer size({0}) is not enough CanSerial size({1}).", remain, CanSerial.Size);
        return false;
      }

      log.Trace("Try Decode : canBuffer({0}), offset({1}), size({2})", buffer.Length, offset, size);

      var canSerials = new List<CanBuffer>();
      var prevOffset = offset;    // ヘッドを発見したオフセット
      // After a failed ID or tail check, offset has moved only past the bytes it checked, so the
      // head search resumes inside the rejected frame.
      while (offset < end)
      {
        // HEADを探す
        while (buffer[offset] != CanSerial.Head)
        {
          // With no head before end, prevOffset becomes end, which gives remain 0 and drops the
          // scanned bytes.
          if (++offset >= end)
            break;
        }

        prevOffset = offset;
        log.Trace("Head offset = {0}", prevOffset);

        // A head with fewer than 16 bytes after it is a partial frame, so remain counts from that
        // head.
        if (end - prevOffset < CanSerial.Size)
          break;

        // IDを解析
        if (buffer[++offset] != CanSerial.Id[0])
          log.Warn("wrong ID[0] expected :[{0:X2}] but [{1:X2}]", CanSerial.Id[0], buffer[offset]);

        else if (buffer[++offset] != CanSerial.Id[1])
          log.Warn("wrong ID[1] expected : [{0:X2}] but [{1:X2}]", CanSerial.Id[1], buffer[offset]);

        // Tailを解析
        else if (buffer[++offset + CanBuffer.Size] != CanSerial.Tail)
          log.Warn("wrong Tail expected : [{0:X2}] but [{1:X2}]", CanSerial.Tail, buffer[offset + CanBuffer.Size]);

        // デコードOK
        else
        {
          // offset is now head + 3, the CanID start, and the tail was found at offset + 12, the
          // frame's 16th byte. The CanBuffer shares buffer, so refilling the array overwrites it.
          canSerials.Add(new CanBuffer(buffer, offset));

          // 次の検索は　CanBufferの位置 + CanBufferのサイズ + TAIL(1)
          offset += CanBuffer.Size + 1;
          prevOffset = offset;
        }
      }

      // Example: 20 bytes holding a frame at 0 and a head at 17 leave prevOffset at 17, so remain
      // is 3.
      remain = end - prevOffset;
      log.Trace("remain : {0}", remain);

      if (canSerials.Count > 0)
      {
        log.Trace("Decode complete {0} CanDatas", canSerials.Count);

        datas = canSerials.ToArray();
        return true;
      }

      log.Trace("Decode 0 CanData.");
      return false;
    }
  }
}
