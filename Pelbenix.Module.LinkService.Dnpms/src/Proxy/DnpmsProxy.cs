/*
 * Manages the link to one monitored device and turns its DNP traffic into events. The constructor
 * wires the linker and an AutoLinker, and Connect starts linking. Once linked, one 1024-byte read
 * message is posted and reposted after every completed read. Each read is deserialized: every
 * response pack gets an unsolicited-message reply, and data packs become DnpmsData or
 * MeasuringResistance events. The request methods build frames with a rotating application-control
 * byte and pass them to Send, which adds a 4-byte header for DNP devices. Online and offline
 * status is written to the shared DeviceInfo.
 */
using System;
using System.Collections.Generic;
using Pelbenix.Bms.Domain;
using Pelbenix.Dnp;
using Pelbenix.Linkers;
using Pelbenix.Linkers.Delegates;
using Pelbenix.Module.LinkService.Dnpms.Model;
using NLog;

namespace Pelbenix.Module.LinkService.Dnpms.Proxy
{
    public sealed class DnpmsProxy : IDisposable
    {
        /// <summary>
        /// Static, so all proxy instances share one counter. It starts at 0xC0, so the first
        /// GetAppCtl call returns 0xC1.
        /// </summary>
        private static byte _appCtlSeed = 0xC0;


        /// <summary>
        /// Release sets this to null, and Send checks for null before writing.
        /// </summary>
        private ILinker _linker;
        private AutoLinker _autoLinker;
        private DeviceInfo _deviceInfo;

        /// <summary>
        /// Set by UpdateTime each time SetData runs. The request time below changes only through
        /// UpdateRequestTime.
        /// </summary>
        private DateTime _lastUpdateTime;
        private DateTime _lastRequestTime;

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public delegate void DnpmsDataHandler(DnpmsProxy dnpmsProxy, DnpmsData data);
        public event DnpmsDataHandler RecvDnpmsData;

        public delegate void MeasuringResistHandler(DnpmsProxy dnpmsProxy, MeasuringResistance resist);
        public event MeasuringResistHandler RecvResist;

        public event EventHandler Connected;

        public delegate void WriteCompleateHandler(DnpmsProxy dnpmsProxy, IWriteMessage msg);
        public event WriteCompleateHandler WriteCompleate;

        public Guid Id
        {
            get { return _deviceInfo.Id; }
        }

        public string Keyword
        {
            get { return _linker.HandleKeyword; }
        }

        public DateTime LastUpdateTime
        {
            get { return _lastUpdateTime; }
        }

        public DeviceInfo DeviceInfo
        {
            get { return _deviceInfo; }
        }

        public DateTime LastestErrorTimeOfNotFoundBank { get; set; }

        public DateTime LastRequestTime
        {
            get { return _lastRequestTime; }
        }

        /// <summary>
        /// Tags the linker with the device Id and resets the device to Offline/UNKNOWN with a fresh
        /// time before any link exists. It then wraps the same linker in an AutoLinker and
        /// subscribes to its events. Both arguments are used right away, so neither may be null.
        /// </summary>
        public DnpmsProxy(DeviceInfo di, ILinker linker)
        {
            _deviceInfo = di;
            _linker = linker;
            _linker.TagId = _deviceInfo.Id;
            _deviceInfo.MonitorState = MonitorState.Offline;
            _deviceInfo.DeviceState = DeviceState.UNKNOWN;
            _deviceInfo.UpdateTime();

            _autoLinker = new AutoLinker(linker);
            _autoLinker.LinkCompleted += AutoLinkerOnLinkCompleted;
            _autoLinker.LinkFailed += AutoLinkerOnLinkFailed;

            _linker.ReadCompleted += LinkerOnReadCompleted;
            _linker.LinkClosed += LinkerOnLinkClosed;
            _linker.WriteCompleted += LinkerOnWriteCompleted;
        }

        private void AutoLinkerOnLinkFailed(Exception exception, int tryCnt)
        {
        }

