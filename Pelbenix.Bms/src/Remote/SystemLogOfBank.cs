/*
 * Describes one bank system log entry as a protobuf contract. Its time is stored as ticks, and an
 * arbitrary payload is stored as bytes. Set serializes any object into Buffer with a Base128
 * length prefix, and Get reads it back with the same prefix style. The type passed to Get must
 * therefore match the type that Set stored.
 */
using ProtoBuf;
using System;
using System.IO;
using System.Linq;
using Pelbenix.BMS;

namespace Pelbenix.Bms.Remote
{
    /// <summary>
    /// bank에 연관된 system log 입니다.
    /// </summary>
    [ProtoContract]
    public class SystemLogOfBank
    {
        [ProtoMember(1)]
        public Guid BankId;
        [ProtoMember(2)]
        public LogMsgOfBank LogMsg;
        [ProtoMember(3)]
        public TypeOfBankLogData LogData;
        [ProtoMember(4)]
        public long Timestamp;
        [ProtoMember(5)]
        public byte[] Buffer;
        [ProtoMember(6)]
        public string ValueString;

        public DateTime Time
        {
            // Timestamp holds DateTime ticks, so the getter and setter round-trip the instant. The
            // DateTime Kind is dropped, and the getter returns Unspecified.
            get { return new DateTime(Timestamp); }
            set { Timestamp = value.Ticks; }
        }

        public void Set<T>(T obj)
        {
            Buffer = InnerSerialize(obj);
        }

        public T Get<T>()
        {
            using (var ms = new MemoryStream(Buffer))
            {
                return Serializer.DeserializeWithLengthPrefix<T>(ms, PrefixStyle.Base128);
            }
        }

        private static byte[] InnerSerialize<T>(T obj)
        {
            using (var ms = new MemoryStream())
            {
                Serializer.SerializeWithLengthPrefix(ms, obj, PrefixStyle.Base128);
                return ms.ToArray();
            }
        }
    }
}
