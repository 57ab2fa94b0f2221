/*
 * Wraps each remote message in one protobuf envelope: routing headers (Category, Msg, Type, target
 * Guid, RequestGuid, Time) plus a Buffer that holds a second, separately serialized object. Set
 * and Get encode and decode that inner object with a Base128 varint length prefix. Serialize,
 * Deserialize and TryReadLength apply the same framing to the envelope itself, so a stream carries
 * prefixed packs whose payloads are also prefixed. The static factories fill the headers for each
 * category and call Set when there is a payload; the response factories copy the request's
 * Category, Guid and RequestGuid so a reply can be paired with its request.
 */
using Protobuf = ProtoBuf.Serializer;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.Util;

namespace Pelbenix.Bms.Remote
{
    [ProtoContract]
    public class ProtoPack
    {
        /// <summary>
        /// Only BankDataCatePack reads this, to choose between BANK_DATA_GET and BANK_DATA_SET.
        /// </summary>
        public enum Option { GET, SET };

        [ProtoMember(1)]
        public PackMsgCategory Category { get; set; }
        [ProtoMember(2)]
        public PackMsg Msg { get; set; }
        [ProtoMember(3)]
        public PackType Type { get; set; }
        /// <summary>
        /// Most factories set this to a bank or target id; AlarmNotifyCate stores its requestId
        /// here and its targetId in RequestGuid.
        /// </summary>
        [ProtoMember(4)]
        public Guid Guid { get; set; }
        /// <summary>
        /// Most factories fill this with DateTime.Now. AlarmNotifyCatePack uses the alarm's own
        /// time. AlarmNotifyCate, both generic SystemCate overloads, Authorization, CellMemo and
        /// AmbientTempCellNumber leave it at default(DateTime).
        /// </summary>
        [ProtoMember(5)]
        public DateTime Time { get; set; }
        [ProtoMember(6)]
        public Guid RequestGuid { get; set; }
        /// <summary>
        /// Only the two-argument constructor and Set write it; it stays null when no payload was
        /// set.
        /// </summary>
        [ProtoMember(7)]
        public byte[] Buffer { get; private set; }
     
        public ProtoPack()
        {
        }

        public ProtoPack(PackType type, byte[] buffer)
        {
            this.Type = type;
            this.Buffer = buffer;
        }

        public void Set<T>(T obj)
        {
            // Replaces any earlier payload; the bytes carry no type name, so T must match what the
            // receiver passes to Get.
            this.Buffer = InnerSerialize(obj);
        }

        public T Get<T>()
        {
            // Reads one length-prefixed T from the start of Buffer; a pack built without a payload
            // has a null Buffer, and new MemoryStream(null) throws ArgumentNullException.
            using (MemoryStream mem = new MemoryStream(this.Buffer))
            {
                return Protobuf.DeserializeWithLengthPrefix<T>(mem, PrefixStyle.Base128);
            }
        }

        private static byte[] InnerSerialize<T>(T obj)
        {
            using (MemoryStream mem = new MemoryStream())
            {
                // The varint length goes in front of the message body, so a reader knows where the
                // body ends.
                Protobuf.SerializeWithLengthPrefix<T>(mem, obj, PrefixStyle.Base128);
                return mem.ToArray();
            }
        }
        
        public static bool TryReadLength(byte[] buffer, int index, int count, out int length)
        {
            // Lets a caller reading a byte stream check whether the bytes received so far,
            // starting at index and spanning count, hold a complete length prefix, and if so how
            // long the following pack body is.
            return Protobuf.TryReadLengthPrefix(buffer, index, count, PrefixStyle.Base128, out length);
        }

        public static byte[] Serialize(ProtoPack pack)
        {
            return InnerSerialize(pack);
        }

        public static ProtoPack Deserialize(Stream mem)
        {
            // Reads exactly one prefixed pack and leaves the stream positioned after it, ready for
            // the next.
            return Protobuf.DeserializeWithLengthPrefix<ProtoPack>(mem, PrefixStyle.Base128);
        }

