/*
 * Keeps one proxy per BQMS device id and turns the proxy's events into bank data updates, dry
 * contact and LED output commands, and external alarm history. When a linker connects, BindLinker
 * creates or reuses the proxy, attaches the handlers once, binds the linker and sender, and asks
 * the device for its id information. Each handler finds the bank through TryGetBankDa, stores the
 * readings, and compares the bank's alarm summary with the output bits. It sends new outputs only
 * when a bit differs. DoRun is a periodic pass that marks proxies online or offline, sends resets
 * and polls settings. The server's RemoveDevice event takes proxies out of the shared container
 * and releases them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Autofac;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;
using static Pelbenix.Bms.Domain.DryIo;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Linkers;
using Pelbenix.Module.LinkService.Bqms;
using Pelbenix.Module.LinkService.Bqms.Model;
using Pelbenix.Module.LinkService.Bqms.Proxy;

namespace LorraVan.Device
{
    class BqmsProxyService
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private readonly IComponentContext _container;
        private readonly IBqmsLinkService _linkService;
        private readonly IBqmsProxyContainer _proxyContainer;
        private readonly ServerContext _serverContext;
        /// <summary>
        /// Taken around SetCellResistance2 so that concurrent resistance events never update the
        /// bank at the same time.
        /// </summary>
        private object lockSetCellResistance2 = new object();

        public BqmsProxyService(IComponentContext container)
        {
            _container = container;
            _serverContext = container.Resolve<ServerContext>();
            // The handler reads _proxyContainer only when the event fires, not when it is
            // subscribed here.
            _serverContext.RemoveDevice += (context, id) =>
            {
                if (_proxyContainer.Remove(id, out var bqmsProxy))
                {
                    bqmsProxy.Release();
                }
            };
            _proxyContainer = new BqmsProxyContainer();
            var proxyProcessor = new BqmsProxyProcessor(container, _proxyContainer);
            _linkService = new BqmsLinkService(container, proxyProcessor, "");
        }

        /// <summary>
        /// A proxy is reused when one already exists for the device id, so a reconnect binds the
        /// new linker to the same proxy, its data and its handlers.
        /// </summary>
        public void BindLinker(ILinker linker, DeviceInfo deviceInfo)
        {
            // 컨테이너에서 프락시를 얻는다.
            if (!_proxyContainer.TryGet(deviceInfo.Id, out var proxy))
            {
                proxy = new BqmsProxy(deviceInfo);
                _proxyContainer.Add(proxy);

                // Handlers are attached once, when the proxy is made.
                ResistEvents(proxy);
            }

            // 프락시에 링커 붙인다.
            proxy.BindLinker(linker);
            proxy.BindSender(_linkService.Sender);
            // The proxy's sender comes from the link service, and the linker is registered with
            // that same service, so both sides of the link go through one service.
            _linkService.Add(linker);

            // 링커를 통해 장치 정보를 요청한다.
            Thread.Sleep(3000);
            // The sleep above blocks the calling thread for 3 seconds on every bind, including a
            // rebind of an existing proxy, before the id information is requested.
            proxy.RequestGetIdInfo();
        }

        /// <summary>
        /// Returns false only when no proxy has the id; true means the measurement was reserved on
        /// the proxy, not that it has finished. DoRun reserves with true instead of false.
        /// </summary>
        public bool RequestMeasuringResistance(Guid proxyId)
        {
            if (!_proxyContainer.TryGet(proxyId, out var bqmsProxy))
            {
                return false;
            }

            bqmsProxy.ReserveRequestMeasuringResistance(false);

            return true;
        }

        public bool RequestReset(Guid proxyId)
        {
            if (!_proxyContainer.TryGet(proxyId, out var bqmsProxy))
            {
                return false;
            }

            bqmsProxy.RequestReset();

            return true;
        }

        public bool RequestSetIrPeriodV2(Guid proxyId, int period)
        {
            if (!_proxyContainer.TryGet(proxyId, out var bqmsProxy))
            {
                return false;
            }

            // Sends 1 and the period; DoRun's periodic poll for V2.1 devices calls the same method
            // with 0, 0.
            bqmsProxy.RequestIrPeriodSet(1, period);

            return true;
        }

        #region Event Resist

        /// <summary>
        /// Called only from BindLinker when a proxy is first created, so each proxy gets each
        /// handler once. Nothing here ever detaches them.
        /// </summary>
        private void ResistEvents(BqmsProxy bqmsProxy)
        {
            bqmsProxy.StringVcChanged += BqmsProxyOnStringVcChanged;
            bqmsProxy.CellVoltChanged += BqmsProxyOnCellVoltChanged;
            bqmsProxy.CellTempChanged += BqmsProxyOnCellTempChanged;
            bqmsProxy.CellResistanceChanged += BqmsProxyOnCellResistanceChanged;
            bqmsProxy.ModuleCountChanged += BqmsProxyOnModuleCountChanged;
            bqmsProxy.ChannelChanged += BqmsProxyOnChannelChanged;
            bqmsProxy.InputSignalChanged += BqmsProxyOnInputSignalChanged;
            bqmsProxy.IrPeriodChanged += BqmsProxy_IrPeriodChanged;
            bqmsProxy.DisAlarmChanged += BqmsProxy_DisAlarmChanged;
            bqmsProxy.StartEndMeasureChanged += BqmsProxy_StartEndMeasureChanged;


        }

        private void BqmsProxy_StartEndMeasureChanged(BqmsProxy bqmsProxy, bool isStart)
        {
            // Only BQMS_V2_1 and BQMS_V3 devices copy the start/end flag into the measuring
            // status; other types ignore the event.
            if (bqmsProxy.DeviceInfo.DeviceType == DeviceType.BQMS_V2_1 || bqmsProxy.DeviceInfo.DeviceType == DeviceType.BQMS_V3)
            {
                bqmsProxy.SetDeviceMeasuringStatus(isStart);
            }
        }

        private void BqmsProxy_DisAlarmChanged(BqmsProxy bqmsProxy, bool changed)
        {
        }

        private void BqmsProxy_IrPeriodChanged(BqmsProxy bqmsProxy, bool changed)
        {
            // Only BQMS_V2_1 devices push the period to the bank. The cast to int drops any
            // fraction of IRPeriod.
            if (bqmsProxy.DeviceInfo.DeviceType == DeviceType.BQMS_V2_1)
            {
                if (!TryGetBankDa(bqmsProxy, out var bankDa))
                {
                    return;
                }

                bankDa.SetPeriod((int)bqmsProxy.IRPeriod.Value);
            }
        }

        private void BqmsProxyOnChannelChanged(BqmsProxy bqmsProxy, byte moudleNo, byte channel, bool chnaged)
        {
        }

        private void BqmsProxyOnModuleCountChanged(BqmsProxy bqmsProxy, byte moduleCount)
        {
        }

        private void BqmsProxyOnInputSignalChanged(BqmsProxy bqmsProxy, DiffFlag flag)
        {
            // isFirst lets the first event after the bank's DryIo is set up write outputs and
            // history even when the flag reports no change.
            var isFirst = false;
            if (TryGetBankDa(bqmsProxy, out var bankDa))
            {
                isFirst = bankDa.Bank.DryIo.IsFirst;
            }
            else
                return;

            if (flag.IsChanged || isFirst)
            {
                //현재 출력은 이상 플래그와 입력 신호 입력
                var outFlag16 = bqmsProxy.DryContact.Value;
                ushort dryOut = 0;
                var dryIn = bqmsProxy.InputSignal.Value;
                // Moves the input signal into the high byte. Bits 0–4 of the current dry contact,
                // which the alarm handlers below set, are kept in the low byte. Example:
                // DryContact 0x00FF and InputSignal 0x05 give lsbIn 0x0500 and dryOut 0x001F |
                // 0x0500 = 0x051F.
                var lsbIn = (dryIn << 8) & 0xff00;
                dryOut = (ushort)((outFlag16 & 0x001F) | lsbIn);

                // Unlike the alarm handlers, this sends the combined dryOut value. The same
                // command goes out three times, 200 ms apart, which blocks this handler for about
                // 400 ms.
                bqmsProxy.RequestSetOutContracts(new OnOffFlag16() { Value = dryOut }, bqmsProxy.InputSignal, bqmsProxy.LedFlag);
                Thread.Sleep(200);
                bqmsProxy.RequestSetOutContracts(new OnOffFlag16() { Value = dryOut }, bqmsProxy.InputSignal, bqmsProxy.LedFlag);
                Thread.Sleep(200);
                bqmsProxy.RequestSetOutContracts(new OnOffFlag16() { Value = dryOut }, bqmsProxy.InputSignal, bqmsProxy.LedFlag);

                bankDa.Bank.DryIo.IsFirst = false;
                bankDa.Bank.DryIo.DryIn = dryIn;
                bankDa.Bank.DryIo.DryOut = dryOut;
                // The DryIo fields are set before the table is rebuilt, so the Modbus update and
                // the loop below see the new state. The Modbus update is skipped when the server
                // has no Modbus service.
                bankDa.Bank.DryIo.MakeDryTableFromDry();
                var svrModbus = ServerContext.Instance.ModbusService;
                svrModbus?.UpdateExternalData(bankDa.Bank);

                var repoHistory = ServerContext.Instance.RepositoryContainer.HistoryRepository;
                var alarmObserver = Pelbenix.Bms.AlarmService.AlarmObserver.Instance;
                // Visits DryDevice values 1 through 8. A history row is added only when there is
                // no current status yet or the status differs, so repeated events with the same
                // inputs add nothing.
                for (int i = 1; i < 9; i++)
                {
                    var dryDevice = (DryDevice)i;
                    var curItem = repoHistory.ExternalCurrentStatus(bankDa.Id, dryDevice);
                    var newItem = (bool)bankDa.Bank.DryIo.DryTable[dryDevice];

                    if (curItem != null && curItem.Value == newItem)
                        continue;

                    var alarm = new ExternalAlarm
                    {
                        BankId = bankDa.Id,
                        DeviceType = dryDevice,
                        Status = newItem
                    };
                    repoHistory.Add(alarm);

                    // One email goes out per changed input, and only when email is enabled; the
                    // history row is written either way.
                    if (alarmObserver.EmailProperty.UseEmail)
                    {
                        var body = $"System:  {bankDa.Name}<br/>\r\n" +
                            $"Alarm status : {DryDeviceDescription(dryDevice)} {(newItem ? "ALARM" : "CLEAR")}";
                        alarmObserver.SendEmail(body);
                    }
                }
            }
        }

        private void BqmsProxyOnStringVcChanged(BqmsProxy bqmsProxy, StringVc vc, bool changed) // StringVc is (V,I,R,T) 
        {
            if (!TryGetBankDa(bqmsProxy, out var bankDa))
            {
                return;
            }

            var dateTime = DateTime.Now;
            // All DC values and the ambient temperature share one timestamp taken at the start of
            // the handler.
            bankDa.BankDc = new BankDc { Voltage = vc.Voltage, Current = vc.Current, Ripple = vc.Ripple, Time = dateTime };     // 여기에서 Bank.BanDa..을 변경함.

            // A reading of exactly -20 leaves the stored ambient temperature unchanged.
            if (vc.AmbientTemp != -20d)
            {
                bankDa.AmbientTemp = new AmbientTemp { Value = vc.AmbientTemp, Time = dateTime };
            }

            // 현재 출력과 led 상태 변경 감지를 통해 프로토콜을 통한 출력 변경 여부 결정
            var dryContact = bqmsProxy.DryContact;
            var ledFlag = bqmsProxy.LedFlag;

            var sumAlarm = bankDa.AlarmSummary;
            var hasDcvAlarm = sumAlarm.DcVoltage.TotalCount > 0;
            var hasDCiAlarm = sumAlarm.DcCurrent.TotalCount > 0;
            var hasTempAlarm =sumAlarm.AmbientTemperature.TotalCount > 0;

            // Both checks always run; the || below must not short-circuit them, or an LED change
            // would be lost when the dry contact also changed.
            var dryChanged = CheckAndSetDcDryContact(ref dryContact, hasDcvAlarm, hasDCiAlarm, hasTempAlarm);
            var ledChanged = CheckAndSetDcLed(ref ledFlag, hasDcvAlarm, hasDCiAlarm, hasTempAlarm);
            if (dryChanged || ledChanged)
            {
                bqmsProxy.RequestSetOutContracts(dryContact, bqmsProxy.InputSignal, ledFlag);
            }
        }

        /// <summary>
        /// Sets LED bits 0 (DC voltage), 1 (DC current) and 6 (ambient temperature) to match the
        /// alarms and returns true if any bit differed. Example: bits 0 on and 1 off with only a DC
        /// current alarm clear bit 0, set bit 1 and return true.
        /// </summary>
        private bool CheckAndSetDcLed(ref OnOffFlag8 led, bool hasDcvAlarm, bool hasDCiAlarm, bool hasTempAlarm)
        {
            var changed = false;
            if (led.IsOn(0) != hasDcvAlarm)
            {
                led.SetValue(0, hasDcvAlarm);
                changed = true;
            }

            if (led.IsOn(1) != hasDCiAlarm)
            {
                led.SetValue(1, hasDCiAlarm);
                changed = true;
            }
            if (led.IsOn(6) != hasTempAlarm)
            {
                led.SetValue(6, hasTempAlarm);
                changed = true;
            }


            return changed;
        }

        /// <summary>
        /// Same bit mapping as CheckAndSetDcLed, applied to the 16-bit dry contact flag.
        /// </summary>
        private bool CheckAndSetDcDryContact(ref OnOffFlag16 dry, bool hasDcvAlarm, bool hasDCiAlarm, bool hasTempAlarm)
        {
            var changed = false;
            if (dry.IsOn(0) != hasDcvAlarm)
            {
                dry.SetValue(0, hasDcvAlarm);
                changed = true;
            }

            if (dry.IsOn(1) != hasDCiAlarm)
            {
                dry.SetValue(1, hasDCiAlarm);
                changed = true;
            }

            if (dry.IsOn(6) != hasTempAlarm)
            {
                dry.SetValue(6, hasTempAlarm);
                changed = true;
            }
            return changed;

        
        }

        private void BqmsProxyOnCellVoltChanged(BqmsProxy bqmsProxy, byte moduleNo, bool changed) // 전압 데이터 한 봉분이 업데이트 되었음.
        {
            if (!TryGetBankDa(bqmsProxy, out var bankDa))
            {
                return;
            }

            var dateTime = DateTime.Now;
            // moduleNo is 1-based, so module 1 reads index 0. A null module or one with no
            // channels ends the handler with no update and no output change.
            var cellModule = bqmsProxy.Data.CellModules[moduleNo - 1];
            if (cellModule == null || cellModule.Channel == 0)
            {
                return;
            }

            var voltages = new Voltage[cellModule.Channel];
            for (var i = 0; i < cellModule.Channel; i++)
            {
                voltages[i] = new Voltage { Value = cellModule.Voltages[i], Time = dateTime };
            }
            // Every voltage in the module gets the same timestamp. StartCellNo places the module's
            // channels in the bank's cell numbering.
            bankDa.SetCellVoltage(voltages, cellModule.StartCellNo, moduleNo);

            // 현재 출력과 led 상태 변경 감지를 통해 프로토콜을 통한 출력 변경 여부 결정
            var dryContact = bqmsProxy.DryContact;
            var ledFlag = bqmsProxy.LedFlag;

            var sumAlarm = bankDa.AlarmSummary;
            var hasAlarm = sumAlarm.CellVolt.TotalCount > 0;
            // Cell voltage uses bit 2 in both the dry contact and the LED flag. Resistance uses 3
            // and cell temperature uses 4, so each alarm kind toggles only its own bit.
            var dryChanged = CheckAndSetDryContact(ref dryContact, 2 /* 셀전압 */, hasAlarm);
            var ledChanged = CheckAndSetLed(ref ledFlag, 2 /* 셀전압 */, hasAlarm);
            if (dryChanged || ledChanged)
            {
                bqmsProxy.RequestSetOutContracts(dryContact, bqmsProxy.InputSignal, ledFlag);
            }
        }

        /// <summary>
        /// 인덱스로 지정된 도메인별로 값을 입력한 후 변경 여부 리턴
        /// </summary>
        private bool CheckAndSetDryContact(ref OnOffFlag16 dry, int index, bool hasAlarm)
        {
            if (dry.IsOn(index) != hasAlarm)
            {
                dry.SetValue(index, hasAlarm);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 인덱스로 지정된 도메인별로 값을 입력한 후 변경 여부 리턴
        /// </summary>
        private bool CheckAndSetLed(ref OnOffFlag8 led, int index, bool hasAlarm)
        {
            if (led.IsOn(index) != hasAlarm)
            {
                led.SetValue(index, hasAlarm);
                return true;
            }

            return false;
        }

        private void BqmsProxyOnCellTempChanged(BqmsProxy bqmsProxy, byte moduleNo, bool changed)
        {
            if (!TryGetBankDa(bqmsProxy, out var bankDa))
            {
                return;
            }

            var dateTime = DateTime.Now;
            var cellModule = bqmsProxy.Data.CellModules[moduleNo - 1];
            if (cellModule == null || cellModule.Channel == 0)
            {
                return;
            }

            var temperatures = new Temperature[cellModule.Channel];
            for (var i = 0; i < cellModule.Channel; i++)
            {
                temperatures[i] = new Temperature { Value = cellModule.Temperatures[i], Time = dateTime };
            }
            // Unlike SetCellVoltage, no module number is passed; only the start cell number places
            // the values.
            bankDa.SetCellTemperaturs(temperatures, cellModule.StartCellNo);

            // 현재 출력과 led 상태 변경 감지를 통해 프로토콜을 통한 출력 변경 여부 결정
            var dryContact = bqmsProxy.DryContact;
            var ledFlag = bqmsProxy.LedFlag;

            var sumAlarm = bankDa.AlarmSummary;
            var hasAlarm = sumAlarm.CellTemp.TotalCount > 0;
            var dryChanged = CheckAndSetDryContact(ref dryContact, 4 /* 온도 */, hasAlarm);
            var ledChanged = CheckAndSetLed(ref ledFlag, 4 /* 온도 */, hasAlarm);
            if (dryChanged || ledChanged)
            {
                bqmsProxy.RequestSetOutContracts(dryContact, bqmsProxy.InputSignal, ledFlag);
            }
        }

        private void BqmsProxyOnCellResistanceChanged(BqmsProxy bqmsProxy, byte moduleNo, byte channel, bool changed)
        {
            if (!TryGetBankDa(bqmsProxy, out var bankDa))
            {
                return;
            }

            var dateTime = DateTime.Now;
            var cellModule = bqmsProxy.Data.CellModules[moduleNo - 1];
            if (cellModule == null || cellModule.Channel == 0)
            {
                return;
            }
            
            // channel is 1-based like moduleNo. Example: StartCellNo 9 and channel 3 read
            // Resistance[2] and store it as cell 11.
            var bqmsResistance = cellModule.Resistance[channel - 1];   //BQMSProtovol에서 0이 CH1, 3이 CH4임.. 
            var resistance = new Resistance { Value = bqmsResistance.Value, Time = dateTime };
            lock (lockSetCellResistance2)
            {
                // The proxy's last resistance measuring time is passed along, so the bank can tie
                // the value to that measurement run.
                bankDa.SetCellResistance2(resistance, cellModule.StartCellNo + channel - 1, bqmsProxy.DeviceInfo.LastMeasuringResistanceTime, channel);
            }

            // 현재 출력과 led 상태 변경 감지를 통해 프로토콜을 통한 출력 변경 여부 결정
            var dryContact = bqmsProxy.DryContact;
            var ledFlag = bqmsProxy.LedFlag;

            var sumAlarm = bankDa.AlarmSummary;
            var hasAlarm = sumAlarm.CellResistance.TotalCount > 0;
            var dryChanged = CheckAndSetDryContact(ref dryContact, 3 /* 저항 */, hasAlarm);
            var ledChanged = CheckAndSetLed(ref ledFlag, 3 /* 저항 */, hasAlarm);
            if (dryChanged || ledChanged)
            {
                bqmsProxy.RequestSetOutContracts(dryContact, bqmsProxy.InputSignal, ledFlag);
            }
        }
        #endregion

        /// <summary>
        /// The bank is looked up by the proxy id with 1 as the second key. On a miss, the warning
        /// is logged at most once every 10 minutes per proxy. The timestamp changes only when a
        /// warning is written, so misses in between stay silent.
        /// </summary>
        private bool TryGetBankDa(BqmsProxy bqmsProxy, out BankDb bankDb)
        {
            if (_serverContext.DeviceToBankMap.TryGet(bqmsProxy.Id, 1, out bankDb))
            {
                return true;
            }

            // 마지막으로 에러 출력한 시간으로 부터 10분이 지났다면 에러 출력!
            var dateTime = DateTime.Now;
            if ((dateTime - bqmsProxy.LastestErrorTimeOfNotFoundBank).TotalMinutes > 10)
            {
                log.Warn("BqmsProxy({0}:[{1}])에 대한 뱅크를 찾을수 없습니다.", bqmsProxy.Keyword, bqmsProxy.Id);
                bqmsProxy.LastestErrorTimeOfNotFoundBank = dateTime;
            }

            return false;
        }

        public void DoRun()
        {
            var miliDateTime = DateTime.Now;

            // Iterates over a snapshot of the container, so proxies removed by RemoveDevice during
            // the pass don't disturb the loop.
            foreach (var bqmsProxy in _proxyContainer.ToList())
            {
                var deviceInfo = bqmsProxy.DeviceInfo;

                // A proxy whose offline check time is more than 10 seconds old is marked Offline;
                // otherwise it is marked Online. Example: a check time 11 seconds ago gives
                // Offline, 9 seconds ago gives Online.
                if (bqmsProxy.OfflineCheckDateTime < DateTime.Now.AddSeconds(-10))
                {
                    deviceInfo.MonitorState = MonitorState.Offline;
                }
                else
                {
                    deviceInfo.MonitorState = MonitorState.Online;
                }

                if (!deviceInfo.IsNotRegisted && deviceInfo.MonitorState == MonitorState.Online)
                {
                    // A reset is due when none was ever sent or the last one is over 12 hours old.
                    // The 1-second sleep happens even when the state check then skips the reset.
                    if (!deviceInfo.BqmsRestSendTime.HasValue || deviceInfo.BqmsRestSendTime.Value.AddHours(12) < DateTime.Now)
                    {
                        Thread.Sleep(1000);
                        if (deviceInfo.DeviceState == DeviceState.MEASURING_RESISTANCE || deviceInfo.DeviceState == DeviceState.NORMAL || deviceInfo.DeviceState == DeviceState.Fault)
                        {
                            //일정 시간 마다 리셋 명령 날림
                            bqmsProxy.RequestReset();
                            // The send time is recorded only when a reset is actually sent, so a
                            // device in another state is checked again on the next pass.
                            deviceInfo.BqmsRestSendTime = DateTime.Now;
                            Thread.Sleep(1000);
                        }
                    }

                    if (deviceInfo.DeviceType == DeviceType.BQMS_V2_1)
                    {
                        // Polls V2.1 devices every 3 seconds at most, measured against the time
                        // captured at the start of the pass. The receive time is updated before
                        // the requests go out.
                        if (deviceInfo.BqmsV2DeveceInfoReceiveTime.AddMilliseconds(3000) < miliDateTime)
                        {
                            deviceInfo.BqmsV2DeveceInfoReceiveTime = miliDateTime;
                            bqmsProxy.RequestIrPeriodSet(0, 0);
                            Thread.Sleep(500);
                            // With the sleeps above, one pass can block for several seconds per
                            // online proxy.
                            bqmsProxy.RequestDisAlarmSet(0, 0, 0);
                        }
                    }
                    else if (deviceInfo.DeviceState == DeviceState.MEASURING_RESISTANCE && deviceInfo.LastMeasuringResistanceTime.AddMinutes(deviceInfo.Period) < miliDateTime)  // IR측정 다시
                    {
                        bqmsProxy.ReserveRequestMeasuringResistance(true);
                    }
                }
            }
        }



    }
}
