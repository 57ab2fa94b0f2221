/*
 * Keeps DeviceInfo objects keyed by their Id in one concurrent dictionary, offering add, lookup,
 * removal, count and list queries. Each call is a single dictionary operation, so instances can be
 * shared across threads without extra locking.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Pelbenix.Bms.Domain;
using NLog;

namespace Pelbenix.Bms.ServerLayer
{
	public class DeviceContainer
	{
		private readonly ConcurrentDictionary<Guid, DeviceInfo> _device = new ConcurrentDictionary<Guid, DeviceInfo>();

		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		public void Add(DeviceInfo deviceInfo)
		{
			log.Trace("add {0}", deviceInfo);
			// An entry with the same Id is replaced by the new object, so adding a device twice
			// keeps only the latest.
			_device.AddOrUpdate(deviceInfo.Id, deviceInfo, (guid, info) => deviceInfo);
		}

		public bool TryGet(Guid deviceId, out DeviceInfo device)
		{
			return _device.TryGetValue(deviceId, out device);
		}

		public bool TryRemove(Guid deviceId, out DeviceInfo remove)
		{
			var result = _device.TryRemove(deviceId, out remove);
			log.Trace("remove {0} : {1}", result, remove);
			return result;
		}

		public int Count
		{
			get { return _device.Count; }
		}

		public List<DeviceInfo> ToList()
		{
			// Builds a new list, so later adds or removes don't change what the caller holds.
			var deviceInfos = _device.Select(pair => pair.Value).ToList();
			log.Trace("toList {0}", deviceInfos.Count);
			return deviceInfos;
		}

		public List<DeviceInfo> ToList(DeviceType type)
		{
			var deviceInfos = _device.Where(pair => pair.Value.DeviceType == type).Select(pair => pair.Value).ToList();
			log.Trace("toList {0} of type:{1}", deviceInfos.Count, type);
			return deviceInfos;
		}
	}
}
