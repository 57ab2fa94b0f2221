/*
 * Publishes battery-bank measurements and alarm settings as Modbus TCP input registers. Start
 * opens a listener on port 502, allocates a data store, fills it through InitDataStore and hands
 * it to a slave with unit id 1. The public Update methods later rewrite individual registers as
 * bank data changes. Every write goes through a chain of SetDataStore overloads that scale,
 * convert and place a value at bank index times 1000 plus a register offset, where the bank index
 * is the bank's position in the name-sorted bank list. When the bank count exceeds
 * Definitions.MaxModbusBank, Start and every write return without effect.
 */
using Autofac;
using Modbus.Data;
using Modbus.Device;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Bms.Util;

namespace Pelbenix.Module.Modbus
{
    /// <summary>
    /// Holds the slave and its data store between Start and Stop. Writes made before the first
    /// Start find dataStore null, throw inside the try of the lowest SetDataStore overload and are
    /// silently dropped.
    /// </summary>
    public class ModbusEEPSService : IModbusService
    {
        /// <summary>
        /// Created on each fresh Start with 65535 entries in each table; only its input registers
        /// are written here.
        /// </summary>
        private DataStore dataStore;
        /// <summary>
        /// Null until Start builds it, and null again after Stop; Start uses null to decide between
        /// building a new listener and store or just calling Listen again.
        /// </summary>
        private ModbusSlave modbusSlave;
        private readonly IComponentContext container;
        private BankDbContainer bankDbContainer;
        /// <summary>
        /// Standard Modbus TCP port; the listener binds it on all interfaces.
        /// </summary>
        private readonly int modbusPort = 502;
        /// <summary>
        /// Size of each bank's register block. The bank at sorted position 2 owns offsets 2000 to
        /// 2999, of which the fixed values use 0 to 30 and the per-cell values use 100 to 699.
        /// </summary>
        private readonly ushort bankOffSet = 1000;
        /// <summary>
        /// Highest cell number accepted. Up to 200 cells, the voltage, resistance and temperature
        /// ranges 100–299, 300–499 and 500–699 stay apart.
        /// </summary>
        private readonly int maxCellNumber = 200;

        public ModbusEEPSService()
        {

        }

        public ModbusEEPSService(IComponentContext container) : this()
        {
            this.container = container;
            // The bank list comes from the server-wide context. IsMaxBank and ListBank read it on
            // every call, so added or removed banks take effect on the next write.
            this.bankDbContainer = ServerContext.Instance.BankDbContainer;
        }

        public BankDb ServiceBankDb { get; set; }

        /// <summary>
        /// Register offsets within one bank block. Members from 2 onward count up by one, so
        /// inserting a member shifts every later offset; ExternalAlarms ends at 30. A numeric
        /// suffix matches the factor callers multiply by before writing, e.g. _100 values are
        /// written as value times 100.
        /// </summary>
        private enum Address : int
        {
            Online1Offline0 = 0,
            경보 = 1,
            배터리전체전압_10 = 2,
            배터리전체전류_10,
            배터리주변환경온도_10,
            셀전체전압Avrg_100,
            셀전체전압Max_100,
            셀전체전압Min_100,
            셀전체저항Avrg_1000,
            셀전체저항Max_1000,
            셀전체저항Min_1000,
            셀전체온도Avrg_10,
            셀전체온도Max_10,
            셀전체온도Min_10,
            충전전류감지_10,
            충전전류해제_10,
            방전전류감지_10,
            방전전류해제_10,
            균등충전_10,
            뱅크과전압Over_10,
            뱅크저전압Over_10,
            뱅크과전류Over_10,
            뱅크저전류Over_10,
            셀과전압Over_10,
            셀저전압Over_10,
            셀고온도Over_10,
            셀저온도Over_10,
            내부저항기준_1000,
            내부저항경고,
            내부저항이상,

            ExternalAlarms
        }


        /// <summary>
        /// Converts through int to ushort: fractions are truncated toward zero and negatives wrap
        /// to 16 bits, e.g. -15.0 becomes 65521.
        /// </summary>
        private void SetDataStore(Bank bank , Address address, double value)
        {
            if (IsMaxBank())
            {
                return;
            }

            SetDataStore(bank, address, (ushort)(int)value);
        }

