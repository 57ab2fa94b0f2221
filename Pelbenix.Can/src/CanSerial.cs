namespace Pelbenix.Can
{
  /// <summary>
  /// Canのシリアル情報
  /// Head
  /// ID0     : 'B'
  /// ID1     : 'Q'
  /// CanID
  /// Data
  /// 00
  /// 11
  /// 22
  /// 33
  /// 44
  /// 55
  /// 66
  /// 77
  /// Tail
  /// </summary>
  public static class CanSerial
  {
    /// <summary>
    /// 16 = head 1 + ID 2 + CanBuffer 12 + tail 1.
    /// </summary>
    public const int Size = 16;
    public const byte Head = 0xfd;
    public const byte Tail = 0xfb;
    public static readonly byte[] Id = new byte[] { 0x42, 0x51 };
  }
}
