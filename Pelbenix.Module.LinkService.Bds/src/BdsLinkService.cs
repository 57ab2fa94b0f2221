/*
 * Routes BDS device connections. Each linker added to the shared LinkerGroup is paired with a
 * BdsProxy, which the proxy container keeps under the device id. The linker's TagId is set to that
 * id, so completed reads can find their proxy again. Each completed read feeds its bytes to the
 * proxy's frame parser, hands the proxy to the processor and re-arms the read. The Request and
 * alarm methods look up the proxy by id and return false when none is registered, and a device
 * removal from ServerContext drops the proxy and releases its linker.
 */
using System;
using System.Collections.Generic;
using NLog;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Linkers;
using Pelbenix.Module.LinkService.Bds.Model;
using Pelbenix.Module.LinkService.Bds.Proxy;

namespace Pelbenix.Module.LinkService.Bds
{
    public class BdsLinkService : IBdsLinkService, ILinkService
    {
        private readonly ILinkerContext _context;
        private readonly IBdsProcessor _recvProcessor;
        private readonly IBdsProxyContainer _proxyContainer;

        private readonly LinkerGroup _linkerGroup = new LinkerGroup();

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public BdsLinkService(ILinkerContext context, IBdsProcessor processor, IBdsProxyContainer proxyContainer)
        {
            _context = context;

            _linkerGroup.ReadCompeted += LinkerGroupOnReadCompeted;
            _linkerGroup.WriteCompete += LinkerOnWriteCompleted;
            _linkerGroup.LinkClosed += LinkerGroupOnLinkClosed;

            _recvProcessor = processor;
            _proxyContainer = proxyContainer;

            // The proxy is taken out of the container before its linker is released, so later
            // lookups for that id return false.
            ServerContext.Instance.RemoveDevice += (ct, id) =>
                                                           {
                                                               BdsProxy proxy;
                                                               if (_proxyContainer.Remove(id, out proxy))
                                                               {
                                                                   proxy.Release();
                                                               }
                                                           };
        }

        public void BindLinker(ILinker linker, DeviceInfo deviceInfo, DeviceChannel deviceChannel)
        {
            BdsProxy proxy;
            // A reconnecting device keeps its existing proxy, including its packet queue and any
            // partly received frame; only the linker binding is replaced.
            if (!_proxyContainer.TryGet(deviceInfo.Id, out proxy))
            {
                proxy = new BdsProxy(deviceInfo, deviceChannel);
                _proxyContainer.Add(proxy);
            }

            // BindLinker must run before Add: it stamps linker.TagId with the device id.
            // LinkerGroupOnReadCompeted needs that id to find this proxy once the first read
            // started by Add completes.
            proxy.BindLinker(linker);

            Add(linker);
        }


        private void LinkerGroupOnLinkClosed(LinkerGroup linkergroup, ILinker linker)
        {
            log.Trace("Link({0}) close on service", linker.HandleKeyword);
        }

        private void LinkerOnWriteCompleted(LinkerGroup linkergroup, ILinker linker, IWriteMessage writemsg)
        {
        }

        private void LinkerGroupOnReadCompeted(LinkerGroup linkerGroup, ILinker linker, IReadMessage readMsg)
        {
            BdsProxy proxy = null;

            try
            {
                // If the TagId matches no proxy, for example after RemoveDevice, the bytes are
                // dropped but the read is still re-armed. An exception from DoProcess escapes
                // after the finally block has run.
                if (_proxyContainer.TryGet(linker.TagId, out proxy))
                {
                    AddPacketToBuffer(proxy, readMsg);

                    _recvProcessor.DoProcess(proxy);
                }
            }
            finally
            {
                // The same buffer is reset and read again after every completed read, so exactly
                // one read is outstanding per linker, also when a packet failed to process.
                readMsg.Reset();
                linker.ReadMessage(readMsg);
            }
        }

        private void AddPacketToBuffer(BdsProxy proxy, IReadMessage readMsg)
        {
            var data = readMsg.MessageData;

            int i = readMsg.Offset;
            // The valid bytes are MessageData[Offset .. Offset + MsgSize - 1]. With Offset 0 and
            // MsgSize 12, indices 0 through 11 go to the byte-wise parser one at a time.
            int end = readMsg.Offset + readMsg.MsgSize;

            log.Debug("add to packet [{0}] ~ [{1}] size: {2}", i, end, readMsg.MsgSize);

            for (; i < end; i++)
            {
                var c = data[i];

                proxy.AddPacket(c);
            }
        }

        public bool DcAlarmSetToDevice(Guid proxyId, int NumofUnit, AlarmStandards alarm)
        {
            BdsProxy proxy;
            if (!_proxyContainer.TryGet(proxyId, out proxy))
                return false;

            proxy.SetDcAlarm(alarm);

            return true;
        }

        public bool CellAlarmSetToDevice(Guid proxyId, int NumofUnit, AlarmStandards alarm)
        {
            BdsProxy proxy;
            if (!_proxyContainer.TryGet(proxyId, out proxy))
                return false;

            // Sends one frame per unit, numbered 1 to NumofUnit, and the proxy sleeps 1.5 s before
            // each one. NumofUnit 3 therefore blocks the caller about 4.5 s, and 0 sends nothing
            // but still returns true.
            proxy.SetCellAlarm(NumofUnit, alarm);
            return true;
        }

        //FW
        public bool RequestFirmwareVersion(Guid proxyId)
        {
            BdsProxy proxy;
            if (!_proxyContainer.TryGet(proxyId, out proxy))
                return false;

            proxy.Firmware();
            return true;
        }

        //Record
        public bool RequestRecordData(Guid proxyId)
        {
            BdsProxy proxy;
            if (!_proxyContainer.TryGet(proxyId, out proxy))
                return false;

            proxy.RecordData();
            return true;
        }

        //Start
        public bool RequestStartMeasuring(Guid proxyId)
        {
            BdsProxy proxy;
            if (!_proxyContainer.TryGet(proxyId, out proxy))
                return false;

            proxy.StartMeasuring();
            return true;
        }

        //Stop
        public bool RequestStopMeasuring(Guid proxyId)
        {
            BdsProxy proxy;
            if (!_proxyContainer.TryGet(proxyId, out proxy))
                return false;

            proxy.StopMeasuring();
            return true;
        }

        public bool RequestChangePeriod(Guid proxyId, int period)
        {
            BdsProxy proxy;
            if (!_proxyContainer.TryGet(proxyId, out proxy))
                return false;

            // In the default unchecked context, values outside 0..65535 wrap, so 70000 becomes
            // 4464. ChangePeriod blocks for several seconds while it stops, reprograms and
            // restarts the device.
            proxy.ChangePeriod((ushort)period);
            return true;
        }

        public void Add(ILinker linker)
        {
            log.Trace("BdsService 새로운 연결\n{0}", linker);

            _linkerGroup.Add(linker);

            // Each new linker gets its own 1024-byte buffer and one outstanding read.
            // LinkerGroupOnReadCompeted reuses that buffer for every later read.
            linker.ReadMessage(new ReadMessage() { MessageData = new byte[1024] });
        }

        public void Remove(ILinker linker)
        {
            log.Trace("BdsService 연결 제거\n{0}", linker);
            // Only the group membership is dropped. The device's proxy stays in the container
            // until ServerContext raises RemoveDevice.
            _linkerGroup.Remove(linker);
        }


    }
}