        /// <summary>
        /// The read is posted before the state changes and before Connected is raised. Its buffer
        /// is the message that LinkerOnReadCompleted keeps reposting, so it limits how many bytes
        /// one read can hold.
        /// </summary>
        private void AutoLinkerOnLinkCompleted(ILinker linker)
        {
            var msg = new ReadMessage { MessageData = new byte[1024] };
            linker.ReadMessage(msg);

            _deviceInfo.MonitorState = MonitorState.Online;
            _deviceInfo.DeviceState = DeviceState.NORMAL;
            _deviceInfo.UpdateTime();

            if (Connected != null)
            {
                Connected.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Marks the device offline but posts no new read; reading starts again only after a later
        /// LinkCompleted.
        /// </summary>
        private void LinkerOnLinkClosed(ILinker linker)
        {
            _deviceInfo.MonitorState = MonitorState.Offline;
            _deviceInfo.DeviceState = DeviceState.UNKNOWN;
            _deviceInfo.UpdateTime();

            log.Trace("Link({0}) close on service", linker.HandleKeyword);
        }

        /// <summary>
        /// Logs the written bytes from Offset for MsgSize. The message's Tag holds the unframed
        /// buffer that Send stored.
        /// </summary>
        private void LinkerOnWriteCompleted(ILinker linker, IWriteMessage writeMsg)
        {
            log.Trace("dnp write {0}bytes - {1}", writeMsg.MsgSize, BitConverter.ToString(writeMsg.MessageData, writeMsg.Offset, writeMsg.MsgSize));

            if (WriteCompleate != null)
            {
                WriteCompleate(this, writeMsg);
            }
        }

        /// <summary>
        /// TryDeserialize reports through readedSize how many bytes it used. That count is passed
        /// to Reset before the same message is reposted, so reading continues whether decoding
        /// succeeded, failed or threw.
        /// </summary>
        private void LinkerOnReadCompleted(ILinker linker, IReadMessage readMsg)
        {
            log.Trace("read({0}) {1}bytes - {2}", linker.HandleKeyword, readMsg.MsgSize, BitConverter.ToString(readMsg.MessageData, readMsg.Offset, readMsg.MsgSize));

            int readedSize = 0;
            bool decoded = false;
            try
            {
                List<DataPack> dataPacks;
                List<ResponsePack> responPacks;

                if (DnpDeserialize.TryDeserialize(readMsg.MessageData, readMsg.Offset, readMsg.MsgSize, out dataPacks, out responPacks, out readedSize))
                {
                    decoded = true;
                    // Replies go out, one per response pack, before any data event is raised. A
                    // failed send is only logged and does not stop the loop.
                    foreach (var resPack in responPacks)
                    {
                        if (ResponseUnsoliciteMsg(resPack.SrcAddr, resPack.DestAddr))
                        {
                            log.Trace("send response({0}) src:{1}, dest:{2}", linker.HandleKeyword, resPack.SrcAddr, resPack.DestAddr);
                        }
                        else
                        {
                            log.Warn("FAIL : send response({0}) src:{1}, dest:{2}", linker.HandleKeyword, resPack.SrcAddr, resPack.DestAddr);
                        }
                    }

                    // Runs only when decoding succeeded; subscriber exceptions raised from here
                    // land in the catch below.
                    SetData(dataPacks);
                }
            }
            catch (Exception ex)
            {
                log.Error("read({0}) handling failed - {1}", linker.HandleKeyword, ex);
                // If the exception came before decoding, nothing counts as used. If it came after,
                // for example from SetData or a subscriber, the decoded byte count is kept.
                if (!decoded)
                {
                    readedSize = 0;
                }
            }
            finally
            {
                // Clamps a negative count so Reset never gets a value below zero.
                if (readedSize < 0)
                {
                    readedSize = 0;
                }

                readMsg.Reset(readedSize);
                linker.ReadMessage(readMsg);//펜딩을 위해서 제한을 풀어둔다.
            }
        }

        /// <summary>
        /// Each ReadData pack raises one RecvDnpmsData event and each MeasuringData pack raises one
        /// RecvResist; other pack types are skipped. CellNo 1 fills Cell1, and any other number,
        /// such as 0 or 3, fills Cell2. A later value of the same kind overwrites an earlier one.
        /// UpdateTime runs once after the loop, even for an empty list.
        /// </summary>
        private void SetData(List<DataPack> dataPacks)
        {
            foreach (var dataPack in dataPacks)
            {
                switch (dataPack.Type)
                {
                    case DataPackType.ReadData:
                        DnpmsData data = new DnpmsData();

                        foreach (var cellData in dataPack.Datas)
                        {
                            switch (cellData.DataType)
                            {
                                case DataType.TotalVoltage:
                                    data.HasTotalVoltage = true;
                                    data.TotalVoltage = cellData.Value;
                                    break;
                                case DataType.AmbientTemp:
                                    data.HasAmbientTemp = true;
                                    data.AmbientTemp = cellData.Value;
                                    break;
                                case DataType.CellVoltage:
                                    data.HasCellVoltage = true;
                                    if (cellData.CellNo == 1)
                                    {
                                        data.Cell1Voltage = cellData.Value;
                                    }
                                    else
                                    {
                                        data.Cell2Voltage = cellData.Value;
                                    }
                                    break;
                                case DataType.CellResistance:
                                    data.HasCellResistance = true;
                                    if (cellData.CellNo == 1)
                                    {
                                        data.Cell1Resistance = cellData.Value;
                                    }
                                    else
                                    {
                                        data.Cell2Resistance = cellData.Value;
                                    }
                                    break;
                            }
                        }

                        if (RecvDnpmsData != null)
                        {
                            RecvDnpmsData(this, data);
                        }

                        break;
                    case DataPackType.MeasuringData:
                        
                        // Only CellResistance values are read here. Setting the device to NORMAL
                        // ends the MEASURING_RESISTANCE state that RequestMeasureResistance sets.
                        MeasuringResistance resistance = new MeasuringResistance();

                        foreach (var cellData in dataPack.Datas)
                        {
                            if (cellData.DataType == DataType.CellResistance)
                            {
                                if (cellData.CellNo == 1)
                                {
                                    resistance.Cell1Resistance = cellData.Value;
                                }
                                else
                                {
                                    resistance.Cell2Resistance = cellData.Value;
                                }
                            }
                        }

                        _deviceInfo.SetDeviceState(DeviceState.NORMAL);

                        if (RecvResist != null)
                        {
                            RecvResist(this, resistance);
                        }
                        break;
                }
            }

            UpdateTime();
        }

        /// <summary>
        /// Returns at once; success shows up as AutoLinkerOnLinkCompleted and the Connected event.
        /// </summary>
        public void Connect()
        {
            _autoLinker.TryLinkAsync();
        }

        /// <summary>
        /// After this, Send returns false because _linker is null, and Dispose skips the
        /// auto-linker because it is already null.
        /// </summary>
        public void Release()
        {
            log.Info("DnpmsProxy try Release..");
            _autoLinker.Dispose();
            _autoLinker = null;
            _linker = null;
        }

        /// <summary>
        /// True means the frame was handed to the linker, not that the device answered. The device
        /// number is cast to ushort as the destination address.
        /// </summary>
        public bool RequestAll()
        {
            var appCtl = GetAppCtl();

            var buffer = DnpSerialize.GetRequestClass0(DnpOption.Instance.ServerDnpAddrNo, (ushort)_deviceInfo.DeviceNo, appCtl);
            return Send(buffer);
        }

        public bool RequestResistAll()
        {
            var appCtl = GetAppCtl();

            var buffer = DnpSerialize.GetRequestResistAll(DnpOption.Instance.ServerDnpAddrNo, (ushort)_deviceInfo.DeviceNo, appCtl);
            return Send(buffer);
        }

        public bool RequestVoltTempAll()
        {
            var appCtl = GetAppCtl();

            var buffer = DnpSerialize.GetRequestVoltTempAll(DnpOption.Instance.ServerDnpAddrNo, (ushort)_deviceInfo.DeviceNo, appCtl);
            return Send(buffer);
        }

        /// <summary>
        /// Calls within 5 seconds of the last measurement start return false and send nothing. For
        /// example, a start at 10:00:00 blocks a call at 10:00:04, but a call at 10:00:06 goes
        /// ahead. The device state and the start time change before Send, so they stay set even
        /// when Send returns false.
        /// </summary>
        public bool RequestMeasureResistance()
        {
            if ((DateTime.Now - _deviceInfo.LastMeasuringResistanceTime).TotalSeconds <= 5)
            {
                return false;
            }

            var appCtl = GetAppCtl();

            var buffer = DnpSerialize.GetRequestStartMeasureResistance(DnpOption.Instance.ServerDnpAddrNo, (ushort)_deviceInfo.DeviceNo, appCtl);

            _deviceInfo.SetDeviceState(DeviceState.MEASURING_RESISTANCE);
            _deviceInfo.StartMeasuringResistance();

            return Send(buffer);
        }

        /// <summary>
        /// The read handler passes each response pack's source and destination addresses here
        /// unchanged.
        /// </summary>
        public bool ResponseUnsoliciteMsg(ushort srcNodeAddr, ushort destNodeAddr)
        {
            var buffer = DnpSerialize.GetResponseUnsolicitedMsg(srcNodeAddr, destNodeAddr);
            return Send(buffer);
        }

        private bool Send(byte[] buffer)
        {
            if (_linker == null || !_linker.CanSend)
            {
                return false;
            }

            var writeBuf = buffer;
            var writeSize = buffer.Length;

            // DNP devices get the header 'K','K' followed by the payload length as a ushort from
            // BitConverter, in machine byte order, and then the payload. A 10-byte payload becomes
            // 14 bytes, with bytes 2 and 3 holding 0A 00 on a little-endian machine.
            if (_deviceInfo.DeviceType == DeviceType.DNP)
            {
                writeBuf = new byte[writeSize + 4];
                writeBuf[0] = (byte)'K';
                writeBuf[1] = (byte)'K';
                Buffer.BlockCopy(BitConverter.GetBytes((ushort)writeSize), 0, writeBuf, 2, 2);
                Buffer.BlockCopy(buffer, 0, writeBuf, 4, writeSize);
                writeSize += 4;
            }

            var writeMsg = new WriteMessage
            {
                MessageData = writeBuf,
                MsgSize = writeSize,
                Tag = buffer
            };

            // The linker is checked again just before the write, after the frame has been built.
            if (_linker == null || !_linker.CanSend)
            {
                return false;
            }

            // Completion arrives later through LinkerOnWriteCompleted and the WriteCompleate
            // event.
            _linker.WriteMessage(writeMsg);

            return true;
        }

        /// <summary>
        /// None of the request methods in this class call this; callers set the time themselves.
        /// </summary>
        public void UpdateRequestTime()
        {
            _lastRequestTime = DateTime.Now;
        }

        /// <summary>
        /// Counts from 0xC1 up to 0xCF, then wraps. When the seed is 0xCF, the next call returns
        /// 0xC1; from 0xCE it returns 0xCF. The value 0xC0 appears only as the starting seed and is
        /// never returned.
        /// </summary>
        private byte GetAppCtl()
        {
            if (_appCtlSeed >= 0xCF)
            {
                _appCtlSeed = 0xC1;
            }
            else
            {
                ++_appCtlSeed;
            }
            return _appCtlSeed;
        }

        private void UpdateTime()
        {
            _lastUpdateTime = DateTime.Now;
        }

        #region Dispose

        private bool _disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag makes repeat calls do nothing. The auto-linker is disposed only on
        /// the explicit path. When called from the finalizer, this method only sets the flag.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_autoLinker != null)
                    {
                        _autoLinker.Dispose();
                        _autoLinker = null;
                    }
                }

                _disposed = true;
            }
        }

        ~DnpmsProxy()
        {
            Dispose(false);
        }

        #endregion
    }
}
