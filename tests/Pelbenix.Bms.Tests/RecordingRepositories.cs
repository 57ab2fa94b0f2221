using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Pelbenix.Bms.DataAccessLayer;

namespace Pelbenix.Bms.Tests
{
    /// <summary>
    /// Repository container for ServerContext whose repositories record each call
    /// ("Info.Add(DischargeInfo)") and return default values, standing where 012's MariaDB
    /// repositories go in the server.
    /// </summary>
    public class RecordingRepositories : IRepositoryContainer
    {
        public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();

        public RecordingRepositories()
        {
            InfoRepository = Make<IInfoRepository>("Info");
            MemRepository = Make<IMemRepotitory>("Mem");
            HistoryRepository = Make<IHistoryRepository>("History");
            DisLogRepository = Make<IDischargeLogRepository>("DisLog");
        }

        public IInfoRepository InfoRepository { get; }
        public IMemRepotitory MemRepository { get; }
        public IHistoryRepository HistoryRepository { get; }
        public IDischargeLogRepository DisLogRepository { get; }
        public void DeleteBank(Guid bankId) => Calls.Enqueue("DeleteBank");

        public bool Has(string call) => Calls.Contains(call);

        private T Make<T>(string name) => (T)new Recorder(typeof(T), name, this).GetTransparentProxy();

        private class Recorder : RealProxy
        {
            private readonly string _name;
            private readonly RecordingRepositories _owner;

            public Recorder(Type type, string name, RecordingRepositories owner) : base(type)
            {
                _name = name;
                _owner = owner;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var args = string.Join(",", call.InArgs.Select(a => a?.GetType().Name ?? "null"));
                _owner.Calls.Enqueue($"{_name}.{call.MethodName}({args})");
                var returnType = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                var result = returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
