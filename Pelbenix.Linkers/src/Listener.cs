/*
 * Accepts incoming connections for a listening channel and keeps the Linker created for each one,
 * passing their events on to its own subscribers. The constructor, or ReuseListener when the
 * context hands the object out again, attaches a channel and registers this object with it; Link
 * then binds the channel. The channel reports each accepted connection to OnAcceptedByChannel. The
 * child Linkers report completions, closes and releases through the internal On methods, and
 * WriteMessage broadcasts to every child. Release closes the channel, drops all subscribers and
 * gives the object back to the context.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using NLog;
using Pelbenix.Linkers;
using Pelbenix.Linkers.Atomic;
// ReSharper disable InconsistentNaming

namespace Pelbenix.Linkers
{
    /// <summary>
    /// 네트워크 통신에서 Listen 모드에서 Accept역할을 제공하는 Linker
    /// </summary>
    internal sealed class Listener : ILinker
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly LinkerContext _context;
        private IChannel _channel;

        /// <summary>
        /// True from ReuseListener until Release; it blocks reuse of a listener still in use and
        /// makes Release run once.
        /// </summary>
        private readonly AtomicBoolean _isEnable;

        /// <summary>
        /// Child Linkers keyed by handle, filled on accept and emptied when they release or when
        /// the listener is reused.
        /// </summary>
        private readonly ConcurrentDictionary<int, Linker> _linkers = new ConcurrentDictionary<int, Linker>();

        public event Delegates.LinkHandler LinkCompleted;
        public event Delegates.LinkHandler LinkClosed;
        public event Delegates.LinkHandler LinkReleasing;

        public event Delegates.MsgReadedHandler ReadCompleted;
        public event Delegates.MsgWritedHandler WriteCompleted;

        public string LinkerName => LinkInfo.LinkerName;
        public int Handle { get; private set; }

        public ILinkInfo LinkInfo { get; private set; }

        public bool IsEnable => _isEnable.Value;

        public bool IsLinked => _channel.IsBound;

        public bool CanSend => false;

        public Guid TagId { get; set; }

        public bool IsListener => true;

        public Exception LastException { get; private set; }

        public string Keyword => _channel.Keyword;

        public string ShortKeyword => _channel.ShortKeyword;
        public string HandleKeyword { get; private set; }

        /// <summary>
        /// 초기화
        /// </summary>
        /// <param name="context">리피터를 생성하기 위해 필요한 정보</param>
        /// <param name="channel">리피터가 통신을 수행하기 위한 채널</param>
        /// <param name="handleId">고유 핸들 식별자</param>
        internal Listener(LinkerContext context, IChannel channel, int handleId)
        {
            _context = context;
            Handle = handleId;
            _isEnable = new AtomicBoolean(false);

            ReuseListener(channel);
        }

        /// <summary>
        /// 이미 존재하던 Listener를 재사용한다
        /// </summary>
        /// <param name="channel">수신에 사용할 채널</param>
        internal void ReuseListener(IChannel channel)
        {
            // Reuse is allowed only after Release has cleared the flag.
            if (_isEnable.Value)
            {
                if (log.IsErrorEnabled) log.Error("Listener is aleady used.");
                throw new LinkerException("사용중인 Linstener를 재사용하려고 했습니다.");
            }

            LinkInfo = channel.LinkInfo;
            _channel = channel;
            HandleKeyword = $"{Handle}:{channel.Keyword}";
            // The channel keeps this object to report accepts and closes; a channel that rejects
            // it, as the serial channel does with NotSupportedException, makes construction fail
            // before the listener is enabled.
            _channel.SetListener(this);
            _isEnable.SetValue(true);
            // Children from an earlier use are forgotten, so broadcasts reach only connections
            // accepted from now on.
            _linkers.Clear();
        }

        #region Public Methods

        /// <inheritdoc />
        public bool Link()
        {
            try
            {
                log.Debug("try Listener Linking {0}", _channel);
                _channel.Binding();
            }
            catch (Exception e)
            {
                // A bind failure is kept in LastException and reported as false rather than
                // thrown.
                LastException = e;
                if (log.IsErrorEnabled) log.Error(e);
                return false;
            }
            // Subscribers hear LinkCompleted with the listener itself once binding succeeds;
            // accepted connections raise the same event with their child Linker.
            NotifyLinkCompleted(this);
            return (_channel.IsBound);
        }
        /// <inheritdoc />
        public void Release()
        {
            // Compare-and-set makes a second Release a logged no-op.
            if (_isEnable.CompareAndSet(true, false) == false)
            {
                log.Warn("Listener({0}) is aleady released.", Handle);
                return;
            }

            _channel.Close();
            // Releasing is announced before the event fields are cleared, so current subscribers
            // still receive it; after clearing, a reused listener starts with no subscribers.
            NotifyLinkReleasing(this);

            LinkCompleted = null;
            LinkClosed = null;
            LinkReleasing = null;
            ReadCompleted = null;
            WriteCompleted = null;
            _context.ReleaseListener(this);
        }

        /// <inheritdoc />
        public void WriteMessage(IWriteMessage writeMsg)
        {
            // Each child gets the same message object; nothing is sent while the listener is
            // disabled or its channel unbound.
            if (_isEnable.Value && _channel.IsBound)
            {
                log.Trace("try write to all({0})", _linkers.Count);
                foreach (var linker in _linkers.Values)
                {
                    linker.WriteMessage(writeMsg);
                }
            }
        }

        /// <inheritdoc />
        public void ReadMessage(IReadMessage readMsg)
        {
            // Reading is done by the child Linkers, so this only logs.
            log.Warn("listener couldn't read message");
        }

        /// <inheritdoc />
        public string ToLinkerString()
        {
            return LinkInfo.ToString();
        }
        /// <inheritdoc />
        public string ToChannelString()
        {
            return _channel.ToString();
        }
        /// <inheritdoc />
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("LISTENER INFORMATION");
            sb.AppendFormat("Handle id : {0}", Handle).AppendLine();
            sb.AppendLine(LinkInfo.ToString());
            sb.AppendLine("CHANNEL INFORMATION");
            sb.AppendLine(_channel.ToString());
            return sb.ToString();
        }
        #endregion

        #region Channel, Linker Events
        internal void OnAcceptedByChannel(IChannel channel)
        {
            // Each accepted channel gets its own Linker from the context; if its handle is already
            // in the dictionary the new Linker is released at once and no event is raised.
            var linker = _context.CreateLinker(channel);
            log.Debug("accepted Linker({0}) On Listener({1})", linker.Handle, Handle);

            if (_linkers.TryAdd(linker.Handle, linker))
            {
                log.Trace("add Linker({0}) to Listener({1})", linker.Handle, Handle);
                linker.Listener = this;
                NotifyLinkCompleted(linker);
            }
            else
            {
                log.Error("Could't add Linker({0}) to listener({1})", linker.Handle, Handle);
                linker.Release();
            }
        }
        internal void OnWriteCompleteByLinker(Linker childLinker, IWriteMessage msg)
        {
            NotifyWriteCompleted(childLinker, msg);
        }
        internal void OnReadCompeteByLinker(Linker childLinker, IReadMessage msg)
        {
            NotifyReadCompleted(childLinker, msg);
        }

        internal void OnChannelClosed(IChannel channel)
        {
            log.Debug("Channel closed : {0}", channel);
            // The closing of the listener's own channel is reported as LinkClosed with the
            // listener, while OnLinkerClosed reports a child.
            NotifyLinkClosed(this);
        }
        internal void OnLinkerClosed(Linker linker)
        {
            NotifyLinkClosed(linker);
        }
        internal void OnLinkerReleasing(Linker linker)
        {
            NotifyLinkReleasing(linker);
            // Subscribers are told before the child leaves the dictionary; a missing handle only
            // logs a warning.
            if (_linkers.TryRemove(linker.Handle, out var removeLinker))
            {
                log.Debug("Linker({0}) remove from Listener({1}) success.", linker.Handle, Handle);
            }
            else
            {
                log.Warn("Linker({0}) remove from Listener({1}) failure.", linker.Handle, Handle);
            }
        }
        #endregion

        #region private method for event notify
        private void NotifyLinkCompleted(ILinker linker)
        {
            LinkCompleted?.Invoke(linker);
        }
        private void NotifyLinkClosed(ILinker linker)
        {
            LinkClosed?.Invoke(linker);
        }
        private void NotifyLinkReleasing(ILinker linker)
        {
            LinkReleasing?.Invoke(linker);
        }

        private void NotifyWriteCompleted(Linker linker, IWriteMessage outmsg)
        {
            log.Trace("notify write complete.");
            WriteCompleted?.Invoke(linker, outmsg);
        }
        private void NotifyReadCompleted(Linker linker, IReadMessage inmsg)
        {
            log.Trace("notify read complete.");
            ReadCompleted?.Invoke(linker, inmsg);
        }
        #endregion
    }

}
