/*
 * Contract for writing one CanBuffer as a frame into an array or a stream.
 */
using System.IO;

namespace Pelbenix.Can
{
  public interface ICanEncoder
  {
    bool TryEncode(CanBuffer canBuffer, byte[] buffer, int offset, out int size);
    bool TryEncode(CanBuffer canBuffer, Stream stream, out int size);
  }
}
