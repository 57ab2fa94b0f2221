/*
 * Wraps one channel as a pooled, handle-identified link that callers read, write, connect and
 * release through. An atomic enabled flag gates its lifetime: ReuseLinker binds it to a channel
 * and enables it. Release disables it once, clears subscribers, closes the channel and returns the
 * handle to LinkerContext for a later ReuseLinker. The channel reports completions, errors and
 * closure through the internal channel callbacks, which forward them to the subscribed events and
 * then to an owning Listener, if one is set.
 */
using System;
using System.Text;
using NLog;
using Pelbenix.Linkers.Atomic;

namespace Pelbenix.Linkers
{
    public sealed class Linker : ILinker
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly LinkerContext _context;
        private readonly int _handle;

        /// <summary>
        /// Replaced on every reuse, so the properties that read through it follow the current
        /// channel.
        /// </summary>
        private IChannel _channel;

        /// <summary>
        /// True between ReuseLinker and Release; it guards I/O and makes Release run only once.
        /// </summary>
        private readonly AtomicBoolean _isEnable;

        //프로퍼티 - Linker 재사용시 재설정 필요!!
        public string LinkerName { get { return LinkInfo.LinkerName; } }
        public int Handle { get { return this._handle; } }
        public ILinkInfo LinkInfo { get; private set; }
        public bool IsEnable { get { return _isEnable.Value; } }
        public bool IsLinked { get { return _channel.IsBound; } }
        public bool CanSend { get { return IsEnable && IsLinked; } }

        public event Delegates.LinkHandler LinkCompleted;
        public event Delegates.LinkHandler LinkClosed;
        public event Delegates.LinkHandler LinkReleasing;

        public event Delegates.MsgReadedHandler ReadCompleted;
        public event Delegates.MsgWritedHandler WriteCompleted;

        public Guid TagId { get; set; }
        /// <summary>
        /// Plain linkers always report false here.
        /// </summary>
        public bool IsListener { get { return false; } }
        
        public Exception LastException { get; private set; }

        public string Keyword { get { return _channel.Keyword; } }
        public string ShortKeyword { get { return _channel.ShortKeyword; } }
        public string HandleKeyword { get; private set; }

        /// <summary>
        /// Set by a listener that owns this linker and cleared on Release; it is notified after the
        /// events for close, releasing, read and write.
        /// </summary>
        internal Listener Listener { get; set; }

        //생성자
        internal Linker(LinkerContext context, IChannel channel, int handleId)
        {
            //고정 정보
            _context = context;
            _handle = handleId;

            // Starts disabled so that ReuseLinker's in-use check passes for the first channel.
            _isEnable = new AtomicBoolean(false);

            //변경가능한 정보
            ReuseLinker(channel);
        }

        //외부에서 호출하여 사용중지된 Linker 재사용
        internal void ReuseLinker(IChannel channel)
        {
            //이미 사용중인 Linker를 사용할 시도를 한다.
            if (_isEnable.Value)
            {
                if (log.IsErrorEnabled)
                {
                    log.Error("Linker is aleady used.");
                }
                throw new LinkerException("사용중인 Linker를 재사용하려고 했습니다.");
            }

            // Info and channel are set before the keyword, which is read from the channel, and
            // before enabling, so nothing sees the linker enabled with the old channel. Example:
            // handle 3 with channel keyword K gives HandleKeyword "3:K".
            LinkInfo = channel.LinkInfo;
            _channel = channel;

            HandleKeyword = string.Format("{0}:{1}", Handle, _channel.Keyword);

            _channel.SetLinker(this);

            _isEnable.SetValue(true);
        }

        //읽기 쓰기
        public void WriteMessage(IWriteMessage writeMsg)
        {
            // This is a silent no-op when the linker is disabled, or unbound with auto-bind
            // failing; the message is not queued.
            if (!CanUseIo())
            {
                return;
            }

            log.Trace("try write.");
            _channel.Write(writeMsg);
        }

        public void ReadMessage(IReadMessage readMsg)
        {
            if (!CanUseIo())
            {
                return;
            }

            log.Trace("try read.");
            _channel.Read(readMsg);
        }

        //연결
        public bool Link()
        {
            try
            {
                log.Debug("try Linking({0})\n{1} ::Ch::{2}", Handle, LinkInfo.ToShortString(), _channel.ToShortString());
                // A binding failure is kept in LastException and reported as false. LinkCompleted
                // fires only after Binding returns without throwing, and the result still reflects
                // the channel's IsBound.
                _channel.Binding();
            }
            catch (Exception ex)
            {
                LastException = ex;
                if (log.IsErrorEnabled)
                {
                    log.Error(ex.Message);
                }
                return false;
            }

            NotifyLinkCompleted();
            
            return _channel.IsBound;
        }

