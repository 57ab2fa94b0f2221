using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Timers;
using NLog;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.ViewLayer;
using Pelbenix.Linkers;

namespace Pelbenix.Module.RemoteService.Protobuf.Client
{
    public class RemoteContextManager
    {
        private readonly ILinkerContext _linkerContext;
        private readonly ConcurrentDictionary<Guid, RemoteContext> _remoteDic = new ConcurrentDictionary<Guid, RemoteContext>();
        private readonly IRemoteScheduler _scheduler;

        public delegate void RemoteContextHandler(RemoteContextManager manager, RemoteContext remote);  // 사용자 정의 이벤트 구현
        public event RemoteContextHandler RemoteAdded;      // 원격 컨텍스트 추가 이벤트
        public event RemoteContextHandler RemoteRemoving;   // 원격 컨텍스트 삭제 이벤트
        public event RemoteContextHandler ChangeName;       // 원격 컨텍스트 이름 변경 이벤트
        public event RemoteContext.SiteListHandler SiteListAdded;   // Site 리스트 추가 이벤트
        public event RemoteContext.SiteListHandler DeleteSiteViewList;  // Site 리스트 삭제 이벤트
        public event RemoteContext.BankListHandler BankViewListAdded;   // 뱅크 리스트 추가 이벤트
        public event RemoteContext.BankListHandler DeleteBankViewList;  // 뱅크 리스트 삭제 이벤트

        public RemoteContextManager(ILinkerContext linkerContext, SchduleMode mode = SchduleMode.Normal)
        {
            _linkerContext = linkerContext;

            if (mode == SchduleMode.PridenixDams)
                _scheduler = new RemoteSchedulerPridenixDams(this);
            else
                _scheduler = new RemoteScheduler(this);
        }

        /// <summary> 등록된 원격 컨텍스트(RemoteContext)를 검색한다.
        /// </summary>
        /// <param name="remoteId">원격 컨텍스트 아이디</param>
        /// <param name="remoteContext">원격 컨텍스트</param>
        /// <returns>검색 성공 시 true를 반환한다, 실패 시 false를 반환한다.</returns>
        public bool TryGetRemoteContext(Guid remoteId, out RemoteContext remoteContext)
        {
            return _remoteDic.TryGetValue(remoteId, out remoteContext);
        }

        /// <summary> 원격 컨텍스트(RemoteContext)를 새로 등록한다.
        /// </summary>
        /// <param name="name">원격 컨텍스트 이름</param>
        /// <param name="ipAddress">원격 컨텍스트 아이피 주소</param>
        /// <returns>등록된 원격 컨텍스트를 반환한다.</returns>
        public RemoteContext RegistNewRemote(string name, IPAddress ipAddress)
        {
            var guid = Guid.NewGuid();
            _linkerContext.RegistApp(guid.ToString(), $"c=tcp://{ipAddress}:9001");
            var linker = _linkerContext.CreateLinker(guid.ToString());

            var remote = new RemoteContext(new RemoteProxy(guid, linker), name);

            _remoteDic.TryAdd(guid, remote);

            InitEvent(remote);            

            RemoteAdded?.Invoke(this, remote);

            return remote;
        }

        /// <summary> 등록된 원격 컨텍스트(RemoteContext)를 제거한다.
        /// </summary>
        /// <param name="remove">제거 할 원격 컨텍스트</param>
        public void RemoveRemote(RemoteContext remove)
        {
            if (_remoteDic.TryRemove(remove.Id, out var removed))
            {
                RemoteRemoving?.Invoke(this, removed);
                removed.Dispose();
            }
        }


        /// <summary>
        /// 등록된 원격 컨텍스트(RemoteContext) 목록을 반환한다.
        /// </summary>
        /// <returns>등록된 원격 컨텍스트(RemoteContext) 목록을 반환한다.</returns>
        public ICollection<RemoteContext> RemoteContexts => this._remoteDic.Values;

        /// <summary>
        /// 원격 측정 스케줄 모드를 반환하거나 설정한다.
        /// </summary>
        public RemoteScheduleMode ScheduleMode
        {
            get => _scheduler.Mode;
            set => _scheduler.Mode = value;
        }

        /// <summary>
        /// 원격 측정 스케줄러를 시작한다.
        /// </summary>
        public void RunSchedule()
        {
            _scheduler.Run();
        }

        /// <summary>
        /// 원격 측정 스케줄러를 멈춘다. RunSchedule이 반환된다.
        /// </summary>
        public void StopSchedule()
        {
            _scheduler.Stop();
        }

        /// <summary> 이벤트 생성 함수
        /// </summary>
        /// <param name="remoteContext">원격 관리 객체</param>
        private void InitEvent(RemoteContext remoteContext)
        {
            remoteContext.UpdateName += (sender, args) => ChangeName?.Invoke(this, remoteContext);  // 이름 변경 이벤트
            remoteContext.SiteListAdded += (context, list) => SiteListAdded?.Invoke(context, list);
            remoteContext.DeleteSites += (context, list) => DeleteSiteViewList?.Invoke(context, list);
            remoteContext.BankViewListAdded += (context, list) => BankViewListAdded?.Invoke(context, list);
            remoteContext.DeleteBanks += (context, list) => DeleteBankViewList?.Invoke(context, list);
        }
    }

}
