/*
 * Handles the system category of client requests: Response switches on the message code of a
 * ProtoPack and hands it to one private handler. Each handler reads or changes shared server state
 * held by the ServerContext and AlarmObserver singletons, and handlers that answer a query write
 * their reply back through the ILinker via Send. Bank registration ties together the link-key map,
 * the bank database container, the registered and unregistered device containers, the device
 * channels and the device-to-bank map, and DeleteBank unwinds those same entries; site deletion
 * reuses DeleteBank for each bank in the site. Site and bank changes are recorded as
 * SystemLogOfBank entries, and two events let other components react to OID updates and to new
 * POSEICO banks. Every handler reports its outcome to the caller of Response as a ResponseState.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pelbenix.Bms.AlarmService;
using Pelbenix.Bms.AlarmService.Mail;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Remote;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Bms.Util;
using Pelbenix.Event.EventHandlers;
using Pelbenix.Linkers;

namespace Pelbenix.Module.RemoteService.Protobuf.Server.SystemCateProcessors
{
    /// <summary>
    /// 시스템 관련 요청.
    /// </summary>
    class SystemCateGetResponseProcessor
    {
        #region [ 로그 ]
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        #endregion
        /// <summary>
        /// Raised on a background task by ResponseSetOidList, with this processor as sender and
        /// EventArgs.Empty, when at least one bank accepted a new OID in a request.
        /// </summary>
        public event EventHandler OidListChanged;

        /// <summary>
        /// Raised by ResponseAddNewBank only for POSEICO devices, after a two-second pause, with
        /// the new bank's Id and the Period read from the request's DeviceInfo.
        /// </summary>
        public event PeriodHandler ChangePeriodByBankId;

        /// <summary>
        /// 패킷 분석 및 응답.
        /// </summary>
        /// <param name="linker"></param>
        /// <param name="requestPack"></param>
        /// <returns></returns>
        public ResponseState Response(ILinker linker, ProtoPack requestPack)
        {
            // Each case passes the whole request to one handler. Handlers that answer write their
            // own reply packets through Send, so the returned ResponseState only reports the
            // outcome to the caller. Site renaming gets no linker because it never sends a reply.
            switch (requestPack.Msg)
            {
                // 시스템 로그.
                case PackMsg.REQ_SYSTEM_LOG:
                    return ResponseSystemLog(linker, requestPack);


                case PackMsg.REQ_SYSTEM_DEVICES_NOT_REGISTED:
                    return ResponseSysteamDeviceNotRegisted(linker, requestPack);

                case PackMsg.REQ_SYSTEM_DEVICES_REGISTED:
                    return ResponseSystemDeviceRegisted(linker, requestPack);

                case PackMsg.REQ_ADD_NEW_BANK:
                    return ResponseAddNewBank(linker, requestPack);

                case PackMsg.REQ_DELETE_BANK:
                    return ResponseDeleteBank(linker, requestPack);

                case PackMsg.REQ_OID_LIST:
                    return ResponseOidList(linker, requestPack);

                case PackMsg.REQ_SET_OID_LIST:
                    return ResponseSetOidList(linker, requestPack);

                case PackMsg.REQ_SET_SITE_NAME:
                    return ResponseSiteNameChange(requestPack);

                case PackMsg.REQ_ADD_NEW_SITE:
                    return ResponseAddNewSite(linker, requestPack);

                case PackMsg.REQ_DELETE_SITE:
                    return ResponseDeleteSite(linker, requestPack);

                case PackMsg.REQ_GET_DISLOG_LIST:
                    return ResponseDislogs(linker, requestPack);

                case PackMsg.REQ_GET_DISLOG_DATAS:
                    return REsponseDislogDatas(linker, requestPack);


                case PackMsg.REQ_GET_EMAIL_INFO:
                    return ResponseGetEmailInfo(linker, requestPack);
                case PackMsg.REQ_SET_EMAIL_INFO:
                    {
                        log.Info("이메일 정보 서버가 받음");
                        return ResponseSetEmailInfo(linker, requestPack);
                    }
                case PackMsg.REQ_SEND_TEST_EMAIL:
                    return ResponseSendTestEmail(linker, requestPack);

                case PackMsg.REQ_AlarmDbInfo:
                    return ResponseAlarmDbInfo(linker, requestPack);

                case PackMsg.REQ_DeleteInsertAlarmDb:
                    return ResponseDeleteInsertAlarmDb(linker, requestPack);
                    

                // An unknown message code is logged with its category and is answered only through
                // the returned NOT_SUPPORT_SERVICE state. No packet is sent.
                default:
                    log.Error("요청 [{0} / {1}] 에대한 메세지 서비스가 없습니다.", requestPack.Category, requestPack.Msg);
                    return ResponseState.NOT_SUPPORT_SERVICE; // 해당 서비스가 없음.
            }           
        }

        /// <summary>
        /// Replaces the alarm database settings only when the customer build is CENT and the pack
        /// carries an AlarmDb. Every path returns SUCCESS and no reply packet is sent, so to the
        /// caller an ignored request looks the same as an applied one.
        /// </summary>
        private ResponseState ResponseDeleteInsertAlarmDb(ILinker linker, ProtoPack requestPack)
        {
            if(Definitions.Customer == Definitions.eCustomer.CENT)
            {
                if(requestPack.Type == PackType.AlarmDb)
                {
                    var ad = requestPack.Get<AlarmDb>();

                    // The repository is written before the AlarmObserver copy is replaced, so if
                    // the write throws, the observer keeps its current settings.
                    ServerContext.Instance.RepositoryContainer.InfoRepository.DeleteInsertAlarmDb(ad);
                    AlarmObserver.Instance.AlarmDb = ad;
                    return ResponseState.SUCCESS;
                }
            }

            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// Always sends exactly one RESP_AlarmDbInfo reply. It carries the AlarmObserver's alarm
        /// database settings only when they exist and the customer is CENT; in every other case it
        /// is a null-data pack.
        /// </summary>
        private ResponseState ResponseAlarmDbInfo(ILinker linker, ProtoPack requestPack)
        {
            ProtoPack response;
            if (AlarmObserver.Instance.AlarmDb == null)
                response = ProtoPack.ResponseNullDataPack(requestPack, PackMsg.RESP_AlarmDbInfo);
            else
            {
                if(Definitions.Customer == Definitions.eCustomer.CENT)                                 
                    response = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_AlarmDbInfo, PackType.AlarmDb, AlarmObserver.Instance.AlarmDb);                                 
                else                                  
                    response = ProtoPack.ResponseNullDataPack(requestPack, PackMsg.RESP_AlarmDbInfo);

            }            

            Send(linker, response);
            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// Sends a test mail using the settings carried in the request, not the ones stored on
        /// AlarmObserver. Nothing is sent back on success, and a wrong pack type does nothing and
        /// still returns SUCCESS.
        /// </summary>
        private ResponseState ResponseSendTestEmail(ILinker linker, ProtoPack requestPack)
        {
            if (requestPack.Type == PackType.SendEmailPack)
            {
                var pack = requestPack.Get<SendEmailPack>();
                var emailInfo = pack.EmailProperty;

                try
                {
                    var ms = new MailSender(emailInfo.HostName, emailInfo.Port);
                    // Credentials is called only when UseSslLogin is true; otherwise the sender is
                    // used as constructed.
                    if (emailInfo.UseSslLogin)
                    {
                        ms.Credentials(emailInfo.UserId, emailInfo.Password, true);
                    }

                    // RecvAddress holds several recipients separated by semicolons. Blank pieces
                    // are dropped and the rest trimmed, so "first; ;second " gives the two entries
                    // "first" and "second". A null RecvAddress throws here and ends in the error
                    // reply below.
                    string[] toAddresses = emailInfo.RecvAddress.Split(';');

                    List<string> toAddressList = new List<string>();

                    foreach (var toAddress in toAddresses)
                    {
                        if (!String.IsNullOrWhiteSpace(toAddress))
                        {
                            toAddressList.Add(toAddress.Trim());
                        }
                    }

                    // The subject is fixed and the body is the request's Message text.
                    ms.SendMail(emailInfo.SendAddress, toAddressList.ToArray(), "Examplecorp Snet2 Test Message", pack.Message);
                }
                catch (Exception ex)
                {
                    // Any failure, from building the sender to sending, is reported to the client
                    // as a PackString holding only the exception message in a RESP_SEND_TEST_EMAIL
                    // pack, and the method returns ERROR.
                    var response = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_SEND_TEST_EMAIL, PackType.PackString, new PackString() { Value = ex.Message });
                    Send(linker, response);
                    return ResponseState.ERROR;
                }

            }

            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// Always sends one RESP_EMAIL_INFO reply: a null-data pack when no mail settings are held,
        /// otherwise the AlarmObserver's current EmailProperty.
        /// </summary>
        private ResponseState ResponseGetEmailInfo(ILinker linker, ProtoPack requestPack)
        {
            ProtoPack response;
            if (AlarmObserver.Instance.EmailProperty == null)
                response = ProtoPack.ResponseNullDataPack(requestPack, PackMsg.RESP_EMAIL_INFO);
            else
                response = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_EMAIL_INFO, PackType.EmailInfo, AlarmObserver.Instance.EmailProperty);

            Send(linker, response);
            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// Replaces the mail settings held by AlarmObserver with the received EmailProperty. A pack
        /// of any other type is ignored and still reported as SUCCESS, and no reply is sent.
        /// </summary>
        private ResponseState ResponseSetEmailInfo(ILinker linker, ProtoPack requestPack)
        {
            if (requestPack.Type == PackType.EmailInfo)
            {
                var emailInfo = requestPack.Get<Pelbenix.Bms.AlarmService.Mail.EmailProperty>();
                AlarmObserver.Instance.EmailProperty = emailInfo;
            }

            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// Answers with two RESP_DISLOG_DATAS packs for the discharge log named by the request
        /// Guid: first the bank data list, then the cell list. Both share one message code, so the
        /// client can only tell them apart by pack type.
        /// </summary>
        private ResponseState REsponseDislogDatas(ILinker linker, ProtoPack requestPack)
        {
            var disLogRepo = ServerContext.Instance.RepositoryContainer.DisLogRepository;


            IList<LogBankData> logBanks = disLogRepo.GetLogBanks(requestPack.Guid);
            IList<LogCell> logCells = disLogRepo.GetLogCells(requestPack.Guid);


            var logBankPack = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_DISLOG_DATAS, PackType.BankDataList, logBanks);
            var logCellsPack = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_DISLOG_DATAS, PackType.CellList, logCells);


            Send(linker, logBankPack);
            Send(linker, logCellsPack);

            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// Sends every DischargeInfo record in the info repository as one list; nothing in the
        /// request filters it.
        /// </summary>
        private ResponseState ResponseDislogs(ILinker linker, ProtoPack requestPack)
        {
            var response = ServerContext.Instance.RepositoryContainer.InfoRepository.FindAll<DischargeInfo>();
            var pack = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_DISLOG_LIST, PackType.DischargeInfoList, response);
            Send(linker, pack);
            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// Deletes a site along with every bank in it, then adds a DELETE_SITE log entry. No reply
        /// packet is sent.
        /// </summary>
        private ResponseState ResponseDeleteSite(ILinker linker, ProtoPack requestPack)
        {
            var siteGuid = requestPack.Guid;

            var ctx = ServerContext.Instance;


            // The site is taken out of the in-memory SiteDic first. If it was not there, the
            // method returns EMPTY and neither the repository nor any bank is touched.
            if (!ctx.BankDbContainer.SiteDic.TryRemove(siteGuid, out var site))
                return ResponseState.EMPTY;

            // Site delete
            ctx.RepositoryContainer.InfoRepository.Delete<Site>(site.Id);

            
            // The ResponseState from each DeleteBank call is ignored, so a bank that cannot be
            // found neither stops the loop nor changes the SUCCESS result.
            var banks = ctx.BankDbContainer.ToBankArrayInSite(siteGuid);

            foreach (var bank in banks)
                DeleteBank(bank.Id);


            // The entry uses the site Guid as its BankId and is then filled from the removed site
            // object through Set.
            var sysLog = new SystemLogOfBank()
            {
                BankId = siteGuid,
                LogMsg = LogMsgOfBank.DELETE_SITE,
                LogData = TypeOfBankLogData.SITE,
                Time = DateTime.Now
            };

            sysLog.Set(site);

            ctx.SystemLogContainer.AddBankLog(sysLog);

            return ResponseState.SUCCESS;
        }



        /// <summary>
        /// Saves the new site to the repository before putting it in SiteDic. AddOrUpdate replaces
        /// any entry already under the same Id, so a repeated request leaves the dictionary holding
        /// the latest object. A NEW_SITE log entry follows.
        /// </summary>
        private ResponseState ResponseAddNewSite(ILinker linker, ProtoPack requestPack)
        {
            PackTypeCheck.IsSame(requestPack.Type, PackType.Site);
            var ctx = ServerContext.Instance;
            var site = requestPack.Get<Site>();

            var siteDic = ctx.BankDbContainer.SiteDic;

            ctx.RepositoryContainer.InfoRepository.Add(site);

            siteDic.AddOrUpdate(
                site.Id,
                guid => site,
                (guid, site1) => site);


            var sysLog = new SystemLogOfBank()
            {
                BankId = site.Id,
                LogMsg = LogMsgOfBank.NEW_SITE,
                LogData = TypeOfBankLogData.SITE,
                Time = DateTime.Now
            };
            sysLog.Set(site);
            ctx.SystemLogContainer.AddBankLog(sysLog);

            return ResponseState.SUCCESS;
        }

        /// <summary>
        /// Looks up the site by the request Guid, sets its Name from the PackString payload, writes
        /// it to the repository and logs the new name as a STRING entry. A missing site returns
        /// NOT_FOUND_BANK, the same code used for a missing bank.
        /// </summary>
        private ResponseState ResponseSiteNameChange(ProtoPack pack)
        {

            var isOk = ServerContext.Instance.BankDbContainer.SiteDic.TryGetValue(pack.Guid, out var site);


            if (isOk)
            {
                var db = ServerContext.Instance.RepositoryContainer.InfoRepository;
                var nameInfo = pack.Get<PackString>();
                site.Name = nameInfo.Value;

                db.Update(site);
                
                var container = ServerContext.Instance.SystemLogContainer;
                var sysLog = new SystemLogOfBank()
                {
                    BankId = site.Id,
                    LogMsg = LogMsgOfBank.CHANGE_SITE_NAME,
                    LogData = TypeOfBankLogData.STRING,
                    Time = DateTime.Now,
                    ValueString = nameInfo.Value
                };
                container.AddBankLog(sysLog);
              

                return ResponseState.SUCCESS;
            }

            return ResponseState.NOT_FOUND_BANK;
        }

        /// <summary>
        /// Passes the client's SystemLogTimestampOfBank to GetBankLogs and sends whatever list
        /// comes back as one RESP_SYSTEM_LOG pack.
        /// </summary>
        private ResponseState ResponseSystemLog(ILinker linker, ProtoPack requestPack)
        {

            PackTypeCheck.IsSame(requestPack.Type, PackType.PackTimestampOfSystemLog);
            var timestampOfLog = requestPack.Get<PackTimestampOfSystemLog>();            
            var currentLogs = ServerContext.Instance.SystemLogContainer.GetBankLogs(timestampOfLog.SystemLogTimestampOfBank);

            var logPack = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_SYSTEM_LOG, PackType.SystemLogOfBankList, currentLogs);

            Send(linker, logPack);

            return ResponseState.SUCCESS;           
        }

        /// <summary>
        /// 등록되지 않은 시스템 장치 정보 요청.
        /// </summary>
        /// <param name="linker"></param>
        /// <param name="requestPack"></param>
        /// <returns></returns>
        private ResponseState ResponseSysteamDeviceNotRegisted(ILinker linker, ProtoPack requestPack)
        {             
            // The unregistered-device container is copied with ToList, so the reply is a snapshot
            // of it. When it is empty the method returns EMPTY and sends nothing.
            var notRegistedDeviceContainer = ServerContext.Instance.DeviceContainerWithoutRegisted;

            if (notRegistedDeviceContainer.Count > 0)
            {
                var deviceArray = notRegistedDeviceContainer.ToList();

                var deviceArrayPack = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_SYSTEM_DEVICES_NOT_REGISTED, PackType.DeviceInfoList, deviceArray);
                Send(linker, deviceArrayPack);

                return ResponseState.SUCCESS; // 응답 가능.
            }
            else
            {
                return ResponseState.EMPTY; // 요청 가능한 정보가 없음.
            }
        }


        /// <summary>
        /// 등록된 장치 요청.
        /// </summary>
        /// <param name="linker"></param>
        /// <param name="requestPack"></param>
        /// <returns></returns>
        private ResponseState ResponseSystemDeviceRegisted(ILinker linker, ProtoPack requestPack)
        {
            // Same shape as the unregistered query, for registered devices, and the device count
            // is also written to the trace log.
            var registedDeviceContainer = ServerContext.Instance.DeviceContainerWithRegisted;

            if (registedDeviceContainer.Count > 0)
            {
                log.Trace("등록된 장치 {0} 개", registedDeviceContainer.Count);

                var deviceArray = registedDeviceContainer.ToList();
                var deviceArrayPack = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_SYSTEM_DEVICES_REGISTED, PackType.DeviceInfoList, deviceArray);
                Send(linker, deviceArrayPack);

                return ResponseState.SUCCESS; // 응답 가능.
            }
            else
            {
                return ResponseState.EMPTY; // 요청 가능한 정보가 없음.
            }
        }


        /// <summary>
        /// Registers a bank and its device from a Bank built by the client. The device Id is reused
        /// only when the client sent one that is still in the unregistered container, and that
        /// entry is taken out; every other case, including Guid.Empty, gets a fresh Guid. The link
        /// key is then claimed in KeyDeviceIdMap. Only if that claim succeeds are the bank, device,
        /// channel, log entry and device-to-bank map set up.
        /// </summary>
        private ResponseState ResponseAddNewBank(ILinker linker, ProtoPack requestPack)
        {
            PackTypeCheck.IsSame(requestPack.Type, PackType.Bank);

            var serverContext = ServerContext.Instance;
            var newBank = requestPack.Get<Bank>();

            // device is the same object as newBank.DeviceInfo, so the Id assigned below is the one
            // stored in KeyDeviceIdMap, in the device containers and in the notifications. Period
            // is kept for the ChangePeriodByBankId event raised at the end.
            var device = newBank.DeviceInfo;
            int period = device.Period;


            log.Trace("device {0} of new bank", device);

            // 클라이언트로 부터 요청받은 Device 가 이미 연결되어 있는 장비인 경우, Id 가 있다.
            if (newBank.DeviceInfo.Id != Guid.Empty)
            {
                // 미리 등록된 Device가 쓰일수 있기 때문에.
                var isOkRemove = serverContext.DeviceContainerWithoutRegisted.TryRemove(newBank.DeviceInfo.Id, out var removedDevice);
                if (isOkRemove)
                {
                    log.Trace("연결은 되어 있지만 등록은 않되어 있는 장비.");
                }
                else
                {
                    // A client-supplied Id that is not in the unregistered container is discarded
                    // and replaced with a new Guid.
                    log.Trace("새로운 미리 등록할 장치임.");
                    newBank.DeviceInfo.Id = Guid.NewGuid();
                }
            }
            else
            {
                newBank.DeviceInfo.Id = Guid.NewGuid();
            }

            // The device channel and each of its unit channels take the device Id. DeleteBank
            // later finds the channel by the device Id stored under the link key.
            newBank.DeviceChannel.Id = newBank.DeviceInfo.Id;

            foreach(var uc in newBank.DeviceChannel.UnitChannels)
            {
                uc.Id = newBank.DeviceChannel.Id;
            }

            // 장치 link key를 등록.
            var keyMap = serverContext.KeyDeviceIdMap;
            // In IP link-key mode only the text before the first colon of LinkInfo is the key, so
            // "hostA:502" and "hostA:503" collide and cannot both be registered. In other modes
            // the whole LinkInfo is the key. DeleteBank derives the key the same way.
            string deviceLinkKey = device.LinkInfo;

            if(ServerOption.Instance.LinkKeyMode == BMS.LinkKeyMode.IP)
                deviceLinkKey = device.LinkInfo.Split(':')[0];


            log.Trace("장치 맵핑 키 등록 : {0}", deviceLinkKey);

            
            // TryAdd is the duplicate check: a key that is already present belongs to another
            // device, so the request ends with ERROR_CONFLICT_LINK_INFO before any bank is
            // created.
            if (keyMap.TryAdd(deviceLinkKey, device.Id))
            {
                try
                {
                    // A new bank Id is always generated, overwriting any Id sent by the client.
                    newBank.Id = Guid.NewGuid();

                    // CellList 에 결과 반영.
                    newBank.CellList = new List<Cell>();
                    // A NumOfCells of 3 produces cells numbered 1, 2 and 3; zero or a negative
                    // count leaves the list empty.
                    for (int i = 0; i < newBank.NumOfCells; i++)
                        newBank.CellList.Add(new Cell() { CellNo = i + 1 });


                    // Statistics, alarm summary and dry I/O objects are created new for the bank
                    // instead of being taken from the client's pack.
                    newBank.CellStatistic = new CellStatistic();


                    newBank.AlarmSummary = new AlarmSummary();

                    newBank.DryIo = new DryIo();
                    newBank.DryIo.SetEnable(null);


                    // 뱅크 Database 생성 및 등록.
                    serverContext.BankDbContainer.AddBankWithDB(new BankDb(newBank));
                    log.Trace("뱅크 생성 및 등록 : {0}", newBank);

                    // 장치 등록.
                    serverContext.DeviceContainerWithRegisted.Add(device);
                    log.Trace("장치 정보 등록 : {0}", device);

                    serverContext.DeviceChannelContainer.Add(newBank.DeviceChannel);

                    // 뱅크 추가 로그 기록.
                    var sysLog = new SystemLogOfBank()
                    {
                        BankId = newBank.Id,
                        LogMsg = LogMsgOfBank.NEW_BANK,
                        LogData = TypeOfBankLogData.BANK,
                        Time = DateTime.Now
                    };
                    sysLog.Set(newBank);
                    serverContext.SystemLogContainer.AddBankLog(sysLog);
                    log.Trace("로그 기록");

                    // 맵 등록.
                    serverContext.DeviceToBankMap.RegistDeviceToBankId(device.Id, 1, newBank.Id);
                    log.Trace("장치 와 뱅크 맵핑. 뱅크 등록 성공");

                    // 등록되지 않았기때문에 초기화.
                    device.IsNotRegisted = false;


                    // 장치 추가 이벤트를 알림.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            // The 500 ms pause runs on a background task, so it does not hold up
                            // this handler. NotifyAddDevice then announces the device Id, and any
                            // exception there is only logged.
                            System.Threading.Thread.Sleep(500);

                            log.Trace("장치 추가 알림.");
                            // 알림. 추가
                            serverContext.NotifyAddDevice(device.Id);
                        }
                        catch(Exception ex)
                        {
                            log.Error(ex.ToString());
                        }
                    });

                    // When a Modbus service exists and has no bank yet, the first bank added this
                    // way becomes its ServiceBankDb and its data store is initialised. Later banks
                    // leave the service unchanged.
                    var mservice = serverContext.ModbusService;
                    if(mservice != null)
                    {
                        if(mservice.ServiceBankDb == null)
                        {
                            if (serverContext.BankDbContainer.TryGetBankDb(newBank.Id, out BankDb bankDb))
                            {
                                mservice.ServiceBankDb = bankDb;
                                mservice.InitDataStore();
                            }
                        }
                    }

                    // For POSEICO devices the handler thread itself sleeps two seconds before
                    // raising the event, so Response returns about two seconds later for these
                    // devices.
                    if (device.DeviceType == DeviceType.POSEICO)
                    {
                        System.Threading.Thread.Sleep(2000);
                        ChangePeriodByBankId?.Invoke(newBank.Id, period);
                    }

                    return ResponseState.SUCCESS;
                }
                catch (Exception ex)
                {
                    // On any failure in the steps above, the link key claimed earlier is released
                    // so the same link can be registered again.
                    log.Error("뱅크 등록 실패 : {0}", ex.ToString());
                    keyMap.TryRemove(deviceLinkKey, out var deviceid);


                    return ResponseState.ERROR;
                }
                
            }
            else
            {
                // device 의 link 정보 충돌.
                log.Error("충돌 !! 이미 장치의 link정보가 등록되어 있습니다. Link : {0}", device.LinkInfo);

                return ResponseState.ERROR_CONFLICT_LINK_INFO; // 이미 같은 장치가 있음.
            }
        }

        /// <summary>
        /// The request Guid is taken as the bank Id.
        /// </summary>
        private ResponseState ResponseDeleteBank(ILinker linker, ProtoPack requestPack)
        {
            log.Warn("뱅크 제거 시도");
            return DeleteBank(requestPack.Guid);
        }

        /// <summary>
        /// Takes the bank out of BankDbContainer first; a bank that is not there returns
        /// NOT_FOUND_BANK and nothing else is touched. Each later removal reports its own result
        /// only to the trace log, so a missing map entry or device does not stop the rest or change
        /// the SUCCESS result.
        /// </summary>
        private ResponseState DeleteBank(Guid bankId)
        {
            var serverContext = ServerContext.Instance;

            var keyMap = serverContext.KeyDeviceIdMap;
            var banks = serverContext.BankDbContainer;
            var devices = serverContext.DeviceContainerWithRegisted;
            var deviceBankMap = serverContext.DeviceToBankMap;
            var repoCon = serverContext.RepositoryContainer;
            var dcontainer = serverContext.DeviceChannelContainer;

            if (!banks.TryRemove(bankId, out var removedBank))
            {
                log.Warn("제거할 Bank를 찾을수 없습니다.");

                return ResponseState.NOT_FOUND_BANK; // 뱅크 정보를 찾을 수 없음.
            }

            var isOkRemoveDeviceToBank = deviceBankMap.TryRemove(removedBank.DeviceInfo.Id);

            
            log.Trace("removeDeviceToBank {0}", isOkRemoveDeviceToBank);
            
            // link key 제거.
            var deviceToRemove = removedBank.DeviceInfo;
            var linkInfo = deviceToRemove.LinkInfo;

            // The link key is rebuilt with the same IP-mode rule used at registration, so the same
            // entry is found.
            if(ServerOption.Instance.LinkKeyMode == BMS.LinkKeyMode.IP)
                linkInfo = deviceToRemove.LinkInfo.Split(':')[0];
            
            // The device Id stored under the link key is kept and used below as the key into the
            // device channel container.
            var isOkRemoveKeyMap = keyMap.TryRemove(linkInfo, out var removedGuidInKeyMap);
            log.Trace("등록된 link key에서 제거 {0}", isOkRemoveKeyMap);

            // Device 제거.
            var originCount = devices.Count;
            // deviceToRemove is reassigned to the device that the registered container returns,
            // and that object's Id is the one sent in the removal notification below.
            var isOkRemoveDevice = devices.TryRemove(removedBank.DeviceInfo.Id, out deviceToRemove);
            var afterCount = devices.Count;

            log.Trace("등록된 장치에서 제거 {0}, befor {1} => after {2}", isOkRemoveDevice, originCount, afterCount);

            // device channel 제거
            var dchannel = removedBank.DeviceChannel;

            // The channel is deleted from the repository only when it was also found in the
            // channel container. A repository error is logged and the deletion carries on.
            if(dcontainer.TryRemove(removedGuidInKeyMap, out var removedchannel))
            {
                try
                {
                    repoCon.InfoRepository.DeleteDeviceChannel(dchannel);
                }
                catch(Exception ex)
                {
                    log.Error(ex);
                }
            }
            // Datastore에서도 제거.

            try
            {
                // The bank's stored data is deleted next. A failure is only logged, so the log
                // entry and the notification still happen.
                repoCon.DeleteBank(removedBank.Id);
            }
            catch(Exception ex)
            {
                log.Error(ex);
            }

            // 뱅크 지움 로그 기록.
            var sysLog = new SystemLogOfBank()
            {
                BankId = removedBank.Id,
                LogMsg = LogMsgOfBank.DELETE_BANK,
                LogData = TypeOfBankLogData.BANK,
                Time = DateTime.Now
            };
            // Set receives the removed bank object, which no longer sits in BankDbContainer.
            sysLog.Set(removedBank);
            serverContext.SystemLogContainer.AddBankLog(sysLog);

            


            log.Trace("뱅크 삭제 로그 기록");

            // 장치 연결 끊기 이벤트를 알림.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // As with registration, the notification waits 500 ms on a background task,
                    // and any exception there is only logged.
                    System.Threading.Thread.Sleep(500);

                    log.Trace("Link 제거 알림.");
                    // 알림. 삭제.
                    serverContext.NoitfyRemoveDevice(deviceToRemove.Id);
                }
                catch (Exception ex)
                {
                    log.Error(ex.ToString());
                }
            });

            return ResponseState.SUCCESS; // 응답 가능.
        }

        /// <summary>
        /// Sends the whole bank array from BankDbContainer as RESP_OID_LIST; the request content is
        /// not read.
        /// </summary>
        private ResponseState ResponseOidList(ILinker linker, ProtoPack requestPack)
        {
            var pack = ProtoPack.ResponseDataPack(requestPack, PackMsg.RESP_OID_LIST, PackType.BankList, ServerContext.Instance.BankDbContainer.ToBankArray());

            Send(linker, pack);

            return ResponseState.SUCCESS; // 응답 가능.
        }

        /// <summary>
        /// Applies client OIDs only to banks already in BankDbContainer and skips unknown bank Ids.
        /// isSetOid becomes true once any SetOid call returns true, and OidListChanged is then
        /// raised once for the whole batch. A pack that is not a BankList returns ERROR.
        /// </summary>
        private ResponseState ResponseSetOidList(ILinker linker, ProtoPack requestPack)
        {
      

            if(requestPack.Type == PackType.BankList)
            {
                var bankContainer = ServerContext.Instance.BankDbContainer;
                var banks = requestPack.Get<List<Bank>>();

                bool isSetOid = false;

                foreach(var bank in banks)
                {
                    // bank-db 에 반영.
                    if(bankContainer.TryGetBankDb(bank.Id, out var bankDb))
                    {
                        if (bankDb.SetOid(bank.Oid))
                        {
                            if (!isSetOid)
                                isSetOid = true;
                        }
                    }
                }

                // Handler exceptions are caught and logged inside the task, and the outer catch
                // covers only a failure to start the task.
                if (isSetOid && OidListChanged != null)
                {
                    try
                    {
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                OidListChanged(this, EventArgs.Empty);
                            }
                            catch (Exception ex)
                            {
                                log.Error(ex.ToString());
                            }
                        });
                    }
                    catch(Exception ex)
                    {
                        log.Error(ex.ToString());
                    }
                }

                return ResponseState.SUCCESS;
            }


            return ResponseState.ERROR;
        }
          
        /// <summary>
        /// Serializes the pack and wraps the bytes in a WriteMessage whose MsgSize is their length.
        /// Every reply in this class goes out through here.
        /// </summary>
        private static void Send(ILinker linker, ProtoPack pack)
        {
            var data = ProtoPack.Serialize(pack);
            var series = new WriteMessage
            {
                MessageData = data,
                MsgSize = data.Length
            };
            linker.WriteMessage(series);
        }
    }
}
