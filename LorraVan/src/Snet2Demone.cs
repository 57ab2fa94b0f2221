using System;
using System.IO;
using System.ServiceProcess;
using Autofac;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Linkers;

namespace LorraVan
{
    /// <summary>
    /// The Windows service (or mono-service) host of the server: OnStart does what ConsoleRun does
    /// before it waits, OnStop what it does after.
    /// </summary>
    public class Snet2Demone : ServiceBase
    {
        public const string Name = "LorraVan";

        private SnetServer _snetServer;

        public Snet2Demone()
        {
            ServiceName = Name;
        }

        protected override void OnStart(string[] args)
        {
            // A service starts in the system folder; relative setting paths are meant for the
            // exe's folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            var builder = new ContainerBuilder();
            builder.RegisterInstance(LinkerContext.Default).As<ILinkerContext>();
            builder.RegisterInstance(ServerContext.Instance);

            _snetServer = new SnetServer(builder.Build());
            _snetServer.Init();
            _snetServer.Start();
        }

        protected override void OnStop()
        {
            _snetServer?.Stop();
            _snetServer = null;
        }
    }
}