        public static ProtoPack ResponseAckPack(ProtoPack requestPack, ResponseState state)
        {
            // Copies Category, Msg, Guid and RequestGuid from the request so the ack can be
            // matched to it; the payload comes from PackResponseAck.Create with the given state.
            ProtoPack pack = new ProtoPack
            {
                Category = requestPack.Category,
                Msg = requestPack.Msg,
                Type = PackType.PackResponseAck,
                Guid = requestPack.Guid,
                RequestGuid = requestPack.RequestGuid,
                Time = DateTime.Now
            };
            pack.Set(PackResponseAck.Create(requestPack, state));
            return pack;
        }

        public static ProtoPack ResponseDataPack<T>(ProtoPack requestPack,
            PackMsg msg, PackType type, T value)
        {
            // Unlike the ack, Msg and Type come from the caller, while Category, Guid and
            // RequestGuid still come from the request.
            ProtoPack pack = new ProtoPack
            {
                Category = requestPack.Category,
                Msg = msg,
                Type = type,
                Guid = requestPack.Guid,
                RequestGuid = requestPack.RequestGuid,
                Time = DateTime.Now
            };
            pack.Set(value);
            return pack;
        }

        public static ProtoPack ResponseNullDataPack(ProtoPack requestPack,
            PackMsg msg)
        {
            // Same pairing headers as ResponseDataPack, but Type is Null and Set is never called,
            // so Buffer stays null.
            ProtoPack pack = new ProtoPack
            {
                Category = requestPack.Category,
                Msg = msg,
                Type = PackType.Null,
                Guid = requestPack.Guid,
                RequestGuid = requestPack.RequestGuid,
                Time = DateTime.Now
            };
            return pack;
        }

        public static ProtoPack BankDataCateWithNullArgPack(PackMsg msg, Guid bankId)
        {
            // No RequestGuid is set, so it stays Guid.Empty.
            ProtoPack pack = new ProtoPack
            {
                Category = PackMsgCategory.BANK_DATA_GET,
                Msg = msg,
                Guid = bankId,
                Type = PackType.Null,
                Time = DateTime.Now
            };
            return pack;
        }

        public static ProtoPack BqmsModulePack()
        {
            // No Guid, RequestGuid or payload is set; the pack carries only its category, message,
            // type and time.
            ProtoPack pack = new ProtoPack
            {
                Category = PackMsgCategory.DEVICE_COMMAND,
                Msg = PackMsg.REQ_BQMS_MODULE_STATUS,
                Type = PackType.BqmsModuleStatus,
                Time = DateTime.Now
            };
            return pack;
        }
        /// <summary>
        /// The DryIo argument is written into the pack as its payload.
        /// </summary>
        public static ProtoPack DryPack(PackMsg msg, Guid bankid, DryIo DryData)
        {
            // DryTable is not a protobuf member of DryIo, so only DryOut, DryIn and the four
            // enable flags travel. Both DryPack overloads use Type DryContact, so Type alone does
            // not tell a DryIo payload from an ExternalAlarmHistory one.
            ProtoPack pack = new ProtoPack
            {
                Category = PackMsgCategory.DRYCON,
                Msg = msg,
                Guid = bankid,
                Type = PackType.DryContact,
                Time = DateTime.Now
            };
            pack.Set(DryData);
            return pack;

        }
        public static ProtoPack DryPack(PackMsg msg, Guid bankid, ExternalAlarmHistory parameter)
        {
            ProtoPack pack = new ProtoPack
            {
                Category = PackMsgCategory.DRYCON,
                Msg = msg,
                Guid = bankid,
                Type = PackType.DryContact,
                Time = DateTime.Now
            };
            pack.Set(parameter);
            return pack;

        }

        public static ProtoPack DryListExternalSettingPack(PackMsg msg, Guid bankid)
        {
            // Carries no payload; only the bank and the message identify the request.
            ProtoPack pack = new ProtoPack
            {
                Category = PackMsgCategory.DRYCON,
                Msg = msg,
                Guid = bankid,
                Type = PackType.ListExternalSetting,
                Time = DateTime.Now
            };
            return pack;
        }

