/*
 * Drains a proxy's queue of decoded packets and applies each one to the server's device and bank
 * state. Record-data packets are split into records whose cells go to the history repository.
 * Other packets are read field by field according to their protocol byte: DC/AC status updates
 * device type, number, state, measuring period and the bank's DC values, and cell packets store
 * one cell's voltage, resistance and temperature. Bank lookups go through the server's
 * device-to-bank map for unit 1, and a discharge transition seen in the DC data makes the proxy
 * change the device's period.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Bms.Util;
using Pelbenix.Linkers;
using Pelbenix.Module.LinkService.Ipqms.Model;

namespace Pelbenix.Module.LinkService.Ipqms.Proxy
{
    public class IpqmsProxyProcessor : IIpqmsProcessor
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public void DoProcess(IpqmsProxy proxy)
        {
            IpqmsPacket packet = null;
            Pelbenix.Bms.DataAccessLayer.BankDb bankDb = null;

            // Runs until the queue is empty, so every packet queued by the current read is handled
            // before the service reissues the link's read.
            while (proxy.RecvPacketQ.TryDequeue(out packet))
                if (packet.Protocole == (byte)IpqmsProtocol.RecordData)
                {
                    var historyRepository = ServerContext.Instance.RepositoryContainer.HistoryRepository;
                    var bankId = proxy.DeviceInfo.BankId;
                    var records = new List<V2RecordDataUnit>();
                    // Records start at payload offset 17, and parsing continues while at least 32
                    // bytes remain from pos.
                    var pos = 17;
                    while (pos + 31 < packet.Data.Length)
                    {
                        // Two zero bytes or two 0xFF bytes at a record's start end the list.
                        if (packet.Data[pos] == 0 && packet.Data[pos + 1] == 0 ||
                            packet.Data[pos] == 0xff && packet.Data[pos + 1] == 0xff)
                            break;
                        // A record whose cells run past the payload is a trailing partial one.
                        if (pos + V2RecordDataUnit.GetBufferSize(LittleEndian.ToUint16(packet.Data, pos)) > packet.Data.Length)
                            break;
                        var record = new V2RecordDataUnit(packet.Data, pos);
                        records.Add(record);
                        // Each record's own size moves pos to the start of the next one.
                        pos += record.BufferSize;
                    }

                    foreach (var rec in records)
                        for (var cellNo = 0; cellNo < rec.CellList.Count; cellNo++)
                        {
                            var cell = new Cell
                            {
                                BankId = bankId,
                                CellNo = cellNo + 1,
                                KeyTime = rec.CurrentTime.ToDateTime(),
                                Resistance = { Value = rec.CellList[cellNo].Resistance },
                                Voltage = { Value = rec.CellList[cellNo].Voltage },
                                Temperature = { Value = rec.CellList[cellNo].Temperature }
                            };

                            // A failed insert is logged and skipped, so the remaining cells and
                            // records are still stored.
                            try
                            {
                                historyRepository.InsertUpdateRecord(cell);
                            }
                            catch (Exception e)
                            {
                                log.Error("historyRepository.InsertUpdateRecord - " + e.Message);
                            }
                        }
                }
                else
                {
                    // Other packets are read from the start of the payload; a protocol without a
                    // case below is dequeued and ignored.
                    using (var mem = new MemoryStream(packet.Data))
                    using (var reader = new Pelbenix.IO.ExBinaryReader(mem))
                    {
                        IpqmsProtocol protocol = (IpqmsProtocol)packet.Protocole;

                        switch (protocol)
                        {
                            case IpqmsProtocol.DC_AC:
                                log.Debug("DATA : Ipqms DC/AC");
                                // Fields are read in wire order; each read advances the stream, so
                                // the order and widths here must match the packet exactly.
                                ushort deviceNo = reader.ReadUInt16();
                                var ipqState = (IpqmsState)reader.ReadByte();
                                var period = reader.ReadUInt16();
                                var discharging = reader.ReadByte();
                                var failresonance = reader.ReadByte();


                                var dcVoltage = IpqmsDataConverter.GetDc(reader.ReadUInt16());
                                var dcCurrent = IpqmsDataConverter.GetDc(reader.ReadInt16());
                                var dcInstVolt = IpqmsDataConverter.GetDc(reader.ReadUInt16());
                                var dcInstCurr = IpqmsDataConverter.GetDc(reader.ReadInt16());
                                var acVoltage = IpqmsDataConverter.GetDc(reader.ReadUInt16());
                                var acCurrent = IpqmsDataConverter.GetDc(reader.ReadInt16());
                                var acInstVolt = IpqmsDataConverter.GetDc(reader.ReadUInt16());
                                var acInstCurr = IpqmsDataConverter.GetDc(reader.ReadInt16());
                                var freq = IpqmsDataConverter.GetDc(reader.ReadUInt16());
                                var currentTime = new DeviceTime(reader.ReadBytes(6));


                                {
                                    bool changed = false;
                                    // changed collects the results of SetDeviceType and
                                    // SetDeviceNo, and only when either returns true is the info
                                    // repository updated below.
                                    changed = proxy.DeviceInfo.SetDeviceType(DeviceType.IPQMS);
                                    changed |= proxy.DeviceInfo.SetDeviceNo(deviceNo);
                                    UpdateDeviceState(proxy, ipqState);
                                    // A reported period of 0 is not stored; outside a discharge it
                                    // triggers a switch back to the normal period.
                                    if (period == 0)
                                    {
                                        if (!proxy.DeviceInfo.IsDischarging)
                                            proxy.ChangeToNormalPeriod();
                                    }
                                    else
                                    {
                                        proxy.DeviceInfo.SetPeriod(period);
                                    }

                                    if (TryGetBAnkDb(proxy, 1, out bankDb))
                                    {
                                        if (changed)
                                            if (ServerContext.Instance.TryGetInfoRepository(out var repos))
                                                repos.Update(bankDb.DeviceInfo);
                                        // IsDischarging is sampled before and after assigning
                                        // BankDc, so a change brought about by the new DC reading
                                        // is caught: entering discharge sets the period to 0 and
                                        // leaving it restores the normal period.
                                        var before = bankDb.DeviceInfo.IsDischarging;
                                        bankDb.BankDc = new BankDc
                                        { Voltage = dcVoltage, Current = dcCurrent, Time = DateTime.Now };
                                        var after = bankDb.DeviceInfo.IsDischarging;
                                        if (before != after)
                                        {
                                            if (after)
                                                proxy.ChangePeriod(0);
                                            else
                                                proxy.ChangeToNormalPeriod();
                                        }
                                    }
                                }

                                break;
                            case IpqmsProtocol.Cell:
                                log.Debug("DATA : Ipqms Cell");
                                ushort deviceNo2 = reader.ReadUInt16();
                                byte relayNo = reader.ReadByte();
                                byte channel = reader.ReadByte();
                                byte chargetype = reader.ReadByte();
                                var dchg = reader.ReadUInt16();
                                var voltage = IpqmsDataConverter.GetVolt(reader.ReadUInt16());
                                var resistance = IpqmsDataConverter.GetResistance(reader.ReadUInt32());
                                var temp = IpqmsDataConverter.GetTemperature(reader.ReadInt16());
                                var currentTime2 = new DeviceTime(reader.ReadBytes(6));

                                // Each packet for relay 1, channel 1 calls
                                // StartMeasuringResistance on the device info.
                                if (relayNo == 1 && channel == 1)
                                    proxy.DeviceInfo.StartMeasuringResistance();

                                // TryGetCellNo always succeeds, so the values are stored whenever
                                // a bank is mapped to this device.
                                if (proxy.TryGetCellNo(relayNo, channel, out int cellNo))
                                    if (TryGetBAnkDb(proxy, 1, out bankDb))
                                        bankDb.SetCellValue2(cellNo,
                                            new Voltage { Value = voltage },
                                            new Resistance { Value = resistance },
                                            new Temperature { Value = temp });
                                break;
                        }
                    }
                }
        }

        private void UpdateDeviceState(IpqmsProxy proxy, IpqmsState state)
        {
            var deviceState = DeviceState.NORMAL;
            // A raw state of 0 is treated like Stop; any state other than Stop, 0 and Wait maps to
            // NORMAL.
            if (state == IpqmsState.Stop || state == 0)
                deviceState = DeviceState.STOP;
            else if (state == IpqmsState.Wait)
                deviceState = DeviceState.WAIT;
            else
                deviceState = DeviceState.NORMAL;


            // While the device is discharging its state is left untouched, so status packets
            // cannot overwrite it.
            if (!proxy.DeviceInfo.IsDischarging)
                proxy.DeviceInfo.SetDeviceState(deviceState);
        }

        private bool TryGetBAnkDb(IpqmsProxy proxy, int unit, out Pelbenix.Bms.DataAccessLayer.BankDb bankDb)
        {
            // Both callers in this class ask for unit 1.
            var find = ServerContext.Instance.DeviceToBankMap.TryGet(proxy.Id, unit, out bankDb);
            if (find)
                return true;
            var now = DateTime.Now;
            // The warning is throttled per proxy to once every 10 minutes; the timestamp starts at
            // DateTime.MinValue, so the first miss is always logged.
            if ((now - proxy.LastestErrorTimeOfNotFoundBank).TotalMinutes > 10)
            {
                log.Warn("iPqmsProxy({0}:[{1}])에 대한 뱅크를 찾을수 없습니다.", proxy.Keyword, proxy.Id);
                proxy.LastestErrorTimeOfNotFoundBank = now;
            }

            return find;
        }
    }
}
