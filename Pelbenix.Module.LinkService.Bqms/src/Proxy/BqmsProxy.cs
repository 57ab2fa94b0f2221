/*
 * Holds the latest data received from one BQMS device and relays commands to it. Receive-side
 * setters write into a shared BqmsData, stamp the update time and raise change events. Request
 * methods pass the bound linker to the IBqmsSender. Construct with a DeviceInfo, then call
 * BindSender and BindLinker before any request, because almost every request reads both fields. A
 * 5-second timer marks cell modules offline when their voltage stamps fall behind, shares offline
 * modules through BqmsModuleObserver, and re-reads ID info once all modules recover. The
 * resistance-measurement state is guarded by DeviceInfo.ChangeDeviceStateLock, a per-cycle context
 * Guid and a 5-minute timeout timer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pelbenix.Bms.AlarmService;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Bms.Util;
using Pelbenix.Can;
using Pelbenix.Linkers;
using Pelbenix.Module.LinkService.Bqms.Model;
using Pelbenix.Linkers.Atomic;
using static Pelbenix.Bms.Util.Definitions;

namespace Pelbenix.Module.LinkService.Bqms.Proxy
{
    public sealed partial class BqmsProxy
    {
        #region events
        /// <summary>
        /// Each handler receives the proxy that raised it. Where a bool changed argument exists, it
        /// tells whether the stored value differed, but several setters below always pass true.
        /// </summary>
        public delegate void StringVcHandler(BqmsProxy bqmsProxy, StringVc stringVc, bool changed);
        public delegate void ModuleCountHandler(BqmsProxy bqmsProxy, byte moduleCount);
        public delegate void BqmsDataHandler(BqmsProxy bqmsProxy, bool changed);
        public delegate void BqmsChannelHandler(BqmsProxy bqmsProxy, byte moudleNo, byte channel, bool chnaged);
        public delegate void DiffFlagHandler(BqmsProxy bqmsProxy, DiffFlag flag);
        public delegate void CvctPeriodHandler(BqmsProxy bqmsProxy, bool changed);
        public delegate void VersionHandler(BqmsProxy bqmsProxy, bool changed);
        public delegate void DischargeHandler(BqmsProxy bqmsProxy, bool changed);
        public delegate void IrPeriodHandler(BqmsProxy bqmsProxy, bool changed);
        public delegate void BqmsModuleHandler(BqmsProxy bqmsProxy, byte moduleNo, bool changed);
        public delegate void UnitMaxHandler(BqmsProxy bqmsProxy, int unitMax);
        public delegate void DeadbandHandler(BqmsProxy bqmsProxy, Deadband deadband);
        public delegate void StartEndMeasureHandler(BqmsProxy bqmsProxy, bool isStart);

        /// <summary>
        /// Events are invoked synchronously on whichever thread calls the setter or Set method, so
        /// a slow handler delays that caller.
        /// </summary>
        public event StringVcHandler StringVcChanged;
        public event ModuleCountHandler ModuleCountChanged;
        public event BqmsDataHandler StringGainChanged;
        public event BqmsChannelHandler ChannelChanged;
        public event DiffFlagHandler DryContactChanged;
        public event DiffFlagHandler InputSignalChanged;
        public event DiffFlagHandler LedChanged;
        public event CvctPeriodHandler CvctPeriodChanged;
        public event VersionHandler VersionChanged;
        public event DischargeHandler DisAlarmChanged;
        public event IrPeriodHandler IrPeriodChanged;
        public event BqmsModuleHandler CellVoltChanged;
        public event BqmsModuleHandler CellTempChanged;
        public event BqmsChannelHandler CellResistanceChanged;
        public event BqmsModuleHandler CellVoltPhaseChanged;
        public event BqmsModuleHandler CellResistanceCorrectionChanged;
        public event BqmsChannelHandler TestModeDataChanged;
        public event UnitMaxHandler UnitMaxChanged;
        public event DeadbandHandler DeadbandChanged;
        public event StartEndMeasureHandler StartEndMeasureChanged;
        #endregion
        #region properties
        public Guid Id { get { return _deviceInfo.Id; } }
        /// <summary>
        /// Reads through _linker, so it throws until BindLinker has run.
        /// </summary>
        public string Keyword { get { return _linker.HandleKeyword; } }
        public DateTime LastUpdateTime { get { return _lastUpdateTime; } }
        public BqmsData Data { get { return _data; } }

        public DeviceInfo DeviceInfo => _deviceInfo;

        #region 제조사용 설정
        public bool IsBqmsMonitor { get; set; }
        #endregion
        #region Receive Properties
        /// <summary>
        /// Unlike the other setters here, this one also refreshes OfflineCheckDateTime, alongside
        /// the cell voltage, temperature and resistance setters.
        /// </summary>
        public StringVc StringVc { get { return _data.StringVc; } set { _data.StringVc = value; UpdateTime(); UpdateOfflineCheckDateTime(); StringVcChanged?.Invoke(this, value, true); } }
        public StringGain StringGain { get { return _data.StringGain; } set { _data.StringGain = value; UpdateTime(); StringGainChanged?.Invoke(this, true); } }
        /// <summary>
        /// The new raw value is copied into the existing flag object rather than replacing it.
        /// SetRowData reports the per-bit difference as the DiffFlag that handlers receive.
        /// </summary>
        public OnOffFlag16 DryContact { get { return _data.DryContact; } set { _data.DryContact.SetRowData(value.Value, out DiffFlag flag); UpdateTime(); DryContactChanged?.Invoke(this, flag); } }
        /// <summary>
        /// On the very first reception the DiffFlag is forced to Changed = 1, so handlers are
        /// notified even if the value equals the initial one. After that, only real differences
        /// count.
        /// </summary>
        public OnOffFlag8 InputSignal { get { return _data.InputSignal; } set { _data.InputSignal.SetRowData(value.Value, out DiffFlag flag); UpdateTime(); if (isFirstInputSiganl) { flag.Changed = 1; isFirstInputSiganl = false; } InputSignalChanged?.Invoke(this, flag); } } public bool isFirstInputSiganl = true;
        public OnOffFlag8 LedFlag { get { return _data.LedFlag; } set { _data.LedFlag.SetRowData(value.Value, out DiffFlag flag); UpdateTime(); LedChanged?.Invoke(this, flag); } }
        /// <summary>
        /// Unlike the other receive properties, this setter neither stamps the update time nor
        /// raises an event.
        /// </summary>
        public int NumOfCellModules { get { return _data.NumOfCellModules; } set { _data.NumOfCellModules = value; } }
        public CellModule[] CellModules { get { return _data.CellModules; } }
        public CVTPeriod CVTPeriod { get { return _data.CVTPerod; } set { _data.CVTPerod = value; UpdateTime(); CvctPeriodChanged?.Invoke(this, true); } }
        public IRPeriod IRPeriod { get { return _data.IrPeriod; } set { _data.IrPeriod = value; UpdateTime(); IrPeriodChanged?.Invoke(this, true); } }
        public CCUVersion CCUVersion { get { return _data.CCUversion; } set { _data.CCUversion = value; UpdateTime(); VersionChanged?.Invoke(this, true); } }
        public DisAlarm DisAlarm { get { return _data.DisAlarm; } set { _data.DisAlarm = value; UpdateTime(); DisAlarmChanged?.Invoke(this, true); } }
        public int UnitMax { get { return _data.UnitMax; } set { _data.UnitMax = value; UpdateTime(); UnitMaxChanged?.Invoke(this, value); } }
        public Deadband Deadband { get { return _data.Deadband; } set { _data.Deadband = value; UpdateTime(); DeadbandChanged?.Invoke(this, value); } }
        /// <summary>
        /// Write-only: the value is not stored, only stamped and passed to StartEndMeasureChanged.
        /// </summary>
        public bool StartEndMeasure
        {
            set
            {
                UpdateTime();
                StartEndMeasureChanged?.Invoke(this, value);
            }
        }
        #endregion
        #region Measure information
        /// <summary>
        /// Compared against the channel of each resistance result from module 1 to detect the end
        /// of the odd-module pass; the DeviceInfo constructor sets it to 3.
        /// </summary>
        public int BqmsChannelNum { get; set; }
        #endregion
        #endregion
        private readonly BqmsData _data = new BqmsData();
        /// <summary>
        /// Ensures only one ID-info refresh runs at a time, shared by RequestGetIdInfo and the
        /// recovery path in the module timer; whoever wins CompareAndSet must set it back to false.
        /// </summary>
        private AtomicBoolean _doInitializing = new AtomicBoolean(false);
        private readonly DeviceInfo _deviceInfo;
        private Timer _timer;
        private Timer _resetDeviceStateTimer;
        /// <summary>
        /// Token of the current measurement cycle; a reset request carrying any other Guid is
        /// rejected by CheckAndChangeDeviceStatusToSafeReset.
        /// </summary>
        private Guid _safeDeviceStateContext;
        private IBqmsSender _sender;
        private ILinker _linker;
        private DateTime _lastUpdateTime;
        /// <summary>
        /// Created only outside MONSTER_STRING, so it may stay null for the life of the proxy.
        /// </summary>
        private System.Timers.Timer moduleUpdateTimer;

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 다시 접속 시도한 시간
        /// </summary>
        public DateTime LastestErrorTimeOfNotFoundBank { get; set; }
        /// <summary>
        /// Offline module numbers found on the previous timer tick; a non-empty previous list
        /// followed by an empty current one signals recovery.
        /// </summary>
        private List<int> listErrorModule;

        #region Constructors

        public BqmsProxy()
        {
            // ProgramType comes from the static Definitions import; under MONSTER_STRING no module
            // offline tracking runs at all.
            if (ProgramType != eProgramType.MONSTER_STRING)
            {
                moduleUpdateTimer = new System.Timers.Timer(5000);
                moduleUpdateTimer.Elapsed += ModuleUpdateTimer_Elapsed;
                moduleUpdateTimer.Start();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every 5 s. It compares each module's last voltage stamp
        /// with the newest stamp of any module, emails on online/offline transitions, republishes
        /// this bank's offline modules to the shared observer, and refreshes ID info when all
        /// modules have recovered.
        /// </summary>
        private void ModuleUpdateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try           
            {
                //# 등록된 Bank 정보
                var BanksOfDb = ServerContext.Instance.BankDbContainer.ToBankArray();
                List<Guid> existBankId = BanksOfDb.Select(r => r.Id).ToList();
                var moduleObserver = BqmsModuleObserver.Instance;

                // If the bank has been removed from the database, its observer entries are dropped
                // and the previous-error list is emptied, so no recovery refresh fires later.
                if (existBankId.Any(r => r == _deviceInfo.BankId) == false)
                {
                    lock (moduleObserver)
                        moduleObserver.listModuleStatus.RemoveAll(r => r.BankId == _deviceInfo.BankId);
                    listErrorModule = new List<int>();
                    return;
                }

                //# 현재 Bank 의 모듈 상태 데이터
                List<ModuleStatus> listModuleStatus;
                // Every proxy's timer shares the observer's list, so each access holds its lock.
                lock (moduleObserver)
                    listModuleStatus = moduleObserver.listModuleStatus.Where(r => r.BankId == _deviceInfo.BankId).ToList();

                // Offline is judged against the newest module stamp, not the wall clock. If the
                // whole device goes silent, every stamp ages together and no module is flagged.
                // Only SetCellVoltage writes UpdateDateTime.
                var maxDateTime = _data.CellModules.Max(r => r.UpdateDateTime);

                List<int> listErrorModules = new List<int>();
                var alarmObserver = AlarmObserver.Instance;
                // The existence check above used the same BanksOfDb snapshot, so this lookup finds
                // the bank.
                string bankName = BanksOfDb.FirstOrDefault(r => r.Id == _deviceInfo.BankId).Name;

                for (int i = 0; i < _data.NumOfCellModules; i++)
                {
                    // The observer list holds only offline entries, so a module missing from it
                    // counts as previously online.
                    bool oldState = false;
                    var module = listModuleStatus.FirstOrDefault(r => r.ModuleNumber == (i + 1));
                    if (module != null)
                        oldState = module.IsOffline;

                    var cellModule = _data.CellModules[i];
                    var span = (maxDateTime - cellModule.UpdateDateTime);
                    // Example: newest stamp at t=100 s and this module at t=85 s gives a span of
                    // 15 s > 10, so it is offline; at t=92 s the span is 8 s and it stays online.
                    if (span.TotalSeconds > 10)
                    {
                        listErrorModules.Add(i + 1);
                        cellModule.IsOnline = false;
                        {
                            // Emails are sent only on a state transition, not on every tick while
                            // a module stays offline.
                            if (oldState == false)
                                SendModuleSate(i + 1, true);
                        }
                    }
                    else
                    {
                        cellModule.IsOnline = true;
                        {
                            if (oldState)
                                SendModuleSate(i + 1, false);
                        }
                    }
                    // Sends a notice only for MONSTER_BMS with email enabled in AlarmObserver;
                    // under other program types the transition is still tracked but nothing is
                    // sent.
                    void SendModuleSate(int moduleNumber, bool isOffline)
                    {
                        if (ProgramType == eProgramType.MONSTER_BMS)
                        {
                            if (alarmObserver.EmailProperty.UseEmail == false)
                                return;

                            string format = string.Format("System : {0}<br/>\r\nModule No[{1}] is {2}", bankName, moduleNumber, isOffline ? "offline" : "online");
                            alarmObserver.SendEmail(format);
                        }
                    }
                }
                // The observer list is rebuilt under its lock. This bank's entries are replaced by
                // the current offline set, and entries for banks no longer in the database are
                // purged, so the next tick's oldState reflects this tick.
                lock (moduleObserver)
                {
                //# 현재 bank 에 대한 모듈 상태변경에 문제가 없다.
                moduleObserver.listModuleStatus.RemoveAll(r => r.BankId == _deviceInfo.BankId);
                //# 베이 설치 이후 기존 bank 정보를 참조하는 데이터에 대한 처리
                moduleObserver.listModuleStatus.RemoveAll(r => existBankId.Any(exist => exist == r.BankId) == false);
                //# 재고해보지 않은 경우에 대한 모든 apply
                listErrorModules.ForEach(r =>
                {
                    moduleObserver.listModuleStatus.Add(new ModuleStatus()
                    {
                        BankId = _deviceInfo.BankId,
                        ModuleNumber = r,
                        IsOffline = true,
                    });
                });
                }


                // Recovery case: the previous tick had offline modules and this tick has none.
                // Example: the previous list was [3] and the current one is [], so ID info is
                // re-requested.
                if (listErrorModule != null && listErrorModule.Count() > 0 && listErrorModules.Count() == 0)
                {
                    //# 정상으로 돌아올 때
                    if (_doInitializing.CompareAndSet(false, true))
                    {
                        _sender.RequestIdInfo(_linker);
                        // Blocks the timer thread for 2 s so ID replies can update the module
                        // channel counts before they are summed.
                        System.Threading.Thread.Sleep(2000);

                        // NumOfCells is the sum of channel counts of the configured modules.
                        // Example: modules with 18, 18 and 12 channels give 48.
                        var numOfCells = 0;
                        for (int i = 0; i < _data.NumOfCellModules; i++)
                        {
                            numOfCells += _data.CellModules[i].Channel;
                        }
                        _deviceInfo.NumOfCells = numOfCells;
                        _deviceInfo.UpdateTime();

                        _doInitializing.SetValue(false);
                    }
                }

                // Saved for comparison on the next tick.
                listErrorModule = listErrorModules;

                if (Junhodebugging)
                {
                    var moduleList = "";
                    foreach (var item in _data.CellModules)
                    {
                        if (item.IsOnline == false)
                            moduleList += string.Format(", {0}", item.ModuleNo);
                    }
                }
            }
            catch (Exception moduleEx)
            {
                // Any exception is only logged, so the timer keeps firing on later ticks.
                log.Error(moduleEx.ToString());
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the module timer is already started when
        /// these fields are assigned.
        /// </summary>
        public BqmsProxy(DeviceInfo deviceInfo) : this()
        {
            _deviceInfo = deviceInfo;
            BqmsChannelNum = 3;
            // The module count starts from the configured unit count in DeviceInfo.
            _data.NumOfCellModules = _deviceInfo.NumOfUnit;
        }
        #endregion
        #region Commands Related
        /// <summary>
        /// RequestMeasuringResistance is the only request that tolerates a missing sender; all the
        /// others dereference _sender directly.
        /// </summary>
        public void BindSender(IBqmsSender sender)
        {
            _sender = sender;
        }

        /// <summary>
        /// Tags the linker with the device Id and marks the device as online and NORMAL (CAN measuring).
        /// This must run before any Request method, because those all pass _linker.
        /// </summary>
        public void BindLinker(ILinker linker)
        {
            _linker = linker;
            _linker.TagId = Id;
            _deviceInfo.LinkInfo = _linker.Keyword;
            _deviceInfo.MonitorState = MonitorState.Online;
            _deviceInfo.DeviceState = DeviceState.NORMAL;
            _deviceInfo.UpdateTime();
        }

        /// <summary>
        /// Releases only the linker; the proxy's timers are not touched here.
        /// </summary>
        public void Release()
        {
            _linker.Release();
        }

        /// <summary>
        /// Module numbers are 1-based: moduleNo 1 maps to CellModules[0]. A moduleNo of 0 or above
        /// the array length throws.
        /// </summary>
        public CellModule GetCellModule(byte moduleNo)
        {
            UpdateModuleCount(moduleNo);
            return CellModules[moduleNo - 1];
        }

        /// <summary>
        /// Changing one module's channel count shifts the cell numbering of every module after it.
        /// ChannelChanged is raised even when nothing changed, with changed set to false.
        /// </summary>
        public void SetChannel(byte moduleNo, byte numOfChannel)
        {
            CellModule module = GetCellModule(moduleNo);
            var changed = module.Channel != numOfChannel;

            if (changed)
            {
                module.Channel = numOfChannel;
                var next = module.NextCellNo;
                // The loop starts at index moduleNo, which is the next module in 0-based terms.
                // Example: for moduleNo 2, it updates CellModules[2] (module 3) and onward, each
                // starting at the NextCellNo of the module before it.
                for (int i = moduleNo; i < NumOfCellModules; i++)
                {
                    CellModule updateModule = CellModules[i];
                    updateModule.StartCellNo = next;
                    next = updateModule.NextCellNo;
                }
            }

            UpdateTime();
            ChannelChanged?.Invoke(this, moduleNo, numOfChannel, changed);
        }

        public void SetCellVoltage(byte moduleNo, double[] value)
        {
            CellModule module = GetCellModule(moduleNo);
            // The stamp is written before the comparison, so even an unchanged voltage frame keeps
            // the module online for the offline timer.
            module.UpdateDateTime = DateTime.Now;
            // The stored array is replaced only when DiffArray reports a difference; otherwise the
            // existing reference is kept.
            var changed = DiffArray(module.Voltages, value);
            if (changed)
                module.Voltages = value;
            UpdateTime();
            UpdateOfflineCheckDateTime();
            CellVoltChanged?.Invoke(this, moduleNo, changed);
        }

        public void SetCellTemperatur(byte moduleNo, double[] value)
        {
            CellModule module = GetCellModule(moduleNo);
            // Temperature frames do not touch UpdateDateTime, so they alone cannot keep a module
            // online.
            var changed = DiffArray(module.Temperatures, value);
            if (changed)
                module.Temperatures = value;
            UpdateTime();
            UpdateOfflineCheckDateTime();
            CellTempChanged?.Invoke(this, moduleNo, changed);
        }

        /// <summary>
        /// Stores one channel's resistance result. The finally block then schedules the next step
        /// of the odd/even measurement sequence, even if storing threw.
        /// </summary>
        public void SetCellResistance(byte moduleNo, BqmsResistance resistance)
        {
            try
            {
                CellModule module = GetCellModule(moduleNo);
                // The resistance channel is 1-based, so channel 1 goes to Resistance[0].
                module.Resistance[resistance.Channel - 1] = resistance;
                UpdateTime();
                UpdateOfflineCheckDateTime();
                if (DeviceInfo.DeviceType == DeviceType.BQMS_V2_1)
                {
                    // BQMS_V2_1 records the key value of the latest measured resistance on
                    // DeviceInfo.
                    DeviceInfo.LastMeasuringResistanceKeyValue = resistance.MeasuringResistanceKeyValue;
                }
                CellResistanceChanged?.Invoke(this, moduleNo, resistance.Channel, true);
            }
            finally
            {
                try
                {
                    if (this.DeviceInfo.DeviceType == DeviceType.BQMS_V2_1)
                    {

                    }
                    else if (this.DeviceInfo.DeviceType == DeviceType.BQMS_V3)
                    {

                    }
                    else if (moduleNo == 1 && resistance.Channel == BqmsChannelNum)
                    {
                        if (IsBqmsMonitor == false)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                try
                                {                                    
                                    // The wait runs inside the started task, so the receive thread
                                    // that called this method is not blocked.
                                    Thread.Sleep(30 * 1000);
                                    log.Info($"짝수 모듈 측정 시작.{++EvenCount}");
                                    RequestMeasuringResistance(MeasuringOption.EVEN);                                    
                                }
                                catch (Exception e)
                                {
                                    log.Error(new NLog.LogMessageGenerator(e.ToString));
                                }
                            });
                        }
                    }
                    else if (moduleNo == 2 && resistance.Channel == 3)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                Thread.Sleep(20 * 1000);
                                log.Info($"측정 종료.");
                                // The context is read from the field when the task wakes after 20
                                // s, so it is compared against whichever cycle is current at that
                                // moment.
                                CheckAndChangeDeviceStatusToSafeReset(_safeDeviceStateContext);
                            }
                            catch (Exception ex)
                            {
                                log.Error(ex.ToString());
                            }
                        });
                    }
                }
                catch (Exception e)
                {
                    log.Error(new NLog.LogMessageGenerator(e.ToString));
                }
            }
        }

        /// <summary>
        /// These counters appear only in log messages, numbering the odd and even passes.
        /// </summary>
        public int OddCount;
        public int EvenCount;        

        private int getBqmsChannelConfig()
        {
            return 3;
        }

        public void SetCellVoltPhase(byte moduleNo, BqmsCellVoltPhase value)
        {
            CellModule module = GetCellModule(moduleNo);
            module.CellVoltPhase = value;
            UpdateTime();
            CellVoltPhaseChanged?.Invoke(this, moduleNo, true);
        }

        public void SetResistCorrection(byte moduleNo, double[] value)
        {
            CellModule module = GetCellModule(moduleNo);
            var changed = DiffArray(module.CellResistCorrections, value);
            if (changed)
                module.CellResistCorrections = value;
            UpdateTime();
            CellResistanceCorrectionChanged?.Invoke(this, moduleNo, changed);
        }

        public void SetTestModeData(byte moduleNo, BqmsTestData value)
        {
            CellModule module = GetCellModule(moduleNo);
            // Test data channels are 1-based, like resistance channels.
            module.TestDatas[value.Channel - 1] = value;
            UpdateTime();
            TestModeDataChanged?.Invoke(this, moduleNo, value.Channel, true);
        }
        #endregion

        #region request procedures
        /// <summary>
        /// Each request below forwards to the sender with the bound linker and stores no result
        /// itself; replies arrive later through the Set methods and receive properties.
        /// </summary>
        public void RequestSetState(bool isRun)
        {
            _sender.RequestSetState(_linker, isRun);
        }

        public void RequestReset()
        {
            _sender.RequestReset(_linker);
        }

        /// <summary>
        /// A call made while an initialization is pending is ignored. Otherwise the device is
        /// marked Initializing, ID info is requested, and a one-shot timer finishes the
        /// initialization 2 s later.
        /// </summary>
        public void RequestGetIdInfo()
        {
            if (_doInitializing.CompareAndSet(false, true))
            {
                log.Trace("Bqms Start initializing : device info \n{0}", _deviceInfo);
                _deviceInfo.MonitorState = MonitorState.Initializing;
                _deviceInfo.UpdateTime();

                _sender.RequestIdInfo(_linker);
                // Due time 2000 ms and period -1 make the timer fire once. The callback sets the
                // device Online, recomputes NumOfCells from the channel counts received so far,
                // disposes itself and clears the guard.
                _timer = new Timer(
                    (state) =>
                    {
                        _deviceInfo.MonitorState = MonitorState.Online;
                        var numOfCells = 0;
                        for (int i = 0; i < _data.NumOfCellModules; i++)
                        {
                            numOfCells += _data.CellModules[i].Channel;
                        }
                        _deviceInfo.NumOfCells = numOfCells;
                        _deviceInfo.UpdateTime();

                        _timer.Dispose();
                        log.Trace("Bqms End initializing : device info \n{0}", _deviceInfo);

                        _doInitializing.SetValue(false);
                    },
                    null,
                    2000,
                    -1
                    );
            }
        }

        /// <summary>
        /// 스트링 정보 요청
        /// </summary>
        public void RequestStringGain()
        {
            _sender.RequestStringGain(_linker);
        }

        /// <summary>
        /// 스트링 정보 쓰기
        /// </summary>
        /// <param name="data"></param>
        public void RequestSetStringGain(ref StringGain data)
        {
            // The gains are clamped to 1..99 and the offset to -40..40 before sending. Because
            // data is passed by ref, the caller sees the clamped values. Example: VoltageGain 150
            // becomes 99 and CurrentOffset -55 becomes -40.
            if (data.VoltageGain < 1)
            {
                data.VoltageGain = 1;
            }
            else if (data.VoltageGain > 99)
            {
                data.VoltageGain = 99;
            }

            if (data.CurrentGain < 1)
            {
                data.CurrentGain = 1;
            }
            else if (data.CurrentGain > 99)
            {
                data.CurrentGain = 99;
            }

            if (data.CurrentOffset < -40)
            {
                data.CurrentOffset = -40;
            }
            else if (data.CurrentOffset > 40)
            {
                data.CurrentOffset = 40;
            }

            _sender.RequestSetStringGain(_linker, ref data);
        }

        /// <summary>
        /// 내부저항 측정 요청.
        /// </summary>
        public void RequestMeasuringResistance(MeasuringOption option)
        {
            // Returns silently when no sender is bound, which the delayed EVEN request relies on
            // to do nothing.
            if (_sender == null)
                return;
            log.Info($"측정 명령 동작.");
            _sender.RequestMeasuringResistance(_linker, option);
        }

        /// <summary>
        /// How a measurement starts depends on the device type. BQMS_V2_1 on a schedule only marks
        /// the start. BQMS_V2_1 otherwise waits 1.5 s on a task and measures ALL. BQMS_V3 blocks
        /// the caller 1 s and measures ALL. Other types first claim the device state, then block 3
        /// s and run the ODD pass under a 5-minute timeout.
        /// </summary>
        public void ReserveRequestMeasuringResistance(bool isSchedule)
        {
            if (_deviceInfo.DeviceType == DeviceType.BQMS_V2_1)
            {
                if (isSchedule)
                {
                    Console.WriteLine($"{DateTime.Now.ToString("HH:mm:ss")} Bqms v2 Schedule 검사");
                    _deviceInfo.StartMeasuringResistance();
                }
                else
                {
                    {
                        System.Console.WriteLine($"{DateTime.Now.ToString("HH:mm:ss")} Bqms v2 검사");
                        {
                            Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    log.Info("측정시작");
                                    System.Threading.Thread.Sleep(1500);
                                    _deviceInfo.StartMeasuringResistance();
                                    RequestMeasuringResistance(MeasuringOption.ALL);
                                }
                                catch (Exception e)
                                {
                                    log.Error(new NLog.LogMessageGenerator(e.ToString));
                                }
                            });
                        }
                    }
                }
            }
            else if (_deviceInfo.DeviceType == DeviceType.BQMS_V3)
            {
                log.Info("측정시작");
                System.Threading.Thread.Sleep(1000);
                _deviceInfo.StartMeasuringResistance();
                log.Info($"홀수 모듈 측정{++OddCount}.");
                RequestMeasuringResistance(MeasuringOption.ALL);
            }
            else
            {
                // If the device is in a state not handled by the claim, such as CAN_RESETTING, no
                // measurement starts.
                if (!CheckAndChangeDeviceStatusCanMeasuring(out Guid context))
                    return;
                log.Info("측정시작");
                System.Threading.Thread.Sleep(3000);
                _deviceInfo.StartMeasuringResistance();
                // The timeout is armed with this cycle's context, so it can only end this cycle
                // and not a later one.
                StartResetDeviceStateTimer(context);
                log.Info($"홀수 모듈 측정{++OddCount}.");
                RequestMeasuringResistance(MeasuringOption.ODD);
            }
        }

        /// <summary>
        /// Claims the device for a resistance measurement under the shared state lock, so this
        /// check and the state change cannot interleave with another thread. From an idle or VC
        /// state it moves to MEASURING_RESISTANCE (pending); from a pending or VC reset state it moves to
        /// CAN_RESETTING. Each success makes a fresh context Guid, which turns every older context
        /// into one that CheckAndChangeDeviceStatusToSafeReset rejects.
        /// </summary>
        private bool CheckAndChangeDeviceStatusCanMeasuring(out Guid context)
        {
            lock (DeviceInfo.ChangeDeviceStateLock)
            {
                var state = _deviceInfo.DeviceState;
                switch (state)
                {
                    case DeviceState.NORMAL:
                    case DeviceState.VC_SETTING:
                    case DeviceState.VC_SET_FINISHED:
                        ReleaseResetDeviceTimer();
                        _deviceInfo.SetDeviceState(DeviceState.MEASURING_RESISTANCE);
                        _safeDeviceStateContext = context = Guid.NewGuid();
                        return true;
                    case DeviceState.MEASURING_RESISTANCE:
                    case DeviceState.VC_RESETTING:
                        ReleaseResetDeviceTimer();
                        _deviceInfo.SetDeviceState(DeviceState.CAN_RESETTING);
                        _safeDeviceStateContext = context = Guid.NewGuid();
                        return true;
                    default:
                        context = Guid.Empty;
                        return false;
                }
            }
        }

        /// <summary>
        /// Lets an outside caller force the measuring state without issuing a new context Guid.
        /// True moves idle or VC states into MEASURING_RESISTANCE, and VC_RESETTING into
        /// CAN_RESETTING. False reverses this. States not listed are left as they are.
        /// </summary>
        public void SetDeviceMeasuringStatus(bool isMeasuring)
        {
            if (isMeasuring)
            {
                lock (DeviceInfo.ChangeDeviceStateLock)
                {
                    switch (_deviceInfo.DeviceState)
                    {
                        case DeviceState.NORMAL:
                        case DeviceState.VC_SETTING:
                        case DeviceState.VC_SET_FINISHED:
                            ReleaseResetDeviceTimer();
                            _deviceInfo.SetDeviceState(DeviceState.MEASURING_RESISTANCE);
                            break;
                        case DeviceState.MEASURING_RESISTANCE:
                            ReleaseResetDeviceTimer();
                            _deviceInfo.SetDeviceState(DeviceState.MEASURING_RESISTANCE);
                            break;
                        case DeviceState.VC_RESETTING:
                            ReleaseResetDeviceTimer();
                            _deviceInfo.SetDeviceState(DeviceState.CAN_RESETTING);
                            break;
                    }
                }
            }
            else
            {
                lock (DeviceInfo.ChangeDeviceStateLock)
                {
                    switch (_deviceInfo.DeviceState)
                    {
                        case DeviceState.MEASURING_RESISTANCE:
                            ReleaseResetDeviceTimer();
                            _deviceInfo.SetDeviceState(DeviceState.NORMAL);
                            break;
                        case DeviceState.CAN_RESETTING:
                            ReleaseResetDeviceTimer();
                            _deviceInfo.SetDeviceState(DeviceState.VC_RESETTING);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the device out of a measuring state only when the given context is still the
        /// current one. A late timer or task holding a context from an earlier cycle is ignored, so
        /// it cannot end a newer measurement. MEASURING_RESISTANCE returns to NORMAL and
        /// CAN_RESETTING returns to VC_RESETTING; any other state is left as is and false is
        /// returned.
        /// </summary>
        private bool CheckAndChangeDeviceStatusToSafeReset(Guid context)
        {
            lock (DeviceInfo.ChangeDeviceStateLock)
            {
                if (context != _safeDeviceStateContext)
                    return false;
                switch (_deviceInfo.DeviceState)
                {
                    case DeviceState.MEASURING_RESISTANCE:
                        ReleaseResetDeviceTimer();
                        _deviceInfo.SetDeviceState(DeviceState.NORMAL);
                        return true;
                    case DeviceState.CAN_RESETTING:
                        ReleaseResetDeviceTimer();
                        _deviceInfo.SetDeviceState(DeviceState.VC_RESETTING);
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Callers in this file call this while holding ChangeDeviceStateLock, so disposing and
        /// clearing the field do not interleave with a state change.
        /// </summary>
        private void ReleaseResetDeviceTimer()
        {
            if (_resetDeviceStateTimer != null)
            {
                _resetDeviceStateTimer.Dispose();
                _resetDeviceStateTimer = null;
                log.Info("ResetDeviceTimer 종료.");
            }
        }

        /// <summary>
        /// One-shot 300-second timeout. The caller has already disposed any earlier timer while
        /// claiming the state, so this does not release one itself.
        /// </summary>
        private void StartResetDeviceStateTimer(Guid context)
        {
            log.Info("ResetDeviceTimer 시작. 5분..");
            _resetDeviceStateTimer = new Timer(
                (state) =>
                {
                    log.Info("타임아웃에 의한 측정 종료.");
                    // If a newer cycle has started or the state has already been reset, the
                    // context or state check makes this call do nothing.
                    CheckAndChangeDeviceStatusToSafeReset(context);
                },
                null,
                300 * 1000,
                    -1
                    );
        }

        /// <summary>
        /// 모든 모듈 CellVoltPhase 정보 요청
        /// </summary>
        public void RequestAllCellVoltPhase()
        {
            _sender.RequestAllCellVoltPhase(_linker);
        }

        /// <summary>
        /// 단일 모듈 CellVoltPhase 정보 요청
        /// </summary>
        public void RequestCellVoltPhase(int moduleNo)
        {
            _sender.RequestCellVoltPhase(_linker, moduleNo);
        }

        /// <summary>
        /// 단일 모듈 CellVoltPhase 정보 쓰기
        /// </summary>        
        public void RequestSetCellVoltPhase(int moduleNo, ref BqmsCellVoltPhase data)
        {
            _sender.RequestSetCellVoltPhase(_linker, moduleNo, ref data);
        }

        /// <summary>
        /// 내부 저항 보정계수 요청
        /// </summary>
        public void RequestAllCellResistanceCorrections()
        {
            _sender.RequestAllCellResistanceCorrections(_linker);
        }

        /// <summary>
        /// 내부 저항 보정계수 쓰기
        /// </summary>
        /// <param name="moduleNo">모듈 번호</param>
        /// <param name="corrections">보정계수</param>
        public void RequestSetCellResistanceCorrections(int moduleNo, ref double[] corrections)
        {
            _sender.RequestSetCellResistanceCorrections(_linker, moduleNo, ref corrections);
        }

        /// <summary>
        /// 내부저항 측정 모드 측정 요청.
        /// </summary>
        public void RequestMeasuringTestMode(MeasuringOption option)
        {
            // This overload passes 0 as the module number.
            _sender.RequestMeasuringTestMode(_linker, option, 0);
        }

        public void RequestMeasuringTestMode(MeasuringOption option, int moduleNumber)
        {
            _sender.RequestMeasuringTestMode(_linker, option, moduleNumber);
        }

        /// <summary>
        /// 출력접점 제어 셋업
        /// </summary>
        public void RequestSetOutContracts(OnOffFlag16 dryContact, OnOffFlag8 inputSignal, OnOffFlag8 ledFlag)
        {
            // The three flag sets are packed into one CAN buffer and sent raw rather than through
            // a dedicated sender request.
            var buffer = CanConvert.GetBuffer(ref dryContact, ref inputSignal, ref ledFlag);
            _sender.Send(_linker, buffer);
        }

        /// <summary>
        /// NORMAL MODE 설정
        /// </summary>
        public void RequestNormalModeSet()
        {
            _sender.RequestNormalModeSet(_linker);
        }

        /// <summary>
        /// MODBUS MODE 설정
        /// </summary>
        public void RequestModbusModeSet()
        {
            _sender.RequestModbusModeSet(_linker);
        }

        /// <summary>
        /// DNP MODE 설정
        /// </summary>
        public void RequestDnpModeSet()
        {
            _sender.RequestDNPModeSet(_linker);
        }

        /// <summary>
        /// RTU MODE 설정
        /// </summary>
        public void RequestRtuModeSet()
        {
            _sender.RequestRTUModeSet(_linker);
        }

        /// <summary>
        /// 주기 설정/요청
        /// </summary>
        /// <param name="function">
        ///                 1 : Control cable voltage drop correction cycle period
        ///                 2 : Voltage and temperature simultaneous measurement cycle
        ///                 3 : Battery internal resistance simultaneous measurement cycle
        /// </param>
        /// <param name="period">1~254</param>
        public void RequestSetPeriodGet(int function, int period)
        {
            _sender.RequestSetPeriodGet(_linker, function, period);
        }

        /// <summary>
        /// 버전요청
        /// </summary>        
        public void RequestVersionGet()
        {
            _sender.RequestVersionGet(_linker);
        }

        /// <summary>
        /// 배터리 내부저항 측정 주기 설정
        /// </summary>
        /// <param name="function">0:설정값 얻기   1:설정</param>
        /// <param name="period">2 ~ 48</param>
        public void RequestIrPeriodSet(int function, int period)
        {
            _sender.RequestIRPeriodGetSet(_linker, function, period);
        }

        /// <summary>
        /// DIS ALARM 취득/설정
        /// </summary>
        /// <param name="function">0:설정값 얻기   1:설정</param>        
        public void RequestDisAlarmSet(int function, double disRec, double disfree)
        {
            _sender.RequestDischargeAlarmSetGet(_linker, function, disRec, disfree);
        }

        /// <summary>
        /// 모듈 1군당 셀 최대 개수 취득/설정
        /// </summary>
        public void RequestUnitMax(int function, int unitMax)
        {
            _sender.RequestUnitMax(_linker, function, unitMax);
        }

        /// <summary>
        /// 데드밴드 취득/설정
        /// </summary>
        public void RequestDeadBand(int function, double stringVoltage, double stringCurrent, double rippleCurrent, double temperature, double cellVoltage, double cellInternal)
        {
            _sender.RequestDeadBand(_linker, function, stringVoltage, stringCurrent, rippleCurrent, temperature, cellVoltage, cellInternal);
        }

        /// <summary>
        /// Set by the StringVc, voltage, temperature and resistance updates, separately from
        /// LastUpdateTime.
        /// </summary>
        public DateTime OfflineCheckDateTime { get; set; }

        #endregion

        #region Update Members

        private void UpdateModuleCount(byte moduleNo)
        {
        }

        /// <summary>
        /// Backs LastUpdateTime and is stamped by every setter above that updates data, whether or
        /// not the value changed.
        /// </summary>
        private void UpdateTime()
        {
            _lastUpdateTime = DateTime.Now;
        }

        private void UpdateOfflineCheckDateTime()
        {
            OfflineCheckDateTime = DateTime.Now;
        }
        #endregion

    }
}
