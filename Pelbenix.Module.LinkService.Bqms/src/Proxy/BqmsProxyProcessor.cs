/*
 * Applies batches of received CAN frames to the in-memory BqmsProxy of the device they came from,
 * and raises a per-frame event. DoProcess looks up the proxy in the injected container by the
 * linker's TagId, then walks each buffer. Frames with exact ids for string values, contacts,
 * setting replies and measurement start/end are handled directly. Every other id goes to
 * DoProcessByMaskCanId, which splits the id into a masked id and a module number. Some handlers
 * drop out-of-range values, and an error in one frame is logged without stopping the batch.
 */
using System;
using Autofac;
using Pelbenix.BMS;
using Pelbenix.Can;
using Pelbenix.Linkers;
using Pelbenix.Module.LinkService.Bqms.Model;
using NLog;

namespace Pelbenix.Module.LinkService.Bqms.Proxy
{
    /// <summary>
    /// Proxy에 Can 데이터를 처리
    /// </summary>
    public class BqmsProxyProcessor : IBqmsProcessor
    {
        /// <summary>
        /// datat receive event
        /// </summary>
        public event BqmsEvent.DataRecevHandler DataRecved;
        /// <summary>
        /// DoProcess only reads from this container. With SingleBqmsProxyConatiner, every TagId
        /// resolves to its one proxy, because its TryGet always returns true.
        /// </summary>
        private readonly IBqmsProxyContainer _proxyContainer;


