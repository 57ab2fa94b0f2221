/*
 * Wraps a 12-byte CAN record inside a caller-supplied byte array without copying it: a 4-byte
 * CanID at Offset, then 8 data bytes. The CanID property, the indexer and the stream, reader and
 * writer all work on that same array region, so a change made through one shows in the others and
 * in anything else holding the array. Only ToDataArray returns a separate copy of the data bytes.
 */
using System;
using System.IO;
using Pelbenix.IO;

namespace Pelbenix.Can
{
  /// <summary>
  /// canIDとdataを格納するクラス
  /// </summary>
  public sealed class CanBuffer
  {
    /// <summary>
    /// このクラスを格納すために必要なバッファのサイズ
    /// </summary>
    public const int Size = 12;

    /// <summary>
    /// Start of the 8 data bytes, fixed at Offset + 4 to skip the CanID.
    /// </summary>
    readonly int _dataOffset;          

    public CanBuffer(
      byte[] buffer,
      int offset)
    {
      if (buffer == null)
        throw new ArgumentNullException("buffer");

      if (offset < 0)
        throw new ArgumentOutOfRangeException("offset", "offset must be over 0.");

      // The whole 12-byte record must fit; for example, offset 5 needs a Length of at least 17.
      if (buffer.Length < offset + Size)
        throw new ArgumentException(
          string.Format("buffer size {0} is not enough!. need {3} because offset({1}) + CanData size({2}) = {3} ", buffer.Length, offset, Size, offset + Size),
          "buffer");

      Offset = offset;
      _dataOffset = offset + 4;
      Buffer = buffer;

    }

    public CanBuffer(byte[] buffer)
      : this(buffer, 0)
    {

    }

    public CanBuffer()
      : this(new byte[Size], 0)
    {

    }

    /// <summary>
    /// バッファに格納されているCanIDを格納、取得するプロパティ
    /// </summary>
    public int CanID
    {
      get
      {
        // BitConverter uses the machine's byte order, so the stored CanID bytes follow that order.
        return BitConverter.ToInt32(Buffer, Offset);
      }
      set
      {
        BitConverter.GetBytes(value).CopyTo(Buffer, Offset);
      }
    }

    /// <summary>
    /// 格納しているバッファの指定したオフセットに格納されているデータを返却します
    /// </summary>
    /// <param name="index">オフセット</param>
    /// <returns>指定したオフセットに格納されているデータ</returns>
    public byte this[int index]
    {
      get
      {
        // index is added to the data start, and only the array's own bounds limit it.
        return Buffer[_dataOffset + index];
      }
      set
      {
        Buffer[_dataOffset + index] = value;
      }
    }

    public byte[] Buffer { get; private set; }

    public int Offset { get; private set; }

    /// <summary>
    /// Canのデータ部分をStream経由で読み書きするメモリストリームを返す
    /// </summary>
    /// <returns>Canデータ部分のバッファへアクセスするメモリストリーム</returns>
    public MemoryStream GetMemoryStream()
    {
      // The stream spans exactly the 8 data bytes, and writes through it land directly in Buffer.
      return new MemoryStream(Buffer, _dataOffset, 8);
    }

    /// <summary>
    /// Canのデータ部分をBinaryReader経由で読み書きするBinaryReaderを返す
    /// </summary>
    /// <returns>Canデータ部分のバッファへアクセスするBinaryReader</returns>
    public ExBinaryReader GetReader()
    {
      return new ExBinaryReader(GetMemoryStream());
    }

    /// <summary>
    /// Canのデータ部分をBinaryWriter経由で読み書きするBinaryWriterを返す
    /// </summary>
    /// <returns>Canデータ部分のバッファへアクセスするBinaryWriter</returns>
    public ExBinaryWriter GetWriter()
    {
      return new ExBinaryWriter(GetMemoryStream());
    }

    /// <summary>
    /// バッファの内容をByte配列に格納して返す。
    /// </summary>
    /// <returns>バッファの内容が入ったByte配列</returns>
    public byte[] ToDataArray()
    {
      var dataBuffer = new byte[8];
      System.Buffer.BlockCopy(Buffer, _dataOffset, dataBuffer, 0, 8);
      return dataBuffer;
    }
  }
}