        public static ProtoPack DryAddExternalSettingPack(PackMsg msg, Guid bankid,List<ExternalSetting> parameter)
        {
            ProtoPack pack = new ProtoPack
            {
                Category = PackMsgCategory.DRYCON,
                Msg = msg,
                Guid = bankid,
                Type = PackType.AddExternalSetting,
                Time = DateTime.Now
            };
            // The list is serialized as the root object, so the receiver reads it with
            // Get<List<ExternalSetting>>.
            pack.Set(parameter);
            return pack;


        }


        public static ProtoPack BankDataCateWithTimeArgPack(PackMsg msg, Guid bankId, PackTimeArg arg)
        {
            ProtoPack pack = new ProtoPack
            {
                Category = PackMsgCategory.BANK_DATA_GET,
                Msg = msg,
                Guid = bankId,
                Type = PackType.PackTimeArg,
                Time = DateTime.Now
            };
            pack.Set(arg);
            return pack;
        }

        public static ProtoPack BankDataCatePack<T>(PackMsg msg, Guid bankId, PackType packType, 
            T value, Option option=Option.GET)
        {
            ProtoPack pack = new ProtoPack
            {
                Category = (option ==  Option.GET) ? PackMsgCategory.BANK_DATA_GET : PackMsgCategory.BANK_DATA_SET,
                Msg = msg,
                Guid = bankId,
                Type = packType,
                Time = DateTime.Now
            };
            pack.Set(value);
            return pack;
        }

        public static ProtoPack DeviceCommandCatePack(PackMsg msg, Guid bankId)
        {
            ProtoPack pack = new ProtoPack
            {
                Category = PackMsgCategory.DEVICE_COMMAND,
                Msg = msg,
                Guid = bankId,
                Type = PackType.Null,
                Time = DateTime.Now
            };
            return pack;
        }

        public static ProtoPack DeviceCommandCatePack(PackMsg msg, Guid bankId, Guid requestId)
        {
            // Same as the two-argument overload, plus a RequestGuid so a reply can be matched to
            // this command.
            ProtoPack pack = new ProtoPack
            {
                Category = PackMsgCategory.DEVICE_COMMAND,
                Msg = msg,
                Guid = bankId,
                Type = PackType.Null,
                Time = DateTime.Now,
                RequestGuid = requestId
            };
            return pack;
        }

        public static ProtoPack AlarmNotifyCatePack(Guid targetId, AlarmItem item)
        {
            ProtoPack pack = new ProtoPack
            {
                Category = PackMsgCategory.ALARM,
                Msg = PackMsg.NOTIFY_ALARM,
                Guid = targetId,
                Type = PackType.AlarmItem,
                Time = item.Time
            };
            pack.Set(item);
            return pack;
        }

        public static ProtoPack AlarmNotifyCate<T>(PackMsg msg, Guid targetId, PackType packType, 
            T value, Guid requestId)
        {
            // Here requestId fills Guid and targetId fills RequestGuid, the reverse of the
            // AlarmCate overload that takes both ids.
            ProtoPack pack = new ProtoPack
            {
                Category = PackMsgCategory.ALARM,
                Msg = msg,
                Guid = requestId,//NotifyId
                Type = packType,
                RequestGuid = targetId
            };
            pack.Set(value);
            return pack;
        }

        public static ProtoPack AlarmCate(PackMsg msg, Guid targetId, Guid requestId)
        {
            ProtoPack pack = new ProtoPack
            {
                Category = PackMsgCategory.ALARM,
                Msg = msg,
                Guid = targetId,
                Type = PackType.Null,
                Time = DateTime.Now,
                RequestGuid = requestId
            };
            return pack;
        }