        /// <summary>
        /// construct
        /// </summary>
        public BqmsProxyProcessor(IComponentContext container, IBqmsProxyContainer proxyContainer)
        {
            _proxyContainer = proxyContainer;
        }
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Can data를 이용하여 PorxyBqms을 갱신
        /// </summary>
        /// <param name="canBuffers"></param>
        public void DoProcess(ILinker linker, CanBuffer[] canBuffers)
        {
            log.Debug("BqmsProxy : linker({0}), buffer({1}), TagId({2})", linker.HandleKeyword, canBuffers.Length, linker.TagId);

            BqmsProxy bqmsProxy = null;
            // When no proxy is found the method returns before the loop, so no frame of the batch
            // is stored and DataRecved is not raised for any of them.
            if (!_proxyContainer.TryGet(linker.TagId, out bqmsProxy))
            {
                return;
            }

            foreach (var buffer in canBuffers)
            {
                log.Debug("Can ID : {0:X8}", buffer.CanID);

                // for display data binding
                byte moduleNo = 0;
                // Exact-id frames keep the full CanID here and moduleNo 0. Only the default branch
                // overwrites both with the masked id and the module byte, and these two values are
                // what DataRecved reports.
                int maskId = buffer.CanID;

                try
                {
                    switch (buffer.CanID)
                    {
                        case BqmsReceiveId.STRING_VC:
                            log.Debug("DATA : STRING_VC");
                            // Each frame carries either ambient temperature or ripple; the other
                            // value is kept from this device's previous frame.
                            var data = bqmsProxy.StringVc;
                            CanConvert.ToStringVc2(buffer, ref data);
                            // An out-of-range string frame is not stored; the later buffers of
                            // this batch are still handled.
                            if (data.Voltage < 0 || data.Voltage > 1000) break;
                            if (data.Current < -3000 || data.Current > 1000) break;
                            if (data.AmbientTemp < -20 || data.AmbientTemp > 80) break;
                            // The value is stored only when all three checks pass. For example, a
                            // frame decoding to Voltage 1200 or AmbientTemp -25 leaves the stored
                            // StringVc unchanged.
                            bqmsProxy.StringVc = data;
                            break;

                        case BqmsReceiveId.STRING_GAIN:
                            log.Debug("DATA : STRING_GAIN");
                            var gainData = CanConvert.ToStringGain(buffer);
                            bqmsProxy.StringGain = gainData;
                            break;

                        case BqmsReceiveId.OUT_CONTRACT:
                            log.Debug("DATA : OUT_CONTRACT");
                            OnOffFlag16 outContract;
                            OnOffFlag8 input;
                            OnOffFlag8 led;
                            // One frame yields three flag sets, for dry contacts, input signals
                            // and LEDs, and all three are replaced together.
                            CanConvert.ToOutContract(buffer, out outContract, out input, out led);

                            bqmsProxy.DryContact = outContract;
                            bqmsProxy.InputSignal = input;
                            bqmsProxy.LedFlag = led;
                            break;

                        // These cases match BqmsSendId values rather than BqmsReceiveId. Each
                        // reply is parsed by CanConvert and replaces the previous setting on the
                        // proxy.
                        case BqmsSendId.PERIOD_GETSET:
                            log.Debug("DATA : PERIOD_GETSET");
                            var cvtItem = CanConvert.GetPeriod(buffer);
                            bqmsProxy.CVTPeriod = cvtItem;
                            break;

                        case BqmsSendId.IRPERIOD_GETSET:
                            log.Debug("DATA : IRPERIOD_GETSET");
                            var irItem = CanConvert.GetIrPeriod(buffer);
                            bqmsProxy.IRPeriod = irItem;
                            break;
                        case BqmsSendId.DISCHARGE_ALARM_GETSET:
                            log.Debug("DATA : DISCHARGE_ALARM_GETSET");
                            var DisAlarmitem = CanConvert.GetDisAlarm(buffer);
                            bqmsProxy.DisAlarm = DisAlarmitem;
                            break;
                        case BqmsSendId.VERSION_GET:
                            log.Debug("DATA : VERSION_GET");
                            var CCUVersion = CanConvert.GetVersion(buffer);
                            bqmsProxy.CCUVersion = CCUVersion;
                            break;
                        case BqmsSendId.UnitMax:
                            log.Debug("DATA : UnitMax_GET");
                            var unitMax = CanConvert.GetUnitMax(buffer);
                            bqmsProxy.UnitMax = unitMax;
                            break;
                        case BqmsSendId.Deadband:
                            log.Debug("DATA : Deadband_GET");
                            var deadband = CanConvert.GetDeadband(buffer);
                            bqmsProxy.Deadband = deadband;
                            break;
                        // Start and end frames only toggle StartEndMeasure. Their data bytes are
                        // not read here, though DataRecved still receives them.
                        case BqmsCanId.StartMeasureResistance:
                            log.Debug("DATA : StartMeasureResistance");
                            bqmsProxy.StartEndMeasure = true;
                            break;
                        case BqmsCanId.EndMeasureResistance:
                            log.Debug("DATA : EndMeasureResistance");
                            bqmsProxy.StartEndMeasure = false;
                            break;


                        default:
                            // Any id not listed above lands here, including module-addressed ids,
                            // and the out values feed the DataRecved call below.
                            DoProcessByMaskCanId(bqmsProxy, buffer, out moduleNo, out maskId);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // The exception is swallowed, so the loop goes on and DataRecved is still
                    // raised for this frame. If the mask handler threw, maskId and moduleNo
                    // already hold the split values, since they are assigned first.
                    log.Error(e.ToString);
                }



                // 데이터 수신관련 이벤트 호출
                if (DataRecved != null)
                    DataRecved(linker.Handle, maskId, moduleNo, buffer.CanID, buffer.ToDataArray());
            }
        }



        /// <summary>
        /// mask id로 proxy bqms를 갱신하는 함수
        /// </summary>
        /// <param name="bqmsProxy"></param>
        /// <param name="canBuffer"></param>
        /// <param name="moduleNo"></param>
        /// <param name="maskId"></param>
        private void DoProcessByMaskCanId(BqmsProxy bqmsProxy, CanBuffer canBuffer, out byte moduleNo, out int maskId)
        {
            var id = canBuffer.CanID;
            // For example, CanID 0x12_34_05 gives maskId 0x12_34_00 and moduleNo 5. Because the
            // module number is the low byte, it ranges from 0 to 255.
            maskId = (int)(id & 0xFFFFFF00L);
            moduleNo = (byte)(id & 0xFF);

            switch (maskId)
            {


                // Each decoded voltage must lie within 0 to 25. A single value of 26 drops every
                // voltage in the frame for that module.
                case BqmsReceiveId.VOLTAGES:
                    var volts = CanConvert.ToCellVoltages(canBuffer);
                    log.Debug("DATA : Module({0}) VOLTAGES [{1}, {2}, {3}, {4}]", moduleNo, volts[0], volts[1], volts[2], volts[3]);
                    // An out-of-range frame is not stored; return leaves only this method, so
                    // DoProcess goes on with the event and the rest of the batch.
                    foreach (var volt in volts)
                        if (volt < 0 || volt > 25)

                            return;
                    bqmsProxy.SetCellVoltage(moduleNo, volts);
                    break;

                case BqmsReceiveId.TEMPERATURES:
                    var temps = CanConvert.ToCellTemperatures(canBuffer);
                    log.Debug("DATA : Module({0}) TEMPERATURE [{1}, {2}, {3}, {4}]", moduleNo, temps[0], temps[1], temps[2], temps[3]);

                    // The same rule as for voltages applies here with -20 to 80: one value outside
                    // the range drops all temperatures in the frame.
                    foreach (var temp in temps)
                        if (temp < -20 || temp > 80)
                            return;
                    bqmsProxy.SetCellTemperatur(moduleNo, temps);
                    break;

                case BqmsReceiveId.RESISTANCE:
                    // Decoding depends on the proxy's DeviceInfo.DeviceType, so DeviceInfo has to
                    // be set before resistance frames arrive; otherwise the exception is caught
                    // and logged in DoProcess. Resistances are stored without a range check.
                    var rscs = CanConvert.ToResistance(canBuffer, bqmsProxy.DeviceInfo.DeviceType);
                    log.Info("DATA : Module({0}) Cell({1}) RESISTANCE \n{2}", moduleNo, canBuffer[0], rscs);

                    bqmsProxy.SetCellResistance(moduleNo, rscs);
                    break;

                
                case BqmsReceiveId.CHANNEL:
                    log.Debug("DATA : Module({0}) CHANNEL({1})", moduleNo, canBuffer[0]);
                    // Channel frames for modules above 100 are not stored, but they still reach
                    // DataRecved.
                    if (moduleNo <= 100)
                    {
                        var channel = CanConvert.ToChannel(canBuffer);
                        bqmsProxy.SetChannel(moduleNo, channel);
                    }
                    break;
                
                case BqmsReceiveId.CELL_VOLT_PHASE:
                    log.Debug("DATA : Module({0}) VOLTE PHASE({1})", moduleNo, CocFlag.ToString(canBuffer[0]));
                    var phase = CanConvert.ToCellVoltPhase(canBuffer);
                    bqmsProxy.SetCellVoltPhase(moduleNo, phase);
                    break;

                // Check and set replies are stored the same way, and only the log text tells them
                // apart.
                case BqmsReceiveId.CHECK_RESIST_CORRECT_MASK:
                case BqmsReceiveId.SET_RESIST_CORRECT_MASK:
                    log.Debug("DATA : Module({0}) RESISTANCE CORRECTION({1})", moduleNo, maskId == BqmsReceiveId.CHECK_RESIST_CORRECT_MASK ? "CHECK" : "CANGE");
                    var corrs = CanConvert.ToCellResistanceCorrections(canBuffer);
                    bqmsProxy.SetResistCorrection(moduleNo, corrs);
                    break;

                case BqmsReceiveId.GET_TEST_MODE_MASK:
                    log.Debug("DATA : Module({0}) Cell({1}) PHASE, GAIN Setion({2})", moduleNo,
                        BqmsTestData.GetChannel(canBuffer), canBuffer[0]);
                    var ch = CanConvert.GetTestDataChannel(canBuffer);
                    // Test-data channels are 1-based, so channel 1 maps to TestDatas[0]. That
                    // existing entry is updated by ToTestData and then written back through
                    // SetTestModeData.
                    var data = bqmsProxy.GetCellModule(moduleNo).TestDatas[ch - 1];
                    CanConvert.ToTestData(canBuffer, ref data);
                    bqmsProxy.SetTestModeData(moduleNo, data);
                    break;
            }
        }
    }
    // End of class
}
