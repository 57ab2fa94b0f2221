/*
 * Keeps, for one remote proxy, the sites and banks it reports. Each one is wrapped in a view
 * stamped with the proxy's id and the proxy itself, and events are raised when views are added or
 * removed. Views sit in concurrent dictionaries keyed by view Id. A duplicate is skipped, so only
 * newly stored views reach the add events. Each newly stored bank also gets a schedule item in a
 * third dictionary, which DeleteBank removes as well. Dispose disposes the proxy and clears the
 * bank and schedule dictionaries.
 */
using Pelbenix.Bms.ViewLayer;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Module.RemoteService.Protobuf.Client
{
    public class RemoteContext : IDisposable
    {
        #region fields

        /// <summary>
        /// Written through Name so that every change raises UpdateName.
        /// </summary>
        private string _name;
        private readonly IRemoteProxy _proxy;

        private readonly RemoteProxyProcessor _serverProcessor;

        private readonly ConcurrentDictionary<Guid, BankView> _bankViewDic;

        private readonly ConcurrentDictionary<Guid, SiteView> _siteViewDic;

        private readonly ConcurrentDictionary<Guid, RemoteBankScheduleItem>

            _remoteBankScheduleItemDic;
        private bool _disposed;
        #endregion

        #region event

        public event EventHandler UpdateName;

        public event SiteListHandler SiteListAdded;
        public event SiteListHandler DeleteSites;

        public event BankListHandler BankViewListAdded;

        public event BankListHandler DeleteBanks;

        #endregion

        #region properties

        /// <summary>
        /// Comes from the proxy and is copied onto every site and bank view this context creates.
        /// </summary>
        public Guid Id => _proxy.Id;
        public IRemoteProxy Proxy => _proxy;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                UpdateName?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Falls back to an empty string when there is no proxy or it reports no address.
        /// </summary>
        public string IpAddress => _proxy?.IpAddress ?? "";

        public ConcurrentDictionary<Guid, SiteView> SiteViewDic => _siteViewDic;

        public ConcurrentDictionary<Guid, BankView> BankViewDic => _bankViewDic;

        public ConcurrentDictionary<Guid, RemoteBankScheduleItem>

            RemoteBankScheduleItemDic => _remoteBankScheduleItemDic;

        #endregion

        #region structure

        public RemoteContext(IRemoteProxy proxy, string name)
        {
            _proxy = proxy;
            // Set through the property, so UpdateName fires here, before any handler can have been
            // attached.
            Name = name;
            _serverProcessor = new RemoteProxyProcessor(this);
            _bankViewDic = new ConcurrentDictionary<Guid, BankView>();
            _siteViewDic = new ConcurrentDictionary<Guid, SiteView>();
            _remoteBankScheduleItemDic = new ConcurrentDictionary<Guid, RemoteBankScheduleItem>();
        }

        #endregion

        #region method

        public void AddNewSites(List<Site> sites)
        {
            // TryAdd runs inside Where, so a site whose view Id is already stored is dropped and
            // the existing view stays. ToList makes the adds run exactly once, before the event.
            var list = sites.Select(site => new SiteView(site)
            {
                ProxyId = Id,
                ProxyTag = _proxy
            }).Where(view => _siteViewDic.TryAdd(view.Id, view)).ToList();
            // Raised even when every site was a duplicate; the list is then empty.
            SiteListAdded?.Invoke(this, list);
        }
        public void DeleteSite(Guid siteId)
        {
            // An unknown id is ignored and no DeleteSites event is raised.
            if (!_siteViewDic.TryRemove(siteId, out var sv)) return;
            DeleteSites?.Invoke(this, new List<SiteView>() {sv});
        }

        public void AddNewBanks(List<Bank> banks)
        {
            var list = new List<BankView>();
            foreach (var bank in banks)
            {
                var bankView = new BankView(bank)
                {
                    ProxId = Id,
                    ProxyTag = _proxy
                };
                // A duplicate bank is skipped entirely, so it gets no new schedule item and does
                // not appear in the event list.
                if (!_bankViewDic.TryAdd(bankView.Id, bankView)) continue;
                list.Add(bankView);

                //库站，泵站 定时任务队列
                var scheduleItem = new RemoteBankScheduleItem(bankView);
                // AddOrUpdate replaces any leftover schedule item under the same Id with the one
                // tied to this new view.
                _remoteBankScheduleItemDic.AddOrUpdate(bankView.Id, scheduleItem,
                    (guid, item) => scheduleItem);
            }

            // Unlike AddNewSites, no event is raised when nothing new was stored.
            if (BankViewListAdded != null && list.Count > 0)
                BankViewListAdded(this, list);
        }

        public string SiteNameById(Guid siteId)
        {
            // The indexer throws for an unknown id, and the catch turns that into null, just as a
            // null view gives null.
            try
            {
                return SiteViewDic[siteId]?.Name;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void DeleteBank(Guid bankId)
        {
            // The schedule item is removed even when no bank view exists under that id.
            _remoteBankScheduleItemDic.TryRemove(bankId, out _);
            if (!_bankViewDic.TryRemove(bankId, out var bv)) return;
            DeleteBanks?.Invoke(this, new List<BankView>() { bv });
        }

        public long LastTimestampOfSysLogOfBank { get; set; }

        #endregion

        #region event declare

        public delegate void BankListHandler(RemoteContext context, List<BankView> list);

        public delegate void SiteListHandler(RemoteContext context, List<SiteView> list);

        #endregion

        #region idispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls do nothing.
            if (_disposed) return;
            // Managed cleanup runs only from Dispose(); the finalizer passes false and only marks
            // the instance disposed.
            if (disposing)
            {
                BankViewListAdded = null;
                _proxy.Dispose();
                _bankViewDic.Clear();
                _remoteBankScheduleItemDic.Clear();
            }

            _disposed = true;
        }

        ~RemoteContext()
        {
            Dispose(false);
        }

        #endregion
    }
}
