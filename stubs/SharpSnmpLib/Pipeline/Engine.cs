// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
using System;
using Lextm.SharpSnmpLib.Messaging;

namespace Lextm.SharpSnmpLib.Pipeline
{
    /// <summary>
    /// Request logger an application may pass to the factory (null for none).
    /// </summary>
    public interface ILogger
    {
    }

    /// <summary>
    /// Turns one received datagram into the response datagram: parse, check membership, pick the
    /// handler, run it against the object store.
    /// </summary>
    public sealed class SnmpApplicationFactory
    {
        private readonly ObjectStore _store;
        private readonly IMembershipProvider _membership;
        private readonly MessageHandlerFactory _factory;

        public SnmpApplicationFactory(ILogger logger, ObjectStore store, IMembershipProvider membership, MessageHandlerFactory factory)
        {
            _store = store;
            _membership = membership;
            _factory = factory;
        }

        /// <summary>
        /// Returns null when the request is not admitted or no handler serves it; it is then dropped.
        /// </summary>
        internal byte[] Process(byte[] buffer, int count)
        {
            var request = SnmpMessage.Parse(buffer, count);
            if (!_membership.AuthenticateRequest(request))
            {
                return null;
            }
            var handler = _factory.GetHandler(request);
            if (handler == null)
            {
                return null;
            }
            return handler.Handle(request, _store).ToBytes();
        }
    }

    public sealed class EngineGroup
    {
    }

    /// <summary>
    /// The SNMP agent: serves the application on the listener's bindings while started.
    /// </summary>
    public sealed class SnmpEngine : IDisposable
    {
        private readonly SnmpApplicationFactory _factory;

        public SnmpEngine(SnmpApplicationFactory factory, Listener listener, EngineGroup group)
        {
            _factory = factory;
            Listener = listener;
        }

        public Listener Listener { get; private set; }

        public bool Active
        {
            get { return Listener.Active; }
        }

        public void Start()
        {
            Listener.Start(_factory.Process);
        }

        public void Stop()
        {
            Listener.Stop();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
