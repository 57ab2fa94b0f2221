/*
 * Holds a dry-contact snapshot: the raw DryOut and DryIn values, plus enable flags for four device
 * groups that travel over protobuf. MakeDryTableFromDry decodes the high byte of DryOut into
 * DryTable, one boolean per DryDevice. The Is*Fail properties read that table, and the Status*
 * properties combine it with the enable flags into "N/A", "Fail" or "Pass". Callers therefore set
 * DryOut, then call MakeDryTableFromDry and SetEnable, before they read the statuses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Pelbenix.Bms.Domain
{
    [ProtoBuf.ProtoContract]
    public class DryIo
    {
        [ProtoBuf.ProtoMember(1)]
        public UInt16 DryOut = 0;
        [ProtoBuf.ProtoMember(2)]
        public byte DryIn = 0;
        [ProtoBuf.ProtoMember(3)]
        public bool EnableElectrolyte = false;
        [ProtoBuf.ProtoMember(4)]
        public bool EnableGroundFault = false;
        [ProtoBuf.ProtoMember(5)]
        public bool EnableHydrogenGas = false;
        [ProtoBuf.ProtoMember(6)]
        public bool EnableChargerail = false;


        /// <summary>
        /// Values start at 1 so that bit n of DryOut's high byte maps to value n+1 in
        /// MakeDryTableFromDry.
        /// </summary>
        public enum DryDevice
        {
            [Description("Electrolyte Lvl 1-3")]
            ELMLvl13 = 1,
            [Description("Electrolyte Lvl 4+")]
            ELMLvl4,
            [Description("Electrolyte Temp 1-3")]
            Temp13,
            [Description("Electrolyte Temp 4+")]
            Temp4,
            [Description("Positive Ground")]
            PosGFM,
            [Description("Negative Ground")]
            NegGFM,
            [Description("Hydrogen Gas")]
            HGM,
            [Description("Charger")]
            Charger
        }

        public DryIo()
        {
            // Every key is seeded with false; the Is*Fail properties unbox these entries, so a
            // table missing a key they read would make them throw.
            DryTable = new Hashtable();

            DryTable.Add(DryDevice.ELMLvl13, false);
            DryTable.Add(DryDevice.ELMLvl4, false);
            DryTable.Add(DryDevice.Temp13, false);
            DryTable.Add(DryDevice.Temp4, false);
            DryTable.Add(DryDevice.PosGFM, false);
            DryTable.Add(DryDevice.NegGFM, false);
            DryTable.Add(DryDevice.HGM, false);
            DryTable.Add(DryDevice.Charger, false);

            IsFirst = true;
        }

        // 외부장치 유형 text 얻기
        public static string DryDeviceDescription(DryDevice device)
        {
            // Reflection on the enum member named by the value; a number with no named member, or
            // a member without a Description, yields null.
            var memInfo = device.GetType().GetMember(device.ToString()).FirstOrDefault();
            var attribute = memInfo?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault();

            return (attribute as DescriptionAttribute)?.Description;
        }

        public void SetEnable(IList<ExternalSetting> settings)
        {
            // Every flag starts true, so a null list, or a group absent from the list, counts as
            // enabled.
            EnableElectrolyte = EnableGroundFault = EnableHydrogenGas = EnableChargerail = true;

            if ( settings == null) return;

            Func<ExternalSetting.ExternalAlarmType, bool> fetchEnable = (ExternalSetting.ExternalAlarmType type) =>
            {
                // Matches on DeviceType only, ignoring BankId; when entries repeat, the first one
                // wins.
                var find = settings.FirstOrDefault(r => r.DeviceType == type);
                if (find == null)  return true;

                return find.Enable;
            };

            EnableElectrolyte = fetchEnable(ExternalSetting.ExternalAlarmType.Electrolyte);
            EnableGroundFault = fetchEnable(ExternalSetting.ExternalAlarmType.GroundFault);
            EnableHydrogenGas = fetchEnable(ExternalSetting.ExternalAlarmType.HydrogenGas);
            EnableChargerail  = fetchEnable(ExternalSetting.ExternalAlarmType.Charger);
        }

        public override string ToString()
        {
            // For example, DryIn 0x3 and DryOut 0x0500 give "DRY IN- 03 OUT- 0500".
            return $"DRY IN- {DryIn:X2} OUT- {DryOut:X4}";
        }


        // DryOut
        public Hashtable DryTable { get; set; }

        public void MakeDryTableFromDry()
        {
            // For example, DryOut 0x0500 gives high 0x05, with bits 0x01 and 0x04 set, so ELMLvl13
            // and Temp13 become true and the other six become false.
            int high = DryOut >> 8;
            ushort[] dryTable = { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x80 };

            for (int i = 8; i < 16; i++)
            {
                // Tests bit i-8 of the high byte, and i-7 turns i = 8..15 into DryDevice values
                // 1..8.
                if ((high & dryTable[i - 8]) > 0)
                {
                    DryTable[(DryDevice)(i - 7)] = true;
                }
                else
                {
                    DryTable[(DryDevice)(i - 7)] = false;
                }
            }
        }

        /// <summary>
        /// Temp13 and Temp4 feed none of the four Is*Fail properties.
        /// </summary>
        public bool IsElectrolyteFail => (bool) DryTable[DryDevice.ELMLvl13] || (bool) DryTable[DryDevice.ELMLvl4];
        public bool IsGroundFaultFail => (bool) DryTable[DryDevice.PosGFM] || (bool) DryTable[DryDevice.NegGFM];
        public bool IsHydrogenGasFail => (bool) DryTable[DryDevice.HGM];
        public bool IsChargerFail => (bool) DryTable[DryDevice.Charger];
        public bool IsFirst { get; set; }

        public string StatusElectrolyte
        {
            get
            {
                // Disabled groups report N/A whatever the table holds; the flags are false until
                // SetEnable runs, so all four statuses read N/A before that.
                if (!EnableElectrolyte) return "N/A";

                return IsElectrolyteFail ? "Fail" : "Pass";
            }
        }
        public string StatusGroundFault
        {
            get
            {
                if (!EnableGroundFault) return "N/A";

                return IsGroundFaultFail ? "Fail" : "Pass";
            }
        }

        public string StatusHydrogenGas
        {
            get
            {
                if (!EnableHydrogenGas) return "N/A";

                return IsHydrogenGasFail ? "Fail" : "Pass";
            }
        }
        public string StatusCharger
        {
            get
            {
                if (!EnableChargerail) return "N/A";

                return IsChargerFail ? "Fail" : "Pass";
            }
        }
    }
}
