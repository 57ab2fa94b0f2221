/*
 * Publishes battery bank measurements, alarm limits, alarm bits and dry-contact states as
 * EasyModbus input registers, with one 1000-register block per bank. A bank's block is chosen by
 * its position in the bank list sorted by name. Every write therefore rebuilds that list and
 * searches it by Id, and adding, removing or renaming a bank moves the blocks of the banks after
 * it. Start fills all registers through InitDataStore before listening, and the public Update
 * methods then rewrite single groups as bank data changes. Every write checks IsMaxBank first and
 * does nothing while the bank count exceeds Definitions.MaxModbusBank.
 */
using Autofac;
using EasyModbus;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Bms.Util;

namespace Pelbenix.Module.Modbus
{
    /// <summary>
    /// Layout of each bank's block: offsets 0 to 30 come from Address, 100 to 299 hold cell
    /// voltages, 300 to 499 cell resistances and 500 to 699 cell temperatures. Each value is stored
    /// one array index past bank index × 1000 + offset.
    /// </summary>
    public class ModbusEEPSService2 : IModbusService
    {
        /// <summary>
        /// Leaves bankDbContainer unset, so any method that reaches IsMaxBank needs an instance
        /// built with the container constructor.
        /// </summary>
        public ModbusEEPSService2() { }                

        public ModbusEEPSService2(IComponentContext container)
        {
            this.container = container;
            // The bank list comes from the server-wide ServerContext instance, not from the
            // injected container.
            this.bankDbContainer = ServerContext.Instance.BankDbContainer;
        }

        private readonly IComponentContext container;
        private BankDbContainer bankDbContainer;
        private readonly int modbusPort = 502;
        /// <summary>
        /// Width of one bank's register block; bank index 2 starts at 2000.
        /// </summary>
        private readonly ushort bankOffSet = 1000;
        /// <summary>
        /// Highest cell number written. With the 100, 300 and 500 bases, 200 cells exactly fill
        /// each 200-register range.
        /// </summary>
        private readonly int maxCellNumber = 200;

        /// <summary>
        /// SetDataStore writes straight into this server's inputRegisters array, whether or not
        /// Start has made it listen.
        /// </summary>
        private ModbusServer modbusServer = new ModbusServer();

        public BankDb ServiceBankDb { get; set; }

        /// <summary>
        /// The declaration order is the register layout, because each member's value is its offset
        /// inside a bank block. Online1Offline0 is 0, 경보 is 1 and ExternalAlarms is 30. Inserting
        /// or reordering members moves every register after that point. The _10, _100 and _1000
        /// suffixes name the factor the value is multiplied by before it is stored.
        /// </summary>
        private enum Address
        {
            /// <summary>
            /// 1 while the bank's device is Online, otherwise 0; written by UpdateOnOffline.
            /// </summary>
            Online1Offline0,
            /// <summary>
            /// Bitmask of active summary alarms built by UpdateAlarmData.
            /// </summary>
            경보,
            배터리전체전압_10,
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
            /// <summary>
            /// Eight dry-contact states packed into bits 0 to 7 by UpdateExternalData.
            /// </summary>
            ExternalAlarms
        }

        /// <summary>
        /// All registers are populated before Listen, so the first client reads current values.
        /// With too many banks the server is never started.
        /// </summary>
        public void Start()
        {
            if (IsMaxBank())
                return;

            InitDataStore();
            modbusServer.Listen();
        }

        public void Stop()
        {
            if (modbusServer == null) return;
            modbusServer.StopListening();
        }

        /// <summary>
        /// Truncates the scaled reading toward zero to int, then keeps the low 16 bits in the
        /// default unchecked context, so a negative value is stored in two's complement: −12.34 V ×
        /// 10 = −123.4 → −123 → 65413.
        /// </summary>
        private void SetDataStore(Bank bank, Address address, double value)
        {
            if (IsMaxBank()) return;
            SetDataStore(bank, address, (ushort)(int)value);
        }

