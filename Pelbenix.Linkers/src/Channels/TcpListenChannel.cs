/*
 * Listens for TCP connections and hands each accepted one to a Listener. Binding binds the socket,
 * listens with a backlog of 100 and starts an accept loop on a single reused SocketAsyncEventArgs.
 * Each accepted socket becomes a TcpChannel with a DECONNECT link info, is passed to
 * OnAcceptedByChannel, and then the next accept is posted. Read and Write do nothing, and
 * SetLinker throws. SetListener must come before Binding because accepts and Close dereference
 * _listener. Close clears the bound flag, and every step of the loop checks that flag before
 * continuing, which ends it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NLog;
using Pelbenix.Linkers.Atomic;
using Pelbenix.Linkers.LinkInfos;

namespace Pelbenix.Linkers.Channels
{
    class TcpListenChannel : IChannel
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly AtomicBoolean _isBound;
        private readonly NetLinkInfo _linkInfo;

        private Listener _listener;
        private Socket _socket;

        /// <summary>
        /// One args object serves every accept; its Completed handler is attached once in the
        /// constructor.
        /// </summary>
        private SocketAsyncEventArgs _listenArg;
        private string _infoString;
        private string _shortInfoString;

        public TcpListenChannel(NetLinkInfo linkInfo)
        {
            _linkInfo = linkInfo;

            _listenArg = new SocketAsyncEventArgs();
            _listenArg.Completed += IO_Completed;

            _isBound = new AtomicBoolean();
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
                        _socket = new Socket(_linkInfo.LocalIpAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                    if (!_socket.IsBound)
                        _socket.Bind(new IPEndPoint(_linkInfo.LocalIpAddress, _linkInfo.LocalPort));

                    _socket.Listen(100);
                    MakeInfoString();
                    // Runs after MakeInfoString, because an accept can complete synchronously and
                    // call into the listener at once.
                    StartAccept(_listenArg);
                }
                catch (Exception e)
                {
                    _isBound.SetValue(false);
                    throw new ChannelException(e.Message, e);
                }
            }
        }

        /// <summary>
        /// A listening socket carries no data, so Write and Read are empty.
        /// </summary>
        public void Write(IWriteMessage msg)
        {
        }

        public void Read(IReadMessage msg)
        {
        }

        public void SetLinker(Linker linker)
        {
            throw new NotSupportedException();
        }

        public void SetListener(Listener listener)
        {
            _listener = listener;
        }

        public void Close()
        {
            // A second Close only logs, because the flag is already false.
            if (!_isBound.CompareAndSet(true, false))
            {
                log.Debug("TcpChannelListener(port:{0}) is aleady closed.", _linkInfo.LocalPort);
                return;
            }

            log.Debug("Try close TcpChannelListener(port:{0}).", _linkInfo.LocalPort);
            try
            {
                var s = _socket;
                _socket = null;
                s.Close();
                // The listener is told after the socket is closed; an accept still pending then
                // completes and is dropped by the bound checks.
                _listener.OnChannelClosed(this);
            }
            catch (Exception e)
            {
                throw new ChannelException(e.Message, e);
            }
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

        private void StartAccept(SocketAsyncEventArgs acceptEventArg)
        {
            // Returning here when unbound is what ends the accept loop after Close.
            if (!_isBound.Value) return;

            // AcceptSocket must be null, or AcceptAsync would accept into that socket instead of
            // creating a new one.
            acceptEventArg.AcceptSocket = null;
            bool willRaiseEvent = _socket.AcceptAsync(acceptEventArg);
            // A synchronous completion is handled inline, and ProcessAccept then calls StartAccept
            // again, which keeps the loop going.
            if (!willRaiseEvent)
            {
                ProcessAccept(acceptEventArg);
            }
        }

        private void IO_Completed(object sender, SocketAsyncEventArgs e)
        {
            if (!_isBound.Value) return;

            ProcessAccept(e);
        }

        private void ProcessAccept(SocketAsyncEventArgs acceptEventArg)
        {
            if (!_isBound.Value) return;

            // A failed accept closes whatever socket was created and posts a new accept, so the
            // listener keeps running.
            if (acceptEventArg.SocketError != SocketError.Success)
            {
                acceptEventArg.AcceptSocket?.Close();
                StartAccept(acceptEventArg);
                return;
            }

            Socket s = acceptEventArg.AcceptSocket;
            var iep = (IPEndPoint)s.RemoteEndPoint;
            var lep = (IPEndPoint)s.LocalEndPoint;
            if (iep == null || lep == null) return;

            // The new link info describes the accepted connection: the peer's address as remote
            // and the accepted socket's local address as local. DECONNECT is used because the
            // connection already exists and the TcpChannel constructor marks it bound.
            var linkInfo = new NetLinkInfo(_linkInfo.LinkerName, LinkerType.TCP, BindType.DECONNECT)
            {
                RemoteIpAddress = iep.Address,
                RemotePort = iep.Port,
                LocalIpAddress = lep.Address,
                LocalPort = lep.Port
            };
            var channel = new TcpChannel(linkInfo, s);

            _listener.OnAcceptedByChannel(channel);      // 通知监听器，已监听到一个链接

            StartAccept(acceptEventArg);
        }

        private void MakeInfoString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("TCP(L) Listen  : {0}", _socket.LocalEndPoint);
            _infoString = sb.ToString();
            _shortInfoString = $"TCP(L) L:{_socket.LocalEndPoint}";
            Keyword = $"{_socket.LocalEndPoint}:{_linkInfo.LocalPort}";
            // ShortKeyword is just the local port, for example "6567".
            ShortKeyword = $"{_linkInfo.LocalPort}";
        }
    }
}
