/*
 * Drains a proxy's received-packet queue and applies each packet to the server model. Record
 * packets hold a 6-byte device time followed by 6 bytes per channel, and each cell is written to
 * the history repository. Other codes are read in sequence with ExBinaryReader and, by protocol,
 * update device type and number, run state, measuring period, the bank's DC reading and per-cell
 * values. Bank lookups go through TryGetBankDa, which rate-limits a warning when no bank is
 * mapped. SetBankDc and SetPeriod switch the proxy between a zero period and its normal period as
 * discharging starts and stops.
 */
using System;
using System.Linq;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Bms.Util;
using Pelbenix.IO;
using Pelbenix.Module.LinkService.Bds.Model;
using Pelbenix.Module.LinkService.Bds.Proxy;

namespace Pelbenix.Module.LinkService.Bds.Proxy
{
    public class BdsProxyProcessor : IBdsProcessor
    {
        /// <summary>
        /// Returns only when TryDequeue finds nothing, so packets queued during processing are
        /// handled in the same call.
        /// </summary>
        public void DoProcess(BdsProxy proxy)
        {
            BdsPacket packet;

            // Reassigned by every TryGetBankDa call, so it never carries a bank from one packet to
            // the next.
            BankDb bankDb = null;

            while (proxy.RecvPacketQ.TryDequeue(out packet))
            {
                // Record payloads are read by fixed offsets rather than streamed, so they bypass
                // the reader and switch below.
                if (packet.Protocol == (byte)BdsProtocol.Record)
                {
                    var hRepo = ServerContext.Instance.RepositoryContainer.HistoryRepository;

                    var parser = new BufferParsingHelper(packet.Data);
                    // All cells in one record share this timestamp.
                    var time = new DeviceTime(parser.GetBytes(0, 6));

                    var bankId = proxy.DeviceInfo.BankId;

                    // The payload must hold 6 + 6 × ChannelNumber bytes; for example, 4 channels
                    // need 30 bytes.
                    for (int i = 0; i < packet.ChannelNumber; i++)
                    {
                        // Channel 0 starts at byte 6 and channel 1 at byte 12. Each block holds a
                        // 3-byte resistance, a 2-byte voltage and a 1-byte temperature.
                        var offset = (i * 6) + 6;
                        var cell = new Cell();
                        cell.BankId = bankId;
                        // Cell numbers are 1-based.
                        cell.CellNo = i + 1;
                        cell.KeyTime = time.ToDateTime();
                        cell.Resistance.Value = BdsDataConvert.GetResistanceValue(parser.GetUint32(offset, 3));
                        cell.Voltage.Value = BdsDataConvert.GetVoltValue(parser.GetUint16(offset + 3));
                        cell.Temperature.Value = BdsDataConvert.GetTempValue(parser[offset + 5]);

                        // Catching per cell means one failed insert does not stop the remaining
                        // cells; only the message is logged.
                        try
                        {
                            hRepo.InsertUpdateRecord(cell);
                        }
                        catch (Exception ex)
                        {
                            log.Error("historyRepository.InsertUpdateRecord - " + ex.Message);
                        }
                    }
                }
                else
                {
                    // A new reader is created and disposed for each packet.
                    using (ExBinaryReader reader = new ExBinaryReader(new System.IO.MemoryStream(packet.Data)))
                    {
                        // CellVoltV2, CellVoltV3, CellImpVolt and unknown codes match no case, so
                        // the packet is consumed with no effect.
                        switch ((BdsProtocol)packet.Protocol)
                        {
                            case BdsProtocol.FirmwareVersion:
                                {
                                    // Two bytes form the version text; for example, {2, 15}
                                    // becomes "2.15".
                                    var version = reader.ReadBytes(2);

                                    // Any exception in this block is swallowed, so a failed
                                    // version update never ends the queue loop.
                                    try
                                    {
                                        // The version is always applied to unit 1's bank.
                                        if (TryGetBankDa(proxy, 1, out bankDb))
                                        {
                                            var newVersion = string.Format("{0}.{1}",Convert.ToInt32(version[0]),Convert.ToInt32(version[1]));

                                            // UpdateTime runs only when the text actually changes.
                                            if (bankDb.BankInfo.FirmwareVersion != newVersion)
                                            {
                                                bankDb.BankInfo.UpdateTime();
                                                bankDb.BankInfo.FirmwareVersion = newVersion;
                                            }
                                        }
                                    }
                                    catch
                                    {                                
                                    }
                                    break;
                                }
                            case BdsProtocol.DcV2:
                                {
                                    log.Debug("DATA : BDS DCV2");

                                    // DcV2 layout: state (1 byte), 2 skipped bytes, period (2),
                                    // bank voltage (2), signed current (2), device time (6).
                                    var state = (BdsState)reader.ReadByte();
                                    reader.ReadBytes(2);
                                    var period = reader.ReadUInt16();
                                    var v = BdsDataConvert.GetDCValue(reader.ReadUInt16());
                                    // Current is signed; for example, raw -50 becomes -5.0.
                                    var a = BdsDataConvert.GetDCValue(reader.ReadInt16());
                                    var keyTime = new DeviceTime(reader.ReadBytes(6));

                                    var isInfoChanged = false;

                                    // isInfoChanged starts from whether the device type changed,
                                    // then adds whether the device number changed.
                                    isInfoChanged = proxy.DeviceInfo.SetDeviceType(DeviceType.BDS_PRO);

                                    // Only a packet whose UnitNo is 1 sets the device number, and
                                    // it uses the packet serial.
                                    if (packet.UnitNo == 1) 
                                    {
                                        isInfoChanged |= proxy.DeviceInfo.SetDeviceNo(packet.Serial);
                                    }

                                    // State and period are applied before the bank lookup, so they
                                    // take effect even when no bank is mapped.
                                    UpdateDeviceState(proxy, state);
                                    SetPeriod(proxy, period);

                                    if (TryGetBankDa(proxy, 1, out bankDb))
                                    {
                                        // The info repository is written only when the type or
                                        // number actually changed.
                                        if (isInfoChanged)
                                        {
                                            IInfoRepository infoRepo;

                                            if (ServerContext.Instance.TryGetInfoRepository(out infoRepo))
                                            {
                                                infoRepo.Update(bankDb.DeviceInfo);
                                            }
                                        }

                                        // The stored time is the server clock, not the device time
                                        // from the payload.
                                        var bankDc = new BankDc()
                                        {
                                            Voltage = v,
                                            Current = a,
                                            Time = DateTime.Now
                                        };

                                        SetBankDc(proxy, bankDb, bankDc);
                                    }
                                    break;
                                }
                            case BdsProtocol.DcIcom:
                                {
                                    log.Debug("DATA : ICOM DC");
                                    // DcIcom layout: state (1 byte), 2 skipped bytes, voltage (2),
                                    // signed current (2), 6 bytes held as ip, device time (6).
                                    // This layout has no period, so SetPeriod is not called.
                                    var state = (BdsState)reader.ReadByte();
                                    reader.ReadByte();
                                    reader.ReadByte();
                                    var v = BdsDataConvert.GetDCValue(reader.ReadUInt16());
                                    var a = BdsDataConvert.GetDCValue(reader.ReadInt16());
                                    var ip = reader.ReadBytes(6);
                                    var keyTime = new DeviceTime(reader.ReadBytes(6));

                                    var isInfoChanged = false;

                                    // Marks the device as BDS_ICOM; the V2 and V3 DC cases set
                                    // BDS_PRO.
                                    isInfoChanged = proxy.DeviceInfo.SetDeviceType(DeviceType.BDS_ICOM);

                                    if (packet.UnitNo == 1)
                                    {
                                        isInfoChanged |= proxy.DeviceInfo.SetDeviceNo(packet.Serial);
                                    }

                                    UpdateDeviceState(proxy, state);

                                    if (TryGetBankDa(proxy, 1, out bankDb))
                                    {
                                        if (isInfoChanged)
                                        {
                                            IInfoRepository infoRepo;

                                            if (ServerContext.Instance.TryGetInfoRepository(out infoRepo))
                                            {
                                                infoRepo.Update(bankDb.DeviceInfo);
                                            }
                                        }

                                        var cellList = bankDb.CellList;
                                        // The reported voltage is replaced by the sum of the
                                        // bank's current cell voltages; for example, cells at 2.1
                                        // and 2.2 give 4.3. An empty list gives 0.
                                        v = cellList.Sum(cell => cell.Voltage.Value);

                                        var bankDc = new BankDc()
                                        {
                                            Voltage = v,
                                            Current = a,
                                            Time = DateTime.Now
                                        };

                                        SetBankDc(proxy, bankDb, bankDc);
                                    }
                                    break;
                                }
                            case BdsProtocol.DcV3:
                                {
                                    // This continue targets the while loop: packets whose Sender
                                    // is not 1 are skipped after the reader is disposed, and the
                                    // next packet is dequeued.
                                    if (packet.Sender != 1) continue;

                                    log.Debug("DATA : BDS DCV3");

                                    // DcV3 layout: state (1 byte), 2 skipped bytes, voltage and
                                    // current (2 + 2), 1 skipped byte, a second voltage and
                                    // current pair, 1 skipped byte, device time (6). Only the
                                    // first pair reaches the bank.
                                    var state = (BdsState)reader.ReadByte();
                                    reader.ReadBytes(2);
                                    var v = BdsDataConvert.GetDCValue(reader.ReadUInt16());
                                    var a = BdsDataConvert.GetDCValue(reader.ReadInt16());

                                    reader.ReadByte();
                                    var v2 = BdsDataConvert.GetDCValue(reader.ReadUInt16());
                                    var a2 = BdsDataConvert.GetDCValue(reader.ReadInt16());
                                    reader.ReadByte();

                                    var keyTime = new DeviceTime(reader.ReadBytes(6));

                                    var isInfoChanged = false;
                                    // The device type is BDS_PRO, the same as DcV2, but this
                                    // layout carries no period.
                                    isInfoChanged = proxy.DeviceInfo.SetDeviceType(DeviceType.BDS_PRO);

                                    if (packet.UnitNo == 1)
                                    {
                                        isInfoChanged |= proxy.DeviceInfo.SetDeviceNo(packet.Serial);
                                    }

                                    UpdateDeviceState(proxy, state);

                                    if (TryGetBankDa(proxy, 1, out bankDb))
                                    {
                                        if (isInfoChanged)
                                        {
                                            IInfoRepository infoRepo;

                                            if (ServerContext.Instance.TryGetInfoRepository(out infoRepo))
                                            {
                                                infoRepo.Update(bankDb.DeviceInfo);
                                            }
                                        }

                                        var bankDc = new BankDc()
                                        {
                                            Voltage = v,
                                            Current = a,
                                            Time = DateTime.Now
                                        };

                                        SetBankDc(proxy, bankDb, bankDc);
                                    }
                                    break;
                                }
                            case BdsProtocol.CellImpV2:
                                {
                                    log.Debug("DATA : BDS IMP V2");

                                    // CellImpV2 layout: state (1 byte), 1 skipped byte, in-payload
                                    // unit number (1), period (2), bank DC voltage and current (2
                                    // + 2), cell voltage (2, ×0.001), resistance (3), temperature
                                    // (1), device time (6).
                                    var state = (BdsState)reader.ReadByte();
                                    reader.ReadByte();
                                    var unitNo = reader.ReadByte();
                                    var period = reader.ReadUInt16();                                   
                                    var v1 = BdsDataConvert.GetDCValue(reader.ReadUInt16());
                                    var a1 = BdsDataConvert.GetDCValue(reader.ReadInt16());
                                    var v2 = BdsDataConvert.GetVoltValue(reader.ReadUInt16());
                                    var r2 = BdsDataConvert.GetResistanceValue(reader.ReadUint24());
                                    var t2 = BdsDataConvert.GetTempValue(reader.ReadByte());
                                    var keyTime = new DeviceTime(reader.ReadBytes(6));
                                
                                    UpdateDeviceState(proxy, state);
                                    SetPeriod(proxy, period);

                                    // Only the cell whose packet UnitNo and in-payload unit number
                                    // are both 1 calls StartMeasuringResistance.
                                    if (packet.UnitNo == 1 && unitNo == 1)
                                    {
                                        proxy.DeviceInfo.StartMeasuringResistance();
                                    }

                                    int cellNo;

                                    // TryGetCellNo maps the packet unit and in-payload unit number
                                    // to a bank cell number. If there is no mapping, the readings
                                    // are dropped.
                                    if (proxy.TryGetCellNo(packet.UnitNo, unitNo,out cellNo))
                                    {
                                        if (TryGetBankDa(proxy, 1, out bankDb))
                                        {
                                            var bankDc = new BankDc()
                                            {
                                                Voltage = v1,
                                                Current = a1,
                                                Time = DateTime.Now
                                            };

                                            // Of the three impedance cases, only V2 also refreshes
                                            // the bank DC reading, and it does so before writing
                                            // the cell values.
                                            SetBankDc(proxy, bankDb, bankDc);
    
                                            bankDb.SetCellValue(cellNo, new Voltage() { Value = v2 }, new Resistance() { Value = r2 }, new Temperature() { Value = t2 });
                                        }
                                    }
                                    break;
                                }
                            case BdsProtocol.CellImpV3:
                                {
                                    log.Debug("DATA : BDS IMP V3");
                                    // Same layout as CellImpV2 but without the bank DC voltage and
                                    // current fields.
                                    var state = (BdsState)reader.ReadByte();

                                    reader.ReadByte();
                                    var unitNo = reader.ReadByte();
                                    var period = reader.ReadUInt16();
                                    var v2 = BdsDataConvert.GetVoltValue(reader.ReadUInt16());
                                    var r2 = BdsDataConvert.GetResistanceValue(reader.ReadUint24());
                                    var t2 = BdsDataConvert.GetTempValue(reader.ReadByte());
                                    var keyTime = new DeviceTime(reader.ReadBytes(6));

                                    UpdateDeviceState(proxy, state);
                                    SetPeriod(proxy, period);

                                    if (packet.UnitNo == 1 && unitNo == 1)
                                    {
                                        proxy.DeviceInfo.StartMeasuringResistance();
                                    }

                                    int cellNo;

                                    if (proxy.TryGetCellNo(packet.UnitNo, unitNo, out cellNo))
                                    {
                                        if (TryGetBankDa(proxy, 1, out bankDb))
                                        {
                                            bankDb.SetCellValue(cellNo, new Voltage() { Value = v2 }, new Resistance() { Value = r2 }, new Temperature() { Value = t2 });
                                        }
                                    }
                                    break;
                                }
                            case BdsProtocol.CellImpIcom:
                                {
                                    log.Debug("DATA : BDS IMP ICOM");

                                    // The ICOM layout reads current before voltage, the reverse of
                                    // V2. Those two values are read only to reach the cell fields.
                                    var state = (BdsState)reader.ReadByte();

                                    reader.ReadByte();
                                    var unitNo = reader.ReadByte();
                                    var period = reader.ReadUInt16();
                                    var a1 = BdsDataConvert.GetDCValue(reader.ReadInt16());
                                    var v1 = BdsDataConvert.GetDCValue(reader.ReadUInt16());
                                    var v2 = BdsDataConvert.GetVoltValue(reader.ReadUInt16());
                                    var r2 = BdsDataConvert.GetResistanceValue(reader.ReadUint24());
                                    var t2 = BdsDataConvert.GetTempValue(reader.ReadByte());
                                    var keyTime = new DeviceTime(reader.ReadBytes(6));

                                    UpdateDeviceState(proxy, state);
                                    SetPeriod(proxy, period);

                                    if (packet.UnitNo == 1 && unitNo == 1)
                                    {
                                        proxy.DeviceInfo.StartMeasuringResistance();
                                    }

                                    int cellNo;

                                    if (proxy.TryGetCellNo(packet.UnitNo, unitNo,out cellNo))
                                    {
                                        if (TryGetBankDa(proxy, 1, out bankDb))
                                        {
                                            bankDb.SetCellValue(cellNo, new Voltage() { Value = v2 }, new Resistance() { Value = r2 }, new Temperature() { Value = t2 });
                                        }
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A zero period restores the normal period unless the device is discharging, in which case
        /// the current period is left alone. A non-zero period is stored on the device info.
        /// </summary>
        private void SetPeriod(BdsProxy proxy,ushort period)
        {
            if(period == 0)
            {
                if(proxy.DeviceInfo.IsDischarging == false)
                {
                    proxy.ChangeToNormalPeriod();
                }
            }
            else
            {
                proxy.DeviceInfo.SetPeriod(period);
            }
        }

        /// <summary>
        /// IsDischarging is read before and after assigning BankDc, so only a change acts. Entering
        /// discharge sets period 0, and leaving it restores the normal period. Reading the first
        /// value after the assignment would hide every change.
        /// </summary>
        private void SetBankDc(BdsProxy proxy, BankDb bankDb, BankDc dc)
        {
            var isDischarging = bankDb.DeviceInfo.IsDischarging;

            bankDb.BankDc = dc;

            var isReDischarging = bankDb.DeviceInfo.IsDischarging;

            if (isDischarging != isReDischarging)
            {
                if(isReDischarging)
                {
                    proxy.ChangePeriod(0);
                }
                else
                {
                    proxy.ChangeToNormalPeriod();
                }                
            }
        }

        /// <summary>
        /// Stop and Ready map to STOP, Wait maps to WAIT, and every other value, including unlisted
        /// ones, maps to NORMAL (running).
        /// </summary>
        private static void UpdateDeviceState(BdsProxy proxy, BdsState state)
        {
            var newState = state == BdsState.Stop ||
                           state == BdsState.Ready ? DeviceState.STOP :
                           state == BdsState.Wait ? DeviceState.WAIT :
                                                    DeviceState.NORMAL;

            // While discharging, packet states are ignored, so the discharge state is not
            // overwritten.
            if (!proxy.DeviceInfo.IsDischarging)
            {
                proxy.DeviceInfo.SetDeviceState(newState);
            }
        }

        /// <summary>
        /// Looks up the bank for the given unit of this proxy in DeviceToBankMap. On a miss, it
        /// logs a warning at most once every 10 minutes per proxy, tracked by
        /// LastestErrorTimeOfNotFoundBank.
        /// </summary>
        private bool TryGetBankDa(BdsProxy bdsProxy,int unit,out BankDb bankDb)
        {
            if (ServerContext.Instance.DeviceToBankMap.TryGet(bdsProxy.Id, unit, out bankDb))
            {
                return true;
            }

            var nowTime = DateTime.Now;

            // The test is strictly greater than 10 minutes: a miss 5 minutes after the last
            // warning is silent, while one 11 minutes after logs and resets the timer.
            if((nowTime - bdsProxy.LastestErrorTimeOfNotFoundBank).TotalMinutes > 10)
            {
                log.Warn("bdsProxy({0}:[{1}])에 대한 뱅크를 찾을수 없습니다.",bdsProxy.Keyword,bdsProxy.Id);
                bdsProxy.LastestErrorTimeOfNotFoundBank = nowTime;
            }

            return false;
        }

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    }
}
