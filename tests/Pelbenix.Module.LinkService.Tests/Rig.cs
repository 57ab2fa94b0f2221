using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using NUnit.Framework;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Linkers;

namespace Pelbenix.Module.LinkService.Tests
{
    /// <summary>
    /// What the link services need around them: a registered bank for the device in ServerContext
    /// (repositories answer with defaults), and a loopback listen linker whose accepted links are
    /// handed to the test, as the server's listen manager hands them to DeviceService.
    /// </summary>
    public static class Rig
    {
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static BankDb NewBank(DeviceType type, int cells)
        {
            ServerContext.Instance.InitRepositoryContainer(Repos<IRepositoryContainer>());
            var device = new DeviceInfo { Id = Guid.NewGuid(), DeviceType = type, DeviceState = DeviceState.NORMAL, Period = 60 };
            var bank = new Bank { Id = Guid.NewGuid(), Name = "bank", NumOfCells = cells, CellList = new List<Cell>(), DeviceInfo = device, BankDc = new BankDc { Time = DateTime.Now } };
            bank.AlarmStandards.Discharge = new DetectStandard { IsEnable = true, Detect = -50, Release = -10 };
            ServerContext.Instance.BankDbContainer.InitBank(bank);
            device.BankId = bank.Id;
            ServerContext.Instance.DeviceToBankMap.RegistDeviceToBankId(device.Id, 1, bank.Id);
            ServerContext.Instance.BankDbContainer.TryGetBankDb(bank.Id, out var bankDb);
            return bankDb;
        }

        /// <summary>Listens on a free loopback port; returns the port and the linker context.</summary>
        public static LinkerContext Listen(out int port, Action<ILinker> accepted)
        {
            port = FreePort();
            var xml = Path.GetTempFileName();
            File.WriteAllText(xml, $"<LinkerConfig><Linkers><Linker name=\"Srv\" b=\"tcp://127.0.0.1:{port}\"/><Linker name=\"Cli\" c=\"tcp://127.0.0.1:{port}\"/></Linkers></LinkerConfig>");
            var context = new LinkerContext();
            context.LoadConfiguration(xml);
            File.Delete(xml);
            var manager = context.GetListenManager("devices");
            manager.LinkCompleted += l => accepted(l);
            manager.AddLink(context.CreateLinker("Srv"));
            manager.StartLink();
            return context;
        }

        public static void WaitFor(Func<bool> done, string what)
        {
            Assert.IsTrue(SpinWait.SpinUntil(() => { try { return done(); } catch (Exception) { return false; } }, 10000), what);
        }

        /// <summary>Repository stand-in: every member returns its type's default.</summary>
        private static T Repos<T>() => (T)new Defaults(typeof(T)).GetTransparentProxy();

        private class Defaults : RealProxy
        {
            public Defaults(Type type) : base(type) { }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                var result = type.IsInterface ? new Defaults(type).GetTransparentProxy()
                    : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