        //release
        public void Release()
        {
            // Only the caller that flips the flag from true to false goes on; later calls log and
            // return, so the handle is pushed to the idle pool once per use.
            if (!_isEnable.CompareAndSet(true, false))
            {
                log.Warn("Linker({0}) is aleady released.", Handle);
                return;
            }

            log.Debug("try release Linker({0}).", Handle);
            //releasing 알림
            NotifyLinkReleasing();

            // Subscribers are cleared after the releasing notice so that a linker handed out again
            // from the pool does not call the previous user's handlers.
            LinkCompleted = null;
            LinkClosed = null;
            LinkReleasing = null;
            ReadCompleted = null;
            WriteCompleted = null;
            this.Listener = null;

            // The Linker object stays in the context's map; only its handle goes back on the idle
            // stack.
            _channel.Close();
            //linker pool로 반납
            _context.ReleaseLinker(this);
        }


        //이벤트 핸들러==========================================
        internal void OnWriteCompleteByChannel(IWriteMessage msg)
        {
            NotifyWriteCompleted(msg);
        }

        internal void OnReadCompleteByChannel(IReadMessage msg)
        {
            NotifyReadCompleted(msg);
        }


        internal void OnExceptedByChannel(Exception ex)
        {
            LastException = ex;
            if (log.IsErrorEnabled)
            {
                log.Error(ex);
            }
        }

        internal void OnChannelClosed(IChannel channel)
        {
            log.Trace("Channel closed : {0}", channel);
            NotifyLinkClosed();
        }

        #region event 호출 
        private void NotifyLinkCompleted()
        {
            // The delegate is copied to a local, so an unsubscribe between the null check and the
            // call cannot cause a null invocation.
            Delegates.LinkHandler handler = this.LinkCompleted;
            if (handler != null)
            {
                handler(this);
            }
        }

        private void NotifyLinkClosed()
        {
            Delegates.LinkHandler handler = this.LinkClosed;
            if (handler != null)
            {
                handler(this);
            }

            if (this.Listener != null)
            {
                this.Listener.OnLinkerClosed(this);
            }
        }

        private void NotifyLinkReleasing()
        {
            Delegates.LinkHandler handler = this.LinkReleasing;
            if (handler != null)
            {
                handler(this);
            }

            if (this.Listener != null)
            {
                this.Listener.OnLinkerReleasing(this);
            }
        }

        private void NotifyWriteCompleted(IWriteMessage outmsg)
        {
            log.Trace("notify write complete.");
            // User handlers and the listener are called in separate try blocks, so an exception in
            // one is logged and neither stops the other nor reaches the channel.
            try
            {
                Delegates.MsgWritedHandler handler = this.WriteCompleted;

                if (handler != null)
                {
                    handler(this, outmsg);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            try
            {
                if (this.Listener != null)
                {
                    this.Listener.OnWriteCompleteByLinker(this, outmsg);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        private void NotifyReadCompleted(IReadMessage inmsg)
        {
            log.Trace("notify read complete.");
            try
            {
                Delegates.MsgReadedHandler handler = this.ReadCompleted;

                if (handler != null)
                {
                    handler(this, inmsg);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            try
            {
                if (this.Listener != null)
                {
                    this.Listener.OnReadCompeteByLinker(this, inmsg);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
        #endregion

        #region ToString 출력
        public string ToLinkerString()
        {
            return LinkInfo.ToString();
        }

        public string ToChannelString()
        {
            return _channel.ToString();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("LINKER INFORMATION");
            sb.AppendFormat("Handle id : {0}", this.Handle).AppendLine();
            sb.AppendLine(LinkInfo.ToString());
            sb.AppendLine("CHANNEL INFORMATION");
            sb.AppendLine(_channel.ToString());
            return sb.ToString();
        }
        #endregion

        private bool CanUseIo()
        {
            // Auto-bind example: an enabled linker whose channel is unbound and whose info has
            // IsAutoBind set tries Link here, and the I/O goes ahead only if that returns true.
            if (_isEnable.Value)
            {
                if (_channel.IsBound)
                {
                    return true;
                }
                else if (LinkInfo.IsAutoBind && Link())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
