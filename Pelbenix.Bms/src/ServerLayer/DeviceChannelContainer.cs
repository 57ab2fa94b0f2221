/*
 * Stores device channels in a concurrent dictionary keyed by channel Id. It offers add-or-replace,
 * lookup, removal, a count and a list snapshot, and it traces each add, removal and list call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Pelbenix.Bms.Domain;
using NLog;

namespace Pelbenix.Bms.ServerLayer
{
    /// <summary>
    /// device 할당용 channel의 조회 및 관리를 제공합니다.
    /// <remarks>
    /// ThreadSafe 입니다.
    /// </remarks>
    /// </summary>
    public class DeviceChannelContainer
    {
        public void Add(DeviceChannel deviceChannel)
        {
            log.Trace("add {0}", deviceChannel);
            // Adding a channel whose Id is already present replaces the stored channel.
            _deviceChannels.AddOrUpdate(deviceChannel.Id, deviceChannel, (id, info) => deviceChannel);
        }

        public bool TryGet(Guid deviceId, out DeviceChannel deviceChannel)
        {
            return _deviceChannels.TryGetValue(deviceId, out deviceChannel);
        }

        public bool TryRemove(Guid deviceId, out DeviceChannel remove)
        {
            var result = _deviceChannels.TryRemove(deviceId, out remove);
            // The trace records whether removal succeeded. When the id was absent, remove holds
            // its default value.
            log.Trace("remove {0} : {1}", result, remove);

            return result;
        }

        public int Count
        {
            get { return _deviceChannels.Count; }
        }

        /// <summary>
        /// 멤버들을 List형태로 변환합니다.
        /// </summary>
        public List<DeviceChannel> ToList()
        {
            // The list is a snapshot, so channels added or removed afterwards do not change it.
            var toList = _deviceChannels.Select(pair => pair.Value).ToList();
            log.Trace("toList {0}", toList.Count);
            return toList;
        }

        #region fields
        /// <summary>
        /// Keys are DeviceChannel.Id values as set in Add, and TryGet and TryRemove expect that
        /// same id as deviceId.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, DeviceChannel> _deviceChannels = new ConcurrentDictionary<Guid, DeviceChannel>();
        //private logger
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        #endregion
    }
}
