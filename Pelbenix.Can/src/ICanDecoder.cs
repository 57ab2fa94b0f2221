/*
 * Contract for splitting a byte range into CanBuffer records and reporting the unconsumed bytes.
 */
namespace Pelbenix.Can
{
  public interface ICanDecoder
  {
    bool TryDecode(byte[] buffer, int offset, int size, out CanBuffer[] datas, out int remain);
  }
}
