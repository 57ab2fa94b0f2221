/*
 * Hosts the SNMP agent and sends alarm traps. Init builds a SharpSnmpLib engine listening on every
 * interface at Option.Port, with GET, GETNEXT, SET and GETBULK handlers, membership from the get
 * and set community strings, and a single BmsSnmp as the whole object store. Start builds the
 * engine on first use and runs it unless Option.Off is set. SendTrapV1EntSpecific turns an alarm
 * into a v1 enterprise-specific trap and sends it to each active target in Option.TrapList.
 */
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Pipeline;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Module.Snmpd.Trap;

namespace Pelbenix.Module.Snmpd
{
    /// <summary>
    /// SNMP 서비스
    /// </summary>
    public class SnmpdService
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        private SnmpEngine _engine;
        public Option Option { get; private set; }

        public BmsSnmp BmsSnmp { get; private set; }

        /// <summary>
        /// 생성자
        /// </summary>
        public SnmpdService()
        {
            Option = new Option();
            // BmsSnmp keeps this same Option instance, so encoding changes made through Option
            // show up in later responses.
            BmsSnmp = new BmsSnmp(Option);
        }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="option"></param>
        public SnmpdService(Option option)
        {
            Option = option;
            BmsSnmp = new BmsSnmp(Option);
        }

        /// <summary>
        ///  서비스 시작
        /// </summary>
        public void Start()
        {
            // When Option.Off is set, Init leaves _engine null, so every Start call retries Init
            // and then starts nothing.
            if (_engine == null)
            {
                Init();
            }

            if (_engine != null && !Option.Off)
            {
                _engine.Start();
            }
        }

        /// <summary>
        /// 서비스 중지
        /// </summary>
        public void Stop()
        {
            if (_engine != null)
            {
                _engine.Stop();
            }
        }

        public void Init()
        {
            // Calling Init again disposes the current engine and builds a new one from the current
            // Option; the new engine stays stopped until Start is called.
            if (_engine != null)
            {
                _engine.Stop();
                _engine.Dispose();
                _engine = null;
            }

            // With Off set no engine exists, so Start and Stop then have nothing to act on.
            if (Option.Off)
            {
                return;
            }

            ComposedMembershipProvider composedMembershipProvider = new ComposedMembershipProvider(new IMembershipProvider[]
            {
                new Version1MembershipProvider(new OctetString(Option.GetCommunity), new OctetString(Option.SetCommunity))
            });

            MessageHandlerFactory messageHandlerFactory = new MessageHandlerFactory(new[]
            {
                new HandlerMapping("v1", "GET", new GetV1MessageHandler()),
                new HandlerMapping("v1", "GETNEXT", new GetNextV1MessageHandler()),
                new HandlerMapping("v1", "SET", new SetV1MessageHandler()),
                new HandlerMapping("v2,v3", "GETBULK", new GetBulkMessageHandler())
            });

            ObjectStore objectStore = new ObjectStore();
            // BmsSnmp is the only object in the store, so every request OID is resolved through
            // its MatchGet and MatchGetNext.
            objectStore.Add(BmsSnmp);

            SnmpApplicationFactory snmpApplicationFactory = new SnmpApplicationFactory(null, objectStore, composedMembershipProvider, messageHandlerFactory);

            _engine = new SnmpEngine(snmpApplicationFactory, new Listener(), new Lextm.SharpSnmpLib.Pipeline.EngineGroup());
            // IPAddress.Any binds the listener on all local interfaces at the configured UDP port.
            _engine.Listener.AddBinding(new IPEndPoint(IPAddress.Any, Option.Port));

            // The bank list is read here and held until the next Init, so banks added afterwards
            // are not served before Init runs again.
            BmsSnmp.LoadElements();
        }

        public void SendTrapV1EntSpecific(AlarmItem item)
        {
            // An alarm whose TargetId matches no bank sends no trap to any target.
            if (!ServerContext.Instance.BankDbContainer.TryGetBank(item.TargetId, out Bank bank))
            {
                return;
            }

            try
            {
                // Parallel.ForEach sends to the targets concurrently and returns after all finish;
                // the inner catch logs each target's error so one failing target does not stop the
                // others.
                Parallel.ForEach(Option.TrapList, trap =>
                {
                    try
                    {
                        if (trap.Off)
                        {
                            return;
                        }

                        if (trap.IpEndPoint == null)
                        {
                            return;
                        }
                        // The message is built per target because each target has its own
                        // Encoding; a false result, such as for an alarm with no latest tag, skips
                        // that target.
                        if (TrapInfo.TryGet(bank, item, trap.Encoding, out int entSpecificCode, out ObjectIdentifier oid, out OctetString msg))
                        {
                            // The trap carries EntOid as enterprise, loopback as agent address,
                            // the alarm's specific code, a time stamp of 0 and one binding of the
                            // alarm OID to its text.
                            Messenger.SendTrapV1(trap.IpEndPoint, IPAddress.Loopback, new OctetString(trap.Community), Oid.EntOid, GenericCode.EnterpriseSpecific, entSpecificCode, 0, new List<Variable>(new[]
                {
                    new Variable(oid, msg)
                }));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Passing the ToString method group gives NLog a message generator, so the
                        // exception text is built only when error logging is enabled.
                        log.Error(ex.ToString);
                    }
                });
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString);
            }
        }
    }
}
