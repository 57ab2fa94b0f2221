/*
 * Carries messages over a serial port for a Linker, presenting it through the IChannel interface.
 * The constructor builds a SerialPort with fixed 8-N-1 framing and infinite timeouts; Binding then
 * applies the port name and baud rate from the ComLinkInfo and opens it. Write and Read each hand
 * their message to a thread-pool worker, which writes or reads the port and reports back through
 * the Linker given to SetLinker. SetLinker must therefore be called before any work completes or
 * the channel closes. A failure in either worker closes the channel, and Close tells the Linker
 * through OnChannelClosed.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using NLog;
using Pelbenix.Linkers.Atomic;
using Pelbenix.Linkers.LinkInfos;

namespace Pelbenix.Linkers.Channels
{
    internal class SerialChannel : IChannel
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly ComLinkInfo _linkInfo;
        private readonly AtomicBoolean _isBound;
        private Linker _linker;
        private SerialPort _serialport;
        private string _infoString;
        private string _shortInfoString;
        /// <summary>
        /// Polled by the receive worker while it waits for bytes; Close clears it so a waiting read
        /// returns without a completion callback.
        /// </summary>
        private bool _recvContinue;

        public SerialChannel(ComLinkInfo linkInfo)
        {
            _linkInfo = linkInfo;
            _isBound = new AtomicBoolean(false);
            // Only the framing is fixed here; the port name and baud rate are set in Binding, just
            // before the port opens.
            SerialCommunication();
        }

        #region implement 
        /// <inheritdoc />
        public ILinkInfo LinkInfo => _linkInfo;
        /// <inheritdoc />
        public bool IsBound => _isBound.Value;
        /// <inheritdoc />
        public void Binding()
        {
                // Does nothing when already bound, so a second Binding neither reopens the port
                // nor throws.
                if (_isBound.CompareAndSet(false, true))
                {
                    try
                    {
                        _serialport.PortName = _linkInfo.ComPort;
                        _serialport.BaudRate = _linkInfo.BaudRate;

                        _recvContinue = true;

                        _serialport.Open();

                        MakeInfoString();

                    }
                    catch (Exception e)
                    {
                        // Undoing both flags lets Binding be tried again after a failed Open; the
                        // exception is still passed on to the caller.
                        _recvContinue = false;
                        _isBound.SetValue(false);
                        log.Error("Channel bind Failure : {0}", e);
                        throw;
                    }
                }
        }
        /// <inheritdoc />
        public void Write(IWriteMessage msg)
        {
            // When the port is not open the message is dropped with only a log line, and no
            // write-complete callback follows.
            if(_serialport != null && _serialport.IsOpen )
            {
                var serialChannel = this;
                ThreadPool.QueueUserWorkItem(serialChannel.SendData, msg);
            }
            else
            {
                log.Error("Write command in channel error");
            }
        }

        /// <inheritdoc />
        public void Read(IReadMessage msg)
        {
            if (_serialport != null && _serialport.IsOpen)
            {
                var serialChannel = this;
                ThreadPool.QueueUserWorkItem(serialChannel.RecvData, msg);
            }
            else
            {
                log.Error("Read command in channel error");
            }
        }
        /// <inheritdoc />
        public void SetLinker(Linker linker)
        {
            _linker = linker;
        }

        /// <inheritdoc />
        public void SetListener(Listener listener)
        {
            // 시리얼 통신에 없음
            throw new NotSupportedException("Serial channel does not support listener.");
        }

        /// <inheritdoc />
        public void Close()
        {
            // A channel that was never bound or is already closed returns here, so the Linker
            // hears OnChannelClosed at most once per binding.
            if (_isBound.CompareAndSet(true, false) == false)
            {
                log.Debug("Serial(port:{0}) is aleady closed.", _linkInfo.ComPort);
                return;
            }

            log.Debug("Try close Serial(port:{0}).", _linkInfo.ComPort);

            try
            {

                // Cleared before the port closes so a receive worker still polling BytesToRead
                // leaves its loop and returns quietly.
                _recvContinue = false;

                if (_serialport.IsOpen)
                {
                    _serialport.Close();
                }

                _linker.OnChannelClosed(this);

            }
            catch (Exception e)
            {
                // Errors while closing are logged and swallowed; the bound flag is already false,
                // so a later Close will not try again.
                if (log.IsErrorEnabled) log.Error(e);
            }
        }
        /// <inheritdoc />
        public string Keyword { get; private set; }
        /// <inheritdoc />
        public string ShortKeyword { get; private set; }
        /// <inheritdoc />
        public string ToShortString() => _shortInfoString;
        /// <inheritdoc />
        public override string ToString() => _infoString;

        public bool ConnectionState
        {
            get
            {
                if (_serialport != null && _serialport.IsOpen)
                {
                    return true;
                }
                else 
                {
                    return false;
                }
            }
            
        }

        #endregion

        private void SerialCommunication()
        {
            _serialport = new SerialPort
            {
                DataBits = 8,
                Parity = Parity.None,
                StopBits = StopBits.One,
                ReadTimeout = SerialPort.InfiniteTimeout,
                WriteTimeout = SerialPort.InfiniteTimeout
            };
        }
        private void RecvData(object state)
        {
            try
            {
                // Polls every millisecond instead of blocking in Read, so Close can end the wait
                // by clearing the flag.
                while (_recvContinue && _serialport.BytesToRead <= 0)
                {
                    Thread.Sleep(1);
                }

                if (_recvContinue == false)
                {
                    return;
                }

                var readMsg = (IReadMessage)state;

                // New bytes are appended after what the message already holds: with Offset 0,
                // MsgSize 10 and a 1024-byte buffer, the read starts at 10 with room for 1014, and
                // a 6-byte read brings MsgSize to 16.
                int startpos = readMsg.Offset + readMsg.MsgSize;
                int available = readMsg.MessageData.Length - startpos;

                var msgsize = _serialport.Read(readMsg.MessageData, startpos, available);

                // MsgSize counts only the bytes held since the offset.
                readMsg.MsgSize += msgsize;

                log.Trace("COM : [{0} ~ {1}] readed {2}, total {3} ", startpos, available, msgsize, readMsg.MsgSize);
                _linker.OnReadCompleteByChannel((IReadMessage)state);
            }
            catch (Exception e)
            {
                log.Error("Channel - Receive Failure : {0}", e);
                // A read failure closes the whole channel rather than only failing this message,
                // so the Linker is told through OnChannelClosed.
                Close();
            }
        }

        private void SendData(object state)
        {
            if (_serialport == null) return;

            try
            {
                var writeMsg = (IWriteMessage)state;
                // Writes MsgSize bytes starting at Offset; with the infinite WriteTimeout the call
                // blocks until the port accepts them.
                _serialport.Write(writeMsg.MessageData, writeMsg.Offset, writeMsg.MsgSize);
                _linker.OnWriteCompleteByChannel(writeMsg);
            }
            catch (Exception e)
            {
                log.Error("Channel - Write Failure : {0}", e);
                Close();
            }
        }

        private void MakeInfoString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("COM : {0} , Rate : {1}", _linkInfo.ComPort, _linkInfo.BaudRate);
            _infoString = sb.ToString();
            // The short string and both keywords use the port name the SerialPort was opened with;
            // before the first successful Binding these strings are still null.
            _shortInfoString = $"COM L:{_serialport.PortName}";

            Keyword = $"{_serialport.PortName}"; 
            ShortKeyword = Keyword;
        }

    }
}
