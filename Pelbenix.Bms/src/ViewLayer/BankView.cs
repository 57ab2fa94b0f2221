/*
 * Wraps a domain Bank for the UI: getters read through to the Bank, and most setters write to it
 * and then raise a matching Update event so views can refresh. The DeviceInfo setter and
 * SetMonitorState also raise UpdateOnlineOffline when the monitor state changes, and the DryIo
 * setter rebuilds the dry-contact table before it notifies. SetBankDcList sorts a batch of DC
 * readings by time, records the newest time and raises UpdateBankDcList, but does not store the
 * list in the Bank. The proxy properties hold caller-owned data next to the bank.
 */
using NLog;
using System;
using System.Collections.Generic;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Bms.ViewLayer
{
    public class BankView : IBankWrapper
    {
        #region [delegate] ---------------------------------------
        public delegate void StringHandler(BankView bankView, string value);
        public delegate void BankInfoHandler(BankView bankView, BankInfo value);
        public delegate void DeviceInfoHandler(BankView bankView, DeviceInfo value);
        public delegate void AlarmSummaryHandler(BankView bankView, AlarmSummary value);
        public delegate void CellStatisticHandler(BankView bankView, CellStatistic value);
        public delegate void DryContactHandler(BankView bankView, DryIo value);
        public delegate void BankDcHandler(BankView bankView, BankDc value);
        public delegate void BankDcListHandler(BankView bankView, List<BankDc> value);
        public delegate void AmbientTempHandler(BankView bankView, AmbientTemp value);
        public delegate void AlarmStandardsHandler(BankView bankView, AlarmStandards value);
        public delegate void CellListHandler(BankView bankView, List<Cell> value);
        public delegate void ExternalSettingHandler(BankView bankView, List<ExternalSetting> value);
        #endregion

        #region [field] ------------------------------------------
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        #endregion

        #region [private filed] ----------------------------------

        /// <summary>
        /// The bank is fixed for the life of the view and is the only store for the wrapped values,
        /// so changes made to it elsewhere show through the getters but raise no events.
        /// </summary>
        private readonly Bank _bank;

        #endregion

        #region [event] ------------------------------------------
        public event StringHandler UpdateName;
        public event BankDcHandler UpdateBankDc;
        public event BankDcListHandler UpdateBankDcList;
        public event AmbientTempHandler UpdateAmbientTemp;
        public event AlarmStandardsHandler UpdateAlarmStandards;
        public event CellListHandler UpdateCellList;
        public event BankInfoHandler UpdateBankInfo;
        public event DeviceInfoHandler UpdateDeviceInfo;
        public event AlarmSummaryHandler UpdateAlarmSummary;
        public event CellStatisticHandler UpdateCellStatistic;
        public event DryContactHandler UpdateDryIo;
        public event EventHandler UpdateOnlineOffline;
        #endregion

        #region [public property] --------------------------------
        public Bank Bank
        {
            get
            {
                return _bank;
            }
        }
        #endregion

        #region [public method] ----------------------------------
        #region [コンストラクタ]
        /// <summary>
        /// There is no null check here; with a null bank every member that reads through it throws
        /// NullReferenceException.
        /// </summary>
        public BankView(Bank bank)
        {
            _bank = bank;
        }
        #endregion

        public Guid Id
        {
            get
            {
                return _bank.Id;
            }
        }
        public string Name
        {
            get
            {
                return _bank.Name;
            }
            set
            {
                _bank.Name = value;

                // Events fire after the Bank is updated, so a handler that reads back through the
                // view sees the new value.
                if (UpdateName != null)
                {
                    UpdateName(this, value);
                }
            }
        }
        public int NumOfCells
        {
            get
            {
                return _bank.NumOfCells;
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
                _bank.BankInfo = value;

                if (UpdateBankInfo != null)
                {
                    UpdateBankInfo(this, value);
                }
            }
        }
        public DeviceInfo DeviceInfo
        {
            get
            {
                return _bank.DeviceInfo;
            }
            set
            {
                // Captured before the assignment so the new state can be compared; a null previous
                // DeviceInfo counts as a change and raises UpdateOnlineOffline. The new value must
                // not be null, since its MonitorState is read.
                var oldMonitorState = _bank.DeviceInfo?.MonitorState;
                _bank.DeviceInfo = value;

                // UpdateOnlineOffline is raised before UpdateDeviceInfo, so online/offline
                // handlers run first.
                if (oldMonitorState != value.MonitorState)
                {
                    // 監視状態が変化したら、通知
                    UpdateOnlineOffline?.Invoke(this, new EventArgs());
                }

                if (UpdateDeviceInfo != null)
                {
                    UpdateDeviceInfo(this, value);
                }
            }
        }
        public void SetMonitorState(MonitorState monitorState)
        {
            // DeviceInfo must already be set; only the monitor state on the existing DeviceInfo
            // changes, and UpdateOnlineOffline is raised but UpdateDeviceInfo is not.
            if (_bank.DeviceInfo.MonitorState != monitorState)
            {
                // 監視状態が変更になったら
                _bank.DeviceInfo.MonitorState = monitorState;
                UpdateOnlineOffline?.Invoke(this, new EventArgs());
            }
        }
        public AlarmSummary AlarmSummary
        {
            get
            {
                return _bank.AlarmSummary;
            }
            set
            {
                _bank.AlarmSummary = value;

                if (UpdateAlarmSummary != null)
                {
                    UpdateAlarmSummary(this, value);
                }
            }
        }
        public DryIo DryIo
        {
            get
            {
                return _bank.DryIo;
            }
            set
            {
                _bank.DryIo = value;
                // UpdateDry rebuilds the dry table on the DryIo read back from the Bank before it
                // raises UpdateDryIo.
                UpdateDry();
            }
        }
        public CellStatistic CellStatistic
        {
            get
            {
                return _bank.CellStatistic;
            }
            set
            {
                _bank.CellStatistic = value;

                if (UpdateCellStatistic != null)
                {
                    UpdateCellStatistic(this, value);
                }
            }
        }
        public BankDc BankDc
        {
            get
            {
                return _bank.BankDc;
            }
            set
            {
                _bank.BankDc = value;

                if (UpdateBankDc != null)
                {
                    UpdateBankDc(this, value);
                }
            }
        }
        public void SetBankDcList(List<BankDc> value)
        {
            // An empty list returns early: there is no sort, no time update and no event.
            if (value.Count == 0)
            {
                return;
            }

            // Sorts the caller's list in place with the oldest Ticks first, so the last element is
            // the newest; e.g. Ticks 30, 10, 20 become 10, 20, 30, and LastBankDcListTime takes
            // the Time of the entry with Ticks 30.
            value.Sort((dc, bankDc) =>
            {
                return dc.Ticks > bankDc.Ticks ? 1 : dc.Ticks == bankDc.Ticks ? 0 : -1;
            });

            LastBankDcListTime = value[value.Count - 1].Time;

            if (UpdateBankDcList != null)
            {
                UpdateBankDcList(this, value);
            }
        }
        public AmbientTemp AmbientTemp
        {
            get
            {
                return _bank.AmbientTemp;
            }
            set
            {
                _bank.AmbientTemp = value;

                if (UpdateAmbientTemp != null)
                {
                    UpdateAmbientTemp(this, value);
                }
            }
        }
        /// <summary>
        /// Unlike most properties, setting Path, and likewise SiteId and NeedEqualizingCharge,
        /// raises no event.
        /// </summary>
        public string Path
        {
            get
            {
                return _bank.Path;
            }
            set
            {
                _bank.Path = value;
            }
        }
        public List<Cell> CellList
        {
            get
            {
                return _bank.CellList;
            }
            set
            {
                _bank.CellList = value;

                if (UpdateCellList != null)
                {
                    UpdateCellList(this, value);
                }
            }
        }
        public AlarmStandards AlarmStandards
        {
            get
            {
                return _bank.AlarmStandards;
            }
            set
            {
                _bank.AlarmStandards = value;

                if (UpdateAlarmStandards != null)
                {
                    UpdateAlarmStandards(this, value);
                }
            }
        }
        /// <summary>
        /// The view only reads State from the Bank; it has no setter and no event.
        /// </summary>
        public State State
        {
            get
            {
                return _bank.State;
            }
        }
        public Guid SiteId
        {
            get
            {
                return _bank.SiteId;
            }
            set
            {
                _bank.SiteId = value;
            }
        }
        /// <summary>
        /// 均等充電が要求されているかどうか
        /// </summary>
        public bool NeedEqualizingCharge
        {
            get
            {
                return _bank.NeedEqualizingCharge;
            }
            set
            {
                _bank.NeedEqualizingCharge = value;
            }
        }
        #endregion

        #region [private method] ---------------------------------
        /// <summary>
        /// Used by the DryIo setter so that UpdateDryIo handlers receive a DryIo whose table
        /// MakeDryTableFromDry has just rebuilt.
        /// </summary>
        private void UpdateDry()
        {
            DryIo.MakeDryTableFromDry();

            UpdateDryIo?.Invoke(this, DryIo);
        }
        #endregion

        #region プロキシユーザー向け処理
        /// <summary>
        /// プロキシユーザーID
        /// </summary>
        public Guid ProxId { get; set; }

        /// <summary>
        /// プロキシユーザーが任意に使えるフィールド
        /// </summary>
        public object ProxyTag { get; set; }

        /// <summary>
        /// Set by SetBankDcList to the Time of the newest entry in the last non-empty batch.
        /// </summary>
        public DateTime LastBankDcListTime { get; set; }

        public DateTime LastCellUpdateTime { get; set; }

        #endregion

        /// <summary>
        /// パワーフローに表示するときに利用する連続性に関する判断
        /// </summary>
        public bool IsContinuity
        {
            get
            {
                // True when the DC voltage has not fallen below the low warning limit; e.g. with
                // LowWarningLimit 48.0, a voltage of 48.0 counts as continuous and 47.9 does not.
                return BankDc.Voltage >= AlarmStandards.DcVoltage.LowWarningLimit;
            }
        }
    }
}
