// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
using System.Linq;
using Lextm.SharpSnmpLib.Messaging;

namespace Lextm.SharpSnmpLib.Pipeline
{
    public interface IMembershipProvider
    {
        bool AuthenticateRequest(SnmpMessage request);
    }

    /// <summary>
    /// Admits v1 requests whose community is the get community (GET, GETNEXT) or the set community (SET).
    /// </summary>
    public sealed class Version1MembershipProvider : IMembershipProvider
    {
        private readonly OctetString _get;
        private readonly OctetString _set;

        public Version1MembershipProvider(OctetString getCommunity, OctetString setCommunity)
        {
            _get = getCommunity;
            _set = setCommunity;
        }

        public bool AuthenticateRequest(SnmpMessage request)
        {
            if (request.Version != VersionCode.V1)
            {
                return false;
            }
            var community = request.PduType == SnmpType.SetRequestPdu ? _set : _get;
            return community.GetRaw().SequenceEqual(request.Community.GetRaw());
        }
    }

    /// <summary>
    /// Admits a request that any of its providers admits.
    /// </summary>
    public sealed class ComposedMembershipProvider : IMembershipProvider
    {
        private readonly IMembershipProvider[] _providers;

        public ComposedMembershipProvider(IMembershipProvider[] providers)
        {
            _providers = providers;
        }

        public bool AuthenticateRequest(SnmpMessage request)
        {
            return _providers.Any(p => p.AuthenticateRequest(request));
        }
    }
}
