/*
 * Wraps one Bank domain object and is the path by which live measurements enter it: bank DC
 * readings, ambient temperature and per-cell voltage, temperature and resistance. Each value is
 * classified against the bank's AlarmStandards and stored on the Bank, then compared with the
 * previous value so that AlarmSummary counters and AlarmObserver events change only when a state
 * actually moves. After each update the class recomputes cell statistics, writes history and
 * discharge-log rows through ServerContext.Instance.RepositoryContainer, and pushes the new
 * figures to ModbusService when one is present. Discharge start and end are detected from DC
 * current. The Bank's discharge id tags log rows, and the last finished id is kept so that cell
 * rows arriving after the end still join that discharge. The alarm-standard setters stamp, persist
 * and republish each limit group.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NLog;
using Pelbenix.Bms.AlarmService;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Bms.Util;
using State = Pelbenix.Bms.Domain.State;
using Voltage = Pelbenix.Bms.Domain.Voltage;
using Temperature = Pelbenix.Bms.Domain.Temperature;
using Pelbenix.Bms.DataAccessLayer.Alarm;

namespace Pelbenix.Bms.DataAccessLayer
{
    /// <summary>
    /// Most properties read or write straight through to the wrapped Bank. The class keeps only a
    /// few things of its own: the one-minute DC window, the ripple arrays, the discharge
    /// bookkeeping fields and some connection-status properties.
    /// </summary>
    public class BankDb
    {
        #region Fields

        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Assigned once in the constructor and never replaced, so every property, statistic and
        /// repository write on this object refers to this bank.
        /// </summary>
        private readonly Bank _bank;

        private bool _delayStart;
        /// <summary>
        /// Counts resistance readings handled by SetCellResistance. When it reaches the cell count
        /// it is reduced by that count, so it acts as a position inside one measuring round.
        /// Changes to it are guarded by _bqmsCheckCountLock.
        /// </summary>
        private int _bqmsCheckCount;
        /// <summary>
        /// Set to true by SetCellResistance and SetCellValue whenever they add a discharge log row
        /// while the device reports that it is discharging.
        /// </summary>
        private bool _disChargeStart;

        #endregion

        #region Enums

        /// <summary>
        /// The setters below cast these members to int and pass them to
        /// ModbusService.UpdateAlarmRef, so their order fixes the code sent for each limit:
        /// CellHigh_Volt is 0, DCVHigh is 6 and DCCLow is 9. Inserting or reordering members
        /// changes those codes.
        /// </summary>
        public enum AlarmType : int
        {
            CellHigh_Volt,
            CellLow_Volt,
            CellHigh_Temp,
            CellLow_Temp,
            CellHigh_Reg,
            CellLow_Reg,
            DCVHigh,
            DCVLow,
            DCCHigh,
            DCCLow
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The handler is subscribed only when the bank already has a DeviceInfo. The DeviceInfo
        /// setter moves the subscription whenever that object is replaced, so a bank created
        /// without DeviceInfo gets its handler on the first assignment.
        /// </summary>
        public BankDb(Bank bank)
        {
            _bank = bank;
            if (_bank.DeviceInfo != null)
            {
                DeviceInfo.MeasuringResistanceTimeChange += DeviceInfoOnMeasuringResistanceTimeChange;
            }
        }

        /// <summary>
        /// Persists the resistance-measuring time each time the subscribed DeviceInfo raises its
        /// change event. A sender that is not a DeviceInfo is ignored. The repository is read
        /// directly from RepositoryContainer here rather than through TryGetInfoRepository.
        /// </summary>
        private void DeviceInfoOnMeasuringResistanceTimeChange(object sender, EventArgs eventArgs)
        {
            var info = sender as DeviceInfo;
            if (info == null)
            {
                return;
            }
            ServerContext.Instance.RepositoryContainer.InfoRepository.UpdateMeasuringResistanceTime(info);
        }
        #endregion

        #region Properties

        public Bank Bank
        {
            get { return _bank; }
        }

        public Guid Id
        {
            get { return _bank.Id; }
        }

        public string Name
        {
            get
            {
                return _bank.Name;
            }
            set
            {
                // An unchanged name returns early, so no log entry and no repository write happen.
                // The test calls Equals on the stored name, so the Bank must already hold a
                // non-null name.
                if (_bank.Name.Equals(value))
                {
                    return;
                }
                _bank.Name = value;
                log.Info("뱅크 이름 업데이트 : {0}", value);

                IInfoRepository infoRepo;
                // When the info repository is not available the write is skipped silently, while
                // the in-memory name has already changed.
                if (ServerContext.Instance.TryGetInfoRepository(out infoRepo))
                {
                    infoRepo.Update(_bank);
                }
            }
        }

        public int NumOfCells
        {
            get { return _bank.NumOfCells; }
            set
            {
                _bank.NumOfCells = value;
            }
        }

        public BankInfo BankInfo
        {
            get
            {
                return _bank.BankInfo;
            }
            set
            {
                // The incoming object is stamped before it is stored, so the logged Timestamp is
                // the time of assignment. A null value throws at UpdateTime before anything is
                // replaced.
                value.UpdateTime();
                _bank.BankInfo = value;
                log.Warn("Bank info 업데이트 : {0}", value.Timestamp);

                IInfoRepository infoRepo;
                if (ServerContext.Instance.TryGetInfoRepository(out infoRepo))
                {
                    infoRepo.Update(_bank.BankInfo);
                }
            }
        }

        public int DisConnectionCount { get; set; }

        public DateTime? WiznetResetTime { get; set; }

        public DateTime? MasterSlaveConnectionCheckTime { get; set; }

        public bool IsMasterSlaveOnline { get; set; }

        public Guid? LastCellUpdateDischargeId { get; set; }

        public DeviceInfo DeviceInfo
        {
            get { return _bank.DeviceInfo; }
            set
            {
                // The new value is stamped first, so a null value throws before the old
                // subscription is touched. The handler is then removed from the outgoing
                // DeviceInfo so that it no longer triggers repository writes for this bank, and it
                // is attached to the incoming one.
                value.UpdateTime();
                if (_bank.DeviceInfo != null)
                {
                    _bank.DeviceInfo.MeasuringResistanceTimeChange -= DeviceInfoOnMeasuringResistanceTimeChange;
                }
                _bank.DeviceInfo = value;
                if (_bank.DeviceInfo != null)
                {
                    _bank.DeviceInfo.MeasuringResistanceTimeChange += DeviceInfoOnMeasuringResistanceTimeChange;
                }

                log.Warn("Device info 업데이트 : {0}", value.Timestamp);

                IInfoRepository infoRepo;
                if (ServerContext.Instance.TryGetInfoRepository(out infoRepo))
                {
                    infoRepo.Update(_bank.DeviceInfo);
                }
            }
        }

        /// <summary>
        /// The ApplyStateChange overloads adjust these counters in place. When the summary is null
        /// they skip the counting and still report a change.
        /// </summary>
        public AlarmSummary AlarmSummary
        {
            get { return _bank.AlarmSummary; }
            set { _bank.AlarmSummary = value; }
        }

        public CellStatistic CellStatistic
        {
            get { return _bank.CellStatistic; }
            set { _bank.CellStatistic = value; }
        }

        /// <summary>
        /// For the BQMS device types the BankDc setter fills this list and keeps only the newest 20
        /// ripple values.
        /// </summary>
        public List<double> RippleList
        {
            get { return _bank.RippleList; }
        }

        /// <summary>
        /// Returns the mean of the retained ripple samples; for example, samples 1.0, 2.0 and 3.0
        /// give 2.0. A null bank or null list returns 0. An empty list also ends at 0, because
        /// Enumerable.Average throws on an empty sequence and the catch returns 0.
        /// </summary>
        public double RippleAverage()
        {
            try
            {
                if( _bank == null || _bank.RippleList == null )
                {
                    return 0;
                }

                return _bank.RippleList.Average();
            }
            catch 
            {
                return 0;
            }
        }
        public BankDc BankDc
        {
            get { return _bank.BankDc; }
            set
            {
                // The previous reading is captured before the new one is stored, because
                // ApplyStateChange needs both to tell whether the voltage or current alarm state
                // moved.
                var bankDc = _bank.BankDc;
                // Writes VoltState and CurrState into the incoming value before it is stored. When
                // a limit group is disabled, or the value lies in no band, the state the caller
                // supplied is kept.
                CheckAlarmState(ref value);
                _bank.BankDc = value;
                
                // Ripple is buffered only for the three BQMS device types. DeviceInfo must be
                // non-null at this point.
                if (_bank.DeviceInfo.DeviceType == DeviceType.BQMS || _bank.DeviceInfo.DeviceType == DeviceType.BQMS_V1_1 || 
                    _bank.DeviceInfo.DeviceType == DeviceType.BQMS_V2_1)
                {                    
                    _bank.RippleList.Add(value.Ripple);
                    // Keeps a sliding window: the 21st sample added pushes out the value at index
                    // 0, which is the oldest.
                    if (_bank.RippleList.Count > 20)
                    {
                        _bank.RippleList.RemoveAt(0);
                    }
                }

                //글로벌 공통 
                var signalMonitoringManager = ServerContext.Instance.ModbusService;
                // The observer and the Modbus alarm data are notified only on a state transition.
                // Repeated readings in the same band refresh only the DC data further down.
                if (ApplyStateChange(bankDc, value))
                {
                    AlarmObserver.Instance.OnChangeBankDcState(this, bankDc, value);

                    if (signalMonitoringManager != null)
                    {
                        signalMonitoringManager.UpdateAlarmData(Bank);
                    }
                }

                // IPQMS devices use their own start check and also record the discharge id on
                // DeviceInfo; every other device type goes through CheckDischarging.
                if (_bank.DeviceInfo.DeviceType == DeviceType.IPQMS)
                {
                    CheckIpqmsDiscarging(value);
                }
                else
                {
                    CheckDischarging(value);
                }
                //////글로벌 공통 

                _dcList.TryAdd(value.Ticks, value);

                // The reading was just added under its Ticks key, and TryAdd ignores a second
                // reading with the same key. Pruning then removes every entry whose key is at or
                // before value.Time minus 59 seconds. For a reading at T, everything from T-59s
                // and earlier goes, leaving under a minute of data for ToBankDcList.
                var limitTicks = value.Time.AddSeconds(-59d).Ticks;
                // The matching keys are copied into an array first, so removal does not run
                // against the enumeration that selected them.
                foreach (var ticks in _dcList.Where(pair => pair.Key <= limitTicks).Select(pair => pair.Key).ToArray())
                {
                    BankDc d;
                    _dcList.TryRemove(ticks, out d);
                }
                if (signalMonitoringManager != null)
                {
                    signalMonitoringManager.UpdateDcData(Bank);
                }
            }
        }

        /// <summary>
        /// A two-state machine driven by DeviceInfo.IsDischarging. Example with Detect = -5 and
        /// Release = -1: a current of -6 starts a discharge, -3 adds a bank log row to it, and -0.5
        /// ends it. At the start a new DischargeInfo with a fresh id is stored and that id is set
        /// on both Bank and DeviceInfo. At the end the end values are stored and the id moves to
        /// _beforeIpqmsDischargeId.
        /// </summary>
        private void CheckIpqmsDiscarging(BankDc value)
        {
            if (DeviceInfo.IsDischarging == false)
            {
                // 전류가 등록된 기준보다 낮으면 방전시작

                if (value.Current < AlarmStandards.Discharge.Detect)
                {
                    // When DeviceInfo declines the start, nothing is stored for this reading and
                    // the test repeats on the next one.
                    if (DeviceInfo.DischargingStart2() == false)
                    {
                        return;
                    }

                    log.Info("방전 시작...");
                    var info = new DischargeInfo
                    {
                        Id = Guid.NewGuid(),
                        BankId = Id,
                        StartTime = value.Time,
                        StartCurrent = value.Current,
                        StartVoltage = value.Voltage,
                    };

                    // This id tags every discharge log row written until the discharge ends. It
                    // must be set on Bank before UpdateDischargeId persists the Bank.
                    Bank.DischargeId = info.Id;
                    DeviceInfo.LastDischargeId = info.Id;

                    var infoRepo = ServerContext.Instance.RepositoryContainer.InfoRepository;
                    infoRepo.Add(info);
                    infoRepo.UpdateDischargeId(Bank);

                    AlarmObserver.Instance.OnDischargeStart(this, value);

                    DeviceInfo.UpdateTime();

                    // The starting reading itself becomes the first bank-level row of the
                    // discharge log.
                    ServerContext.Instance.RepositoryContainer.DisLogRepository.Add(new LogBankData()
                    {
                        KeyTime = value.Time,
                        TotalCurrent = value.Current,
                        TotalVolt = value.Voltage,
                        LogId = Bank.DischargeId
                    });
                    DislastKeyTime = value.Time;
                }
            }
            else // is discharging..
            {
                // The end test uses Release, not Detect. Currents between the two limits therefore
                // keep a running discharge open without starting a new one.
                if (value.Current >= AlarmStandards.Discharge.Release)
                {
                    if (DeviceInfo.DischargingEnd() == false)
                    {
                        return;
                    }

                    log.Info("방전 종료...");
                    // Only the end fields are filled. The running discharge id lets
                    // UpdateDisChageEnd complete the record created at the start.
                    var info = new DischargeInfo
                    {
                        Id = Bank.DischargeId,
                        BankId = Id,
                        EndTime = value.Time,
                        EndCurrent = value.Current,
                        EndVoltage = value.Voltage,
                    };
                    // The finished id is kept so that SetCellValue2 can still file cell rows
                    // measured after the end under this discharge.
                    _beforeIpqmsDischargeId = Bank.DischargeId;

                    // Guid.Empty marks that no discharge is running, and it is persisted right
                    // after.
                    Bank.DischargeId = Guid.Empty;

                    var infoRepo = ServerContext.Instance.RepositoryContainer.InfoRepository;
                    infoRepo.UpdateDisChageEnd(info);
                    infoRepo.UpdateDischargeId(Bank);

                    AlarmObserver.Instance.OnDischargeStop(this, value);

                    DeviceInfo.UpdateTime();
                }
                else
                {
                    // Readings between the two limits during a discharge are logged as bank rows
                    // under the running discharge id.
                    if (DeviceInfo.IsDischarging)
                    {
                        ServerContext.Instance.RepositoryContainer.DisLogRepository.Add(new LogBankData()
                        {
                            KeyTime = value.Time,
                            TotalCurrent = value.Current,
                            TotalVolt = value.Voltage,
                            LogId = Bank.DischargeId
                        });
                    }
                }
            }
        }

        public DateTime? StopDateTime { get; set; }

        /// <summary>
        /// The same state machine as the IPQMS variant, with two differences. The start check
        /// depends on the device type, and the new id goes only to Bank, not to
        /// DeviceInfo.LastDischargeId. At the end, the finished id is copied to
        /// _beforebqmsDischageId, which SaveCellVoltTemp and SetCellResistance2 use once the Bank
        /// id is empty.
        /// </summary>
        private void CheckDischarging(BankDc value)
        {
            if (DeviceInfo.IsDischarging == false)
            {
                // 전류가 등록된 기준보다 낮으면 방전시작

                if (value.Current < AlarmStandards.Discharge.Detect)
                {
                    // The SNMP device types and BQMS12L are checked with DischargingStartSnmp; all
                    // others use DischargingStart. A false result abandons this reading.
                    if (DeviceInfo.DeviceType == DeviceType.BDS_SNMP || DeviceInfo.DeviceType == DeviceType.IPQMS_SNMP || DeviceInfo.DeviceType == DeviceType.BMS3G_SNMP
                        || DeviceInfo.DeviceType == DeviceType.BMS3G_SNMP_Ripple || DeviceInfo.DeviceType == DeviceType.BQMS12L)
                    {
                        if (DeviceInfo.DischargingStartSnmp() == false)
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (DeviceInfo.DischargingStart() == false)
                        {
                            return;
                        }
                    }

                    log.Info("방전 시작...");
                    var info = new DischargeInfo
                    {
                        Id = Guid.NewGuid(),
                        BankId = Id,
                        StartTime = value.Time,
                        StartCurrent = value.Current,
                        StartVoltage = value.Voltage,
                    };

                    Bank.DischargeId = info.Id;


                    var infoRepo = ServerContext.Instance.RepositoryContainer.InfoRepository;
                    infoRepo.Add(info);
                    infoRepo.UpdateDischargeId(Bank);

                    AlarmObserver.Instance.OnDischargeStart(this, value);

                    DeviceInfo.UpdateTime();

                    ServerContext.Instance.RepositoryContainer.DisLogRepository.Add(new LogBankData()
                    {
                        KeyTime = value.Time,
                        TotalCurrent = value.Current,
                        TotalVolt = value.Voltage,
                        LogId = Bank.DischargeId
                    });
                    DislastKeyTime = value.Time;
                }
            }
            else
            {
                if (value.Current >= AlarmStandards.Discharge.Release)
                {
                    if (DeviceInfo.DischargingEnd() == false)
                    {
                        return;
                    }

                    log.Info("방전 종료...");
                    var info = new DischargeInfo
                    {
                        Id = Bank.DischargeId,
                        BankId = Id,
                        EndTime = value.Time,
                        EndCurrent = value.Current,
                        EndVoltage = value.Voltage,
                    };

                    // An empty id is not copied, so ending while no id is set keeps the last real
                    // discharge id for late cell rows.
                    if( info.Id != Guid.Empty )
                    {
                        _beforebqmsDischageId = info.Id;
                    }
                    log.Info("[DIS ID SET {0}]", _beforebqmsDischageId  );
                    Bank.DischargeId = Guid.Empty;

                    var infoRepo = ServerContext.Instance.RepositoryContainer.InfoRepository;
                    infoRepo.UpdateDisChageEnd(info);
                    infoRepo.UpdateDischargeId(Bank);

                    AlarmObserver.Instance.OnDischargeStop(this, value);

                    DeviceInfo.UpdateTime();
                }
                else
                {
                    if (DeviceInfo.IsDischarging)
                    {
                        ServerContext.Instance.RepositoryContainer.DisLogRepository.Add(new LogBankData()
                        {
                            KeyTime = value.Time,
                            TotalCurrent = value.Current,
                            TotalVolt = value.Voltage,
                            LogId = Bank.DischargeId
                        });
                    }
                }
            }
        }

        public AmbientTemp AmbientTemp
        {
            get { return _bank.AmbientTemp; }
            set
            {
                // When a cell is configured as the ambient sensor (AmbientTempCellNumber above 0),
                // only values marked IsCellValue are accepted. A device value with IsCellValue
                // false, for example with AmbientTempCellNumber 25, returns here before
                // classification. BankInfo must be non-null.
                if (_bank.BankInfo.AmbientTempCellNumber.GetValueOrDefault(0) > 0 && !value.IsCellValue)
                {
                    return;
                }
                var before = _bank.AmbientTemp;
                // Unlike the cell classifiers, the ambient one sets NORMAL when no band matches,
                // so a reading that returns into range clears its alarm state.
                CheckAlarmState(ref value);
                _bank.AmbientTemp = value;

                //글로벌 공통 
                var signalMonitoringManager = ServerContext.Instance.ModbusService;
                if (ApplyStateChange(before, value))
                {
                    AlarmObserver.Instance.OnChangeAmbientTempState(this, before, value);

                    if (signalMonitoringManager != null)
                    {
                        signalMonitoringManager.UpdateAlarmData(Bank);
                    }
                }
                //////글로벌 공통 

                if (signalMonitoringManager != null)
                {
                    signalMonitoringManager.UpdateAmbientTemp(Bank);
                }
            }
        }

        public IEnumerable<Cell> CellList
        {
            get { return _bank.CellList; }
        }

        public AlarmStandards AlarmStandards
        {
            get { return _bank.AlarmStandards; }
            set { _bank.AlarmStandards = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Copies each cell's memo from the matching CellInfo entry, matched by cell number, and
        /// returns the list read from the Bank. A cell with no entry, or with a blank memo, gets
        /// null. limitTime is only logged. An empty CellInfoList is created on first use so the
        /// lookup needs no null test.
        /// </summary>
        public List<Cell> ToCellList(DateTime limitTime)
        {
            // 입력받은 시간 기준으로 필터링 구현하지 않음.
            var cells = _bank.CellList;
            if (_bank.CellInfoList == null)
            {
                _bank.CellInfoList = new List<CellInfo>();
            }

            foreach (var cell in cells)
            {
                var info =
                    _bank.CellInfoList.FirstOrDefault(
                        r => r.CellNumber == cell.CellNo);

                cell.Memo = info == null || string.IsNullOrWhiteSpace(info.Memo) ? null : info.Memo;
            }
            log.Trace("ToCellList {0} / length {1}", limitTime, cells.Count);
            return cells;
        }

        /// <summary>
        /// DateTime.MinValue returns the whole window kept by the BankDc setter; any other limit
        /// keeps only readings with ticks strictly after it. Example: readings at 10s, 20s and 30s
        /// with a limit of 20s return only the 30s reading.
        /// </summary>
        public List<BankDc> ToBankDcList(DateTime limitTime)
        {
            var items = limitTime == DateTime.MinValue
                ? _dcList.Values.ToList()
                : _dcList.Where(pair => pair.Key > limitTime.Ticks).Select(pair => pair.Value).ToList();

            // Enumerating the dictionary has no defined order, so this ascending sort by Ticks is
            // what makes the result chronological.
            items.Sort((dc, bankDc) => dc.Ticks > bankDc.Ticks ? 1 : dc.Ticks == bankDc.Ticks ? 0 : -1);

            log.Trace("to BankDcList {0} / length {1}", limitTime, items.Count);
            return items;
        }

        /// <summary>
        /// SetCellVoltage calls this before it assigns the new voltage, so the row holds the cell's
        /// previous voltage and temperature. Nothing is written unless the device reports
        /// discharging. The row is filed under the running discharge id, or under
        /// _beforebqmsDischageId when the Bank id is already empty.
        /// </summary>
        public void SaveCellVoltTemp(Cell cell)
        {
            var repositoryContainer = ServerContext.Instance.RepositoryContainer;

            if (DeviceInfo.IsDischarging)
            {
                var logCell = new LogCell();
                logCell.Voltage = cell.Voltage;
                logCell.Temperature = cell.Temperature;
                logCell.KeyTime = cell.KeyTime;
                logCell.CellNo = cell.CellNo;
                logCell.UpdateTime = cell.UpdateTime;
                logCell.LogId = _bank.DischargeId;
                if (_bank.DischargeId != Guid.Empty)
                {
                    // 방전 Id를 그대로 입력.
                    _beforebqmsDischageId = _bank.DischargeId;
                }
           

                // The discharge key time is taken from the last resistance-measuring time, which
                // the cell-value paths also use as KeyTime.
                DeviceInfo.LastDischargeKeyTime = DeviceInfo.LastMeasuringResistanceTime;

                if ( _bank.DischargeId != Guid.Empty )
                {
                    logCell.LogId = _bank.DischargeId;
                    repositoryContainer.DisLogRepository.AddOrUpdate(logCell);
                    BankDb.log.Info("[Discharge{0}]save cell by set resistance : {1}", _bank.DischargeId, cell);
                }
                else
                {
                    //저장요구하는 방전 전압에  Id를 맞춤 Empty로 넣지 않음
                    logCell.LogId = _beforebqmsDischageId;
                    repositoryContainer.DisLogRepository.AddOrUpdate(logCell);

                    BankDb.log.Info("[GUID.EMPTY{0}]save cell by set resistance : {1}", _beforebqmsDischageId, cell);
                }
            }
        }

        /// <summary>
        /// cellOffset is 1-based. Offset 9 with four values updates cells 9 to 12 (indices 8 to 11)
        /// and grows the list to at least 12 cells. Each cell gets an alarm state, a new UpdateTime
        /// and the module number. Statistics and the Modbus statistic and alarm data are refreshed
        /// once after the loop.
        /// </summary>
        public void SetCellVoltage(Voltage[] value, int cellOffset, int moduleNumber)
        {
            int start = cellOffset - 1;
            var cells = _bank.CellList;

            // Appends numbered empty cells so that index start + i exists. With a cellOffset of 0,
            // start is -1 and indexing the first cell throws.
            UpdateListSize(cells, start + value.Length);

            //새신 유무에 따른 알람 데이터 확인
            var signalMonitoringManager = ServerContext.Instance.ModbusService;
            for (var i = 0; i < value.Length; i++)
            {
                var cell = cells[start + i];
                var before = cell.Voltage;

                SaveCellVoltTemp(cell);
                var newV = value[i];
                // The cell-voltage classifier leaves the incoming State unchanged when limits are
                // disabled or the value is in the normal band.
                CheckAlarmState(ref newV);
                cell.Voltage = newV;
                cell.UpdateTime = DateTime.Now;
                cell.ModuleNo = moduleNumber;
                
                //글로벌 공통 
                if (ApplyStateChange(before, newV))
                {
                    AlarmObserver.Instance.OnChangeCellVoltState(this, cell.CellNo, before, newV);

                    if (signalMonitoringManager != null)
                    {
                        signalMonitoringManager.UpdateAlarmData(Bank);
                    }
                }

                if (signalMonitoringManager != null)
                {
                    signalMonitoringManager.UpdateCellValue(Bank, cell.CellNo, volt: newV.Value);
                }
                //////글로벌 공통 
            }
            // Statistics are recomputed over the whole list after every value of the batch is in
            // place, so one batch produces one statistic update.
            CalcCellVoltStatistic();

            if (signalMonitoringManager != null)
            {
                signalMonitoringManager.UpdateCellVoltStatistic(Bank);
            }
            //글로벌 공통 
            if (signalMonitoringManager != null)
            {
                signalMonitoringManager.UpdateAlarmData(Bank);
            }
            //////글로벌 공통 

        }

        /// <summary>
        /// Uses the same 1-based offset and list growth as SetCellVoltage. It does not write
        /// discharge logs and does not set a module number.
        /// </summary>
        public void SetCellTemperaturs(Temperature[] value, int cellOffset)
        {
            int start = cellOffset - 1;
            var cells = _bank.CellList;

            UpdateListSize(cells, start + value.Length);

            //새신 유무에 따른 알람 데이터 확인
            var signalMonitoringManager = ServerContext.Instance.ModbusService;

            for (int i = 0; i < value.Length; i++)
            {
                var cell = cells[start + i];
                var before = cell.Temperature;

                var newV = value[i];
                CheckAlarmState(ref newV);
                cell.Temperature = newV;
                cell.UpdateTime = DateTime.Now;

                //글로벌 공통 
                if (ApplyStateChange(before, newV))
                {
                    AlarmObserver.Instance.OnChangeCellTempState(this, cell.CellNo, before, newV);

                    if (signalMonitoringManager != null)
                    {
                        signalMonitoringManager.UpdateAlarmData(Bank);
                    }
                }

                if (signalMonitoringManager != null)
                {
                    signalMonitoringManager.UpdateCellValue(Bank, cell.CellNo, temp: newV.Value);
                }
                //////글로벌 공통 
            }
            CalcCellTempStatistic();

            if (signalMonitoringManager != null)
            {
                signalMonitoringManager.UpdateCellTempStatistic(Bank);
            }
            //글로벌 공통 
            if (signalMonitoringManager != null)
            {
                signalMonitoringManager.UpdateAlarmData(Bank);
            }
            //////글로벌 공통 
        }

        /// <summary>
        /// Stores one resistance for cell cellNo (1-based) and stamps it with
        /// DeviceInfo.LastMeasuringResistanceTime. It then persists history: cell 1 also writes a
        /// BankData row with the current DC totals, ambient temperature and ripple average. Each
        /// measuring round thus gets one bank row keyed by the first cell's time.
        /// </summary>
        public void SetCellResistance(Resistance newV, int cellNo, DateTime keyTime)
        {
            var cells = _bank.CellList;
            UpdateListSize(cells, cellNo);
            var cell = cells[cellNo - 1];
            var before = cell.Resistance;

            // The flag is true only when the siemens standard is enabled. It is passed on to the
            // observer with the state change.
            var alarm = CheckAlarmState(ref newV);
            cell.Resistance = newV;
            cell.KeyTime = DeviceInfo.LastMeasuringResistanceTime;
            cell.UpdateTime = DateTime.Now;

            //글로벌 공통 
            var signalMonitoringManager = ServerContext.Instance.ModbusService;
            cell.BankId = Id;
            if (ApplyStateChange(before, newV))
            {
                AlarmObserver.Instance.OnChangeCellResistState(this, cell.CellNo, before, newV, alarm);

                if (signalMonitoringManager != null)
                {
                    signalMonitoringManager.UpdateAlarmData(Bank);
                }
            }


            //////글로벌 공통 
            CalcCellResistStatistic();

            IRepositoryContainer rc = ServerContext.Instance.RepositoryContainer;

            IHistoryRepository histRepo = rc.HistoryRepository;

            // BankDc and AmbientTemp must already hold values here, because their fields are read
            // directly.
            if (cellNo == 1 )
            {
                var bankData = new BankData
                {
                     KeyTime = cell.KeyTime
                    , TotalVolt = BankDc.Voltage
                    , TotalCurrent = BankDc.Current
                    , AmbientTemp = AmbientTemp.Value
                    , BankId = Id
                    , Ripple = RippleAverage()
                };
                histRepo.AddOrUpdate(bankData);
            }
            log.Info("save cell by set resistance : {0}", cell);
            histRepo.AddOrUpdate(cell);
            // Runs on every stored reading. It updates the per-cell alarm counter and may send a
            // mail.
            EEPSResistanceEMail(cell.BankId, cell.CellNo, cell.Resistance.Value);

            #region 가로운전

            LogCell logCell = new LogCell();
            logCell.Resistance = cell.Resistance;
            logCell.Voltage = cell.Voltage;
            logCell.Temperature = cell.Temperature;
            logCell.KeyTime = cell.KeyTime;
            logCell.CellNo = cell.CellNo;
            logCell.UpdateTime = cell.UpdateTime;
            logCell.LogId = _bank.DischargeId;
            // During a discharge each reading is also added to the discharge log under the Bank's
            // current discharge id.
            if (DeviceInfo.IsDischarging)
            {
                _disChargeStart = true;
                rc.DisLogRepository.Add(logCell);
            }

            var cellCount = _bank.CellList.Count;
            // The counter tracks progress through a round. With 24 cells, the 24th call brings it
            // to 24 and it is reduced back to 0. A count above the cell count is logged as a
            // warning and also reduced by the cell count.
            lock (_bqmsCheckCountLock)
            {
                _bqmsCheckCount += 1;
                if (_bqmsCheckCount >= cellCount)
                {
                    if (_bqmsCheckCount > cellCount)
                    {
                        log.Warn("Count 이상. count : {0} > cell수 {1}", _bqmsCheckCount, cellCount);
                    }
                    if (_disChargeStart && _delayStart)
                    {
                        logCell.LogId = _bank.DischargeId;
                        rc.DisLogRepository.Add(logCell);
                        _disChargeStart = false;
                    }
                    _bqmsCheckCount -= cellCount;
                }
            }
            if (_bqmsCheckCount >= _bank.CellList.Count)
            {
                _bqmsCheckCount = 0;
            }
            #endregion

            // SIGNAL
            if (signalMonitoringManager != null)
            {
                signalMonitoringManager.UpdateCellRegStatistic(Bank);
                signalMonitoringManager.UpdateCellValue(Bank, cellNo, resistance: newV.Value);
            }
            //글로벌 공통 
            if (signalMonitoringManager != null)
            {
                signalMonitoringManager.UpdateAlarmData(Bank);
            }
            //////글로벌 공통 
        }

        /// <summary>
        /// Differs from SetCellResistance in three ways. The KeyTime comes from the keyTime
        /// argument, the channel number is stored as ModuleNo, and discharge rows follow the
        /// running id or the last finished one. Outside a discharge, a reading whose KeyTime
        /// matches DeviceInfo.LastDischargeKeyTime is still filed under the last finished id, so
        /// the round that was measuring when the discharge ended stays complete.
        /// </summary>
        public void SetCellResistance2(Resistance newV, int cellNo, DateTime keyTime, int channelNumber)
        {
            var cells = _bank.CellList;
            UpdateListSize(cells, cellNo);
            var cell = cells[cellNo - 1];
            var before = cell.Resistance;

            var alarm = CheckAlarmState(ref newV);
            cell.Resistance = newV;
            cell.KeyTime = keyTime;
            cell.UpdateTime = DateTime.Now;
            cell.BankId = Id;
            cell.ModuleNo = channelNumber;

            //글로벌 공통 
            var signalMonitoringManager = ServerContext.Instance.ModbusService;
            if (ApplyStateChange(before, newV))
            { 
                AlarmObserver.Instance.OnChangeCellResistState(this, cell.CellNo, before, newV, alarm);

                if (signalMonitoringManager != null)
                {
                    signalMonitoringManager.UpdateAlarmData(Bank);
                }
            }
            //////글로벌 공통 
            
            CalcCellResistStatistic();
            IRepositoryContainer rc = ServerContext.Instance.RepositoryContainer;

            IHistoryRepository histRepo = rc.HistoryRepository;

            if (cellNo == 1)
            {
                var bankData = new BankData
                {
                     KeyTime = cell.KeyTime
                    , TotalVolt = BankDc.Voltage
                    , TotalCurrent = BankDc.Current
                    , AmbientTemp = AmbientTemp.Value
                    , BankId = Id
                    , Ripple = RippleAverage()
                };
                histRepo.AddOrUpdate(bankData);
            }
            log.Info("save cell by set resistance : {0}", cell);
            histRepo.AddOrUpdate(cell);
            EEPSResistanceEMail(cell.BankId, cell.CellNo, cell.Resistance.Value);

            #region 가로운전

            LogCell logCell = new LogCell();
            logCell.Resistance = cell.Resistance;
            logCell.Voltage = cell.Voltage;
            logCell.Temperature = cell.Temperature;
            logCell.KeyTime = cell.KeyTime;
            logCell.CellNo = cell.CellNo;
            logCell.UpdateTime = cell.UpdateTime;
            logCell.LogId = _bank.DischargeId;
            if (DeviceInfo.IsDischarging)
            {
                if (_bank.DischargeId != Guid.Empty)
                {
                    // 방전 Id를 그대로 입력.
                    _beforebqmsDischageId = _bank.DischargeId;
                }

                // During a discharge this follows the latest key time. After the end, later
                // readings are compared with it.
                DeviceInfo.LastDischargeKeyTime = keyTime;

                if ( _bank.DischargeId != Guid.Empty )
                {
                    logCell.LogId = _bank.DischargeId;
                    rc.DisLogRepository.AddOrUpdate(logCell);
                    BankDb.log.Info("[Discharge{0}]save cell by set resistance : {1}", _bank.DischargeId, cell);
                }

                else
                {
                    //저장요구하는 방전 전압에  Id를 맞춤 Empty로 넣지 않음
                    logCell.LogId = _beforebqmsDischageId;
                    rc.DisLogRepository.AddOrUpdate(logCell);
                    BankDb.log.Info("[GUID.EMPTY{0}]save cell by set resistance : {1}" ,_beforebqmsDischageId, cell);


                }
            }
            else
            {
                // Both times are compared through "{0:G}" formatting, which drops fractions of a
                // second and uses the current culture's pattern. For example, 10:15:30.2 and
                // 10:15:30.9 compare equal.
                if (string.Format("{0:G}", DeviceInfo.LastDischargeKeyTime) == string.Format("{0:G}", cell.KeyTime))
                {
                   
                    if (_beforebqmsDischageId == Guid.Empty)
                    {

                        BankDb.log.Info("[BREAK{0}]save cell by set resistance : {1}", _beforebqmsDischageId, cell);
                       
                    }

                    logCell.LogId = _beforebqmsDischageId;
                    // This path uses Add, while the discharging path above uses AddOrUpdate.
                    rc.DisLogRepository.Add(logCell);
                    BankDb.log.Info("[DELAY DISCHARGE{0}]save cell by set resistance : {1}", _beforebqmsDischageId, cell);


                }
            }
            #endregion

            // SIGNAL
            if (signalMonitoringManager != null)
            {
                signalMonitoringManager.UpdateCellRegStatistic(Bank);
                signalMonitoringManager.UpdateCellValue(Bank, cellNo, resistance: newV.Value);
            }
            //글로벌 공통 
            if (signalMonitoringManager != null)
            {
                signalMonitoringManager.UpdateAlarmData(Bank);
            }
            //////글로벌 공통 
        }

        /// <summary>
        /// Appends cells whose CellNo equals their new position. A needSize at or below Count adds
        /// nothing. Example: with Count 3 and needSize 5, cells 4 and 5 are added.
        /// </summary>
        private void UpdateListSize(List<Cell> list, int needSize)
        {
            while (list.Count < needSize)
            {
                list.Add(new Cell
                {
                    CellNo = list.Count + 1
                });
            }
        }

        /// <summary>
        /// Delegates with dbUpdate true, so history rows are written.
        /// </summary>
        public void SetCellValue(int cellNo, Voltage volt, Resistance resist, Temperature temp)
        {
            this.SetCellValue(cellNo, volt, resist, temp, true);
        }

        /// <summary>
        /// Sets voltage, resistance and temperature of one cell together and checks each for a
        /// transition; every transition refreshes the Modbus alarm data. dbUpdate false skips only
        /// the history rows. The mail check, discharge logging and Modbus publishing still run.
        /// </summary>
        public void SetCellValue(int cellNo, Voltage volt, Resistance resist, Temperature temp, bool dbUpdate)
        {
            var cells = _bank.CellList;
            UpdateListSize(cells, cellNo);
            var cell = cells[cellNo - 1];

            var beforeVolt = cell.Voltage;
            var beforeResist = cell.Resistance;
            var beforeTemp = cell.Temperature;

            CheckAlarmState(ref volt);
            CheckAlarmState(ref temp);
            var alarm = CheckAlarmState(ref resist);

            cell.Voltage = volt;
            cell.Resistance = resist;
            cell.Temperature = temp;

            cell.KeyTime = DeviceInfo.LastMeasuringResistanceTime;
            cell.UpdateTime = DateTime.Now;

            //글로벌 공통 
            var signalMonitoringManager = ServerContext.Instance.ModbusService;
            cell.BankId = Id;
            if (ApplyStateChange(beforeVolt, volt))
            {
                AlarmObserver.Instance.OnChangeCellVoltState(this, cell.CellNo, beforeVolt, volt);

                if (signalMonitoringManager != null)
                {
                    signalMonitoringManager.UpdateAlarmData(Bank);
                }
            }

            if (ApplyStateChange(beforeResist, resist))
            {
                AlarmObserver.Instance.OnChangeCellResistState(this, cell.CellNo, beforeResist, resist, alarm);

                if (signalMonitoringManager != null)
                {
                    signalMonitoringManager.UpdateAlarmData(Bank);
                }
            }

            if (ApplyStateChange(beforeTemp, temp))
            {
                AlarmObserver.Instance.OnChangeCellTempState(this, cell.CellNo, beforeTemp, temp);

                if (signalMonitoringManager != null)
                {
                    signalMonitoringManager.UpdateAlarmData(Bank);
                }
            }
            //////글로벌 공통 

            CalcCellVoltStatistic();
            CalcCellResistStatistic();
            CalcCellTempStatistic();

            IRepositoryContainer rc = ServerContext.Instance.RepositoryContainer;
            if (dbUpdate)
            {
                IHistoryRepository histRepo = rc.HistoryRepository;
                if (cellNo == 1)
                {
                    var bankData = new BankData
                    {
                        KeyTime = cell.KeyTime
                        , TotalVolt = BankDc.Voltage
                        , TotalCurrent = BankDc.Current
                        , AmbientTemp = AmbientTemp.Value
                        , BankId = Id
                        , Ripple = RippleAverage()
                    };
                    histRepo.AddOrUpdate(bankData);
                }
                log.Info("save cell by SetCellValue : {0}", cell);
                histRepo.AddOrUpdate(cell);
            }
            // Runs whether or not dbUpdate allowed the history write.
            EEPSResistanceEMail(cell.BankId, cell.CellNo, cell.Resistance.Value);

            #region 가로운전

            LogCell logCell = new LogCell();
            logCell.Resistance = cell.Resistance;
            logCell.Voltage = cell.Voltage;
            logCell.Temperature = cell.Temperature;
            logCell.KeyTime = cell.KeyTime;
            logCell.CellNo = cell.CellNo;
            logCell.UpdateTime = cell.UpdateTime;
            logCell.LogId = _bank.DischargeId;
            // While discharging, the reading is added to the discharge log under the Bank's
            // current discharge id.
            if (DeviceInfo.IsDischarging)
            {
                _disChargeStart = true;
                rc.DisLogRepository.Add(logCell);
            }
            if (_disChargeStart == true && _delayStart == true)
            {
                _disChargeStart = true;
                rc.DisLogRepository.Add(logCell);

                //우리 AR은 최종셀까지의 데이터를 확인후 방전해제
                //가로운전에서는 해제 데이터도 쌓아야함. 
                if (cellNo == _bank.CellList.Count)
                {
                    _disChargeStart = false;
                }
            }
            #endregion

            // SIGNAL
            if (signalMonitoringManager != null)
            {
                signalMonitoringManager.UpdateCellVoltStatistic(Bank);
                signalMonitoringManager.UpdateCellTempStatistic(Bank);
                signalMonitoringManager.UpdateCellRegStatistic(Bank);
                //글로벌 공통 
                signalMonitoringManager.UpdateAlarmData(Bank);
                //////글로벌 공통 
                signalMonitoringManager.UpdateCellValue(Bank, cellNo, volt: volt.Value, resistance: resist.Value, temp: temp.Value);
            }
        }

        /// <summary>
        /// Delegates with dbUpdate true.
        /// </summary>
        public void SetCellValue2(int cellNo, Voltage volt, Resistance resist, Temperature temp)
        {
            this.SetCellValue2(cellNo, volt, resist, temp, true);
        }

        /// <summary>
        /// Cell numbers above NumOfCells are not stored as cells. During a discharge every cell row
        /// goes to the discharge log. After the end, rows continue under the last discharge id,
        /// stamped with the last discharge key time, until the cell whose number equals the list
        /// size arrives. That cell releases the discharge and returns the device state to NORMAL.
        /// </summary>
        public void SetCellValue2(int cellNo, Voltage volt, Resistance resist, Temperature temp, bool dbUpdate)
        {

            // Example: NumOfCells 24 and AmbientTempCellNumber 25. cellNo 25 feeds the ambient
            // temperature from temp, cellNo 26 is dropped, and both return before the cell list is
            // touched.
            if ( NumOfCells < cellNo )
            {
                if( _bank.BankInfo.AmbientTempCellNumber.GetValueOrDefault(0)== cellNo ) // 셀을 확장장치의 온도를 재할당
                {
                    var ambienttemp = _bank.AmbientTemp;
                    ambienttemp.Value = temp.Value;
                    ambienttemp.Time = DateTime.Now;
                    ambienttemp.IsCellValue = true;
                    // Goes through the AmbientTemp setter. Because IsCellValue is set, the value
                    // passes the cell-source filter and is then classified and published.
                    AmbientTemp = ambienttemp;
                }

                return;
            }
            var cells = _bank.CellList;

            UpdateListSize(cells, cellNo);
            var cell = cells[cellNo - 1];

            var beforeVolt = cell.Voltage;
            var beforeResist = cell.Resistance;
            var beforeTemp = cell.Temperature;

            CheckAlarmState(ref volt);
            CheckAlarmState(ref temp);
            var alarm = CheckAlarmState(ref resist);

            cell.Voltage = volt;
            cell.Resistance = resist;
            cell.Temperature = temp;

            cell.KeyTime = DeviceInfo.LastMeasuringResistanceTime;

            cell.UpdateTime = DateTime.Now;

            //글로벌 공통 
            var signalMonitoringManager = ServerContext.Instance.ModbusService;
            cell.BankId = Id;
            if (ApplyStateChange(beforeVolt, volt))
            {
                AlarmObserver.Instance.OnChangeCellVoltState(this, cell.CellNo, beforeVolt, volt);

                if (signalMonitoringManager != null)
                {
                    signalMonitoringManager.UpdateAlarmData(Bank);
                }
            }

            // Unlike SetCellValue, resistance and temperature transitions here do not push Modbus
            // alarm data one by one. The single UpdateAlarmData call at the end covers them.
            if (ApplyStateChange(beforeResist, resist))
            {
                AlarmObserver.Instance.OnChangeCellResistState(this, cell.CellNo, beforeResist, resist, alarm);
            }

            if (ApplyStateChange(beforeTemp, temp))
            {
                AlarmObserver.Instance.OnChangeCellTempState(this, cell.CellNo, beforeTemp, temp);
            }
            //////글로벌 공통 
            CalcCellVoltStatistic();
            CalcCellResistStatistic();
            CalcCellTempStatistic();

            IRepositoryContainer rc = ServerContext.Instance.RepositoryContainer;
            IHistoryRepository histRepo = rc.HistoryRepository;
            if (dbUpdate)
            {

                if (cellNo == 1)
                {
                    var bankData = new BankData
                    {
                        KeyTime = cell.KeyTime
                        , TotalVolt = BankDc.Voltage
                        , TotalCurrent = BankDc.Current
                        , AmbientTemp = AmbientTemp.Value
                        , BankId = Id
                        , Ripple = RippleAverage()
                    };
                    histRepo.AddOrUpdate(bankData);
                }
                log.Info("save cell by SetCellValue : {0}", cell);
                histRepo.AddOrUpdate(cell);
            }
            EEPSResistanceEMail(cell.BankId, cell.CellNo, cell.Resistance.Value);
            #region 가로운전

            LogCell logCell = new LogCell();
            logCell.Resistance = cell.Resistance;
            logCell.Voltage = cell.Voltage;
            logCell.Temperature = cell.Temperature;
            logCell.KeyTime = cell.KeyTime;
            logCell.CellNo = cell.CellNo;
            logCell.UpdateTime = cell.UpdateTime;
            logCell.LogId = _bank.DischargeId;
            // During a discharge the flags mark it as not yet released, and LastDischargeKeyTime
            // follows the latest cell. The release path below stamps that key time onto the
            // trailing rows.
            if (DeviceInfo.IsDischarging)
            {
                _disChargeStart = true;
                DeviceInfo.IsIpqmsDisReleased = false;
                DeviceInfo.IsNotAcceptedMeasuredData = true;
                DeviceInfo.LastDischargeKeyTime = cell.KeyTime;

                if (_bank.DischargeId != Guid.Empty)
                {
                    // 방전 Id를 그대로 입력.
                    _beforeIpqmsDischargeId = _bank.DischargeId;
                }
                // Rows carry _beforeIpqmsDischargeId. It equals the running id whenever the Bank
                // has one, and otherwise holds the last id kept.
                logCell.LogId = _beforeIpqmsDischargeId;
                rc.DisLogRepository.AddOrUpdate(logCell);
                BankDb.log.Info("[Dischage] save cell by SetCellValue : {0}", cell);
            }

            else
            {
                // After the discharge stops, rows keep being logged under the previous discharge
                // id until a cell numbered equal to the list size arrives. Example: with 24 cells
                // and a discharge ending mid-round, each cell up to 24 is logged, and cell 24 sets
                // IsIpqmsDisReleased so that later rounds are not logged.
                if (DeviceInfo.IsIpqmsDisReleased == false && _beforeIpqmsDischargeId != Guid.Empty)
                {
                   // 사고 방전 저장. 방전이 끊였으므로 방전이 되기전 마지막 셀의 하나 저장
                    logCell.KeyTime = DeviceInfo.LastDischargeKeyTime; 
                    logCell.LogId = _beforeIpqmsDischargeId;
                    rc.DisLogRepository.AddOrUpdate(logCell);
                    BankDb.log.Info("[DelaiedDischage] save cell by SetCellValue : {0}", cell);

                    if (cell.CellNo == _bank.CellList.Count)
                    {
                        DeviceInfo.IsIpqmsDisReleased = true;
                        DeviceInfo.SetDeviceState(DeviceState.NORMAL);
                        DeviceInfo.UpdateTime();
                    }
                }

            }
            #endregion

            // Modbus failures are swallowed here, so a publishing error does not interrupt the
            // method after the values have been stored and logged.
            if (signalMonitoringManager != null)
            {
                try
                {
                    signalMonitoringManager.UpdateCellVoltStatistic(Bank);
                    signalMonitoringManager.UpdateCellTempStatistic(Bank);
                    signalMonitoringManager.UpdateCellRegStatistic(Bank);

                    //글로벌 공통 
                    signalMonitoringManager.UpdateAlarmData(Bank);
                    //////글로벌 공통 
                    signalMonitoringManager.UpdateCellValue(Bank, cellNo, volt: volt.Value, resistance: resist.Value, temp: temp.Value);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Handles the cell value and the out-of-range ambient cell like SetCellValue2, but writes
        /// no discharge log rows. When dbUpdate is set and cellNo is 1 with DeviceInfo.UseRipple,
        /// the bank row also carries the ripple voltage and current arrays as text.
        /// </summary>
        public void SetCellValue3(int cellNo, Voltage volt, Resistance resist, Temperature temp, bool dbUpdate)
        {

            if (NumOfCells < cellNo)
            {
                if (_bank.BankInfo.AmbientTempCellNumber.GetValueOrDefault(0) == cellNo) // 셀을 확장장치의 온도를 재할당
                {
                    var ambienttemp = _bank.AmbientTemp;
                    ambienttemp.Value = temp.Value;
                    ambienttemp.Time = DateTime.Now;
                    ambienttemp.IsCellValue = true;
                    AmbientTemp = ambienttemp;
                }

                return;
            }
            var cells = _bank.CellList;

            UpdateListSize(cells, cellNo);
            var cell = cells[cellNo - 1];

            var beforeVolt = cell.Voltage;
            var beforeResist = cell.Resistance;
            var beforeTemp = cell.Temperature;

            CheckAlarmState(ref volt);
            CheckAlarmState(ref temp);
            var alarm = CheckAlarmState(ref resist);

            cell.Voltage = volt;
            cell.Resistance = resist;
            cell.Temperature = temp;

            cell.KeyTime = DeviceInfo.LastMeasuringResistanceTime;

            cell.UpdateTime = DateTime.Now;

            //글로벌 공통 
            var signalMonitoringManager = ServerContext.Instance.ModbusService;
            cell.BankId = Id;
            if (ApplyStateChange(beforeVolt, volt))
            {
                AlarmObserver.Instance.OnChangeCellVoltState(this, cell.CellNo, beforeVolt, volt);

                if (signalMonitoringManager != null)
                {
                    signalMonitoringManager.UpdateAlarmData(Bank);
                }
            }

            if (ApplyStateChange(beforeResist, resist))
            {
                AlarmObserver.Instance.OnChangeCellResistState(this, cell.CellNo, beforeResist, resist, alarm);
            }

            if (ApplyStateChange(beforeTemp, temp))
            {
                AlarmObserver.Instance.OnChangeCellTempState(this, cell.CellNo, beforeTemp, temp);
            }
            //////글로벌 공통 
            CalcCellVoltStatistic();
            CalcCellResistStatistic();
            CalcCellTempStatistic();

            IHistoryRepository histRepo = ServerContext.Instance.RepositoryContainer.HistoryRepository;
            if (dbUpdate)
            {

                if (cellNo == 1)
                {

                    string RippleVoltageBuffer = string.Empty;
                    string RippleCurrentBuffer = string.Empty;
                    // Each array is joined with commas using current-culture number formatting.
                    // The leading comma from the first Append is cut off with Substring(1); for
                    // example, {1.5, 2, 3} gives "1.5,2,3". The arrays start with 100 elements, so
                    // a non-null default array yields 100 values.
                    if( DeviceInfo.UseRipple == true )
                    {
                        if(RippleVoltage != null )
                        {
                            var argBuf = new StringBuilder();

                            foreach( var arg in RippleVoltage  )
                            {

                                argBuf.Append(string.Format(",{0}" , arg ));
                            }
                            if( argBuf.Length > 0 )
                            {
                                // The length test leaves the buffer empty for a zero-length array,
                                // where Substring(1) would otherwise throw.
                                RippleVoltageBuffer = argBuf.ToString().Substring(1);
                            }
                        }

                        if (RippleCurrent != null)
                        {
                            var argBuf = new StringBuilder();

                            foreach (var arg in RippleCurrent)
                            {

                                argBuf.Append(string.Format(",{0}", arg));
                            }
                            if (argBuf.Length > 0)
                            {
                                RippleCurrentBuffer = argBuf.ToString().Substring(1);
                            }
                        }
                    }

                    var bankData = new BankData
                    {
                        KeyTime = cell.KeyTime
                        , TotalVolt = BankDc.Voltage
                        , TotalCurrent = BankDc.Current
                        , AmbientTemp = AmbientTemp.Value
                        , BankId = Id
                        , Ripple = RippleAverage()
                        , RippleVoltage = RippleVoltageBuffer
                        , RippleCurrent = RippleCurrentBuffer
                    };
                    histRepo.AddOrUpdate(bankData);
                }
                log.Info("save cell by SetCellValue : {0}", cell);
                histRepo.AddOrUpdate(cell);
            }
            EEPSResistanceEMail(cell.BankId, cell.CellNo, cell.Resistance.Value);
            #region 가로운전

            LogCell logCell = new LogCell();
            logCell.Resistance = cell.Resistance;
            logCell.Voltage = cell.Voltage;
            logCell.Temperature = cell.Temperature;
            logCell.KeyTime = cell.KeyTime;
            logCell.CellNo = cell.CellNo;
            logCell.UpdateTime = cell.UpdateTime;
            logCell.LogId = _bank.DischargeId;

            #endregion

            if (signalMonitoringManager != null)
            {
                try
                {
                    signalMonitoringManager.UpdateCellVoltStatistic(Bank);
                    signalMonitoringManager.UpdateCellTempStatistic(Bank);
                    signalMonitoringManager.UpdateCellRegStatistic(Bank);

                    //글로벌 공통 
                    signalMonitoringManager.UpdateAlarmData(Bank);
                    //////글로벌 공통 
                    signalMonitoringManager.UpdateCellValue(Bank, cellNo, volt: volt.Value, resistance: resist.Value, temp: temp.Value);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Every alarm-standard setter follows the same order: stamp, store on AlarmStandards,
        /// persist, then publish. The timestamp is a Unix time taken from local DateTime.Now.
        /// Publishing is skipped when ModbusService is null, but storing and persisting have
        /// already happened.
        /// </summary>
        public void SetAlarmStandardOfDcVoltage(HighLowAlarmStandard value)
        {
            log.Warn("dcv 알람 변경");
            value.Timestamp = Pelbenix.Time.TimeConvert.UnixTimestampFromDateTime(DateTime.Now);
            AlarmStandards.DcVoltage = value;
            UpdateAlarmDb(AlarmStandardCode.DcVolt, value);

            var communicationManager = ServerContext.Instance.ModbusService;
            if (communicationManager == null)
            {
                return;
            }
            // Sends codes 6 and 7, the DC-voltage high and low entries of AlarmType.
            communicationManager.UpdateAlarmRef((int)AlarmType.DCVHigh, Bank);
            communicationManager.UpdateAlarmRef((int)AlarmType.DCVLow, Bank);
        }

        public void SetAlarmStandardOfDcCurrent(HighLowAlarmStandard value)
        {
            log.Warn("dci 알람 변경");
            value.Timestamp = Pelbenix.Time.TimeConvert.UnixTimestampFromDateTime(DateTime.Now);
            AlarmStandards.DcCurrent = value;
            UpdateAlarmDb(AlarmStandardCode.DcCurrent, value);

            var communicationManager = ServerContext.Instance.ModbusService;
            if (communicationManager == null)
            {
                return;
            }
            // Sends codes 8 and 9, the DC-current high and low entries of AlarmType.
            communicationManager.UpdateAlarmRef((int)AlarmType.DCCHigh, Bank);
            communicationManager.UpdateAlarmRef((int)AlarmType.DCCLow, Bank);
        }

        public void SetAlarmStandardOfCharge(DetectStandard value)
        {
            log.Warn("charge 알람 변경");
            value.Timestamp = Pelbenix.Time.TimeConvert.UnixTimestampFromDateTime(DateTime.Now);
            AlarmStandards.Charge = value;
            UpdateAlarmDb(AlarmStandardCode.Charge, value);

            var communicationManager = ServerContext.Instance.ModbusService;
            if (communicationManager == null)
            {
                return;
            }
            // Charge and discharge limits are published through their own ModbusService calls
            // rather than through UpdateAlarmRef codes.
            communicationManager.UpdateAlarmStandardOfCharge(Bank);
        }

        public void SetAlarmStandardOfDischarge(DetectStandard value)
        {
            log.Warn("discharge 알람 변경");
            value.Timestamp = Pelbenix.Time.TimeConvert.UnixTimestampFromDateTime(DateTime.Now);
            // The new Discharge limits take effect on the next BankDc reading, because both
            // discharge checks read Detect and Release from this object each time.
            AlarmStandards.Discharge = value;
            UpdateAlarmDb(AlarmStandardCode.DisCharge, value);

            var communicationManager = ServerContext.Instance.ModbusService;
            if (communicationManager == null)
            {
                return;
            }
            communicationManager.UpdateAlarmStandardOfDisCharge(Bank);
        }

        /// <summary>
        /// Ambient, siemens and equalizing-charge standards are only stored and persisted; they are
        /// not sent to ModbusService.
        /// </summary>
        public void SetAlarmStandardOfAmbientTemp(HighLowAlarmStandard value)
        {
            log.Warn("외부온도 알람 변경");
            value.Timestamp = Pelbenix.Time.TimeConvert.UnixTimestampFromDateTime(DateTime.Now);
            AlarmStandards.AmbientTemperature = value;
            UpdateAlarmDb(AlarmStandardCode.AmbientTemp, value);
        }

        public void SetAlarmStandardOfCellVoltage(HighLowAlarmStandard value)
        {
            log.Warn("cell volt 알람 변경");
            log.Trace("Set Alarm standard of Cell volt\n{0}", value);
            value.Timestamp = Pelbenix.Time.TimeConvert.UnixTimestampFromDateTime(DateTime.Now);
            AlarmStandards.CellVoltage = value;
            UpdateAlarmDb(AlarmStandardCode.CellVolt, value);

            var communicationManager = ServerContext.Instance.ModbusService;
            if (communicationManager == null)
            {
                return;
            }
            // Sends codes 0 and 1, the cell-voltage high and low entries of AlarmType.
            communicationManager.UpdateAlarmRef((int)AlarmType.CellHigh_Volt, Bank);
            communicationManager.UpdateAlarmRef((int)AlarmType.CellLow_Volt, Bank);
        }

        public void SetAlarmStandardOfCellTemp(HighLowAlarmStandard value)
        {
            log.Warn("cell temp 알람 변경");
            value.Timestamp = Pelbenix.Time.TimeConvert.UnixTimestampFromDateTime(DateTime.Now);
            AlarmStandards.CellTemperature = value;
            UpdateAlarmDb(AlarmStandardCode.CellTemp, value);

            var communicationManager = ServerContext.Instance.ModbusService;
            if (communicationManager == null)
            {
                return;
            }
            // Sends codes 2 and 3, the cell-temperature high and low entries of AlarmType.
            communicationManager.UpdateAlarmRef((int)AlarmType.CellHigh_Temp, Bank);
            communicationManager.UpdateAlarmRef((int)AlarmType.CellLow_Temp, Bank);
        }

        public void SetAlarmStandardOfCellResistance(ResistanceAlarmStandard value)
        {
            log.Warn("cell resistance 알람 변경");
            value.Timestamp = Pelbenix.Time.TimeConvert.UnixTimestampFromDateTime(DateTime.Now);
            AlarmStandards.CellResistance = value;
            UpdateAlarmDb(AlarmStandardCode.CellResist, value);

            var communicationManager = ServerContext.Instance.ModbusService;
            if (communicationManager == null)
            {
                return;
            }
            // Sends codes 4 and 5, and also sends the resistance reference through
            // UpdateCellReg_Ref.
            communicationManager.UpdateAlarmRef((int)AlarmType.CellHigh_Reg, Bank);
            communicationManager.UpdateAlarmRef((int)AlarmType.CellLow_Reg, Bank);
            communicationManager.UpdateCellReg_Ref(Bank);
        }

        public void SetAlarmStandardOfCellSiemens(SiemensAlarmStandard value)
        {
            log.Warn("cell siemens 알람 변경");
            value.Timestamp = Pelbenix.Time.TimeConvert.UnixTimestampFromDateTime(DateTime.Now);
            AlarmStandards.CellSiemens = value;
            UpdateAlarmDb(AlarmStandardCode.CellSiemens, value);
        }

        public void SetAlarmStandardOfNeedEqualizingCharge(LowAlarmStandard value)
        {
            value.Timestamp = Pelbenix.Time.TimeConvert.UnixTimestampFromDateTime(DateTime.Now);
            AlarmStandards.NeedEqualizingCharge = value;
            UpdateAlarmDb(AlarmStandardCode.NeedEqualizingCharge, value);
        }

        /// <summary>
        /// DeviceInfo applies the period before the repository persists that DeviceInfo.
        /// </summary>
        public void SetPeriod(int period)
        {
            DeviceInfo.SetPeriod(period);

            ServerContext.Instance.RepositoryContainer.InfoRepository.UpdatePeriod(DeviceInfo);
        }

        /// <summary>
        /// Copies only DeviceType and LinkInfo into the existing DeviceInfo. The event subscription
        /// is unchanged because the object itself is kept.
        /// </summary>
        public void SetLinkInfo(DeviceInfo info)
        {
            DeviceInfo.DeviceType = info.DeviceType;
            DeviceInfo.LinkInfo = info.LinkInfo;
            DeviceInfo.UpdateTime();

            ServerContext.Instance.RepositoryContainer.InfoRepository.UpdateLinkInfo(DeviceInfo);
        }

        /// <summary>
        /// Returns true only when the Oid changed and was persisted. The same value returns false
        /// without a repository write.
        /// </summary>
        public bool SetOid(int oid)
        {
            if (Bank.Oid != oid)
            {
                Bank.Oid = oid;
                ServerContext.Instance.RepositoryContainer.InfoRepository.Update(Bank);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each overload turns one standard into an AlarmStandardsDbItem keyed by this bank's id
        /// and the code. The static type of the value chooses the overload.
        /// </summary>
        private void UpdateAlarmDb(AlarmStandardCode code, HighLowAlarmStandard value)
        {
            var repo = ServerContext.Instance.RepositoryContainer.InfoRepository;
            var item = AlarmStandardsDbItem.Parse(Id, code, value);
            repo.Update(item);
        }

        private void UpdateAlarmDb(AlarmStandardCode code, ResistanceAlarmStandard value)
        {
            var repo = ServerContext.Instance.RepositoryContainer.InfoRepository;
            var item = AlarmStandardsDbItem.Parse(Id, code, value);
            repo.Update(item);
        }

        private void UpdateAlarmDb(AlarmStandardCode code, DetectStandard value)
        {
            var repo = ServerContext.Instance.RepositoryContainer.InfoRepository;
            var item = AlarmStandardsDbItem.Parse(Id, code, value);
            repo.Update(item);
        }

        private void UpdateAlarmDb(AlarmStandardCode code, SiemensAlarmStandard value)
        {
            var repo = ServerContext.Instance.RepositoryContainer.InfoRepository;
            var item = AlarmStandardsDbItem.Parse(Id, code, value);
            repo.Update(item);
        }

        private void UpdateAlarmDb(AlarmStandardCode code, LowAlarmStandard value)
        {
            var repo = ServerContext.Instance.RepositoryContainer.InfoRepository;
            var item = AlarmStandardsDbItem.Parse(Id, code, value);
            repo.Update(item);
        }

        /// <summary>
        /// Builds a fresh statistic from every cell voltage and replaces CellStatistic.CellVolt
        /// only when it differs, so its Time shows the last real change. It then drives the
        /// equalizing-charge flag from the lowest cell voltage. Example with LowOverLimit 2.0: a
        /// low of 1.95 sets the flag and adds the alarm, and a later low of 2.0 clears both. When
        /// the standard is disabled, a set flag is cleared.
        /// </summary>
        private void CalcCellVoltStatistic()
        {
            var cells = _bank.CellList;

            var statistic = new Statistic();
            statistic.Reset();

            foreach (var cell in cells)
            {
                statistic.AddValue(cell.CellNo, cell.Voltage.Value);
            }
            statistic.CalcAverage();

            if (statistic.Equals(CellStatistic.CellVolt) == false)
            {
                statistic.Time = DateTime.Now;
                CellStatistic.CellVolt = statistic;
            }

            // Equaliging Charge
            var standard = AlarmStandards.NeedEqualizingCharge;
            if (standard.IsEnable)
            {
                var limit = standard.LowOverLimit;
                if (Bank.NeedEqualizingCharge)
                {
                    // The flag clears only once the lowest cell is back at or above the limit, so
                    // a flagged bank stays flagged while any cell remains below it.
                    if (statistic.Low >= limit)
                    {
                        Bank.NeedEqualizingCharge = false;

                        IInfoRepository infoRepo;
                        if (ServerContext.Instance.TryGetInfoRepository(out infoRepo))
                        {
                            infoRepo.UpdateNeedEqualizingCharge(Bank);
                        }

                        AlarmObserver.Instance.BankAlarmDb.ClearNeedEqualizingChargeAlarm(Bank);
                    }
                }
                else if (statistic.Low < limit)
                {
                    Bank.NeedEqualizingCharge = true;
                    IInfoRepository infoRepo;
                    if (ServerContext.Instance.TryGetInfoRepository(out infoRepo))
                    {
                        infoRepo.UpdateNeedEqualizingCharge(Bank);
                        AlarmObserver.Instance.BankAlarmDb.AddBankEqualizingChargeAlarm(Bank);
                    }
                }
                
            }
            else
            {
                if (Bank.NeedEqualizingCharge)
                {
                    Bank.NeedEqualizingCharge = false;
                    IInfoRepository infoRepo;
                    if (ServerContext.Instance.TryGetInfoRepository(out infoRepo))
                    {
                        infoRepo.UpdateNeedEqualizingCharge(Bank);
                    }

                    AlarmObserver.Instance.BankAlarmDb.ClearNeedEqualizingChargeAlarm(Bank);
                }
            }
        }

        /// <summary>
        /// On each pass, the cell chosen by AmbientTempCellNumber also feeds AmbientTemp through
        /// its setter. Temperatures at or below -20 are left out of the statistic. For BQMS12L the
        /// average is given the count of cells above 0. Example with 25, 0 and -30: the statistic
        /// receives 25 and 0, and BQMS12L passes a count of 1.
        /// </summary>
        private void CalcCellTempStatistic()
        {
            var cells = _bank.CellList;

            var ncount = 0; 
            var statistic = new Statistic();
            statistic.Reset();

            foreach (var cell in cells)
            {
                var cellNo = cell.CellNo;
                double val;

                if (_bank.BankInfo.AmbientTempCellNumber.GetValueOrDefault(0) == cellNo) // 셀을 확장장치의 온도를 재할당
                {
                    var ambienttemp = _bank.AmbientTemp;
                    ambienttemp.Value = cell.Temperature.Value;
                    ambienttemp.Time = DateTime.Now;
                    ambienttemp.IsCellValue = true;
                    AmbientTemp = ambienttemp;
                }

                val = cell.Temperature.Value;

                if (cell.Temperature.Value > 0)
                {
                    ncount++;
                }

                // -20 is the same bound below which CheckAlarmState skips classifying a cell
                // temperature.
                if (val > -20d)
                {
                    statistic.AddValue(cellNo, val);
                }
            }

            if (_bank.DeviceInfo.DeviceType == DeviceType.BQMS12L)
            {
                statistic.CalcAverage(ncount);
            }
            else
            {
                statistic.CalcAverage();
            }

            if (statistic.Equals(CellStatistic.CellTemp) == false)
            {
                statistic.Time = DateTime.Now;
                CellStatistic.CellTemp = statistic;
            }
        }

        /// <summary>
        /// Values of 100 or more are left out of the statistic, the same bound that CheckAlarmState
        /// treats as failure; zero is included. Example: 0.5, 150 and 0.6 contribute 0.5 and 0.6.
        /// </summary>
        private void CalcCellResistStatistic()
        {
            var cells = _bank.CellList;

            var statistic = new Statistic();
            statistic.Reset();

            foreach (var cell in cells)
            {
                var cellNo = cell.CellNo;
                var val = cell.Resistance.Value;

                if (val < 100)
                {
                    statistic.AddValue(cellNo, val);
                }
            }

            statistic.CalcAverage();

            if (statistic.Equals(CellStatistic.CellResistance) == false)
            {
                statistic.Time = DateTime.Now;
                CellStatistic.CellResistance = statistic;
            }
        }

        #endregion


        #region Threshold Value Check

        /// <summary>
        /// Bands are tested from high to low: high over, high warning, low over, low warning.
        /// Example with HighOver 58, HighWarn 56, LowWarn 48 and LowOver 46: 57 gives HIGH_WARN, 47
        /// gives LOW_WARN and 45 gives LOW_OVER. Values inside the range keep their incoming state,
        /// and a null AlarmStandards leaves both states untouched.
        /// </summary>
        private void CheckAlarmState(ref BankDc value)
        {
            if (AlarmStandards == null)
            {
                return;
            }

            var standardDcVolt = AlarmStandards.DcVoltage;
            if (standardDcVolt.IsEnable)
            {
                var val = value.Voltage;

                if (val >= standardDcVolt.HighOverLimit)
                {
                    value.VoltState = HighLowState.HIGH_OVER;
                }
                else if (val >= standardDcVolt.HighWarningLimit)
                {
                    value.VoltState = HighLowState.HIGH_WARN;
                }
                else if (val <= standardDcVolt.LowOverLimit)
                {
                    value.VoltState = HighLowState.LOW_OVER;
                }
                else if (val <= standardDcVolt.LowWarningLimit)
                {
                    value.VoltState = HighLowState.LOW_WARN;
                }
            }

            var standardDcCurr = AlarmStandards.DcCurrent;
            if (standardDcCurr.IsEnable)
            {
                var val = value.Current;

                if (val >= standardDcCurr.HighOverLimit)
                {
                    value.CurrState = HighLowState.HIGH_OVER;
                }
                else if (val >= standardDcCurr.HighWarningLimit)
                {
                    value.CurrState = HighLowState.HIGH_WARN;
                }
                else if (val <= standardDcCurr.LowOverLimit)
                {
                    value.CurrState = HighLowState.LOW_OVER;
                }
                else if (val <= standardDcCurr.LowWarningLimit)
                {
                    value.CurrState = HighLowState.LOW_WARN;
                }
            }
        }

        /// <summary>
        /// Same band order as the DC check, but a value inside the range is set to NORMAL.
        /// </summary>
        private void CheckAlarmState(ref AmbientTemp value)
        {
            if (AlarmStandards == null)
            {
                return;
            }

            var standard = AlarmStandards.AmbientTemperature;
            if (standard.IsEnable)
            {
                var val = value.Value;

                if (val >= standard.HighOverLimit)
                {
                    value.State = HighLowState.HIGH_OVER;
                }
                else if (val >= standard.HighWarningLimit)
                {
                    value.State = HighLowState.HIGH_WARN;
                }
                else if (val <= standard.LowOverLimit)
                {
                    value.State = HighLowState.LOW_OVER;
                }
                else if (val <= standard.LowWarningLimit)
                {
                    value.State = HighLowState.LOW_WARN;
                }
                else
                {
                    value.State = HighLowState.NORMAL;
                }
            }
        }

        /// <summary>
        /// Same band order. A value inside the range keeps the state it arrived with.
        /// </summary>
        private void CheckAlarmState(ref Voltage value)
        {
            if (AlarmStandards == null)
            {
                return;
            }

            var standard = AlarmStandards.CellVoltage;
            if (standard.IsEnable)
            {
                var val = value.Value;

                if (val >= standard.HighOverLimit)
                {
                    value.State = HighLowState.HIGH_OVER;
                }
                else if (val >= standard.HighWarningLimit)
                {
                    value.State = HighLowState.HIGH_WARN;
                }
                else if (val <= standard.LowOverLimit)
                {
                    value.State = HighLowState.LOW_OVER;
                }
                else if (val <= standard.LowWarningLimit)
                {
                    value.State = HighLowState.LOW_WARN;
                }
            }
        }

        private void CheckAlarmState(ref Temperature value)
        {
            if (AlarmStandards == null)
            {
                return;
            }

            var standard = AlarmStandards.CellTemperature;
            if (standard.IsEnable)
            {
                var val = value.Value;

                // Temperatures at or below -20 return before any band test, so they keep their
                // incoming state.
                if (val <= -20d)
                {
                    return;
                }

                if (val >= standard.HighOverLimit)
                {
                    value.State = HighLowState.HIGH_OVER;
                }
                else if (val >= standard.HighWarningLimit)
                {
                    value.State = HighLowState.HIGH_WARN;
                }
                else if (val <= standard.LowOverLimit)
                {
                    value.State = HighLowState.LOW_OVER;
                }
                else if (val <= standard.LowWarningLimit)
                {
                    value.State = HighLowState.LOW_WARN;
                }
            }
        }

        /// <summary>
        /// When the siemens standard is enabled it takes precedence and the resistance limits are
        /// not evaluated. Without a siemens reference it returns true and sets no state. Siemens is
        /// bad when low: at or below FailLimit is FAIL, at or below WarnLimit is WARNING. The
        /// return value reports only whether the siemens standard was in force.
        /// </summary>
        private bool CheckAlarmState(ref Resistance value)
        {
            if (AlarmStandards == null)
            {
                return false;
            }

            var siemes = AlarmStandards.CellSiemens;
            if (siemes.IsEnable)
            {
                if (!siemes.HasSiemensRef)
                {
                    return true;
                }

                var val = value.Siemens;

                if (val <= siemes.FailLimit)
                {
                    value.State = State.FAIL;
                }
                else if (val <= siemes.WarnLimit)
                {
                    value.State = State.WARNING;
                }
                return true;
            }

            var resist = AlarmStandards.CellResistance;
            if (resist.IsEnable)
            {
                var val = value.Value;


                // Resistance is bad when high. Example with FailLimit 1.2 and WarnLimit 0.9: 1.0
                // gives WARNING, 1.5 gives FAIL, and both 0 and 120 give FAIL through this first
                // test.
                if (val >= 100 || val == 0)
                {
                    value.State = State.FAIL;
                    return false;
                } 
                else if (val >= resist.FailLimit)
                {
                    value.State = State.FAIL;
                }
                else if (val >= resist.WarnLimit)
                {
                    value.State = State.WARNING;
                }
            }
            return false;
        }

        /// <summary>
        /// The Client_0 program type sends nothing. A reading at or above 100, FailLimit or
        /// WarnLimit asks the repository to raise a per-cell counter, and mail goes out only when
        /// it returns exactly 3, so repeated high readings do not resend. A reading below all three
        /// calls UpdateResistanceAlarmCount with 0 and sends a clear mail when the returned count
        /// is 3 or more.
        /// </summary>
        public void EEPSResistanceEMail(Guid bankId, int cellNumber, double resistance)
        {
            try
            {
                if (Definitions.ProgramType == Definitions.eProgramType.Client_0)
                {
                    //이메일 발송 하지 않음..
                    return;
                }

                ResistanceAlarmStandard standardResist = AlarmStandards.CellResistance;
                if (standardResist.IsEnable == false)
                {
                    return;
                }
                IHistoryRepository histRepo = ServerContext.Instance.RepositoryContainer.HistoryRepository;

                if (resistance >= 100 || resistance >= standardResist.FailLimit || resistance >= standardResist.WarnLimit)
                {
                    if (histRepo.GetUpdateResistanceAlarmCountPlus(bankId, cellNumber) == 3)
                    {
                        string content = string.Format("System : {0}<br/>\r\nCell : {1}<br/>\r\nAlarm status : Internal resistance Alarm<br/>\r\nMeasured value : {2}<br/>\r\nWarning Limit value : {3}<br/>\r\nFail Limit value : {4}<br/>", Bank.Name, cellNumber.ToString(), resistance, standardResist.WarnLimit, standardResist.FailLimit);

                        AlarmObserver.Instance.SendEmail(content);
                    }
                    return;
                }

                if (histRepo.UpdateResistanceAlarmCount(bankId, cellNumber, 0) >= 3)
                {
                    string content = string.Format("System : {0}<br/>\r\nCell : {1}<br/>\r\nAlarm status : Internal resistance Clear<br/>\r\nMeasured value : {2}<br/>\r\nWarning Limit value : {3}<br/>\r\nFail Limit value : {4}<br/>", Bank.Name, cellNumber.ToString(), resistance, standardResist.WarnLimit, standardResist.FailLimit);

                    AlarmObserver.Instance.SendEmail(content);
                }
            }
            catch (Exception err)
            {
                // Repository and mail failures are written to the console and not rethrown, so the
                // calling measurement update continues.
                Console.WriteLine(err.Message);
            }
        }
        #endregion


        #region Lazy

        public void CheckNeedEqualizing()
        {
            if (AlarmStandards == null)
            {
                return;
            }

            var limit = AlarmStandards.NeedEqualizingCharge;
            if (limit.IsEnable)
            {
                var val = limit.LowOverLimit;
            }
        }
        #endregion


        #region Notify

        /// <summary>
        /// Returns false when neither the voltage nor the current state changed. Otherwise the
        /// counter for the old band is decreased and the counter for the new band increased.
        /// Example: voltage moving from HIGH_WARN to HIGH_OVER calls DecreaseHighWarning and
        /// IncreaseHighOver and leaves the current counters alone. Only the quantity that changed
        /// gets TimeToNow.
        /// </summary>
        private bool ApplyStateChange(BankDc oldV, BankDc newV)
        {
            if (oldV.VoltState == newV.VoltState && oldV.CurrState == newV.CurrState)
            {
                return false;
            }

            var summary = AlarmSummary;
            if (summary == null)
            {
                return true;
            }

            

            if (oldV.VoltState != newV.VoltState)
            {
                var volt = summary.DcVoltage;
                switch (oldV.VoltState)
                {
                    case HighLowState.HIGH_OVER:
                        volt.DecreaseHighOver();
                        break;
                    case HighLowState.HIGH_WARN:
                        volt.DecreaseHighWarning();
                        break;
                    case HighLowState.LOW_OVER:
                        volt.DecreaseLowOver();
                        break;
                    case HighLowState.LOW_WARN:
                        volt.DecreaseLowWarning();
                        break;
                }
                switch (newV.VoltState)
                {
                    case HighLowState.HIGH_OVER:
                        volt.IncreaseHighOver();
                        break;
                    case HighLowState.HIGH_WARN:
                        volt.IncreaseHighWarning();
                        break;
                    case HighLowState.LOW_OVER:
                        volt.IncreaseLowOver();
                        break;
                    case HighLowState.LOW_WARN:
                        volt.IncreaseLowWarning();
                        break;
                }

                volt.TimeToNow();
            }

            if (oldV.CurrState != newV.CurrState)
            {
                var curr = summary.DcCurrent;
                switch (oldV.CurrState)
                {
                    case HighLowState.HIGH_OVER:
                        curr.DecreaseHighOver();
                        break;
                    case HighLowState.HIGH_WARN:
                        curr.DecreaseHighWarning();
                        break;
                    case HighLowState.LOW_OVER:
                        curr.DecreaseLowOver();
                        break;
                    case HighLowState.LOW_WARN:
                        curr.DecreaseLowWarning();
                        break;
                }
                switch (newV.CurrState)
                {
                    case HighLowState.HIGH_OVER:
                        curr.IncreaseHighOver();
                        break;
                    case HighLowState.HIGH_WARN:
                        curr.IncreaseHighWarning();
                        break;
                    case HighLowState.LOW_OVER:
                        curr.IncreaseLowOver();
                        break;
                    case HighLowState.LOW_WARN:
                        curr.IncreaseLowWarning();
                        break;
                }

                curr.TimeToNow();
            }

            return true;
        }

        /// <summary>
        /// Same counting as the DC overload for one state. Because the ambient classifier assigns
        /// NORMAL, leaving a band decrements it without incrementing any other.
        /// </summary>
        private bool ApplyStateChange(AmbientTemp oldV, AmbientTemp newV)
        {
            if (oldV.State == newV.State)
            {
                return false;
            }

            var summary = AlarmSummary;
            if (summary == null)
            {
                return true;
            }

            var temp = summary.AmbientTemperature;
            switch (oldV.State)
            {
                case HighLowState.HIGH_OVER:
                    temp.DecreaseHighOver();
                    break;
                case HighLowState.HIGH_WARN:
                    temp.DecreaseHighWarning();
                    break;
                case HighLowState.LOW_OVER:
                    temp.DecreaseLowOver();
                    break;
                case HighLowState.LOW_WARN:
                    temp.DecreaseLowWarning();
                    break;
            }
            switch (newV.State)
            {
                case HighLowState.HIGH_OVER:
                    temp.IncreaseHighOver();
                    break;
                case HighLowState.HIGH_WARN:
                    temp.IncreaseHighWarning();
                    break;
                case HighLowState.LOW_OVER:
                    temp.IncreaseLowOver();
                    break;
                case HighLowState.LOW_WARN:
                    temp.IncreaseLowWarning();
                    break;
            }

            temp.TimeToNow();

            return true;
        }

        /// <summary>
        /// The summary test comes first, so a null summary returns true even for a null new value.
        /// A null old value is treated as an initial state: only the new band is counted. For
        /// example, a first LOW_WARN reading increments the low-warning count and returns true.
        /// </summary>
        private bool ApplyStateChange(Voltage oldV, Voltage newV)
        {
            var summary = AlarmSummary;
            if (summary == null)
            {
                return true;
            }

            if (newV == null)
            {
                return false;
            }

            var volt = summary.CellVolt;

            // oldV 가 null => 초기상태
            if (oldV != null)
            {
                if (oldV.State == newV.State)
                {
                    return false;
                }

                switch (oldV.State)
                {
                    case HighLowState.HIGH_OVER:
                        volt.DecreaseHighOver();
                        break;
                    case HighLowState.HIGH_WARN:
                        volt.DecreaseHighWarning();
                        break;
                    case HighLowState.LOW_OVER:
                        volt.DecreaseLowOver();
                        break;
                    case HighLowState.LOW_WARN:
                        volt.DecreaseLowWarning();
                        break;
                }
            }

            switch (newV.State)
            {
                case HighLowState.HIGH_OVER:
                    volt.IncreaseHighOver();
                    break;
                case HighLowState.HIGH_WARN:
                    volt.IncreaseHighWarning();
                    break;
                case HighLowState.LOW_OVER:
                    volt.IncreaseLowOver();
                    break;
                case HighLowState.LOW_WARN:
                    volt.IncreaseLowWarning();
                    break;
            }

            volt.TimeToNow();

            return true;
        }

        /// <summary>
        /// Same rules as the voltage overload, applied to the cell-temperature counters.
        /// </summary>
        private bool ApplyStateChange(Temperature oldV, Temperature newV)
        {
            var summary = AlarmSummary;
            if (summary == null)
            {
                return true;
            }

            if (newV == null)
            {
                return false;
            }

            var temp = summary.CellTemp;

            // oldV 가 null => 초기상태
            if (oldV != null)
            {
                if (oldV.State == newV.State)
                {
                    return false;
                }

                switch (oldV.State)
                {
                    case HighLowState.HIGH_OVER:
                        temp.DecreaseHighOver();
                        break;
                    case HighLowState.HIGH_WARN:
                        temp.DecreaseHighWarning();
                        break;
                    case HighLowState.LOW_OVER:
                        temp.DecreaseLowOver();
                        break;
                    case HighLowState.LOW_WARN:
                        temp.DecreaseLowWarning();
                        break;
                }
            }

            switch (newV.State)
            {
                case HighLowState.HIGH_OVER:
                    temp.IncreaseHighOver();
                    break;
                case HighLowState.HIGH_WARN:
                    temp.IncreaseHighWarning();
                    break;
                case HighLowState.LOW_OVER:
                    temp.IncreaseLowOver();
                    break;
                case HighLowState.LOW_WARN:
                    temp.IncreaseLowWarning();
                    break;
            }

            temp.TimeToNow();

            return true;
        }

        /// <summary>
        /// Only WARNING and FAIL are counted; FAIL maps to the over counter. As with voltage, a
        /// null old value counts only the new state.
        /// </summary>
        private bool ApplyStateChange(Resistance oldV, Resistance newV)
        {
            var summary = AlarmSummary;
            if (summary == null)
            {
                return true;
            }

            if (newV == null)
            {
                return false;
            }

            var reg = summary.CellResistance;

            // oldV 가 null => 초기상태
            if (oldV != null)
            {
                if (oldV.State == newV.State)
                {
                    return false;
                }

                switch (oldV.State)
                {
                    case State.WARNING:
                        reg.DecreaseWarning();
                        break;
                    case State.FAIL:
                        reg.DecreaseOver();
                        break;
                }
            }

            switch (newV.State)
            {
                case State.WARNING:
                    reg.IncreaseWarning();
                    break;
                case State.FAIL:
                    reg.IncreaseOver();
                    break;
            }

            reg.TimeToNow();

            return true;
        }
        #endregion

        #region Field
        private DateTime DislastKeyTime = DateTime.MinValue;

        #region RiIn
        /// <summary>
        /// The ripple arrays are public and start at 100 elements. Nothing in this class writes
        /// their elements; SetCellValue3 reads them when DeviceInfo.UseRipple is set.
        /// </summary>
        public double[] RippleVoltage = new double[100];
        public double[] RippleCurrent = new double[100];
        #endregion

        #region DbQ

        private object DischargeIdLock = new object();
        /// <summary>
        /// Guards changes to _bqmsCheckCount in SetCellResistance.
        /// </summary>
        private object _bqmsCheckCountLock = new object();

        /// <summary>
        /// Last discharge id seen on the non-IPQMS paths. It is updated whenever a running id is
        /// present and used when the Bank's id is already empty.
        /// </summary>
        private  Guid _beforebqmsDischageId = Guid.Empty;

        /// <summary>
        /// Last discharge id for the IPQMS paths. CheckIpqmsDiscarging sets it at the end of a
        /// discharge, and SetCellValue2 sets it whenever a running id is present.
        /// </summary>
        private  Guid _beforeIpqmsDischargeId = Guid.Empty;
        /// <summary>
        /// Recent BankDc readings keyed by their ticks. The BankDc setter adds each reading and
        /// prunes anything older than 59 seconds, and ToBankDcList reads it.
        /// </summary>
        private readonly ConcurrentDictionary<long, BankDc> _dcList = new ConcurrentDictionary<long, BankDc>();
        #endregion
        #endregion
    }
}
