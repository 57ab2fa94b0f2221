// Stand-in for Lextm.SharpSnmpLib (not served by any registry), written from this project's calls.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lextm.SharpSnmpLib.Messaging
{
    /// <summary>
    /// An SNMP v1 GET, GET-NEXT, SET or RESPONSE message:
    /// SEQUENCE { version, community, PDU { request-id, error-status, error-index, SEQUENCE OF
    /// SEQUENCE { name, value } } }. Used by the client (Messenger) and by an agent alike.
    /// </summary>
    public sealed class SnmpMessage
    {
        public SnmpMessage(VersionCode version, OctetString community, SnmpType pduType, int requestId,
            ErrorCode errorStatus, int errorIndex, IList<Variable> variables)
        {
            Version = version;
            Community = community;
            PduType = pduType;
            RequestId = requestId;
            ErrorStatus = errorStatus;
            ErrorIndex = errorIndex;
            Variables = variables;
        }

        public VersionCode Version { get; }
        public OctetString Community { get; }
        public SnmpType PduType { get; }
        public int RequestId { get; }
        public ErrorCode ErrorStatus { get; }
        public int ErrorIndex { get; }
        public IList<Variable> Variables { get; }

        public byte[] ToBytes()
        {
            var varbinds = new Sequence(Variables.Select(v => (ISnmpData)v.ToSequence()));
            var pduContent = Sequence.ContentOf(new ISnmpData[]
            {
                new Integer32(RequestId), new Integer32((int)ErrorStatus), new Integer32(ErrorIndex), varbinds
            });

            using (var pdu = new MemoryStream())
            {
                Ber.WriteTlv(pdu, PduType, pduContent);
                var content = new List<byte>(Sequence.ContentOf(new ISnmpData[] { new Integer32((int)Version), Community }));
                content.AddRange(pdu.ToArray());
                using (var message = new MemoryStream())
                {
                    Ber.WriteTlv(message, SnmpType.Sequence, content.ToArray());
                    return message.ToArray();
                }
            }
        }

        public static SnmpMessage Parse(byte[] buffer, int count)
        {
            using (var stream = new MemoryStream(buffer, 0, count))
            {
                var content = Ber.ReadTlv(stream, out var type);
                if (type != SnmpType.Sequence)
                {
                    throw new InvalidDataException("SNMP: message is not a SEQUENCE");
                }

                using (var body = new MemoryStream(content))
                {
                    var version = DataFactory.CreateSnmpData(body) as Integer32;
                    var community = DataFactory.CreateSnmpData(body) as OctetString;
                    if (version == null || community == null)
                    {
                        throw new InvalidDataException("SNMP: bad message header");
                    }

                    var pduContent = Ber.ReadTlv(body, out var pduType);
                    var fields = DataFactory.ReadAll(pduContent);
                    if (fields.Count != 4 || !(fields[0] is Integer32) || !(fields[1] is Integer32) ||
                        !(fields[2] is Integer32) || !(fields[3] is Sequence))
                    {
                        throw new InvalidDataException("SNMP: unsupported PDU 0x" + ((byte)pduType).ToString("X2"));
                    }

                    var varbinds = (Sequence)fields[3];
                    var variables = new List<Variable>();
                    for (var i = 0; i < varbinds.Length; i++)
                    {
                        variables.Add(Variable.FromSequence(varbinds[i]));
                    }

                    return new SnmpMessage((VersionCode)version.ToInt32Value, community, pduType,
                        ((Integer32)fields[0]).ToInt32Value, (ErrorCode)((Integer32)fields[1]).ToInt32Value,
                        ((Integer32)fields[2]).ToInt32Value, variables);
                }
            }
        }
    }
}
