/*
 * Keeps BankDb objects keyed by id in a concurrent dictionary and offers lookups, removal and
 * filtered lists of their banks. Both add paths replace any entry under the same key. For
 * SNMP-type devices, both add paths also start a polling thread and record it in a shared server
 * map. AddBankWithDB also stamps the bank id onto the bank's sub-objects and writes the bank to
 * the info repository when one is available. A separate site dictionary is exposed only through
 * SiteDic.
 */
using NLog;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Pelbenix.Bms.Remote;

namespace Pelbenix.Bms.ServerLayer
{
    /// <summary>
    /// id로 bank에 대한 db객체를 추출하는 container입니다.
    /// </summary>
    public class BankDbContainer
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly ConcurrentDictionary<Guid, BankDb> _serviceDic = new ConcurrentDictionary<Guid, BankDb>();
        readonly ConcurrentDictionary<Guid, Site> _siteDic = new ConcurrentDictionary<Guid, Site>();

        /// <summary>
        /// bank 및 관련 db객체를 추가합니다.
        /// </summary>
        /// <param name="bankDb"></param>
        public void AddBankWithDB(BankDb bankDb)
        {
            // The device, bank-info and alarm-standard objects each carry their own BankId.
            // Copying bank.Id into them here keeps them pointing at this bank before it is stored.
            Bank bank = bankDb.Bank;
            bank.DeviceInfo.BankId = bank.Id;
            bank.BankInfo.BankId = bank.Id;
            bank.AlarmStandards.BankId = bank.Id;

            // The entry is keyed by bankDb.Id, and an existing entry under that key is replaced
            // rather than merged.
            _serviceDic.AddOrUpdate(bankDb.Id, bankDb, (guid, dataService) => bankDb);

            RunSnmpRequest(bank);

            log.Trace("Add bank to DB");

            IInfoRepository repository;
            if (ServerContext.Instance.TryGetInfoRepository(out repository))
            {
                // Repository failures are logged and swallowed, so the bank stays in memory even
                // if it was not persisted.
                try
                {
                    repository.AddBankAtFirst(bankDb.Bank);
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Wraps the bank in a new BankDb and registers it under bank.Id. This path does not stamp
        /// sub-object ids or write to the repository.
        /// </summary>
        public void InitBank(Bank bank)
        {
            BankDb bankDb = new BankDb(bank);

            _serviceDic.AddOrUpdate(bank.Id, bankDb, (guid, db) => bankDb);

            RunSnmpRequest(bank);
        }

        private void RunSnmpRequest(Bank bank)
        {
            try
            {
                if (bank.DeviceInfo.DeviceType == DeviceType.BDS_SNMP || bank.DeviceInfo.DeviceType == DeviceType.IPQMS_SNMP || bank.DeviceInfo.DeviceType == DeviceType.BMS3G_SNMP || bank.DeviceInfo.DeviceType == DeviceType.BMS3G_SNMP_Ripple || bank.DeviceInfo.DeviceType == DeviceType.BQMS12L)
                {
                    // A thread is started only when the shared map holds no entry for this bank
                    // id, so re-adding a bank does not start a second poller.
                    if (ServerContext.Instance.SnmpThreahMap.Any(r => r.Key == bank.Id) == false)
                    {
                        // The thread runs DeviceSnmpService.RequestSnmp with the bank id as its
                        // argument. Because it is a background thread, it does not keep the
                        // process alive at shutdown.
                        Thread thread = new Thread(new ParameterizedThreadStart(DeviceSnmpService.RequestSnmp))
                        {
                            IsBackground = true
                        };
                        thread.Start(bank.Id);
                        ServerContext.Instance.SnmpThreahMap[bank.Id] = thread;
                        Thread.Sleep(20);
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors go to the console rather than the class logger and are not rethrown.
                Console.WriteLine("BankDbContainer.RunSnmpRequest - " + exception.Message);
            }
        }

        /// <summary>
        /// id를 통해 BankDb를 반환합니다.
        /// </summary>
        public bool TryGetBankDb(Guid bankId, out BankDb bankDb)
        {
            return _serviceDic.TryGetValue(bankId, out bankDb);
        }

        /// <summary>
        /// id를 통해 Bank를 반환합니다.
        /// </summary>
        public bool TryGetBank(Guid bankId, out Bank bank)
        {
            BankDb bankDb;
            if (_serviceDic.TryGetValue(bankId, out bankDb))
            {
                bank = bankDb.Bank;
                return true;
            }

            bank = null;
            return false;
        }

        /// <summary>
        /// site에 속한 Bank를 List로 반환합니다.
        /// </summary>
        public List<Bank> ToBankArrayInSite(Guid siteId)
        {
            return _serviceDic
                .Where(pair => pair.Value.Bank.SiteId == siteId)
                .Select(pair => pair.Value.Bank)
                .ToList();
        }

        public List<Bank> ToBankArray()
        {
            return _serviceDic.Select(pair => pair.Value.Bank).ToList();
        }

        /// <summary>
        /// id를 통해 BankDb를 삭제합니다.
        /// </summary>
        public bool TryRemove(Guid bankId, out Bank bank)
        {
            BankDb bankDb;
            if (_serviceDic.TryRemove(bankId, out bankDb))
            {
                bank = bankDb.Bank;
                return true;
            }

            bank = null;
            return false;
        }

        public BankDb[] ToSnmpBankArray()
        {
            // Only banks with a positive Oid are returned, sorted by ascending Oid. For example,
            // Oids 3, 0 and 1 yield the bank with Oid 1 and then the bank with Oid 3.
            return _serviceDic
                .Where(pair => pair.Value.Bank.Oid > 0)
                .Select(pair => pair.Value)
                .OrderBy(db => db.Bank.Oid)
                .ToArray();
        }

        public ConcurrentDictionary<Guid, Site> SiteDic { get { return _siteDic; } }

        public BankDb ToFirstBankDb()
        {
            // ConcurrentDictionary has no defined order, so this returns whichever entry
            // enumeration yields first, not necessarily the earliest added.
            if (_serviceDic.Count == 0)
                return null;
            return _serviceDic.First().Value;
        }
    }
}
