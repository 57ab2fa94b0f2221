/*
 * Accepts device links, keeps one IpqmsProxy per device id, and turns each link's incoming bytes
 * into processed packets while forwarding command requests to the right proxy. BindLinker finds or
 * creates the proxy, ties the link to it and starts reading. Each completed read is pushed byte by
 * byte into the proxy's frame assembler, the shared processor then drains the proxy's packet
 * queue, and the read is reissued. Removing a device from the server context drops its proxy and
 * releases its link.
 */
using System;
using System.Collections.Concurrent;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Linkers;
using Pelbenix.Module.LinkService.Ipqms.Proxy;

namespace Pelbenix.Module.LinkService.Ipqms
{
    public class IpqmsLinkService : IIPqmsLinkService, ILinkService
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private readonly ILinkerContext _context;
        private readonly LinkerGroup _linkerGroup = new LinkerGroup();
        private readonly IIpqmsProcessor _recvProcessor = new IpqmsProxyProcessor();

        /// <summary>
        /// Proxies keyed by device id; the read handler finds a proxy through the link's TagId,
        /// which IpqmsProxy.BindLinker sets to this same id.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IpqmsProxy> _proxyContainer =
            new ConcurrentDictionary<Guid, IpqmsProxy>();

        public IpqmsLinkService(ILinkerContext context)
        {
            _context = context;
            _linkerGroup.ReadCompeted += LinkerGroupOnReadCompeted;
            _linkerGroup.WriteCompete += LinkerOnWriteCompleted;
            _linkerGroup.LinkClosed += LinkerGroupOnLinkClosed;
            // When the server removes a device, its proxy leaves the map and its link is released,
            // so a later BindLinker for that id builds a fresh proxy.
            ServerContext.Instance.RemoveDevice += (ct, id) =>
            {
                if (_proxyContainer.TryRemove(id, out var proxy)) proxy.Release();
            };
        }

        public void BindLinker(ILinker linker, DeviceInfo deviceInfo, DeviceChannel deviceChannel)
        {
            // A reconnecting device reuses its existing proxy, so an unfinished frame and any
            // queued packets carry over to the new link.
            if (!_proxyContainer.TryGetValue(deviceInfo.Id, out var proxy))
            {
                proxy = new IpqmsProxy(deviceInfo, deviceChannel);
                _proxyContainer.TryAdd(proxy.Id, proxy);
            }

            proxy.BindLinker(linker);
            // Add registers the link with the group and issues its first read; without that call
            // no read completion would ever fire for this link.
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
            IpqmsProxy proxy = null;
            try
            {
                // A link whose TagId matches no proxy has its bytes dropped, but the finally block
                // still rearms its read.
                if (_proxyContainer.TryGetValue(linker.TagId, out proxy))
                {
                    AddPacketToBuffer(proxy, readMsg);
                    _recvProcessor.DoProcess(proxy);
                }
            }
            finally
            {
                // The same ReadMessage buffer is reset and reissued, so each link holds one
                // 1024-byte buffer for its whole life, also after a packet failed to process.
                readMsg.Reset();
                linker.ReadMessage(readMsg);
            }

        }

        private void AddPacketToBuffer(IpqmsProxy proxy, IReadMessage readMsg)
        {
            var buf = readMsg.MessageData;
            var begin = readMsg.Offset;
            // Only the received span is fed to the proxy: with Offset 0 and MsgSize 12, bytes 0
            // through 11 go in order.
            var end = readMsg.Offset + readMsg.MsgSize;
            log.Trace("add to packet [{0}] ~ [{1}] size: {2}", begin, end, readMsg.MsgSize);
            for (var pos = begin; pos < end; pos++)
            {
                var b = buf[pos];
                proxy.AddPacket(b);
            }
        }


        /// <summary>
        /// Each command method returns false only when no proxy exists for the id; true means the
        /// call was handed to the proxy, not that the device accepted it.
        /// </summary>
        public bool DcAlarmSetToDevice(Guid proxyId, AlarmStandards alarm)
        {
            if (!_proxyContainer.TryGetValue(proxyId, out var proxy)) return false;
            proxy.SetDcAlarm(alarm);
            return true;
        }

        public bool CellAlarmSetToDevice(Guid proxyId, AlarmStandards alarm)
        {
            if (!_proxyContainer.TryGetValue(proxyId, out var proxy)) return false;
            proxy.SetCellAlarm(alarm);
            return true;
        }

        public bool RequestRecordData(Guid proxyId)
        {
            if (!_proxyContainer.TryGetValue(proxyId, out var proxy)) return false;
            proxy.RecordData();
            return true;
        }

        public bool RequestStartMeasuring(Guid proxyId)
        {
            if (!_proxyContainer.TryGetValue(proxyId, out var proxy)) return false;
            proxy.StartMeasuring();
            return true;
        }

        public bool RequestStopMeasuring(Guid proxyId)
        {
            if (!_proxyContainer.TryGetValue(proxyId, out var proxy)) return false;
            proxy.StopMeasuring();
            return true;
        }

        public bool RequestChangePeriod(Guid proxyId, int period)
        {
            if (!_proxyContainer.TryGetValue(proxyId, out var proxy)) return false;
            // The cast has no range check and in the default unchecked context keeps the low 16
            // bits, so 70000 becomes 4464; the proxy may also ignore a call made within 4 seconds
            // of the last one, yet true is still returned.
            proxy.ChangePeriod((ushort)period);
            return true;
        }

        public void Add(ILinker linker)
        {
            log.Trace("BdsService 새로운 연결\n{0}", linker);
            _linkerGroup.Add(linker);
            var readMessage = new ReadMessage { MessageData = new byte[1024] };

            linker.ReadMessage(readMsg: readMessage);
        }

        public void Remove(ILinker linker)
        {
            log.Trace("BdsService 연결 제거\n{0}", linker);
            // Only the group forgets the link; the device's proxy stays in the map until the
            // server removes the device.
            _linkerGroup.Remove(linker);
        }
    }
}
