/*
 * Wraps one TCP socket for a Linker. Binding creates and binds the socket, and for CONNECT also
 * connects it. Read and Write each start one asynchronous SocketAsyncEventArgs operation. That
 * operation finishes either inline or through IO_Completed, and then reports to the linker through
 * OnReadCompleteByChannel or OnWriteCompleteByChannel. A failed send, a failed receive or a
 * zero-byte receive closes the socket through CloseSocket, which notifies the linker with
 * OnChannelClosed. SetLinker has to be called before any I/O or close, because every completion
 * path dereferences _linker.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NLog;
using Pelbenix.Linkers.Atomic;
using Pelbenix.Linkers.Delegates;
using Pelbenix.Linkers.LinkInfos;

namespace Pelbenix.Linkers.Channels
{
    class TcpChannel : IChannel
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Incremented once per Read and Write call respectively.
        /// </summary>
        private int readCount = 0;
        private int writeCount = 0;
        private int totalReadCount = 0;
        private int totalWriteCount = 0;
        private string writeString = "";

        private readonly NetLinkInfo _linkInfo;
        /// <summary>
        /// True while the socket is usable; Binding sets it and CloseSocket clears it, both by
        /// CompareAndSet so concurrent callers cannot both succeed.
        /// </summary>
        private readonly AtomicBoolean _isBound;
        /// <summary>
        /// Set by CloseSocket so the close sequence runs at most once per binding; Binding resets
        /// it so a rebound channel can be closed again.
        /// </summary>
        private readonly AtomicBoolean _isClesed;

        private Linker _linker;
        private Socket _socket;

        private string _infoString = "";
        private string _shortInfoString = "";

        public TcpChannel(NetLinkInfo linkInfo)
        {
            _linkInfo = linkInfo;
            _isBound = new AtomicBoolean();
            _isClesed = new AtomicBoolean();
        }

        /// <summary>
        /// Used for sockets accepted by a listener: the socket is already connected, so the channel
        /// starts out bound and Binding becomes a no-op, and the info strings are built from the
        /// live socket right away.
        /// </summary>
        public TcpChannel(NetLinkInfo linkInfo, Socket socket) : this(linkInfo)
        {
            _socket = socket;
            _isBound = new AtomicBoolean(true);
            _isClesed = new AtomicBoolean();
            MakeInfoString();
        }

        public ILinkInfo LinkInfo => _linkInfo;
        
        public bool IsBound => _isBound.Value;

        public void Binding()
        {
            // CompareAndSet turns repeated or concurrent Binding calls into no-ops while the
            // channel is already bound.
            if (_isBound.CompareAndSet(false, true))
            {
                _isClesed.SetValue(false);
                try
                {
                    if (_socket == null)
                        _socket = new Socket(_linkInfo.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                    // Binding to LocalPort 0 lets the operating system choose an ephemeral port.
                    if (!_socket.IsBound)
                        _socket.Bind(new IPEndPoint(_linkInfo.LocalIpAddress, _linkInfo.LocalPort));

                    // Only CONNECT connects here; DECONNECT leaves the socket bound but
                    // unconnected.
                    if (_linkInfo.BindType == BindType.CONNECT && !_socket.Connected)
                        _socket.Connect(_linkInfo.RemoteIpAddress, _linkInfo.RemotePort);

                    // Runs after Connect so that the remote endpoint appears in the info strings.
                    MakeInfoString();
                }
                catch (Exception e)
                {
                    // Clearing the flag lets a caller retry Binding after the failure, which is
                    // rethrown as ChannelException.
                    _isBound.SetValue(false);
                    throw new ChannelException(e.Message, e);
                }
            }
        }

        public void Write(IWriteMessage msg)
        {
            writeCount++;

            // Each write gets its own args, and ProcessSend disposes it on success. The buffer
            // covers MsgSize bytes from Offset, so Offset 4 with MsgSize 10 sends bytes 4 through
            // 13.
            SocketAsyncEventArgs socketAsyncEventArgs = new SocketAsyncEventArgs();
            socketAsyncEventArgs.Completed += IO_Completed;
            socketAsyncEventArgs.SetBuffer(msg.MessageData, msg.Offset, msg.MsgSize);
            socketAsyncEventArgs.UserToken = msg;
            bool willRaiseEvent = _socket.SendAsync(socketAsyncEventArgs);
            // A false return means the send finished synchronously and Completed will not fire, so
            // the result is processed here.
            if (!willRaiseEvent)
            {
                ProcessSend(socketAsyncEventArgs);
            }
        }

        public void Read(IReadMessage msg)
        {
            readCount++;

            // Received data is appended after what the message already holds. For a 1024-byte
            // buffer with Offset 0 and MsgSize 100, start is 100 and size is 924.
            var start = msg.Offset + msg.MsgSize;
            var size = msg.MessageData.Length - start;
            SocketAsyncEventArgs socketAsyncEventArgs = new SocketAsyncEventArgs();
            socketAsyncEventArgs.Completed += IO_Completed;
            socketAsyncEventArgs.SetBuffer(msg.MessageData, start, size);
            socketAsyncEventArgs.UserToken = msg;
            bool willRaiseEvent = _socket.ReceiveAsync(socketAsyncEventArgs);
            if (!willRaiseEvent)
            {
                ProcessReceive(socketAsyncEventArgs);
            }
        }

        public void SetLinker(Linker linker)
        {
            _linker = linker;
        }

        public void SetListener(Listener listener)
        {
            // Only listening channels accept a Listener.
            throw new NotSupportedException();
        }

        public void Close()
        {
            CloseSocket();
        }

        public string Keyword { get; private set; }
        
        public string ShortKeyword { get; private set; }

        public string ToShortString()
        {
            return _shortInfoString;
        }

        public override string ToString()
        {
            return _infoString;
        }

        /// <summary>
        /// Callback for operations that complete asynchronously. Any exception is wrapped, logged
        /// and handed to the linker through OnExceptedByChannel instead of escaping on the I/O
        /// thread.
        /// </summary>
        private void IO_Completed(object sender, SocketAsyncEventArgs e)
        {
            try
            {
                try
                {
                    switch (e.LastOperation)
                    {
                        case SocketAsyncOperation.Receive:
                            ProcessReceive(e);
                            break;
                        case SocketAsyncOperation.Send:
                            ProcessSend(e);
                            break;
                        default:
                            throw new ChannelException("Invalid operation completed in IO_Completed Method.");
                    }
                }
                catch (Exception ex)
                {
                    throw new ChannelException("IO_Competed Exception.", ex);
                }
            }
            catch (Exception ex)
            {
                if (log.IsErrorEnabled)
                    log.Error(ex);
                _linker.OnExceptedByChannel(ex);
            }
        }

        /// <summary>
        /// On success the args is unhooked and disposed before the linker is told. On failure the
        /// socket is closed and no write completion is reported; the linker hears OnChannelClosed
        /// instead.
        /// </summary>
        private void ProcessSend(SocketAsyncEventArgs e)
        {
            var msg = (IWriteMessage)e.UserToken;
            if (e.SocketError == SocketError.Success)
            {
                e.Completed -= IO_Completed;
                e.Dispose();
                _linker.OnWriteCompleteByChannel(msg);
            }
            else
            {
                CloseSocket();
            }
        }

        private void ProcessReceive(SocketAsyncEventArgs e)
        {
            var msg = (IReadMessage)e.UserToken;
            // In TCP, zero bytes means the peer closed its side, so it is handled the same way as
            // a socket error.
            if (e.BytesTransferred > 0 && e.SocketError == SocketError.Success)
            {
                msg.RemoteInfo = e.RemoteEndPoint;

                e.Completed -= IO_Completed;
                e.Dispose();
                // MsgSize grows by the bytes received, for example 100 plus 50 gives 150, so the
                // next Read appends after them.
                msg.MsgSize += e.BytesTransferred;
                _linker.OnReadCompleteByChannel(msg);
            }
            else
            {
                CloseSocket();
            }
        }

        private void CloseSocket()
        {
            // Both flags must flip for the close to proceed; the second check returns early when
            // the channel was never bound or is already unbound.
            if (!_isClesed.CompareAndSet(false,true)) return;
            if (!_isBound.CompareAndSet(true, false)) return;

            try
            {
                if (_socket != null)
                {
                    log.Info("try close tcp socket : {0}",_socket.RemoteEndPoint);
                    // The field is cleared before closing so that later code sees null rather than
                    // a closed socket.
                    var s = _socket;
                    _socket = null;
                    // socket 关闭时添加超时可能会出现SocketException异常
                    if (s.Connected)
                    {
                        // 服务器忙不处理close会出现SocketException异常
                        s.Shutdown(SocketShutdown.Both);
                    }
                    s.Close();
                }
            }
            catch (SocketException)
            {
                // 因为socket已经非阻塞关闭，因此会触发iocompleted回调函数，
                // 连接已关闭,接收或发送数据的操作失败
            }
            catch (Exception e)
            {
                throw new ChannelException(e.Message, e);
            }
            finally
            {
                log.Info("socket closed");
                // Runs in finally, so the linker is notified even when the close throws.
                _linker.OnChannelClosed(this);
            }
        }

        private void MakeInfoString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("TCP")
                .AppendFormat("Local  : {0}", _socket.LocalEndPoint)
                .AppendLine()
                .AppendFormat("Remote : {0}", _socket.RemoteEndPoint);
            _infoString = sb.ToString();
            _shortInfoString = $"TCP L:{_socket.LocalEndPoint} R:{_socket.RemoteEndPoint}";
            Keyword = $"{_linkInfo.RemoteIpAddress}:{_linkInfo.RemotePort}";
            ShortKeyword = $"{_linkInfo.RemoteIpAddress}";
        }
    }
}
