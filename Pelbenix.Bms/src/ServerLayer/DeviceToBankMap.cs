/*
 * Maps a device id plus a per-device number to a bank id and resolves that bank id through the
 * shared BankDbContainer. TryGet succeeds only when both dictionary levels hold an entry and the
 * container still has the bank. TryRemove drops every number registered for a device at once.
 */
using Pelbenix.Bms.DataAccessLayer;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Pelbenix.Bms.ServerLayer
{
    /// <summary>
    /// device -> bank 를 추출하는 map입니다.
    /// </summary>
    public class DeviceToBankMap
    {
        private readonly BankDbContainer _bankContainer;
        /// <summary>
        /// The outer key is the device id, the inner key is the number passed at registration, and
        /// the value is the bank id.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ConcurrentDictionary<int, Guid>> _idMap = new ConcurrentDictionary<Guid, ConcurrentDictionary<int, Guid>>();

        internal DeviceToBankMap(BankDbContainer bankContainer)
        {
            _bankContainer = bankContainer;
        }

        public bool TryGet(Guid deviceId, int no, out BankDb bankDb)
        {
            Guid bankId;
            if (TryGetBankId(deviceId, no, out bankId) == true)
            {
                // A mapping can outlive its bank. If the container no longer holds that id, the
                // lookup fails and bankDb is set to null.
                var result = _bankContainer.TryGetBankDb(bankId, out bankDb);
                if (result == true)
                    return true;
            }

            bankDb = null;
            return false;
        }

        public bool TryRemove(Guid deviceId)
        {
            ConcurrentDictionary<int, Guid> dic;
            return _idMap.TryRemove(deviceId, out dic);
        }

    


        private bool TryGetBankId(Guid deviceId, out ConcurrentDictionary<int, Guid> bankIdDic)
        {
            return _idMap.TryGetValue(deviceId, out bankIdDic);
        }
        private bool TryGetBankId(Guid deviceId, int no, out Guid bankId)
        {
            ConcurrentDictionary<int, Guid> dic;
            if (_idMap.TryGetValue(deviceId, out dic) == false)
            {
                bankId = Guid.Empty;
                return false;
            }

          return  dic.TryGetValue(no, out bankId);
        }

        private void RegistDeviceToBankId(Guid deviceId, ConcurrentDictionary<int, Guid> bankIdDic)
        {
            _idMap.AddOrUpdate(deviceId, bankIdDic, (guid, guids) => bankIdDic);
        }
        public void RegistDeviceToBankId(Guid deviceId, int no , Guid bankId)
        {
            ConcurrentDictionary<int, Guid> dic = null;
            if (_idMap.TryGetValue(deviceId, out dic) == false)
            {
                // For a device not yet seen, a new inner dictionary holding this single entry is
                // added to the outer map.
                dic = new ConcurrentDictionary<int, Guid>();
                dic.TryAdd(no, bankId);
                _idMap.TryAdd(deviceId, dic);
                return;
            }
            // Re-registering the same number overwrites its bank id. For example, registering
            // (dev, 2 -> A) and then (dev, 2 -> B) leaves 2 mapped to B.
            dic.AddOrUpdate(no, bankId, (i, guid) => bankId);
        }
    }
}
