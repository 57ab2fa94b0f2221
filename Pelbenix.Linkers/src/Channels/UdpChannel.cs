/*
 * Connectionless UDP channel for a Linker. Binding creates and binds a datagram socket but never
 * connects it. Write sends to msg.RemoteInfo, or to a default endpoint built from the link info
 * when RemoteInfo is null. Read receives from any sender and stores that sender in msg.RemoteInfo.
 * Unlike the TCP channel, a send or receive error does not close the socket: it is logged while
 * bound, and the linker still gets its completion callback. Only Close shuts the socket. SetLinker
 * must be called before any I/O.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NLog;
using Pelbenix.Linkers.Atomic;
using Pelbenix.Linkers.LinkInfos;

namespace Pelbenix.Linkers.Channels
{
    class UdpChannel : IChannel
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly NetLinkInfo _linkInfo;
        private readonly AtomicBoolean _isBound;

        private Linker _linker;
        private Socket _socket;

        private string _infoString;
        private string _shortInfoString;
        /// <summary>
        /// Built only when the link info has a remote address; while it is null, Write needs
        /// msg.RemoteInfo or it throws.
        /// </summary>
        private IPEndPoint _defaultIep;

        public UdpChannel(NetLinkInfo linkInfo)
        {
            _linkInfo = linkInfo;
            if (linkInfo.RemoteIpAddress != null)
                _defaultIep = new IPEndPoint(linkInfo.RemoteIpAddress, linkInfo.RemotePort);
            _isBound = new AtomicBoolean(false);
        }

        public ILinkInfo LinkInfo => _linkInfo;
        
        public bool IsBound => _isBound.Value;

        public void Binding()
        {
            if (_isBound.CompareAndSet(false, true))
            {
                try
                {

                    if (_socket == null)
                        _socket = new Socket(_linkInfo.AddressFamily, SocketType.Dgram, ProtocolType.Udp);

                    if (!_socket.IsBound)
                        _socket.Bind(new IPEndPoint(_linkInfo.LocalIpAddress, _linkInfo.LocalPort));
                    // No Connect for any BindType; each datagram carries its own destination in
                    // Write.
                    MakeInfoString();
                }
                catch (Exception e)
                {
                    _isBound.SetValue(false);
                    throw new ChannelException(e.Message, e);
                }
            }
        }

        public void Write(IWriteMessage msg)
        {
            var socketAsyncEventArgs = new SocketAsyncEventArgs();
            socketAsyncEventArgs.Completed += IO_Completed;
            socketAsyncEventArgs.SetBuffer(msg.MessageData, msg.Offset, msg.MsgSize);
            socketAsyncEventArgs.UserToken = msg;
            // A per-message destination takes priority over the default one, and it must be an
            // IPEndPoint.
            if (msg.RemoteInfo != null)
            {
                var remoteEp = msg.RemoteInfo as IPEndPoint;
                if (remoteEp == null)
                    throw new ArgumentException("msg.RemoteInfo must be IPEndPoint", nameof(msg));

                socketAsyncEventArgs.RemoteEndPoint = remoteEp;
            }
            else
            {
                if (_defaultIep == null)
                    throw new ArgumentException("Default Remote IPAddres, port is null", nameof(msg));

                socketAsyncEventArgs.RemoteEndPoint = _defaultIep;
            }

            var willRaiseEvent = _socket.SendToAsync(socketAsyncEventArgs);
            // A false return means a synchronous completion with no Completed event, so the result
            // is processed here.
            if (!willRaiseEvent)
            {
                ProcessSendTo(socketAsyncEventArgs);
            }
        }

        public void Read(IReadMessage msg)
        {
            // Same append layout as the TCP channel: receive into the space after Offset plus
            // MsgSize.
            var start = msg.Offset + msg.MsgSize;
            var size = msg.MessageData.Length - start;
            var socketAsyncEventArgs = new SocketAsyncEventArgs();
            socketAsyncEventArgs.SetBuffer(msg.MessageData, start, size);
            socketAsyncEventArgs.Completed += IO_Completed;
            socketAsyncEventArgs.UserToken = msg;
            // 这儿至关重要，决定要接收哪些域名等的数据包
            socketAsyncEventArgs.RemoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
            var willRaiseEvent = _socket.ReceiveFromAsync(socketAsyncEventArgs);
            if (!willRaiseEvent)
            {
                ProcessReceiveFrom(socketAsyncEventArgs);
            }
        }

        public void SetLinker(Linker linker)
        {
            _linker = linker;
        }

        public void SetListener(Listener listener)
        {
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

        private void IO_Completed(object sender, SocketAsyncEventArgs e)
        {
            try
            {
                try
                {
                    switch (e.LastOperation)
                    {
                        case SocketAsyncOperation.ReceiveFrom:
                            ProcessReceiveFrom(e);
                            break;
                        case SocketAsyncOperation.SendTo:
                            ProcessSendTo(e);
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

        private void ProcessSendTo(SocketAsyncEventArgs e)
        {
            var msg = (IWriteMessage)e.UserToken;
            // Only a successful send unhooks and disposes the args.
            if (e.SocketError == SocketError.Success)
            {
                e.Completed -= IO_Completed;
                e.Dispose();
            }
            else
            {
                if (_isBound.Value)
                    log.Warn("UDP Send Error {0}", e.SocketError);
            }

            // The linker is told the write completed whether or not the send succeeded.
            _linker.OnWriteCompleteByChannel(msg);
        }

        private void ProcessReceiveFrom(SocketAsyncEventArgs e)
        {
            var msg = (IReadMessage)e.UserToken;
            if (e.SocketError == SocketError.Success)
            {
                // The sender's endpoint is copied so that a reply can be written back to it
                // through Write.
                msg.RemoteInfo = e.RemoteEndPoint;

                e.Completed -= IO_Completed;
                e.Dispose();
                // A successful zero-byte datagram adds nothing but still counts as success, unlike
                // TCP, where zero bytes closes the channel.
                msg.MsgSize += e.BytesTransferred;
            }
            else
            {
                // Warnings are skipped once unbound, so errors from operations cut short by Close
                // stay silent; MsgSize is left unchanged.
                if (_isBound.Value)
                    log.Warn("UDP Recv {0} bytes, Error {1}", e.BytesTransferred, e.SocketError);
            }

            // Read completion is reported for both success and failure.
            _linker.OnReadCompleteByChannel(msg);
        }

        private void CloseSocket()
        {
            // CompareAndSet makes the close run once, and only for a bound channel.
            if (!_isBound.CompareAndSet(true, false)) return;

            try
            {
                if (_socket != null)
                {
                    var s = _socket;
                    _socket = null;
                    s.Close();
                    // OnChannelClosed is raised only when a socket existed and closed without
                    // throwing.
                    _linker.OnChannelClosed(this);
                }
            }
            catch (Exception e)
            {
                throw new ChannelException(e.Message, e);
            }
        }

        private void MakeInfoString()
        {
            // Built from the configured remote address rather than the socket, because the socket
            // is unconnected. With no remote address, the address part of the string is empty.
            var ip = $"{_linkInfo.RemoteIpAddress}:{_linkInfo.RemotePort}";
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("UDP")
                .AppendFormat("Local  : {0}", _socket.LocalEndPoint)
                .AppendLine()
                .AppendFormat("Remote : {0}", ip);
            _infoString = sb.ToString();
            _shortInfoString = $"UDP L:{_socket.LocalEndPoint} R:{ip}";

            Keyword = ip;
            ShortKeyword = $"{_linkInfo.RemoteIpAddress}";
        }
    }
}