        public static ProtoPack AlarmCate<T>(PackMsg msg, Guid requestId, T value)
        {
            ProtoPack pack = new ProtoPack
            {
                Category = PackMsgCategory.ALARM,
                Msg = msg,
                Type = PackType.Null,
                Time = DateTime.Now,
                RequestGuid = requestId
            };
            pack.Set(value);
            return pack;
        }
       
        public static ProtoPack SystemCate(PackMsg msg, Guid targetId, Guid requestId)
        {
            // Carries no payload; the RequestGuid lets a reply be paired with this request.
            ProtoPack pack = new ProtoPack
            {
                Category = PackMsgCategory.SYSTEM,
                Msg = msg,
                Guid = targetId,
                Type = PackType.Null,
                Time = DateTime.Now,
                RequestGuid = requestId
            };
            return pack;
        }

        public static ProtoPack SystemCate<T>(PackMsg msg, Guid targetId, PackType packType, T value, Guid requestId)
        {
            // Same headers as the payload-free overload, except that Type comes from the caller.
            ProtoPack pack = new ProtoPack
            {
                Category = PackMsgCategory.SYSTEM,
                Msg = msg,
                Guid = targetId,
                Type = packType,
                RequestGuid = requestId
            };
            pack.Set(value);
            return pack;
        }

        public static ProtoPack SystemCate<T>(PackMsg msg, Guid targetId, PackType packType, T value)
        {
            // Like the previous overload, but without a RequestGuid, which stays Guid.Empty.
            ProtoPack pack = new ProtoPack
            {
                Category = PackMsgCategory.SYSTEM,
                Msg = msg,
                Guid = targetId,
                Type = packType
            };
            pack.Set(value);
            return pack;
        }

        public static ProtoPack Authorization<T>(PackMsg message, Guid requestId, int id, T value)
        {
            ProtoPack pack = new ProtoPack
            {
                Category = PackMsgCategory.Authorization,
                Msg = message,
                Guid = GuidUtil.IntToGuid(id),
                Type = PackType.Authorization,
                RequestGuid = requestId
            };
            pack.Set(value);
            return pack;
        }

        public static ProtoPack CellMemo(PackMsg message, Guid bankId, int cellNumber, string memo)
        {
            ProtoPack pack = new ProtoPack
            {
                Category = PackMsgCategory.BANK_DATA_SET,
                Msg = message,
                Guid = bankId,
                Type = PackType.Bank,
            };
            // CellInfo.Id is left null; the bank and cell number are repeated inside the payload.
            CellInfo value = new CellInfo
            {
                BankId = bankId,
                CellNumber = cellNumber,
                Memo = memo
            };
            pack.Set(value);
            return pack;
        }

        /// <summary>
        /// The value travels as a PackInt32; protobuf-net cannot write a null int? as a root
        /// value, so null is sent as an empty PackInt32 (0, no ambient-temperature cell).
        /// </summary>
        public static ProtoPack AmbientTempCellNumber(Guid bankId, int? ambientTempCellNumber, Guid requestId)
        {
            ProtoPack pack = new ProtoPack
            {
                Category = PackMsgCategory.BANK_DATA_SET,
                Msg = PackMsg.REQ_AmbientTempCellNumber,
                Guid = bankId,
                Type = PackType.PackInt32,
                RequestGuid = requestId
            };
            if (ambientTempCellNumber.HasValue)
                pack.Set(ambientTempCellNumber);
            else
                pack.Set(new PackInt32());
            return pack;
        }

        public override string ToString()
        {
            StringBuilder buf = new StringBuilder();
            // RequestGuid is not printed; Size is the payload length, or 0 when Buffer is null.
            buf.AppendFormat("Cate : {0}", Category).AppendLine()
                .AppendFormat("Msg  : {0}", Msg).AppendLine()
                .AppendFormat("Type : {0}", Type).AppendLine()
                .AppendFormat("Guid : {0}", Guid).AppendLine()
                .AppendFormat("Time : {0}", Time).AppendLine()
                .AppendFormat("Size : {0} bytes", Buffer != null ? Buffer.Length : 0);
            return buf.ToString();
        }
    }

}