        /// <summary>
        /// Resolves the block index by name order; a bank missing from the container's list is
        /// skipped without a write.
        /// </summary>
        private void SetDataStore(Bank bank, Address address, ushort value)
        {
            if (IsMaxBank())
                return;

            var bankIndex = BankIndex(bank);
            if (bankIndex == null)
                return;

            SetDataStore(bankIndex.Value, address, value);
        }

        /// <summary>
        /// Same truncation as the Bank overload, for callers that have already resolved the index.
        /// </summary>
        private void SetDataStore(ushort? bankIndex, Address address, double value)
        {
            if (IsMaxBank()) return;
            SetDataStore(bankIndex, address, (ushort)(int)value);
        }

        private void SetDataStore(ushort? bankIndex, Address address, ushort value)
        {
            if (IsMaxBank())
                return;

            SetDataStore(bankIndex, (ushort)address, value);
        }

        /// <summary>
        /// Final step for every register write. Bank index 2 with Address.경보 (1) gives 2 × 1000 + 1
        /// = 2001, which is stored at inputRegisters[2002]. The ushort is reinterpreted as short,
        /// so 65413 lands as −123 with the same bits. Any exception, such as an index past the end
        /// of the array, is caught and dropped, leaving the register unchanged while the caller
        /// continues.
        /// </summary>
        private void SetDataStore(ushort? bankIndex, ushort address, ushort value)
        {
            if (IsMaxBank())
                return;

            try
            {
                if (bankIndex == null)
                {
                    return;
                }
                int bankStartAddress = bankIndex.Value * (int)bankOffSet + address;
                modbusServer.inputRegisters[bankStartAddress + 1] = (short)value;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes one cell's readings at base + cellNumber − 1. Cell 1 lands at offsets 100
        /// (voltage ×100), 300 (resistance ×1000) and 500 (temperature ×10), and cell 200 at 299,
        /// 499 and 699. A null reading leaves its register as it was.
        /// </summary>
        private void SetCellDataStore(ushort? bankIndex, int cellNumber, double? voltage, double? resistance, double? temperature)
        {
            if (IsMaxBank())
                return;

            try
            {
                // A higher cell would spill into the next range: the voltage of cell 201 would
                // land on offset 300, the first resistance register.
                if (cellNumber > this.maxCellNumber)
                    return;

                if (voltage != null)
                    SetDataStore(bankIndex, (ushort)(100 + cellNumber - 1), (ushort)(voltage.Value * 100));

                if (resistance != null)
                    SetDataStore(bankIndex, (ushort)(300 + cellNumber - 1), (ushort)(resistance.Value * 1000));

                // Temperature is truncated through int, so a reading of −5.2 becomes −52 and is
                // stored as 65484.
                if (temperature != null)
                    SetDataStore(bankIndex, (ushort)(500 + cellNumber - 1), (ushort)(int)(temperature.Value * 10));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// true: Modbus Bank 수를 초과함.
        /// </summary>
        private bool IsMaxBank()
        {
            // Counts the banks anew on each call, so the limit tracks banks added or removed while
            // running.
            return bankDbContainer.ToBankArray().Count > Definitions.MaxModbusBank;
        }

        /// <summary>
        /// Bank List를 얻어온다. Bank .Name 순으로 오름차순 정렬된 리스트를 반환한다.
        /// </summary>
        /// <returns>bank List</returns>
        private List<Bank> ListBank()
        {
            var bankList = bankDbContainer.ToBankArray();
            Comparison<Bank> comparer = delegate (Bank bank, Bank bankN)
            {
                // string.CompareTo compares with the current culture, so the sort order, and with
                // it each bank's block, follows that culture's collation.
                return bank.Name.CompareTo(bankN.Name);
            };
            bankList.Sort(comparer);
            return bankList;
        }

        /// <summary>
        /// Bank index를 구한다.
        /// </summary>
        private ushort? BankIndex(Bank bank)
        {
            // Rebuilds and sorts the list on each call and matches by Id, so the index is the
            // bank's position in name order. With banks named A, B and C, bank B gets index 1 and
            // its block starts at 1000.
            var bankList = ListBank();
            for (ushort i = 0; i < bankList.Count; i++)
            {
                var bankT = bankList[i];
                if (bankT.Id == bank.Id)
                {
                    return i;
                }
            }

            return null;
        }

        /// <summary>
        /// Bank 시작 주소를 얻어온다.
        /// </summary>
        private ushort? BankStartAddress(Bank bank)
        {
            ushort? bankIndex = BankIndex(bank);
            if (bankIndex == null)
                return null;

            return (ushort)(bankIndex.Value * bankOffSet);
        }

        /// <summary>
        /// Writes every Address register and every cell of each bank in name order. The index is
        /// looked up again per bank, and a lookup miss ends the whole pass instead of skipping that
        /// bank.
        /// </summary>
        public void InitDataStore()
        {
            if (IsMaxBank())
                return;

            var banks = ListBank();
            foreach (var bank in banks)
            {
                var bankIndex = BankIndex(bank);
                if (bankIndex == null)
                    return;

                UpdateOnOffline(bank);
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
                SetDataStore(bankIndex, Address.내부저항경고, bank.AlarmStandards.CellResistance.OhmWarnLimit);
                SetDataStore(bankIndex, Address.내부저항이상, bank.AlarmStandards.CellResistance.OhmFailLimit);

                // Cells are written in parallel. Distinct cell numbers map to distinct registers,
                // so the writes do not collide. Each reading is unwrapped with .Value before
                // SetCellDataStore sees it.
                Parallel.ForEach(bank.CellList, r => SetCellDataStore(bankIndex, r.CellNo, r.Voltage.Value, r.Resistance.Value, r.Temperature.Value));
            }
        }

        /// <summary>
        /// Any MonitorState other than Online is published as 0. The Bank overload of SetDataStore
        /// resolves the index itself.
        /// </summary>
        private void UpdateOnOffline(Bank bank)
        {
            ushort value = 0;
            if (bank.DeviceInfo.MonitorState == MonitorState.Online)
                value = 1;

            SetDataStore(bank, Address.Online1Offline0, value);
        }

        /// <summary>
        /// Refreshes only the two charge-current limits; the rest of the block keeps its last
        /// written values.
        /// </summary>
        public void UpdateAlarmStandardOfCharge(Bank bank)
        {
            if (IsMaxBank())
                return;

            var bankIndex = this.BankIndex(bank);
            if (bankIndex == null)
                return;

            SetDataStore(bankIndex, Address.충전전류감지_10, bank.AlarmStandards.Charge.Detect * 10);
            SetDataStore(bankIndex, Address.충전전류해제_10, bank.AlarmStandards.Charge.Release * 10);
        }

        public void UpdateAlarmStandardOfDisCharge(Bank bank)
        {
            if (IsMaxBank())
                return;

            var bankIndex = this.BankIndex(bank);
            if (bankIndex == null)
                return;

            SetDataStore(bankIndex, Address.방전전류감지_10, bank.AlarmStandards.Discharge.Detect * 10);
            SetDataStore(bankIndex, Address.방전전류해제_10, bank.AlarmStandards.Discharge.Release * 10);
        }

        public void UpdateAlarmData(Bank bank)
        {
            if (IsMaxBank())
                return;

            var bankIndex = this.BankIndex(bank);
            if (bankIndex == null)
                return;

            // The mask is rebuilt from zero on every call, so a cleared alarm drops its bit. The
            // result is also kept on the bank in ModAlarmStateFail.
            bank.AlarmStandards.ModAlarmStateFail = 0;
            if (bank.AlarmSummary.CellVolt.NumOfHighOver > 0)
            {
                // Each block clears its bit and then adds it, which sets exactly that bit. Bits 0
                // to 4 are cell voltage high and low, cell temperature high and low, and cell
                // resistance; bits 6 to 9 are bank voltage high and low and bank current high and
                // low; bit 5 stays 0. Cell voltage high plus bank current low gives 0x0001 +
                // 0x0200 = 0x0201 = 513.
                bank.AlarmStandards.ModAlarmStateFail &= 0x7ffe;
                bank.AlarmStandards.ModAlarmStateFail += 0x0001;
            }

            if (bank.AlarmSummary.CellVolt.NumOfLowOver > 0)
            {
                bank.AlarmStandards.ModAlarmStateFail &= 0x7ffd;
                bank.AlarmStandards.ModAlarmStateFail += 0x0002;
            }

            if (bank.AlarmSummary.CellTemp.NumOfHighOver > 0)
            {
                bank.AlarmStandards.ModAlarmStateFail &= 0x7ffb;
                bank.AlarmStandards.ModAlarmStateFail += 0x0004;
            }

            if (bank.AlarmSummary.CellTemp.NumOfLowOver > 0)
            {
                bank.AlarmStandards.ModAlarmStateFail &= 0x7ff7;
                bank.AlarmStandards.ModAlarmStateFail += 0x0008;
            }

            if (bank.AlarmSummary.CellResistance.NumOfOver > 0)
            {
                bank.AlarmStandards.ModAlarmStateFail &= 0x7fef;
                bank.AlarmStandards.ModAlarmStateFail += 0x0010;
            }

            if (bank.AlarmSummary.DcVoltage.NumOfHighOver > 0)
            {
                bank.AlarmStandards.ModAlarmStateFail &= 0x7fbf;
                bank.AlarmStandards.ModAlarmStateFail += 0x0040;
            }

            if (bank.AlarmSummary.DcVoltage.NumOfLowOver > 0)
            {
                bank.AlarmStandards.ModAlarmStateFail &= 0x7f7f;
                bank.AlarmStandards.ModAlarmStateFail += 0x0080;
            }

            if (bank.AlarmSummary.DcCurrent.NumOfHighOver > 0)
            {
                bank.AlarmStandards.ModAlarmStateFail &= 0x7eff;
                bank.AlarmStandards.ModAlarmStateFail += 0x0100;
            }

            if (bank.AlarmSummary.DcCurrent.NumOfLowOver > 0)
            {
                bank.AlarmStandards.ModAlarmStateFail &= 0x7dff;
                bank.AlarmStandards.ModAlarmStateFail += 0x0200;
            }

            // Published in the 경보 register at offset 1 of the bank's block.
            SetDataStore(bankIndex, Address.경보, (ushort)bank.AlarmStandards.ModAlarmStateFail);
        }

        /// <summary>
        /// 경보 기준 수정값 적용.
        /// </summary>
        public void UpdateAlarmRef(int type, Bank bank)
        {
            if (IsMaxBank())
                return;

            var bankIndex = this.BankIndex(bank);
            if (bankIndex == null)
                return;

            switch (type)
            {
                case AlarmRefType.ALARM_VOLT_HIGH: SetDataStore(bankIndex, Address.셀과전압Over_10, bank.AlarmStandards.CellVoltage.HighOverLimit * 10); break;
                case AlarmRefType.ALARM_VOLT_LOW: SetDataStore(bankIndex, Address.셀저전압Over_10, bank.AlarmStandards.CellVoltage.LowOverLimit * 10); break;
                case AlarmRefType.ALARM_TEMP_HIGH: SetDataStore(bankIndex, Address.셀고온도Over_10, bank.AlarmStandards.CellTemperature.HighOverLimit * 10); break;
                case AlarmRefType.ALARM_TEMP_LOW: SetDataStore(bankIndex, Address.셀저온도Over_10, bank.AlarmStandards.CellTemperature.LowOverLimit * 10); break;
                // The resistance warn and fail limits are ints and are stored without scaling,
                // unlike ResistRef, which is multiplied by 1000.
                case AlarmRefType.CELL_RESISTANCE: SetDataStore(bankIndex, Address.내부저항이상, bank.AlarmStandards.CellResistance.OhmFailLimit);
                        SetDataStore(bankIndex, Address.내부저항경고, bank.AlarmStandards.CellResistance.OhmWarnLimit); break;
                case 5: break;
                case AlarmRefType.FLOAT_VOLT_HIGH: SetDataStore(bankIndex, Address.뱅크과전압Over_10, bank.AlarmStandards.DcVoltage.HighOverLimit * 10); break;
                case AlarmRefType.FLOAT_VOLT_LOW: SetDataStore(bankIndex, Address.뱅크저전압Over_10, bank.AlarmStandards.DcVoltage.LowOverLimit * 10); break;
                case AlarmRefType.FLOAT_CURR_HIGH: SetDataStore(bankIndex, Address.뱅크과전류Over_10, bank.AlarmStandards.DcCurrent.HighOverLimit * 10); break;
                case AlarmRefType.FLOAT_CURR_LOW: SetDataStore(bankIndex, Address.뱅크저전류Over_10, bank.AlarmStandards.DcCurrent.LowOverLimit * 10); break;
            }
        }

        public void UpdateAmbientTemp()
        {
        }

        /// <summary>
        /// Refreshes the three resistance statistics, each scaled by 1000, so 0.0125 is stored as
        /// 12.
        /// </summary>
        public void UpdateCellRegStatistic(Bank bank)
        {
            if (IsMaxBank())
                return;

            var bankIndex = this.BankIndex(bank);
            if (bankIndex == null)
                return;

            SetDataStore(bankIndex, Address.셀전체저항Avrg_1000, bank.CellStatistic.CellResistance.Average * 1000);
            SetDataStore(bankIndex, Address.셀전체저항Max_1000, bank.CellStatistic.CellResistance.High * 1000);
            SetDataStore(bankIndex, Address.셀전체저항Min_1000, bank.CellStatistic.CellResistance.Low * 1000);
        }

        /// <summary>
        /// Writes the reference scaled by 1000 and the warn and fail limits unscaled, matching
        /// InitDataStore.
        /// </summary>
        public void UpdateCellReg_Ref(Bank bank)
        {
            if (IsMaxBank())
                return;

            var bankIndex = this.BankIndex(bank);
            if (bankIndex == null)
                return;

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
        /// Refreshes the three temperature statistics, each scaled by 10.
        /// </summary>
        public void UpdateCellTempStatistic(Bank bank)
        {
            if (IsMaxBank())
                return;

            var bankIndex = this.BankIndex(bank);
            if (bankIndex == null)
                return;

            SetDataStore(bankIndex, Address.셀전체온도Avrg_10, bank.CellStatistic.CellTemp.Average * 10);
            SetDataStore(bankIndex, Address.셀전체온도Max_10, bank.CellStatistic.CellTemp.High * 10);
            SetDataStore(bankIndex, Address.셀전체온도Min_10, bank.CellStatistic.CellTemp.Low * 10);
        }

        /// <summary>
        /// Refreshes the three voltage statistics, each scaled by 100, so 2.23 becomes 223.
        /// </summary>
        public void UpdateCellVoltStatistic(Bank bank)
        {
            if (IsMaxBank())
                return;

            var bankIndex = this.BankIndex(bank);
            if (bankIndex == null)
                return;

            SetDataStore(bankIndex, Address.셀전체전압Avrg_100, bank.CellStatistic.CellVolt.Average * 100);
            SetDataStore(bankIndex, Address.셀전체전압Max_100, bank.CellStatistic.CellVolt.High * 100);
            SetDataStore(bankIndex, Address.셀전체전압Min_100, bank.CellStatistic.CellVolt.Low * 100);
        }

        public void UpdateDcCurrent()
        {
        }

        /// <summary>
        /// Dc 전체 전압/전류를 Modbus Data Store에 저장함.
        /// </summary>
        public void UpdateDcData(Bank bank)
        {
            if (IsMaxBank())
                return;

            var bankIndex = this.BankIndex(bank);
            if (bankIndex == null)
                return;

            UpdateOnOffline(bank);
            SetDataStore(bankIndex, Address.배터리전체전압_10, bank.BankDc.Voltage * 10);
            SetDataStore(bankIndex, Address.배터리전체전류_10, bank.BankDc.Current * 10);
        }

        public void UpdateDcVoltage()
        {
        }

        /// <summary>
        /// on,off 값을 Modbus Data store에 저장함. 
        /// </summary>
        public void UpdateNetState(Bank bank)
        {
            if (IsMaxBank())
                return;

            var bankIndex = this.BankIndex(bank);
            if (bankIndex == null)
                return;

            // The index check above only stops early for a bank outside the list; UpdateOnOffline
            // resolves the index again.
            UpdateOnOffline(bank);
        }

        public void UpdateTotalAlarm()
        {
        }

        /// <summary>
        /// Nullable readings let a caller update one quantity of a cell: passing only a voltage
        /// leaves the resistance and temperature registers untouched.
        /// </summary>
        public void UpdateCellValue(Bank bank, int cellNumber, double? voltage, double? resistance, double? temperature)
        {
            if (IsMaxBank())
                return;

            try
            {
                var bankIndex = this.BankIndex(bank);
                if (bankIndex == null)
                    return;

                SetCellDataStore(bankIndex, cellNumber, voltage, resistance, temperature);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Scaled by 10, so an ambient temperature of 23.5 is stored as 235.
        /// </summary>
        public void UpdateAmbientTemp(Bank bank)
        {
            if (IsMaxBank())
                return;

            var bankIndex = this.BankIndex(bank);
            if (bankIndex == null)
                return;

            SetDataStore(bankIndex, Address.배터리주변환경온도_10, bank.AmbientTemp.Value * 10);
        }

        /// <summary>
        /// 외부 접점 on/off 상태를 Modbus Data Store 에 저장함.
        /// </summary>
        /// <param name="bank">대상 Bank</param>
        public void UpdateExternalData(Bank bank)
        {
            // Looks up the contact's entry in the bank's DryTable by device key and converts it
            // with Convert.ToBoolean.
            bool GetExternalAlarm(DryIo.DryDevice dryDevice)
            {
                return Convert.ToBoolean(bank.DryIo.DryTable[dryDevice]);
            }

            if (IsMaxBank())
                return;

            var bankIndex = this.BankIndex(bank);
            if (bankIndex == null)
                return;

            // Array order is bit order: ELMLvl13 is bit 0 and Charger is bit 7. With only Temp4
            // and Charger set, the packed value is 0x08 + 0x80 = 136.
            BitArray bitArray = new BitArray(new bool[] {GetExternalAlarm(DryIo.DryDevice.ELMLvl13),
                GetExternalAlarm(DryIo.DryDevice.ELMLvl4), 
                GetExternalAlarm(DryIo.DryDevice.Temp13), 
                GetExternalAlarm(DryIo.DryDevice.Temp4),
                GetExternalAlarm(DryIo.DryDevice.PosGFM),
                GetExternalAlarm(DryIo.DryDevice.NegGFM),
                GetExternalAlarm(DryIo.DryDevice.HGM), 
                GetExternalAlarm(DryIo.DryDevice.Charger)});
            // BitArray.CopyTo packs the eight flags into the low bits of one int.
            var bits = new int[1];
            bitArray.CopyTo(bits, 0);

            // The int goes through the double overload, because int converts implicitly to double
            // but not to ushort.
            SetDataStore(bankIndex, Address.ExternalAlarms, bits[0]);
        }
    }
}
