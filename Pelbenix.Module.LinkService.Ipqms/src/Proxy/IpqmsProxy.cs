/*
 * Represents one connected device: it rebuilds frames from the bytes its link delivers, queues
 * decoded packets for the processor, and builds and sends the command frames the service requests.
 * AddPacket is fed one byte at a time and keeps the unfinished frame in _tempMem between calls; a
 * complete frame is unescaped, checked against its length and CRC, and enqueued on RecvPacketQ.
 * Every outgoing command pdu starts with a 4-byte length, a protocol byte and a code byte, and
 * GetPacket wraps it with header, marker bytes, CRC and tail. BindLinker must run before any send
 * or Keyword, since those use the bound link.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Bms.Util;
using Pelbenix.IO;
using Pelbenix.Linkers;
using Pelbenix.Module.LinkService.Ipqms.Model;
using Pelbenix.Linkers.Atomic;

namespace Pelbenix.Module.LinkService.Ipqms.Proxy
{
    public sealed class IpqmsProxy
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private Pelbenix.Linkers.ILinker _linker;
        private DateTime _lastUpdateTime;
        private readonly DeviceInfo _deviceInfo;
        private DateTime _resistanceKeyTime = DateTime.MinValue;
        private bool _onReserveMeasuringResistance;
        private System.Threading.Timer _timer;

        private readonly ConcurrentQueue<IpqmsPacket> _recvPacketQ = new ConcurrentQueue<IpqmsPacket>();
        private AtomicBoolean _doInitializing = new AtomicBoolean(false);
        /// <summary>
        /// Frame under construction: null until a header byte arrives and again once a tail hands
        /// the frame off, and bytes that arrive while it is null are discarded.
        /// </summary>
        private MemoryStream _tempMem = null;
        /// <summary>
        /// Time of the last accepted ChangePeriod, used to ignore repeats within 4 seconds.
        /// </summary>
        private DateTime _lastTryChangePriod = DateTime.MinValue;


        private DeviceChannel _deviceChannel;

        public Guid Id => _deviceInfo.Id;
        public string Keyword => _linker.HandleKeyword;
        public DeviceInfo DeviceInfo => _deviceInfo;

        public ConcurrentQueue<IpqmsPacket> RecvPacketQ => _recvPacketQ;
        /// <summary>
        /// Set by the processor to limit the missing-bank warning for this device to one per 10
        /// minutes.
        /// </summary>
        public DateTime LastestErrorTimeOfNotFoundBank { get; set; }

        public IpqmsProxy(DeviceInfo deviceInfo, DeviceChannel deviceChannel)
        {
            _deviceInfo = deviceInfo;
            _deviceChannel = deviceChannel;
        }

        public void BindLinker(ILinker linker)
        {
            // TagId lets the service's read handler map this link back to the proxy; the device is
            // marked online and waiting until a status packet updates its state.
            _linker = linker;
            _linker.TagId = Id;
            _deviceInfo.LinkInfo = _linker.Keyword;
            _deviceInfo.MonitorState = MonitorState.Online;
            _deviceInfo.DeviceState = DeviceState.WAIT;
            _deviceInfo.UpdateTime();
        }

        public void Release()
        {
            // Called by the service when the server removes the device, after the proxy has left
            // the service's map.
            _linker.Release();
        }

        /// <summary>
        /// Frames start at 0xFD and end at 0xFB; bytes arriving before any header are dropped, and
        /// a new header discards a half-built frame. A frame whose CRC does not match is dropped.

        /// </summary>
        public void AddPacket(byte b)
        {
            try
            {
                // Header byte: a new frame starts, reusing the stream and truncating any
                // unfinished frame.
                if (b == IpqmsConst.Head) //header
                {
                    if (_tempMem == null)
                        _tempMem = new MemoryStream();
                    else
                        _tempMem.SetLength(0);

                    _tempMem.WriteByte(b);
                }
                else if (b == IpqmsConst.Tail) //trail
                {
                    if (_tempMem != null)
                    {
                        // The frame is taken out of _tempMem, so bytes after this tail are dropped
                        // until the next header and a stray 0xFB cannot parse this frame again.
                        var frame = _tempMem;
                        _tempMem = null;
                        frame.WriteByte(b);
                        frame.Position = 0;
                        using (var mem = new MemoryStream())
                        {
                            log.Trace("Tail. try remove F0");
                            // The header byte is copied as is; the loop then copies each byte up
                            // to the tail, undoing escapes along the way.
                            mem.WriteByte((byte)frame.ReadByte());
                            var current = (byte)frame.ReadByte();
                            while (current != IpqmsConst.Tail)
                            {
                                // An escape is 0xF0 followed by a byte whose high nibble is 7;
                                // OR-ing with 0xF0 restores the original, so 0xF0 0x7D decodes to
                                // 0xFD and 0xF0 0x70 to 0xF0.
                                if (current == 0xf0)
                                {
                                    current = (byte)frame.ReadByte();
                                    // A malformed escape drops the whole frame, and the bytes up
                                    // to the next header.
                                    if (0x70 != (current & 0xf0))
                                    {
                                        log.Error("BDS 특수 문자 처리 오류");
                                        return;
                                    }

                                    current = (byte)(current | 0xf0);
                                }

                                mem.WriteByte(current);
                                current = (byte)frame.ReadByte();
                            }

                            mem.WriteByte(current);


                            IpqmsPacket packet = new IpqmsPacket();
                            // Reading starts past the header and the four bytes after it, at the
                            // length field; the length counts the protocol byte plus the payload,
                            // so a DataSize of 1 means an empty payload.
                            mem.Position = 5;
                            using (var reader = new ExBinaryReader(mem))
                            {
                                packet.DataSize = reader.ReadInt32();
                                packet.Protocole = reader.ReadByte();

                                // Rejects a length below 1 or one whose payload would run past the
                                // decoded frame, e.g. DataSize 20 with only 10 bytes left after
                                // the protocol byte.
                                if (packet.DataSize < 1 || packet.DataSize - 1 > mem.Length - mem.Position)
                                {
                                    log.Error("BDS 패킷 크기 오류: {0}", packet.DataSize);
                                    return;
                                }

                                packet.Data = reader.ReadBytes(packet.DataSize - 1);

                                // The CRC (Crc16, as GetPacket sends it) follows the payload and
                                // covers the length field, the protocol byte and the payload.
                                var crc = Crc16.MakeCRC(mem.GetBuffer(), 5, 4 + packet.DataSize);
                                var recvCrc = reader.ReadBytes(2);
                                // A frame that ends early yields fewer than 2 CRC bytes and fails
                                // this check.
                                if (recvCrc.Length != 2 || recvCrc[0] != crc[0] || recvCrc[1] != crc[1])
                                {
                                    log.Error("IPQMS CRC 오류");
                                    return;
                                }
                            }

                            // Only frames passing both the length and CRC checks reach the queue
                            // the processor drains.
                            _recvPacketQ.Enqueue(packet);
                        }
                    }
                }
                else
                {
                    // Body byte: appended only while a frame is open.
                    if (_tempMem != null)
                        _tempMem.WriteByte(b);
                }
            }
            catch (Exception e)
            {
                // Parse errors are logged and not rethrown, so a bad frame does not propagate out
                // to the read handler that feeds these bytes.
                log.Error(e);
            }
        }

        public bool TryGetCellNo(byte relayNo, byte channel, out int cellNo)
        {
            // Always returns true, so callers' failure branch never runs; the number itself comes
            // from the channel mapping.
            cellNo = _deviceChannel.GetCellNo(relayNo, channel, 64);
            return true;
        }


        public void RecordData()
        {
            _linker.WriteMessage(GetRecordDataMessage());
        }

        public void StartMeasuring()
        {
            var msg = GetStartMsg();
            _linker.WriteMessage(msg);
        }

        public void StopMeasuring()
        {
            var msg = GetStopMsg();
            _linker.WriteMessage(msg);
        }

        public void ChangePeriod(ushort period)
        {
            // A call within 4 seconds of the last accepted attempt is dropped silently, so a quick
            // repeat does nothing.
            if ((DateTime.Now - _lastTryChangePriod).TotalSeconds < 4.0)
                return;
            _lastTryChangePriod = DateTime.Now;
            var msg = GetChangePeriodMsg(period);
            // The new period is sent between a stop and a start with 500 ms pauses, so the
            // caller's thread blocks about one second.
            StopMeasuring();
            System.Threading.Thread.Sleep(500);
            _linker.WriteMessage(msg);
            System.Threading.Thread.Sleep(500);
            StartMeasuring();
        }

        public void ChangeToNormalPeriod()
        {
            // Restores the stored pre-discharge period, falling back to 720 when none is stored,
            // and sends it only when the discharge is flagged as released.
            var period = DeviceInfo.PeriodBeforeDis;
            if (period <= 0)
                period = 720;
            if (DeviceInfo.IsIpqmsDisReleased) ChangePeriod((ushort)period);
        }

        /// <summary>
        /// Start, stop and record frames don't depend on the device, so each is built once on first
        /// use and the same array is then shared by every proxy.
        /// </summary>
        private static byte[] _startCmdBytes = null;
        private static byte[] _stopCmdBytes = null;
        private static byte[] _recordCmdBytes = null;

        private IWriteMessage GetRecordDataMessage()
        {
            if (_recordCmdBytes == null)
            {
                byte[] pdu = null;
                byte[] crc = null;
                using (var mem = new MemoryStream())
                using (var writer = new ExBinaryWriter(mem))
                {
                    // The length field 4 counts the four bytes after it: protocol, code and two
                    // zero bytes; the CRC covers the whole 8-byte pdu.
                    writer.Write(0x4);
                    writer.Write((byte)IpqmsProtocol.NormalCmd);
                    writer.Write((byte)0x02);
                    writer.Write((byte)0);
                    writer.Write((byte)0);

                    pdu = mem.ToArray();
                    crc = Crc16.MakeCRC(pdu);
                }

                _recordCmdBytes = GetPacket(pdu, crc);
            }

            return new WriteMessage { MessageData = _recordCmdBytes, MsgSize = _recordCmdBytes.Length };
        }


        private IWriteMessage GetStartMsg()
        {
            if (_startCmdBytes == null)
            {
                byte[] pdu = null;
                byte[] crc = null;
                using (var mem = new MemoryStream())
                using (var writer = new ExBinaryWriter(mem))
                {
                    writer.Write(0x4);
                    writer.Write((byte)IpqmsProtocol.OnOffCmd);
                    writer.Write((byte)IpqmsRunCmdCode.Start);
                    writer.Write((byte)0);
                    writer.Write((byte)0);

                    pdu = mem.ToArray();
                    crc = Crc16.MakeCRC(pdu);
                }

                _startCmdBytes = GetPacket(pdu, crc);
            }

            return new WriteMessage { MessageData = _startCmdBytes, MsgSize = _startCmdBytes.Length };
        }

        private IWriteMessage GetStopMsg()
        {
            if (_stopCmdBytes == null)
            {
                byte[] pdu = null;
                byte[] crc = null;
                using (var mem = new MemoryStream())
                using (var writer = new ExBinaryWriter(mem))
                {
                    writer.Write(0x4);
                    writer.Write((byte)IpqmsProtocol.OnOffCmd);
                    writer.Write((byte)IpqmsRunCmdCode.Stop);
                    writer.Write((byte)0);
                    writer.Write((byte)0);

                    pdu = mem.ToArray();
                    crc = Crc16.MakeCRC(pdu);
                }

                _stopCmdBytes = GetPacket(pdu, crc);
            }

            return new WriteMessage { MessageData = _stopCmdBytes, MsgSize = _stopCmdBytes.Length };
        }

        private IWriteMessage GetChangePeriodMsg(ushort period)
        {
            // The pdu is fixed at 16 bytes: the fields fill 8 and the rest stay zero, the length
            // 12 is the array size minus its own 4 bytes, and the CRC covers the padding too.
            var pdu = new byte[16];
            byte[] crc = null;
            using (var mem = new MemoryStream(pdu))
            using (var writer = new ExBinaryWriter(mem))
            {
                writer.Write(12);
                writer.Write((byte)IpqmsProtocol.PeriodCmd);
                writer.Write((byte)0x00);
                writer.Write(period);
                crc = Crc16.MakeCRC(pdu);
            }


            var cmd = GetPacket(pdu, crc);
            return new WriteMessage { MessageData = cmd, MsgSize = cmd.Length };
        }

        public void SetDcAlarm(AlarmStandards alarm)
        {
            var msg = SetDCAlarmRefMsg(alarm);
            // Sleeps before and after the send, blocking the caller for about 1.5 seconds per
            // alarm update.
            System.Threading.Thread.Sleep(500);
            _linker.WriteMessage(msg);
            System.Threading.Thread.Sleep(1000);
        }

        public void SetCellAlarm(AlarmStandards alarm)
        {
            var msg = SetCellAlarmRefMsg(alarm);
            System.Threading.Thread.Sleep(500);
            _linker.WriteMessage(msg);
            System.Threading.Thread.Sleep(1000);
        }


        private IWriteMessage SetDCAlarmRefMsg(AlarmStandards alarmstandards)
        {
            // 28-byte pdu with length 24: six header bytes, eight 2-byte values (four limits and
            // four zero words) and six bytes of zero padding, all covered by the CRC.
            byte[] pdu = new byte[28];
            byte[] crc = null;
            using (MemoryStream mem = new MemoryStream(pdu))
            using (ExBinaryWriter writer = new ExBinaryWriter(mem))
            {
                writer.Write(24);
                writer.Write((byte)IpqmsProtocol.TotalAlarmCmd);
                writer.Write((byte)0x01);
                writer.Write(GetUnit16Bytes(alarmstandards.DcVoltage.HighOverLimit), 0, 2);
                writer.Write(GetUnit16Bytes(alarmstandards.DcVoltage.LowOverLimit), 0, 2);
                writer.Write(GetUnit16Bytes(alarmstandards.DcCurrent.HighOverLimit), 0, 2);
                // The DC current low limit is written as an absolute value, so -20.5 becomes 205
                // instead of overflowing the unsigned conversion.
                writer.Write(GetUnit16Bytes(alarmstandards.DcCurrent.LowOverLimit, true),
                    0, 2); //Little endian의 ushort
                writer.Write(GetUnit16Bytes(0), 0, 2);
                writer.Write(GetUnit16Bytes(0), 0, 2);
                writer.Write(GetUnit16Bytes(0), 0, 2);
                writer.Write(GetUnit16Bytes(0), 0, 2);
                crc = Crc16.MakeCRC(pdu);
            }


            var cmd = GetPacket(pdu, crc);
            return new WriteMessage { MessageData = cmd, MsgSize = cmd.Length };
        }

        private IWriteMessage SetCellAlarmRefMsg(AlarmStandards alarmstandards)
        {
            // 24-byte pdu with length 20: six header bytes, five 2-byte limits and eight zero
            // bytes of padding, all covered by the CRC.
            byte[] pdu = new byte[24];
            byte[] crc = null;
            using (MemoryStream mem = new MemoryStream(pdu))
            using (ExBinaryWriter writer = new ExBinaryWriter(mem))
            {
                writer.Write(20);
                writer.Write((byte)IpqmsProtocol.CellAlarmCmd);
                writer.Write((byte)0x01);
                writer.Write(GetResistanceBytes(alarmstandards.CellResistance.FailLimit), 0,
                    2); //Little endian의 ushort
                writer.Write(GetResistanceBytes(alarmstandards.CellResistance.WarnLimit), 0,
                    2); //Little endian의 ushort
                writer.Write(GetVoltageBytes(alarmstandards.CellVoltage.HighOverLimit), 0,
                    2); //Little endian의 ushort
                writer.Write(GetVoltageBytes(alarmstandards.CellVoltage.LowOverLimit), 0,
                    2); //Little endian의 ushort
                writer.Write(GetTempBytes(alarmstandards.CellTemperature.HighOverLimit), 0,
                    2); //Little endian의 ushort
                crc = Crc16.MakeCRC(pdu);
            }


            var cmd = GetPacket(pdu, crc);
            return new WriteMessage { MessageData = cmd, MsgSize = cmd.Length };
        }

        private byte[] GetUnit16Bytes(double value)
        {
            return GetUnit16Bytes(value, false);
        }

        private byte[] GetUnit16Bytes(double value, bool isAbs)
        {
            // Scales by 10 and rounds, so 54.3 becomes 543, sent as 0x1F 0x02; Convert.ToUInt16
            // throws OverflowException for a negative result or one above 65535, and that
            // exception reaches the caller.
            value *= 10;
            if (isAbs) value = Math.Abs(value);
            return GetBytes(Convert.ToUInt16(value));
        }

        private byte[] GetResistanceBytes(double value)
        {
            // Scales by 100, so 0.35 becomes 35; results above 65535 are clamped to 65000, while
            // negative results still fail the conversion.
            value *= 100;
            if (value > 65535) value = 65000;
            return GetBytes(Convert.ToUInt16(value));
        }

        private byte[] GetVoltageBytes(double value)
        {
            // Scales by 1000, so 2.25 becomes 2250, with the same clamp to 65000.
            value *= 1000;
            if (value > 65535) value = 65000;
            return GetBytes(Convert.ToUInt16(value));
        }

        private byte[] GetTempBytes(double value)
        {
            // Scales by 10, so 45.5 becomes 455, with the same clamp to 65000.
            value *= 10;
            if (value > 65535) value = 65000;
            return GetBytes(Convert.ToUInt16(value));
        }

        public static byte[] GetBytes(ushort uint16)
        {
            // Forces little-endian order whatever the host, so 543 always goes out low byte first.
            var bytes = BitConverter.GetBytes(uint16);
            if (!BitConverter.IsLittleEndian) Array.Reverse(bytes);
            return bytes;
        }

        private static byte[] GetPacket(byte[] sizePdu, byte[] crc)
        {
            using (var mem = new MemoryStream())
            using (var writer = new ExBinaryWriter(mem))
            {
                // Frame layout: header, four marker characters, the pdu with its length field, the
                // CRC and the tail; the whole array then goes through SpecificEncoder.Encode
                // before sending.
                writer.Write(IpqmsConst.Head);
                writer.Write('P');
                writer.Write('Q');
                writer.Write('M');
                writer.Write('S');

                writer.Write(sizePdu);
                writer.Write(crc);

                writer.Write(IpqmsConst.Tail);
                return SpecificEncoder.Encode(mem.ToArray());
            }
        }
    }
}
