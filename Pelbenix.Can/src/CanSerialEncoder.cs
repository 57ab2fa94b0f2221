using System.IO;
using System.Text;
using NLog;

namespace Pelbenix.Can
{
  /// <summary>
  /// エンコードを担当するクラス
  /// </summary>
  public sealed class CanSerialEncoder 
    : ICanEncoder
  {
    /// <summary>
    /// Shared logger for all encoder instances.
    /// </summary>
    static readonly Logger log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// 渡されたCanBufferをエンコードして指定したByte配列に格納する。
    /// </summary>
    /// <param name="canBuffer">エンコードするCanBuffer</param>
    /// <param name="buffer">バッファ</param>
    /// <param name="offset">オフセット</param>
    /// <param name="size">エンコードしたサイズ</param>
    /// <returns>エンコードに成功した場合はTRUE, 失敗した場合はFALSE</returns>
    public bool TryEncode(CanBuffer canBuffer, byte[] buffer, int offset, out int size)
    {
      size = 0;

      if (buffer == null)
      {
        log.Error("canBuffer is null.");
        return false;
      }
      if (offset < 0)
      {
        log.Error("offset({0}) is under 0.", offset);
        return false;
      }
      if (canBuffer == null)
      {
        log.Error("CanBufer is null");
        return false;
      }
      // The target must hold a full 16-byte frame from offset.
      if (buffer.Length < offset + CanSerial.Size)
      {
        log.Error("canBuffer size({0} is under offset({1}) + CanSerial size({2})", buffer.Length, offset, CanSerial.Size);
        return false;
      }

      var newSize = offset; 

      // Head(1) + ID(2) + Canid(4) + Data(8) + Tail(1)
      buffer[newSize++] = CanSerial.Head;
      System.Buffer.BlockCopy(CanSerial.Id, 0, buffer, newSize, CanSerial.Id.Length);
      newSize += CanSerial.Id.Length;
      // Copies ID and data together as the twelve bytes of the CanBuffer.
      System.Buffer.BlockCopy(canBuffer.Buffer, canBuffer.Offset, buffer, newSize, CanBuffer.Size);
      newSize += CanBuffer.Size;
      buffer[newSize++] = CanSerial.Tail;
      // Always 16 on success.
      size = newSize - offset;

      return true;
    }

    /// <summary>
    /// 渡されたCanBufferをエンコードして指定したStreamに格納する。
    /// </summary>
    /// <param name="canBuffer">エンコードするCanBuffer</param>
    /// <param name="stream">ストリーム</param>
    /// <param name="size">エンコードしたサイズ</param>
    /// <returns>エンコードに成功した場合はTRUE, 失敗した場合はFALSE</returns>
    public bool TryEncode(CanBuffer canBuffer, Stream stream, out int size)
    {
      size = 0;

      if (canBuffer == null)
      {
        log.Error("canBuffer is null.");
        return false;
      }
      if (stream == null)
      {
        log.Error("stream is null");
        return false;
      }

      // The BinaryWriter leaves the caller's stream open, so it can still be written after
      // this call.
      using (var bw = new BinaryWriter(stream, new UTF8Encoding(false, true), true))
      {
        // Head(1) + ID(2) + Canid(4) + Data(8) + Tail(1)
        bw.Write(CanSerial.Head);
        bw.Write(CanSerial.Id);
        bw.Write(canBuffer.Buffer, canBuffer.Offset, CanBuffer.Size);
        bw.Write(CanSerial.Tail);

        // Same 16 as CanSerial.Size, counted from the parts written.
        size = 1 + CanSerial.Id.Length + CanBuffer.Size + 1;
        return true;
      }
    }
  }
}
