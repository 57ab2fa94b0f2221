/*
 * Emulates a device that sends periodic frames built from BqmsData through a bound sender and
 * linker. A 100 ms timer queues a frame from StringVc on every tick, and on every tenth tick it
 * also queues a dry-contact frame. One background task drains the queue and sends. The first
 * BindLinker starts both the timer and that task, and later calls only replace the linker. SendOn
 * controls only whether a dequeued frame is sent; the timer keeps queuing while it is off.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

using Autofac;
using Pelbenix.Module.LinkService.Bqms.Model;
using Pelbenix.Can;
using NLog;

using Timer = System.Timers.Timer;


namespace Pelbenix.Module.LinkService.Bqms.Emulator
{
    public sealed class BqmsEmulator
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly IComponentContext _componentContext;
        /// <summary>
        /// Starts true, so frames flow as soon as a sender and a linker are bound.
        /// </summary>
        private bool _sendOn = true;

        private IBqmsSender _sender;
        private Pelbenix.Linkers.ILinker _linker;

        /// <summary>
        /// Unbounded queue shared by the timer thread, which adds, and the send task, which takes.
        /// </summary>
        private readonly BlockingCollection<CanBuffer> _sendBlock = new BlockingCollection<CanBuffer>();
        /// <summary>
        /// Elapsed runs on thread-pool threads, which is why the tick counter is changed with
        /// Interlocked.
        /// </summary>
        private Timer _timer = new Timer(100);

        private BqmsData _data = new BqmsData();
        private int _timeCnt;

        #region Event

        public event EventHandler SendOnChanged;

        private void OnSendOnChanged()
        {
            EventHandler handler = SendOnChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public event EventHandler ResetCalled;

        private void OnResetCalled()
        {
            EventHandler handler = ResetCalled;
            if (handler != null) handler(this, EventArgs.Empty);
        }
        #endregion

        #region Property

        /// <summary>
        /// The setter raises SendOnChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool SendOn
        {
            get { return _sendOn; }
            set
            {
                _sendOn = value;
                OnSendOnChanged();
            }
        }

        /// <summary>
        /// Returns the live instance, so changes made to its fields show up in the frames built on
        /// the next tick.
        /// </summary>
        public BqmsData Data
        {
            get { return _data; }
        }
        #endregion
        public BqmsEmulator(IComponentContext componentContext)
        {
            this._componentContext = componentContext;
            this._timer.Elapsed += TimerOnElapsed;
        }


        public void BindSender(IBqmsSender sender)
        {
            this._sender = sender;
        }

        /// <summary>
        /// The Enabled check keeps later binds from starting a second send loop. BindSender should
        /// be called too, because the loop sends only when a sender is set.
        /// </summary>
        public void BindLinker(Pelbenix.Linkers.ILinker linker)
        {
            _linker = linker;
            if (!this._timer.Enabled)
            {
                _timer.Enabled = true;
                RunSendLoop();
            }
        }
        /// <summary>
        /// Only raises ResetCalled; the emulator's state is left as it is.
        /// </summary>
        public void OnReset()
        {
            OnResetCalled();
        }

        /// <summary>
        /// Long-running consumer of _sendBlock. Frames taken while the linker is missing, disabled
        /// or SendOn is false are dropped, not held back. A frame whose send throws is logged and
        /// dropped, and the loop goes on with the next one.
        /// </summary>
        private void RunSendLoop()
        {
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    try
                    {
                        // Blocks until the timer has queued a frame. A frame taken while the loop
                        // cannot send is dropped, not requeued.
                        var send = _sendBlock.Take();
                        if (this._linker != null && _linker.IsEnable && _sender != null)
                        {
                            if (_sendOn)
                            {
                                _sender.Send(_linker , send);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                }
            });
        }

        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            Interlocked.Increment(ref _timeCnt);

                SendDc();

            // Ticks 1 to 9 only queue the DC frame. On tick 10 the exchange resets the counter to
            // 0 and returns 10, so the extra frames go out about once a second. On that tick they
            // follow that tick's DC frame.
            if (Interlocked.CompareExchange(ref this._timeCnt, 0, 10) == 10)
            {
                SendDryContract();
                SendCells();
            }
        }

        private void SendDc()
        {
            // The field is passed by ref, so the frame reflects its value at the moment of this
            // tick.
            CanBuffer buffer = CanConvert.GetBuffer(ref _data.StringVc);
            _sendBlock.Add(buffer);


        }

        private void SendDryContract()
        {
            CanBuffer buffer = CanConvert.GetBuffer(ref _data.DryContact, ref _data.InputSignal, ref _data.LedFlag);
            // Overrides the id assigned by the builder, so this frame is sent as OUT_CONTRACT.
            buffer.CanID = BqmsReceiveId.OUT_CONTRACT;
            _sendBlock.Add(buffer);
        }

        private void SendCells()
        {

        }
    }
}
