/*
 * Holds one BDS device's link: it writes command frames to the bound linker and rebuilds received
 * bytes into BdsPacket objects. The period and alarm frames put the device number, two address
 * bytes, a size byte and a command byte after the head. AddPacket reads those same positions back
 * as Serial, Sender, Reciver, DataSize and Protocol. Framed commands other than Firmware and
 * RecordData are escaped by SpecificEncoder. AddPacket is fed one byte at a time, undoes the
 * escaping when a tail arrives, and queues each parsed packet on RecvPacketQ. BindLinker must run
 * before any send, Keyword or Release, since all of them use the linker it stores.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using NLog;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Util;
using Pelbenix.IO;
using Pelbenix.Linkers;
using Pelbenix.Linkers.Atomic;
using Pelbenix.Module.LinkService.Bds.Model;

namespace Pelbenix.Module.LinkService.Bds.Proxy
{
    public sealed class BdsProxy
    {
        private ILinker _linker;
        private DateTime _lastUpdateTime;
        private readonly DeviceInfo _deviceInfo;
        private readonly DeviceChannel _deviceChannel;

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public Guid Id
        {
            get
            {
                return _deviceInfo.Id;
            }
        }

        public string Keyword
        {
            get
            {
                return _linker.HandleKeyword;
            }
        }

        public DeviceInfo DeviceInfo
        {
            get
            {
                return _deviceInfo;
            }
        }

        private DateTime _resistanceKeyTime;
        private bool _onReserveMeasuringResistance = false;

        private Timer _timer;
        private AtomicBoolean _doInitializing = new AtomicBoolean(false);

        public ConcurrentQueue<BdsPacket> RecvPacketQ
        {
            get
            {
                return _recvPacketQ;
            }
        }

        public DateTime LastestErrorTimeOfNotFoundBank { get; set; }

        /// <summary>
        /// AddPacket enqueues each parsed frame here. ConcurrentQueue lets another thread dequeue
        /// while the read callback keeps enqueueing.
        /// </summary>
        private readonly ConcurrentQueue<BdsPacket> _recvPacketQ = 
            new ConcurrentQueue<BdsPacket>();
        

        public BdsProxy(DeviceInfo deviceInfo, DeviceChannel deviceChannel)
        {
            _deviceInfo = deviceInfo;
            _deviceChannel = deviceChannel;
        }

        public void BindLinker(ILinker linker)
        {
            // Setting TagId to the device id lets BdsLinkService map completed reads back to this
            // proxy. The device is then marked online and normal, and its update time is
            // refreshed.
            _linker = linker;
            _linker.TagId = Id;
            _deviceInfo.LinkInfo = _linker.Keyword;
            _deviceInfo.MonitorState = MonitorState.Online;
            _deviceInfo.DeviceState = DeviceState.NORMAL;
            _deviceInfo.UpdateTime();
        }


        public void Release()
        {
            // Called by BdsLinkService when ServerContext removes the device, after the proxy has
            // left the container.
            _linker.Release();
        }

        public void Firmware()
        {
            // Firmware and RecordData frames are written exactly as built, without
            // SpecificEncoder.
            using (MemoryStream memStream = new MemoryStream())
            {
                memStream.WriteByte(BdsConst.Head);

                memStream.WriteByte(0x01);
                memStream.WriteByte(0x00);
                memStream.WriteByte(0x00);

                memStream.WriteByte(0x01);
                memStream.WriteByte(0x03);  //FW
                memStream.WriteByte(0x04);

                memStream.WriteByte(0x00);
                memStream.WriteByte(0x00);

                memStream.WriteByte(BdsConst.Tail);
                byte[] msgData = memStream.ToArray();

                _linker.WriteMessage(new WriteMessage()
                {
                    MessageData = msgData,
                    MsgSize = msgData.Length
                });
            } 
        }

        public void RecordData()
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                memStream.WriteByte(BdsConst.Head); //start Packet

                memStream.WriteByte(0x01);
                memStream.WriteByte(0x00);
                memStream.WriteByte(0x00);

                memStream.WriteByte(0x01); //send datasize
                memStream.WriteByte(0x01); // cmd
                memStream.WriteByte(0x01);

                memStream.WriteByte(BdsConst.Tail); //end Packet
                byte[] msgData = memStream.ToArray();

                _linker.WriteMessage(new WriteMessage()
                {
                    MessageData = msgData,
                    MsgSize = msgData.Length
                });
            } 
        }

        public void StartMeasuring()
        {
            // Only BDS_PRO and BDS_ICOM are handled, and nothing is sent for any other DeviceType.
            // BDS_PRO gets a single raw byte. BDS_ICOM gets the same byte, then after 300 ms a
            // framed command addressed by its device number.
            switch (_deviceInfo.DeviceType)
            {
                case DeviceType.BDS_PRO: // DC bank (DcV2/DcV3 frames)

                    _linker.WriteMessage(new WriteMessage() { MessageData = new byte[] { 0xF2 }, MsgSize = 1 });

                    break;
                case DeviceType.BDS_ICOM: //Cell Bank (ICOM frames)
                    _linker.WriteMessage(new WriteMessage() { MessageData = new byte[] { 0xF2 }, MsgSize = 1 });

                    Thread.Sleep(300);

                    using (MemoryStream memory = new MemoryStream())
                    {
                        memory.WriteByte(BdsConst.Head);
                        // BitConverter uses the machine's byte order, which is little-endian on
                        // the usual .NET platforms. That matches the low-byte-first Serial read in
                        // AddPacket.
                        memory.Write(BitConverter.GetBytes((ushort)_deviceInfo.DeviceNo), 0, 2);
                        memory.WriteByte(0x00);
                        memory.WriteByte(0x01);
                        memory.WriteByte(0x01);
                        memory.WriteByte(0xa2);
                        memory.WriteByte(BdsConst.Tail);

                        // Escaped like every other framed command: a device number byte of 0xF0
                        // or more must not end the frame.
                        byte[] msgData = SpecificEncoder.Encode(memory.ToArray());
                        _linker.WriteMessage(new WriteMessage()
                        {
                            MessageData = msgData,
                            MsgSize = msgData.Length
                        });
                    }
                    
                    break;
            }
        }

        public void StopMeasuring()
        {
            // Mirrors StartMeasuring with 0xF3 and 0xa3 in place of 0xF2 and 0xa2. BDS_ICOM gets
            // the same 300 ms pause, and other types get no action.
            switch (_deviceInfo.DeviceType)
            {
                case DeviceType.BDS_PRO: // DC bank (DcV2/DcV3 frames)
                    _linker.WriteMessage(new WriteMessage()
                    {
                        MessageData = new byte[] { 0xF3 },
                        MsgSize = 1
                    });

                    break;
                case DeviceType.BDS_ICOM: //Cell Bank (ICOM frames)
                    _linker.WriteMessage(new WriteMessage()
                    {
                        MessageData = new byte[] { 0xF3 },

                        MsgSize = 1
                    });

                    Thread.Sleep(300);

                    using (MemoryStream memory = new MemoryStream())
                    {
                        memory.WriteByte(BdsConst.Head);
                        memory.Write(BitConverter.GetBytes((ushort)_deviceInfo.DeviceNo), 0, 2);
                        memory.WriteByte(0x00);
                        memory.WriteByte(0x01);
                        memory.WriteByte(0x01);
                        memory.WriteByte(0xa3);
                        memory.WriteByte(BdsConst.Tail);

                        byte[] msgData = SpecificEncoder.Encode(memory.ToArray());

                        _linker.WriteMessage(new WriteMessage()
                        {
                            MessageData = msgData,
                            MsgSize = msgData.Length
                        });
                    }

                    break;
            }
        }

        public void ChangePeriod(ushort period)
        {
            // The message is built once, so both period writes carry the same timestamp. The
            // sequence is two stops, two period frames, then a start. It blocks the calling thread
            // about 3 s for BDS_PRO and 3.9 s for BDS_ICOM, counting its own 300 ms pauses.
            IWriteMessage r = GetChangePeriodMsg(period);

            StopMeasuring();
            Thread.Sleep(500);
            StopMeasuring();
            Thread.Sleep(1500);
            _linker.WriteMessage(r);
            Thread.Sleep(500);
            _linker.WriteMessage(r);
            Thread.Sleep(500);
            StartMeasuring();
        }

        public void ChangeToNormalPeriod()
        {
            var period = DeviceInfo.PeriodBeforeDis;

            // A PeriodBeforeDis of zero or less falls back to 720, so 0 sends period 720 while 60
            // is used as is.
            if (period <= 0)
                period = 720;

            ChangePeriod((ushort)period);
        }

        private IWriteMessage GetChangePeriodMsg(ushort period)
        {
            using (var memory = new MemoryStream())
            {
                byte[] msgData;
                using (var writer = new ExBinaryWriter(memory))
                {
                    writer.Write(BdsConst.Head);

                    writer.Write((ushort)_deviceInfo.DeviceNo);

                    writer.Write((byte)0x00);
                    writer.Write((byte)0x01);

                    writer.Write((byte)10);

                    writer.Write((byte)17); //Cmd
                    writer.Write((byte)0);

                    writer.Write(period);//2byte Changed Period

                    // This is the local time when the message is built, not when it is sent. In
                    // ChangePeriod the first write follows at least 2 s of sleeps.
                    var time = DeviceTime.Parse(DateTime.Now).ToArray();

                    writer.Write(time);  //Year Month Day Hour min  Sec Sum

                    writer.Write(BdsConst.Tail);
                }

                // SpecificEncoder receives the whole unescaped frame, head and tail included.
                msgData = SpecificEncoder.Encode(memory.ToArray());

                return new WriteMessage()
                {
                    MessageData = msgData,
                    MsgSize = msgData.Length
                };
            }
        }

        public void SetDcAlarm(AlarmStandards alarm)
        {
            // The frame is built before the 1.5 s pause, so the pause only delays sending, and it
            // blocks the caller.
            var reqCmd = SetDCAlarmRefMsg(alarm);

            Thread.Sleep(1500);
            _linker.WriteMessage(reqCmd);
        }

        public void SetCellAlarm(int NumofUnit, AlarmStandards alarm)
        {
            // Units are numbered from 1. NumofUnit 2 sends frames with receiver bytes 1 and 2,
            // each after a 1.5 s sleep, about 3 s in total. Convert.ToByte throws
            // OverflowException for unit numbers above 255.
            for (int i = 0; i < NumofUnit; i++)
            {
                var reqCmd = SetCellAlarmRefMsg(i + 1, alarm);

                Thread.Sleep(1500);
                _linker.WriteMessage(reqCmd);
            }
        }
        

        private IWriteMessage SetDCAlarmRefMsg(AlarmStandards alarmstandards)
        {
            using (var memory = new MemoryStream())
            {
                byte[] msgData;
                using (var writer = new ExBinaryWriter(memory))
                {
                    writer.Write(BdsConst.Head);

                    writer.Write(BitConverter.GetBytes((ushort)_deviceInfo.DeviceNo), 0, 2);

                    writer.Write((byte)0x00);
                    writer.Write((byte)0x01);

                    writer.Write((byte)10);

                    writer.Write((byte)24); //Cmd
                    writer.Write((byte)0);

                    // DC voltage and current limits are sent in tenths, so a high voltage limit of
                    // 54.5 becomes 545. These double-to-ushort casts truncate. The low current
                    // limit instead goes through GetUnit16Bytes, which rounds and drops the sign.
                    writer.Write(BitConverter.GetBytes((ushort)(alarmstandards.DcVoltage.HighOverLimit * 10)), 0, 2);
                    writer.Write(BitConverter.GetBytes((ushort)(alarmstandards.DcVoltage.LowOverLimit * 10)), 0, 2);
                    writer.Write(BitConverter.GetBytes((ushort)(alarmstandards.DcCurrent.HighOverLimit * 10)), 0, 2);
                    writer.Write(GetUnit16Bytes(alarmstandards.DcCurrent.LowOverLimit, true), 0, 2);

                    writer.Write(BdsConst.Tail);
                }

                msgData = SpecificEncoder.Encode(memory.ToArray());

                return new WriteMessage()
                {
                    MessageData = msgData,
                    MsgSize = msgData.Length
                };
            }
        }

        private IWriteMessage SetCellAlarmRefMsg(int RecvNo, AlarmStandards alarmstandards)
        {
            using (var memory = new MemoryStream())
            {
                byte[] msgData;
                using (var writer = new ExBinaryWriter(memory))
                {
                    writer.Write(BdsConst.Head);

                    writer.Write(BitConverter.GetBytes((ushort)_deviceInfo.DeviceNo), 0, 2);

                    writer.Write((byte)0x00);
                    // The receiver byte carries the unit number, where the DC alarm frame has a
                    // fixed 0x01.
                    writer.Write(Convert.ToByte(RecvNo));

                    writer.Write((byte)11);

                    writer.Write((byte)22); //Cmd
                    writer.Write((byte)0);

                    // Resistance and cell voltage limits go out in hundredths, and the temperature
                    // limit is one byte. That makes nine payload bytes against the DC frame's
                    // eight, matching the size byte 11 versus 10.
                    writer.Write(GetAlarmBytes(alarmstandards.CellResistance.WarnLimit), 0, 2);//Cell Resistance 0~650 m ohm
                    writer.Write(GetAlarmBytes(alarmstandards.CellResistance.FailLimit), 0, 2);

                    writer.Write(GetAlarmBytes(alarmstandards.CellVoltage.HighOverLimit), 0, 2);
                    writer.Write(GetAlarmBytes(alarmstandards.CellVoltage.LowOverLimit), 0, 2);

                    writer.Write(GetTempBytes(alarmstandards.CellTemperature.HighOverLimit));

                    writer.Write(BdsConst.Tail);
                }

                msgData = SpecificEncoder.Encode(memory.ToArray());

                return new WriteMessage()
                {
                    MessageData = msgData,
                    MsgSize = msgData.Length
                };
            }
        }

        private byte[] GetUnit16Bytes(double value, bool isAbs)
        {            
            // Scales to tenths and optionally drops the sign. Convert.ToUInt16 then rounds to the
            // nearest integer, halves to even, and throws OverflowException outside 0..65535. For
            // example, -12.5 becomes -125 and then 125.
            value = value * 10;

            if (isAbs)
                value = Math.Abs(value);

            return LittleEndian.GetBytes(Convert.ToUInt16(value)); //CurrentBytes
        }

        private byte GetTempBytes(double value)
        {
            // Only values above 255 are clamped, to 250: 300 sends 250, while 255 is sent as 255.
            // Negative values make Convert.ToByte throw.
            if (value > 255)
                value = 250;
            
            return Convert.ToByte(value); //TempBytes
        }

        private byte[] GetAlarmBytes(double value)
        {            
            value = value * 100;

            // Scales to hundredths and clamps anything above 65535 to 65000. A limit of 3.25 sends
            // 325, while 700 becomes 70000 and is sent as 65000. Negative inputs make
            // Convert.ToUInt16 throw.
            if (value > 65535)
                value = 65000;

            return LittleEndian.GetBytes(Convert.ToUInt16(value)); //CellVolAndResistanceBytes
        }

        /// <summary>
        /// Raw, still escaped bytes of the frame in progress, from its head byte on. Null means no
        /// frame is open, and bytes that arrive then are ignored.
        /// </summary>
        private MemoryStream _tempMem;

        public void AddPacket(byte b)
        {
            try
            {
                if (b == BdsConst.Head)//Start of Packet
                {
                    // A head byte always starts a new frame and discards any unfinished one. An
                    // existing stream is emptied with SetLength(0) and reused.
                    if (_tempMem == null)
                    {
                        _tempMem = new MemoryStream();
                    }
                    else
                    {
                        _tempMem.SetLength(0);
                    }

                    _tempMem.WriteByte(b);
                }
                else if (b == BdsConst.Tail)//End of packet
                {
                    if (_tempMem != null)
                    {
                        // The frame is taken out of _tempMem, so bytes after this tail are dropped
                        // until the next 0xFD and a stray 0xFB cannot parse this frame again.
                        var frame = _tempMem;
                        _tempMem = null;
                        frame.WriteByte(b);
                        frame.Position = 0;

                        using (MemoryStream msg = new MemoryStream())
                        {
                            log.Trace("Tail. try remove F0");
                            // The head byte is copied as is. From here on escape sequences are
                            // undone until the tail.
                            msg.WriteByte((byte)frame.ReadByte());

                            var read = (byte)frame.ReadByte();
                            while (read != BdsConst.Tail)
                            {
                                // 0xF0 marks an escape: the next byte must have high nibble 7, and
                                // setting its high nibble to F restores it, so F0 72 yields F2.
                                // Any other follower aborts the frame, which is already detached
                                // from _tempMem.
                                if (read == 0xF0)
                                {
                                    read = (byte)frame.ReadByte();
                                    if (0x70 != (read & 0xF0))
                                    {
                                        log.Error("BDS 특수 문자 처리 오류");
                                        return;
                                    }
                                    read |= 0xF0;
                                }

                                msg.WriteByte(read);

                                read = (byte)frame.ReadByte();

                            }
                            msg.WriteByte(read);

                            BdsPacket packet = new BdsPacket();

                            // Position 1 skips the head. Bytes 1 and 2 form Serial, low byte
                            // first. Sender, Reciver, DataSize and Protocol follow at bytes 3 to
                            // 6, and data starts at byte 7.
                            msg.Position = 1;
                            packet.Serial = msg.ReadByte() | msg.ReadByte() << 8;
                            packet.Sender = (byte)msg.ReadByte();
                            packet.Reciver = (byte)msg.ReadByte();

                            packet.DataSize = (byte)msg.ReadByte();
                            packet.Protocol = (byte)msg.ReadByte();

                            // Record frames reuse the size byte as the channel number and take the
                            // data length from the frame: every byte between the protocol byte and
                            // the tail, i.e. length minus 8. A 20-byte decoded frame yields 12
                            // data bytes.
                            if (packet.Protocol == (byte)BdsProtocol.Record) // Data DC_logging.
                            {
                                packet.ChannelNumber = packet.DataSize;
                                packet.DataSize = (byte)(msg.Length - 8);
                            }

                            packet.Data = new byte[packet.DataSize];
                            // Read copies at most DataSize bytes from byte 7 on. If fewer remain,
                            // the rest of Data stays zero.
                            msg.Read(packet.Data, 0, packet.DataSize);

                            _recvPacketQ.Enqueue(packet);
                        }
                    }
                }
                else
                {
                    if (_tempMem != null)
                    {
                        _tempMem.WriteByte(b);
                    }
                }
            }
            catch(Exception e)
            {
                // The exception is logged and swallowed so the caller's read loop keeps going. The
                // frame being parsed is lost.
                log.Error(e);
            }
        }
        
        public bool TryGetCellNo(byte unitNo, byte channel, out int cellNo)
        {
            // Delegates to DeviceChannel.GetCellNo and returns true in every case.
            cellNo = _deviceChannel.GetCellNo(unitNo, channel, 24);
            return true;
        }

        DateTime _lastTryChangePriod;
    }
}
