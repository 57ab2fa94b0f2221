// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Lextm.SharpSnmpLib.Messaging;

namespace Lextm.SharpSnmpLib.Pipeline
{
    public interface IMessageHandler
    {
        /// <summary>
        /// Builds the response to a request from the objects in the store.
        /// </summary>
        SnmpMessage Handle(SnmpMessage request, ObjectStore store);
    }

    public abstract class MessageHandlerBase : IMessageHandler
    {
        public SnmpMessage Handle(SnmpMessage request, ObjectStore store)
        {
            var results = new List<Variable>();
            for (var index = 0; index < request.Variables.Count; index++)
            {
                ErrorCode status;
                try
                {
                    status = Handle(request.Variables[index], store, results);
                }
                catch (Exception)
                {
                    status = ErrorCode.GenError;
                }
                if (status != ErrorCode.NoError)
                {
                    // v1: the error names the 1-based position of the variable, and the request's variables are sent back.
                    return Response(request, status, index + 1, request.Variables);
                }
            }
            return Response(request, ErrorCode.NoError, 0, results);
        }

        protected abstract ErrorCode Handle(Variable variable, ObjectStore store, IList<Variable> results);

        private static SnmpMessage Response(SnmpMessage request, ErrorCode status, int index, IList<Variable> variables)
        {
            return new SnmpMessage(request.Version, request.Community, SnmpType.GetResponsePdu, request.RequestId, status, index, variables);
        }
    }

    public sealed class GetV1MessageHandler : MessageHandlerBase
    {
        protected override ErrorCode Handle(Variable variable, ObjectStore store, IList<Variable> results)
        {
            var obj = store.GetObject(variable.Id);
            if (obj == null)
            {
                return ErrorCode.NoSuchName;
            }
            results.Add(obj.Variable);
            return ErrorCode.NoError;
        }
    }

    public sealed class GetNextV1MessageHandler : MessageHandlerBase
    {
        protected override ErrorCode Handle(Variable variable, ObjectStore store, IList<Variable> results)
        {
            var obj = store.GetNextObject(variable.Id);
            if (obj == null)
            {
                return ErrorCode.NoSuchName;
            }
            results.Add(obj.Variable);
            return ErrorCode.NoError;
        }
    }

    public sealed class SetV1MessageHandler : MessageHandlerBase
    {
        protected override ErrorCode Handle(Variable variable, ObjectStore store, IList<Variable> results)
        {
            var obj = store.GetObject(variable.Id);
            if (obj == null)
            {
                return ErrorCode.NoSuchName;
            }
            try
            {
                obj.Data = variable.Data;
            }
            catch (AccessFailureException)
            {
                // RFC 1157: an object not available for set is reported as noSuchName.
                return ErrorCode.NoSuchName;
            }
            results.Add(obj.Variable);
            return ErrorCode.NoError;
        }
    }

    /// <summary>
    /// GETBULK: the first non-repeaters variables (error-status field) get one successor each, the
    /// others up to max-repetitions (error-index field) successors.
    /// </summary>
    public sealed class GetBulkMessageHandler : IMessageHandler
    {
        public SnmpMessage Handle(SnmpMessage request, ObjectStore store)
        {
            var nonRepeaters = Math.Max(0, (int)request.ErrorStatus);
            var maxRepetitions = Math.Max(0, request.ErrorIndex);
            var results = new List<Variable>();
            for (var index = 0; index < request.Variables.Count; index++)
            {
                var id = request.Variables[index].Id;
                var repetitions = index < nonRepeaters ? 1 : maxRepetitions;
                for (var i = 0; i < repetitions; i++)
                {
                    var obj = store.GetNextObject(id);
                    if (obj == null)
                    {
                        break;
                    }
                    results.Add(obj.Variable);
                    id = obj.Id;
                }
            }
            return new SnmpMessage(request.Version, request.Community, SnmpType.GetResponsePdu, request.RequestId, ErrorCode.NoError, 0, results);
        }
    }

    /// <summary>
    /// Picks a handler for requests of the listed versions ("v1", "v2,v3") and command ("GET", "GETNEXT", "SET", "GETBULK").
    /// </summary>
    public sealed class HandlerMapping
    {
        private readonly string[] _versions;
        private readonly string _command;

        public HandlerMapping(string version, string command, IMessageHandler handler)
        {
            _versions = version.Split(',').Select(v => v.Trim().ToUpperInvariant()).ToArray();
            _command = command.Trim().ToUpperInvariant();
            Handler = handler;
        }

        public IMessageHandler Handler { get; private set; }

        public bool CanHandle(SnmpMessage request)
        {
            return _versions.Contains(VersionName(request.Version)) && _command == CommandName(request.PduType);
        }

        private static string VersionName(VersionCode version)
        {
            return version == VersionCode.V1 ? "V1" : version == VersionCode.V2 ? "V2" : "V3";
        }

        private static string CommandName(SnmpType pduType)
        {
            switch (pduType)
            {
                case SnmpType.GetRequestPdu:
                    return "GET";
                case SnmpType.GetNextRequestPdu:
                    return "GETNEXT";
                case SnmpType.SetRequestPdu:
                    return "SET";
                case SnmpType.GetBulkRequestPdu:
                    return "GETBULK";
                default:
                    return null;
            }
        }
    }

    public sealed class MessageHandlerFactory
    {
        private readonly HandlerMapping[] _mappings;

        public MessageHandlerFactory(HandlerMapping[] mappings)
        {
            _mappings = mappings;
        }

        public IMessageHandler GetHandler(SnmpMessage request)
        {
            var mapping = _mappings.FirstOrDefault(m => m.CanHandle(request));
            return mapping == null ? null : mapping.Handler;
        }
    }
}