        private void SetDataStore(Bank bank, Address address, ushort value)
        {
            if (IsMaxBank())
            {
                return;
            }
            // Resolves the bank's position in the name-sorted list; a bank not in the container
            // gets no register.
            var index = BankIndex(bank);
            if (index == null)
            {
                return;
            }
            this.SetDataStore(index, address, value);
        }

        /// <summary>
        /// Same conversion as the Bank overload, for callers that already hold the index:
        /// truncation toward zero, then a 16-bit wrap.
        /// </summary>
        private void SetDataStore(ushort? bankIndex, Address address, double value)
        {
            if (IsMaxBank())
            {
                return;
            }

            SetDataStore(bankIndex, address, (ushort)(int)value);
        }

        private void SetDataStore(ushort? bankIndex, Address address, ushort value)
        {
            if (IsMaxBank())
            {
                return;
            }
            // The enum value becomes the offset inside the bank block.
            SetDataStore(bankIndex, (ushort)address, value);
        }

        /// <summary>
        /// Lowest level that every register write reaches. Any exception, including the one from a
        /// null dataStore before Start, is swallowed, so callers never see a failed write.
        /// </summary>
        private void SetDataStore(ushort? bankIndex, ushort address, ushort value)
        {
            if (IsMaxBank())
            {
                return;
            }
            try
            {
                if (bankIndex == null)
                {
                    return;
                }
                // Example: the bank at index 3 writing Address.셀전체전압Max_100 (6) gives 3000 + 6 =
                // 3006.
                var bankAddress = (int)bankIndex.Value * this.bankOffSet;
                var offsetAddress = bankAddress + address;
                // Offsets beyond the collection size are skipped without writing.
                if (this.dataStore.InputRegisters.Count < offsetAddress)
                {

                    return;
                }
                // The value lands one slot above the computed offset, so offset 3006 is stored in
                // element 3007 of InputRegisters.
                this.dataStore.InputRegisters[offsetAddress + 1] = value;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes one cell's three readings; a null reading leaves its register untouched. Cell n
        /// maps to offsets 99+n, 299+n and 499+n; e.g. cell 5 of bank 1 with 2.25 V goes to offset
        /// 1104 as 225.
        /// </summary>
        private void SetCellDataStore(ushort? bankIndex, int cellNumber, double? voltage, double? resistance, double? temperature)
        {
            if (IsMaxBank())
            {
                return;
            }
            try
            {
                // Numbers above 200 would run into the next range, so they are dropped.
                if (cellNumber > this.maxCellNumber)
                {
                    return;
                }

                if (voltage != null)
                {
                    SetDataStore(bankIndex, (ushort)(100 + cellNumber - 1), (ushort)(voltage.Value * 100));
                }

                if (resistance != null)
                {
                    SetDataStore(bankIndex, (ushort)(300 + cellNumber - 1), (ushort)(resistance.Value * 1000));
                }

                if (temperature != null)
                {
                    // Temperature goes through int, so a negative reading wraps, e.g. -5.5 degrees
                    // gives -55, stored as 65481.
                    SetDataStore(bankIndex, (ushort)(500 + cellNumber - 1), (ushort)(int)(temperature.Value * 10));
                }
            }
            catch
            {

            }
        }



        /// <summary>
        /// True when the container holds more banks than Definitions.MaxModbusBank. Each caller
        /// then skips its work entirely, not only for the banks past the limit.
        /// </summary>
        private bool IsMaxBank()
        {
            if (this.bankDbContainer.ToBankArray().Count > Definitions.MaxModbusBank)
            {
                return true;
            }

            return false;

        }


        /// <summary>
        /// Sorting by Name fixes each bank's register block. Adding a bank whose name sorts earlier
        /// moves every later bank to the next block.
        /// </summary>
        private List<Bank> ListBank()
        {
            var list = this.bankDbContainer.ToBankArray();
            list.Sort(delegate (Bank bank, Bank bankN)
            {
                return bank.Name.CompareTo(bankN.Name);
            });

            return list;
        }

        /// <summary>
        /// Linear search by Id over a freshly sorted list, so every write also pays for a sort;
        /// returns null for a bank that is not in the container. The ushort counter matches the
        /// nullable ushort result.
        /// </summary>
        private ushort? BankIndex(Bank bank)
        {
            var list = this.ListBank();
            for (ushort i = 0; i < list.Count; i++)
            {
                if (list[i].Id == bank.Id)
                {
                    return i;
                }
            }

            return null;
        }

        private ushort? BankStartAddress(Bank bank)
        {
            var index = BankIndex(bank);
            if (index == null)
            {
                return null;
            }
            return (ushort)(index.Value * this.bankOffSet);
        }

        /// <summary>
        /// Fills every bank's registers from current bank data. Start calls it before the slave
        /// starts listening, so clients first see filled values.
        /// </summary>
        public void InitDataStore()
        {
            if (IsMaxBank())
            {
                return;
            }
            var list = this.ListBank();

            foreach (var bank in list)
            {
                var bankIndex = this.BankIndex(bank);
                if (bankIndex == null)
                {
                    // A missing index ends the whole pass, not just this bank.
                    return;
                }

                UpdateOnOffline(bank);
                // Each value is scaled by the factor named in its Address suffix before the
                // int-then-ushort conversion; e.g. 53.46 V times 10 is 534.6, stored as 534.
                SetDataStore(bankIndex, Address.배터리전체전압_10, bank.BankDc.Voltage * 10);

                SetDataStore(bankIndex, Address.배터리전체전류_10, bank.BankDc.Current * 10);

                SetDataStore(bankIndex, Address.배터리주변환경온도_10, bank.AmbientTemp.Value * 10);

                SetDataStore(bankIndex, Address.셀전체전압Avrg_100, bank.CellStatistic.CellVolt.Average * 100);
                SetDataStore(bankIndex, Address.셀전체전압Max_100, bank.CellStatistic.CellVolt.High * 100);
                SetDataStore(bankIndex, Address.셀전체전압Min_100, bank.CellStatistic.CellVolt.Low * 100);
                SetDataStore(bankIndex, Address.셀전체저항Avrg_1000, bank.CellStatistic.CellResistance.Average * 1000);
                SetDataStore(bankIndex, Address.셀전체저항Max_1000, bank.CellStatistic.CellResistance.High * 1000);
                SetDataStore(bankIndex, Address.셀전체저항Min_1000, bank.CellStatistic.CellResistance.Low * 1000);
                SetDataStore(bankIndex, Address.셀전체온도Avrg_10, bank.CellStatistic.CellTemp.Average * 10);
                SetDataStore(bankIndex, Address.셀전체온도Max_10, bank.CellStatistic.CellTemp.High * 10);
                SetDataStore(bankIndex, Address.셀전체온도Min_10, bank.CellStatistic.CellTemp.Low * 10);
                SetDataStore(bankIndex, Address.충전전류감지_10, bank.AlarmStandards.Charge.Detect * 10);
                SetDataStore(bankIndex, Address.충전전류해제_10, bank.AlarmStandards.Charge.Release * 10);
                SetDataStore(bankIndex, Address.방전전류감지_10, bank.AlarmStandards.Discharge.Detect * 10);
                SetDataStore(bankIndex, Address.방전전류해제_10, bank.AlarmStandards.Discharge.Release * 10);
                SetDataStore(bankIndex, Address.균등충전_10, bank.AlarmStandards.NeedEqualizingCharge.LowOverLimit * 10);
                SetDataStore(bankIndex, Address.뱅크과전압Over_10, bank.AlarmStandards.DcVoltage.HighOverLimit * 10);
                SetDataStore(bankIndex, Address.뱅크저전압Over_10, bank.AlarmStandards.DcVoltage.LowOverLimit * 10);
                SetDataStore(bankIndex, Address.뱅크과전류Over_10, bank.AlarmStandards.DcCurrent.HighOverLimit * 10);
                SetDataStore(bankIndex, Address.뱅크저전류Over_10, bank.AlarmStandards.DcCurrent.LowOverLimit * 10);
                SetDataStore(bankIndex, Address.셀과전압Over_10, bank.AlarmStandards.CellVoltage.HighOverLimit * 10);
                SetDataStore(bankIndex, Address.셀저전압Over_10, bank.AlarmStandards.CellVoltage.LowOverLimit * 10);
                SetDataStore(bankIndex, Address.셀고온도Over_10, bank.AlarmStandards.CellTemperature.HighOverLimit * 10);
                SetDataStore(bankIndex, Address.셀저온도Over_10, bank.AlarmStandards.CellTemperature.LowOverLimit * 10);
                SetDataStore(bankIndex, Address.내부저항기준_1000, bank.AlarmStandards.CellResistance.ResistRef * 1000);
                // The warn and fail limits have no suffix and are written unscaled, so any
                // fraction is truncated.
                SetDataStore(bankIndex, Address.내부저항경고, bank.AlarmStandards.CellResistance.OhmWarnLimit);
                SetDataStore(bankIndex, Address.내부저항이상, bank.AlarmStandards.CellResistance.OhmFailLimit);
                // Cells are written in parallel; distinct cell numbers target distinct offsets.
                Parallel.ForEach(bank.CellList, r => {
                    SetCellDataStore(bankIndex, r.CellNo, r.Voltage.Value, r.Resistance.Value, r.Temperature.Value);
                });

            }
        }

        /// <summary>
        /// Writes 1 to offset 0 when the monitor state is Online, and 0 for any other state.
        /// </summary>
        private void UpdateOnOffline(Bank bank)
        {
            ushort online = 0;
            if (bank.DeviceInfo.MonitorState == MonitorState.Online)
            {
                online = 1;
            }
            SetDataStore(bank, Address.Online1Offline0, online);
        }

        /// <summary>
        /// Refreshes only offsets 14 and 15 after the charge thresholds change.
        /// </summary>
        public void UpdateAlarmStandardOfCharge(Bank bank)
        {

            if (IsMaxBank())
            {
                return;
            }
            var bankIndex = BankIndex(bank);
            if (bankIndex == null)
            {
                return;
            }
            SetDataStore(bankIndex, Address.충전전류감지_10, bank.AlarmStandards.Charge.Detect * 10);
            SetDataStore(bankIndex, Address.충전전류해제_10, bank.AlarmStandards.Charge.Release * 10);
        }

        /// <summary>
        /// Refreshes only offsets 16 and 17 after the discharge thresholds change.
        /// </summary>
        public void UpdateAlarmStandardOfDisCharge(Bank bank)
        {
            if (IsMaxBank())
            {
                return;
            }
            var bankIndex = BankIndex(bank);
            if (bankIndex == null)
            {
                return;
            }

            SetDataStore(bankIndex, Address.방전전류감지_10, bank.AlarmStandards.Discharge.Detect * 10);
            SetDataStore(bankIndex, Address.방전전류해제_10, bank.AlarmStandards.Discharge.Release * 10);

        }

        /// <summary>
        /// Starting twice is allowed: after the first build, later calls only call Listen again on
        /// the same slave.
        /// </summary>
        public void Start()
        {
            if (this.IsMaxBank())
            {
                return;
            }

            if (this.modbusSlave != null)
            {
                this.modbusSlave.Listen();
                return;
            }

            var listener = new TcpListener(IPAddress.Any, this.modbusPort);
            listener.Start();

            // Each of the four tables gets 65535 entries; only the input registers are filled
            // here.
            this.dataStore = DataStoreFactory.CreateDefaultDataStore(ushort.MaxValue, ushort.MaxValue, ushort.MaxValue, ushort.MaxValue);
            
            // Filled before the slave is created, so the first client request sees current data.
            this.InitDataStore();

            // Unit id 1, on the listener opened above.
            this.modbusSlave = ModbusTcpSlave.CreateTcp(1, listener);
            this.modbusSlave.DataStore = this.dataStore;
            this.modbusSlave.Listen();
        }

        /// <summary>
        /// Disposes the slave and clears the field, so the next Start opens a new listener and
        /// allocates a fresh data store that InitDataStore refills.
        /// </summary>
        public void Stop()
        {
            if (this.modbusSlave == null)
            {
                return;
            }

            this.modbusSlave.Dispose();
            this.modbusSlave = null;
        }

        /// <summary>
        /// Builds the alarm bitmask from the bank's alarm counters, saves it on the bank's
        /// AlarmStandards and writes it to offset 1.
        /// </summary>
        public void UpdateAlarmData(Bank bank)
        {
            if (IsMaxBank())
            {
                return;
            }
            var bankIndex = BankIndex(bank);
            if (bankIndex == null)
            {
                return;
            }

            // Reset first, so bits from an earlier call do not persist after an alarm clears.
            bank.AlarmStandards.ModAlarmStateFail = 0x0000;

            // Each block clears its bit (and bit 15) with the mask, then adds the bit; because the
            // bit is already cleared, the addition cannot carry. Bits 0 to 4 cover cell voltage
            // high/low, cell temperature high/low and cell resistance. Bit 5 is never set. Bits 6
            // to 9 cover bank voltage high/low and bank current high/low.
            if (bank.AlarmSummary.CellVolt.NumOfHighOver > 0)
            {
                bank.AlarmStandards.ModAlarmStateFail &= 0x7FFE;
                bank.AlarmStandards.ModAlarmStateFail += 0x0001;
            }

            if (bank.AlarmSummary.CellVolt.NumOfLowOver > 0)
            {
                bank.AlarmStandards.ModAlarmStateFail &= 0x7FFD;
                bank.AlarmStandards.ModAlarmStateFail += 0x0002;
            }

            if (bank.AlarmSummary.CellTemp.NumOfHighOver > 0)
            {
                bank.AlarmStandards.ModAlarmStateFail &= 0x7FFB;
                bank.AlarmStandards.ModAlarmStateFail += 0x0004;
            }

            if (bank.AlarmSummary.CellTemp.NumOfLowOver > 0)
            {
                bank.AlarmStandards.ModAlarmStateFail &= 0x7FF7;
                bank.AlarmStandards.ModAlarmStateFail += 0x0008;
            }

            if (bank.AlarmSummary.CellResistance.NumOfOver > 0)
            {
                bank.AlarmStandards.ModAlarmStateFail &= 0x7FEF;
                bank.AlarmStandards.ModAlarmStateFail += 0x0010;
            }

            if (bank.AlarmSummary.DcVoltage.NumOfHighOver > 0)
            {

                bank.AlarmStandards.ModAlarmStateFail &= 0x7FBF;
                bank.AlarmStandards.ModAlarmStateFail += 0x0040;
            }

            if (bank.AlarmSummary.DcVoltage.NumOfLowOver > 0)
            {
                bank.AlarmStandards.ModAlarmStateFail &= 0x7F7F;
                bank.AlarmStandards.ModAlarmStateFail += 0x0080;
            }

            if (bank.AlarmSummary.DcCurrent.NumOfHighOver > 0)
            {
                bank.AlarmStandards.ModAlarmStateFail &= 0x7EFF;
                bank.AlarmStandards.ModAlarmStateFail += 0x0100;
            }

            // Example: with only cell voltage high and this case active, the value is 0x0001 +
            // 0x0200 = 0x0201, i.e. 513.
            if (bank.AlarmSummary.DcCurrent.NumOfLowOver > 0)
            {
                bank.AlarmStandards.ModAlarmStateFail &= 0x7DFF;

                bank.AlarmStandards.ModAlarmStateFail += 0x0200;
            }


            SetDataStore(bankIndex, Address.경보, bank.AlarmStandards.ModAlarmStateFail);
        }

        /// <summary>
        /// Rewrites the register matching the changed threshold type; a type not listed in the
        /// switch writes nothing.
        /// </summary>
        public void UpdateAlarmRef(int type, Bank bank)
        {
            if (IsMaxBank())
            {
                return;
            }
            var bankIndex = BankIndex(bank);
            if (bankIndex == null)
            {
                return;
            }
            switch (type)
            {
                case AlarmRefType.ALARM_VOLT_HIGH:
                    SetDataStore(bankIndex, Address.셀과전압Over_10, bank.AlarmStandards.CellVoltage.HighOverLimit * 10);
                    break;
                case AlarmRefType.ALARM_VOLT_LOW:
                    SetDataStore(bankIndex, Address.셀저전압Over_10, bank.AlarmStandards.CellVoltage.LowOverLimit * 10);
                    break;
                case AlarmRefType.ALARM_TEMP_HIGH:
                    SetDataStore(bankIndex, Address.셀고온도Over_10, bank.AlarmStandards.CellTemperature.HighOverLimit * 10);
                    break;
                case AlarmRefType.ALARM_TEMP_LOW:
                    SetDataStore(bankIndex, Address.셀저온도Over_10, bank.AlarmStandards.CellTemperature.LowOverLimit * 10);
                    break;
                // Writes the fail and warn limits but not the reference value; UpdateCellReg_Ref
                // writes all three.
                case AlarmRefType.CELL_RESISTANCE:

                    SetDataStore(bankIndex, Address.내부저항이상, bank.AlarmStandards.CellResistance.OhmFailLimit);
                    SetDataStore(bankIndex, Address.내부저항경고, bank.AlarmStandards.CellResistance.OhmWarnLimit);
                    break;
                case AlarmRefType.FLOAT_VOLT_HIGH:
                    SetDataStore(bankIndex, Address.뱅크과전압Over_10, bank.AlarmStandards.DcVoltage.HighOverLimit * 10);
                    break;
                case AlarmRefType.FLOAT_VOLT_LOW:
                    SetDataStore(bankIndex, Address.뱅크저전압Over_10, bank.AlarmStandards.DcVoltage.LowOverLimit * 10);
                    break;
                case AlarmRefType.FLOAT_CURR_HIGH:
                    SetDataStore(bankIndex, Address.뱅크과전류Over_10, bank.AlarmStandards.DcCurrent.HighOverLimit * 10);
                    break;
                case AlarmRefType.FLOAT_CURR_LOW:
                    SetDataStore(bankIndex, Address.뱅크저전류Over_10, bank.AlarmStandards.DcCurrent.LowOverLimit * 10);
                    break;

            }
        }

        public void UpdateAmbientTemp()
        {

        }

        /// <summary>
        /// Refreshes offsets 8 to 10 with the cell resistance statistics times 1000.
        /// </summary>
        public void UpdateCellRegStatistic(Bank bank)
        {
            if (IsMaxBank())
            {
                return;
            }
            var bankIndex = BankIndex(bank);
            if (bankIndex == null)
            {
                return;
            }
            SetDataStore(bankIndex, Address.셀전체저항Avrg_1000, bank.CellStatistic.CellResistance.Average * 1000);
            SetDataStore(bankIndex, Address.셀전체저항Max_1000, bank.CellStatistic.CellResistance.High * 1000);
            SetDataStore(bankIndex, Address.셀전체저항Min_1000, bank.CellStatistic.CellResistance.Low * 1000);
        }

        /// <summary>
        /// Writes the reference times 1000 to offset 27, and the warn and fail limits unscaled to
        /// offsets 28 and 29.
        /// </summary>
        public void UpdateCellReg_Ref(Bank bank)
        {
            if (IsMaxBank())
            {
                return;
            }
            var bankIndex = BankIndex(bank);
            if (bankIndex == null)
            {
                return;
            }

            SetDataStore(bankIndex, Address.내부저항기준_1000, bank.AlarmStandards.CellResistance.ResistRef * 1000);
            SetDataStore(bankIndex, Address.내부저항경고, bank.AlarmStandards.CellResistance.OhmWarnLimit);
            SetDataStore(bankIndex, Address.내부저항이상, bank.AlarmStandards.CellResistance.OhmFailLimit);
        }

        public void UpdateCellResistance(int cellNo)
        {

        }

        public void UpdateCellTemperature(int cellNo)
        {

        }

        public void UpdateCellVolt(int cellNo)
        {

        }

        /// <summary>
        /// Offsets 11 to 13 hold the temperature statistics times 10.
        /// </summary>
        public void UpdateCellTempStatistic(Bank bank)
        {
            if (IsMaxBank())
            {
                return;
            }
            var bankIndex = BankIndex(bank);
            if (bankIndex == null)
            {
                return;
            }

            SetDataStore(bankIndex, Address.셀전체온도Avrg_10, bank.CellStatistic.CellTemp.Average * 10);
            SetDataStore(bankIndex, Address.셀전체온도Max_10, bank.CellStatistic.CellTemp.High * 10);
            SetDataStore(bankIndex, Address.셀전체온도Min_10, bank.CellStatistic.CellTemp.Low * 10);

        }

        /// <summary>
        /// Offsets 5 to 7 hold the voltage statistics times 100.
        /// </summary>
        public void UpdateCellVoltStatistic(Bank bank)
        {
            if (IsMaxBank())
            {
                return;
            }
            var bankIndex = BankIndex(bank);
            if (bankIndex == null)
            {
                return;
            }

            SetDataStore(bankIndex, Address.셀전체전압Avrg_100, bank.CellStatistic.CellVolt.Average * 100);
            SetDataStore(bankIndex, Address.셀전체전압Max_100, bank.CellStatistic.CellVolt.High * 100);
            SetDataStore(bankIndex, Address.셀전체전압Min_100, bank.CellStatistic.CellVolt.Low * 100);

        }

        public void UpdateDcCurrent()
        {

        }

        /// <summary>
        /// Also refreshes the online flag, so a DC update keeps offset 0 current as well.
        /// </summary>
        public void UpdateDcData(Bank bank)
        {
            if (IsMaxBank())
            {
                return;
            }
            var bankIndex = BankIndex(bank);
            if (bankIndex == null)
            {
                return;
            }

            UpdateOnOffline(bank);
            SetDataStore(bankIndex, Address.배터리전체전압_10, bank.BankDc.Voltage * 10);
            SetDataStore(bankIndex, Address.배터리전체전류_10, bank.BankDc.Current * 10);
        }

        public void UpdateDcVoltage()
        {

        }

        /// <summary>
        /// Writes only the online flag at offset 0; the index check skips banks that are not in the
        /// container.
        /// </summary>
        public void UpdateNetState(Bank bank)
        {
            if (IsMaxBank())
            {
                return;
            }
            var bankIndex = BankIndex(bank);
            if (bankIndex == null)
            {
                return;
            }
            UpdateOnOffline(bank);
        }

        public void UpdateTotalAlarm()
        {

        }

        /// <summary>
        /// Per-cell update: null readings leave their registers as they were, and exceptions are
        /// swallowed here as in SetCellDataStore.
        /// </summary>
        public void UpdateCellValue(Bank bank, int cellNumber, double? voltage, double? resistance, double? temperature)
        {
            if (IsMaxBank())
            {
                return;
            }
            try
            {
                var bankIndex = BankIndex(bank);
                if (bankIndex == null)
                {
                    return;
                }

                this.SetCellDataStore(bankIndex, cellNumber, voltage, resistance, temperature);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Offset 4 holds the ambient temperature times 10.
        /// </summary>
        public void UpdateAmbientTemp(Bank bank)
        {
            if (IsMaxBank())
            {
                return;
            }
            var bankIndex = BankIndex(bank);
            if (bankIndex == null)
            {
                return;
            }
            SetDataStore(bankIndex, Address.배터리주변환경온도_10, bank.AmbientTemp.Value * 10);
        }


        /// <summary>
        /// Packs eight dry-contact states into offset 30.
        /// </summary>
        public void UpdateExternalData(Bank bank)
        {
            if (IsMaxBank())
            {
                return;
            }
            var bankIndex = BankIndex(bank);
            if (bankIndex == null)
            {
                return;
            }
            // Array order sets bit order: ELMLvl13 is bit 0 and Charger is bit 7.
            var externalAlarms = new BitArray(
                new bool[]
                {
                    GetExternalAlarm(DryIo.DryDevice.ELMLvl13),
                    GetExternalAlarm(DryIo.DryDevice.ELMLvl4),
                    GetExternalAlarm(DryIo.DryDevice.Temp13),
                    GetExternalAlarm(DryIo.DryDevice.Temp4),
                    GetExternalAlarm(DryIo.DryDevice.PosGFM),
                    GetExternalAlarm(DryIo.DryDevice.NegGFM),
                    GetExternalAlarm(DryIo.DryDevice.HGM),
                    GetExternalAlarm(DryIo.DryDevice.Charger),
                });
            var array = new int[1];
            // CopyTo packs the bits into the int, low bit first; e.g. Temp13 and Charger set give
            // 4 + 128 = 132.
            externalAlarms.CopyTo(array, 0);
            var val = array[0];

            // The int goes through the double overload, so at most 255 reaches the register.
            SetDataStore(bankIndex, Address.ExternalAlarms, val);

            // Reads the bank's DryTable entry for the device; any value that Convert.ToBoolean
            // turns into true marks the alarm as set.
            bool GetExternalAlarm(DryIo.DryDevice dryDevice)
            {
                return Convert.ToBoolean(bank.DryIo.DryTable[dryDevice]);
            }

        }

    }
}
