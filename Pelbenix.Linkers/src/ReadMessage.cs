/*
 * Holds a received byte window (Offset, MsgSize) inside MessageData, plus a growable memory stream
 * for piecing data together across reads.
 */
using System;
using System.IO;

namespace Pelbenix.Linkers
{
    public class ReadMessage : IReadMessage
    {
        public int Offset { get; set; }

        public int MsgSize { get; set; }

        public byte[] MessageData { get; set; }

        public void Reset()
        {
            Offset = 0;
            MsgSize = 0;
        }

        public void Reset(int remain)
        {
            if (remain > 0)
            {
                // Keeps the last remain bytes of the window at the buffer start. Example: Offset
                // 10, MsgSize 20 and remain 5 copy bytes 25–29 to 0–4, then set Offset 0 and
                // MsgSize 5.
                int copyStart = Offset + MsgSize - remain;
                Buffer.BlockCopy(MessageData, copyStart, MessageData, 0, remain);
            }

            this.Offset = 0;
            this.MsgSize = remain;
        }

        public object RemoteInfo { get; set; }

        private readonly MemoryStream _memory = new MemoryStream();

        public MemoryStream Memory
        {
            get
            {
                return _memory;
            }
        }

        public void SaveToMemory() {

            if (MsgSize <= 0)
            {
                return;
            }
            
            _memory.Position = _memory.Length;
            _memory.Write(this.MessageData, this.Offset, this.MsgSize);
        }

        public void MemoryAlignment(int position, int size) {

            // Shifts size bytes at position to the front, then truncates; e.g. position 60 and
            // size 40 keep bytes 60–99 as 0–39.
            var buffer = _memory.GetBuffer();
            Buffer.BlockCopy(buffer, position, buffer, 0, size);
            _memory.SetLength(size);
        }

    }
}
