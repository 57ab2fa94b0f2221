/*
 * Describes bytes to send through a linker, optionally built from a received message so the same
 * buffer can be sent back.
 */
namespace Pelbenix.Linkers
{
    public class WriteMessage : IWriteMessage
    {
        private int _msgSize;
        private IReadMessage _readMsg;

        public WriteMessage()
        { }

        public WriteMessage(IReadMessage readMsg)
        {
            _readMsg = readMsg;
            // The byte array reference is shared, not copied, so changing either message's data
            // changes both.
            this.MessageData = readMsg.MessageData;
            this.Offset = readMsg.Offset;
            this.MsgSize = readMsg.MsgSize;
            this.RemoteInfo = readMsg.RemoteInfo;
        }

        public void Write(ILinker linker)
        {
            linker.WriteMessage(this);
        }

        //프로퍼티 
        public int Offset { get; set; }

        public int MsgSize
        {
            get
            {
                // if MsgSize is not set, automatically offset ~ end size
                if (_msgSize == 0 && MessageData != null)
                {
                    return MessageData.Length - Offset;
                }

                return _msgSize;
            }
            set
            {
                _msgSize = value;
            }
        }

        public byte[] MessageData { get; set; }

        public object RemoteInfo { get; set; }

        public object Tag { get; set; }
    }
}
