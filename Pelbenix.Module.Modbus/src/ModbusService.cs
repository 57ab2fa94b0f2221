/*
 * Publishes battery bank data as Modbus TCP holding registers and applies alarm thresholds that a
 * Modbus master writes back. Start opens a TCP slave with unit id 1 over a 65535-entry data store,
 * and InitDataStore fills it with one 50-register block per bank, ordered by bank name. The
 * Update* methods locate a bank's block by re-sorting the bank list and rewrite single registers
 * as bank values change, all ending in SetValue. A Write Multiple Registers request aimed at a
 * block's remote reference address is decoded into the shared WriteMultipleReg buffer, then
 * UpdateAlarm_Reference_Input turns each register into a threshold on the bank, echoes it into the
 * block and stores it in the bank database. A second, flat register map at low addresses is fed
 * from the single ServiceBankDb.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Pelbenix.Bms.Domain;
using Modbus.Device;
using Modbus.Data;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Time;
using System.Runtime.CompilerServices;
using NLog;
using Autofac;
namespace Pelbenix.Module.Modbus
{
    /// <summary>
    /// Holds the slave, its register store and the buffer of the last decoded write, so Start must
    /// run before any update can land in a register. Every per-bank method recomputes the bank's
    /// block from the bank's position in a name-sorted list, which keeps them consistent only while
    /// all of them sort the same way.
    /// </summary>
    public class ModbusService : IModbusService
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created by the first Start and cleared by Stop; a non-null value lets Start just resume
        /// listening.
        /// </summary>
        private ModbusSlave _modbusSlave;
        /// <summary>
        /// Register store shared by the slave and SetValue; while it is null, SetValue discards
        /// every write.
        /// </summary>
        private DataStore _dataStore;

        /// <summary>
        /// Taken from the ServerContext singleton when the object is built, and used by every
        /// method to list banks and look up bank databases.
        /// </summary>
        private BankDbContainer bankDbContainer = ServerContext.Instance.BankDbContainer;
        /// <summary>
        /// Filled by Modbus_Request_Event and read by UpdateAlarm_Reference_Input, so that method
        /// needs a write request to have been decoded first; slot n-1 holds the value for item RSn.
        /// </summary>
        private short[] WriteMultipleReg;
        /// <summary>
        /// Guard used throughout: when the container holds more than 60 banks, the per-bank methods
        /// return without writing any register.
        /// </summary>
        private int maxModbusCount = 60;


        private readonly IComponentContext _container;
        #region Modbus Memory Address
        /// <summary>
        /// Bank k's block starts at 31801 + 50k. Offset 0 holds the online flag, offset 1 the alarm
        /// bit word, offsets 4 to 15 the summary items SM01 to SM12, and offsets 20 to 29 the alarm
        /// references AR01 to AR10. For example, bank 2's block starts at 31901 and its AR01 sits
        /// at 31921.
        /// </summary>
        private ushort NetAlarmAddr = 31801;
        private ushort AlarmDataDefaultAddr = 31802;
        private ushort SummaryDefaultAddr = 31805;
        private ushort AlarmReferenceAddr = 31821;
        /// <summary>
        /// A write request is accepted only when its start address is 31830 + 50k. This is also
        /// where AR10 of block k sits, so a request starting there also covers the AR10 register.
        /// </summary>
        private ushort RemoteAlarmReferenceAddr = 31830;
        /// <summary>
        /// Only the first 40 blocks are searched when matching a write request, so banks past the
        /// fortieth cannot take thresholds over Modbus even though up to 60 get registers.
        /// </summary>
        private int MAX_MODBUS_IF_BANK = 40;
        private int Max_SummaryNumbers = 12;
        private int Max_AlarmNumbers = 10;
        #endregion
        #region ConformaAddress
        /// <summary>
        /// These two addresses are SummaryDefaultAddr + 9 and + 10, the same registers
        /// InitDataStore fills with SM10 and SM11, so UpdateDcData and the summary loop write the
        /// same places.
        /// </summary>
        private ushort DcvDefaultAddr = 31814;
        private ushort DccDefaultAddr = 31815;
        #endregion
        public ModbusOption Option { get; private set; }
        public BankDb ServiceBankDb { get; set; }
        public bool CheckInputRegister { get; set; }

        /// <summary>
        /// Leaves _container null, as does the option constructor; AlarmRefUpdateApply resolves
        /// through _container, so only the IComponentContext constructor supports it.
        /// </summary>
        public ModbusService()
        {
            Option = new ModbusOption();
        }
        public ModbusService(IComponentContext container)
        {
            Option = new ModbusOption();
            _container = container;
        }
        public ModbusService(ModbusOption option)
        {
            Option = option;
        }

        /// <summary>
        /// Members are numbered 0 to 9 in the same order as the alarm reference items AR01 to AR10.
        /// </summary>
        public enum AlarmType
        {
            CellHigh_Volt = 0, CellLow_Volt, CellHigh_Temp, CellLow_Temp, CellHigh_Reg, CellLow_Reg,
            DCVHigh, DCVLow, DCCHigh, DCCLow
        }
        /// <summary>
        /// On a second call, while the slave still exists, it only calls Listen again and keeps the
        /// current store and registers.
        /// </summary>
        public void Start()
        {
            if (_modbusSlave != null)
            {
                _modbusSlave.Listen();
                return;
            }
            // Binds every local interface on Option.Port and starts accepting before the slave is
            // built, so the port is held even if a later step throws.
            TcpListener masterTcpListener = new TcpListener(IPAddress.Any, Option.Port);
            masterTcpListener.Start();

            // Sizes the coils, discrete inputs, holding registers and input registers at 65535
            // entries each, enough for the 31801+ blocks and the low-address map.
            _dataStore = DataStoreFactory.CreateDefaultDataStore(65535, 65535, 65535, 65535);
            // The store must exist before this call, because SetValue drops writes while
            // _dataStore is null.
            InitDataStore();

            // Unit id 1 is served; the store is attached and the request handler subscribed before
            // Listen, so the first request already sees the filled registers and raises the event.
            _modbusSlave = ModbusTcpSlave.CreateTcp(1, masterTcpListener);
            _modbusSlave.DataStore = _dataStore;
            _modbusSlave.ModbusSlaveRequestReceived += Modbus_Request_Event;
            _modbusSlave.Listen();

        }
        /// <summary>
        /// Lays out every bank's block once at start-up. Banks are sorted by name, and the k-th
        /// bank gets offset 50k. For example, the third bank (k = 2) gets its flag at 31901, alarm
        /// word 31902, summary 31905 to 31916 and references 31921 to 31930. It does not check the
        /// bank count itself, but each writer it calls returns when there are more than 60 banks.
        /// </summary>
        public void InitDataStore()
        {
            ushort _offset_count = 0;
            List<Bank> bankList = this.bankDbContainer.ToBankArray();

            // Sorting by Name fixes each bank's block; adding or renaming a bank shifts the blocks
            // of every bank sorted after it. A null Name would make CompareTo throw.
            bankList.Sort(delegate (Bank bank, Bank bankm)
            {
                return bank.Name.CompareTo(bankm.Name);
            });

            foreach (Bank bank in bankList)
            {
                UpdateSummary_Data((ushort)(NetAlarmAddr + _offset_count), "SM14", bank);
                ushort _alarm_data_address = (ushort)(AlarmDataDefaultAddr + _offset_count);
                ushort _alarm_summary_address = (ushort)(SummaryDefaultAddr + _offset_count);
                ushort _alarm_reference_address = (ushort)(AlarmReferenceAddr + _offset_count);
                // All ten alarm items are written to the same register, because each one sets its
                // own bit of the bank's alarm word and stores the whole word. AD11, which clears
                // the word, is not part of this loop.
                for (int i = 0; i < Max_AlarmNumbers; i++)
                {
                    UpdateAlarm_Data(_alarm_data_address, "AD" + String.Format("{0:D2}", i + 1), bank);
                }
                // The loop counter is the register address itself, and the item number is derived
                // from it. For example, address 31807 in the first block gives 31807 - 31805 + 1 =
                // 3, which is SM03. SM13 is outside the 12 items and is not written.
                for (int i = _alarm_summary_address; i < _alarm_summary_address + Max_SummaryNumbers; i++)
                {
                    UpdateSummary_Data((ushort)(i), "SM" + String.Format("{0:D2}", i - _alarm_summary_address + 1), bank);
                }
                // Fills the ten reference registers AR01 to AR10 from the bank's current
                // thresholds; AR06 has no branch in UpdateAlarm_Reference and stays 0.
                for (int i = _alarm_reference_address; i < _alarm_reference_address + Max_AlarmNumbers; i++)
                {
                    UpdateAlarm_Reference((ushort)(i), "AR" + String.Format("{0:D2}", i - _alarm_reference_address + 1), bank);
                }


                // The fixed 50-register stride must match the index * 50 used by every Update*
                // method and the request handler.
                _offset_count += 50;


            }//for each


        }
        /// <summary>
        /// Refreshes only the online flag at offset 0 of the bank's block. The bank's position
        /// comes from counting, with ==, how many name-sorted banks come before it. If the bank is
        /// not in the list, the index ends at the list count, which is the block just past the last
        /// bank.
        /// </summary>
        public void UpdateNetState(Bank bank)
        {
            List<Bank> bankList = this.bankDbContainer.ToBankArray();

            if (bankList.Count > maxModbusCount)
            {
                return;
            }

            bankList.Sort(delegate (Bank BankA, Bank BankB)
            {
                return BankA.Name.CompareTo(BankB.Name);
            });

            int index = 0;

            foreach (Bank bank1 in bankList)
            {
                if (bank1 == bank)
                {
                    break;
                }
                else
                {
                    index++;
                }
            }

            UpdateSummary_Data((ushort)(NetAlarmAddr + index * 50), "SM14", bank);
        }
        /// <summary>
        /// Runs for each request the slave receives and reacts only to function 0x10 (Write
        /// Multiple Registers). It maps the start address to a bank block, copies the register
        /// values into WriteMultipleReg and applies one RS item per written register. Requests for
        /// other functions, for an unknown start address or for a block with no bank are left alone
        /// here.
        /// </summary>
        private void Modbus_Request_Event(object sender, ModbusSlaveRequestEventArgs e)
        {
            List<Bank> bankList = this.bankDbContainer.ToBankArray();

            if (bankList.Count > maxModbusCount)
            {
                return;
            }

            byte[] ReceivedMessage = e.Message.MessageFrame;
            byte function = e.Message.FunctionCode;
            // Function 0x10 is Write Multiple Registers; reads and single-register writes return
            // here.
            if (function != 0x10)
            {
                return;
            }

            // In the frame, bytes 2-3 hold the start address and bytes 4-5 the register count,
            // both big-endian. Swapping each pair lets BitConverter read them on a little-endian
            // host. For example, bytes 0x7C 0x56 give 0x7C56 = 31830.
            byte[] src_ary = new byte[2];
            byte[] src_aryNumber = new byte[2];
            src_ary[0] = ReceivedMessage[3];
            src_ary[1] = ReceivedMessage[2];
            src_aryNumber[0] = ReceivedMessage[5];
            src_aryNumber[1] = ReceivedMessage[4];

            UInt16 value = BitConverter.ToUInt16(src_ary, 0);
            UInt16 number = BitConverter.ToUInt16(src_aryNumber, 0);

            Console.WriteLine(function.ToString() + "," + value.ToString() + "," + number.ToString());


            int index = 0;

            // Finds k with start address == 31830 + 50k. For example, 31880 gives k = 1. With no
            // match the loop ends at 40 and the next check returns.
            for (index = 0; index < MAX_MODBUS_IF_BANK; index++)
            {
                if (value == (RemoteAlarmReferenceAddr + index * 50))
                {
                    break;
                }
            }

            Console.WriteLine("Loop={0}, StartAddress ={1}, RemoteAlarmRef={2}", index, value, RemoteAlarmReferenceAddr + index * 50);

            if (index >= MAX_MODBUS_IF_BANK)
            {
                return;
            }

            // A new 100-entry buffer replaces the previous one on every accepted request, so
            // values from an earlier write never carry over.
            WriteMultipleReg = new short[100];
            // Data starts at frame byte 7, after the unit id, function code, address, count and
            // the byte-count byte. Two bytes make one register, and at most 100 are copied. For
            // example, a 27-byte frame gives (27 - 7) / 2 = 10 registers.
            int registerCount = Math.Min((ReceivedMessage.Length - 7) / 2, WriteMultipleReg.Length);
            for (int index_1 = 0; index_1 < registerCount; index_1++)
            {
                // Builds each register big-endian, high byte first. For example, bytes 0x01 0x2C
                // give 0x012C = 300. Values above 32767 become negative in the short buffer.
                WriteMultipleReg[index_1] = ReceivedMessage[2 * index_1 + 7];
                WriteMultipleReg[index_1] <<= 8;
                WriteMultipleReg[index_1] += ReceivedMessage[2 * index_1 + 8];
            }

            // Echoes go to the AR01 to AR10 registers of the matched block, 31821 + 50k, not to
            // the addresses the master wrote.
            ushort _alarm_reference_address = (ushort)(AlarmReferenceAddr + 50 * index);

            bankList.Sort(delegate (Bank BankA, Bank BankB)
            {
                return BankA.Name.CompareTo(BankB.Name);
            });

            Bank[] bankArrayList = bankList.ToArray();

            // A start address can match a block k for which no bank exists, for example k = 5 with
            // only three banks; such writes are dropped.
            if (index >= bankArrayList.Length)
            {
                return;
            }

            // Walks the written register addresses and names them RS01, RS02, and so on from their
            // distance to the start. For example, start 31830 with count 3 applies RS01 to RS03 to
            // the first bank. Counts above 10 produce RS11 and beyond, which match no case.
            for (int i = value + 1; i < value + number + 1; i++)
            {
                UpdateAlarm_Reference_Input((ushort)(i), "RS" + String.Format("{0:D2}", i - value), bankArrayList[index], _alarm_reference_address);
            }
        }
        /// <summary>
        /// Only for BCU and FA200 devices. It fetches the bank database mapped to the device id and
        /// slot 1, then passes every cell's current voltage, resistance and temperature back
        /// through SetCellValue unchanged. The ServerContext is resolved from _container, so this
        /// needs the IComponentContext constructor.
        /// </summary>
        private void AlarmRefUpdateApply(Bank bank)
        {
            if (bankDbContainer.ToBankArray().Count > maxModbusCount)
            {
                return;
            }

            if ((bank.DeviceInfo.DeviceType == DeviceType.BCU) || (bank.DeviceInfo.DeviceType == DeviceType.FA200))
            {
                ServerContext serverContext = _container.Resolve<ServerContext>();

                BankDb bankDb;
                DateTime timestamp = new DateTime();

                serverContext.DeviceToBankMap.TryGet(bank.DeviceInfo.Id, 1, out bankDb);
                // The timestamp is default(DateTime), and it is passed to ToCellList as is.
                List<Cell> cellList = bankDb.ToCellList(timestamp);
                foreach (var cell in cellList)
                {
                    // New Voltage, Resistance and Temperature objects are built, each carrying
                    // only the cell's present Value.
                    bankDb.SetCellValue(cell.CellNo, new Voltage() { Value = cell.Voltage.Value }, new Resistance() { Value = cell.Resistance.Value }, new Temperature() { Value = cell.Temperature.Value });
                }

            }
        }

        /// <summary>
        /// Applies one remotely written threshold to a bank. Item RSn reads slot n-1 of
        /// WriteMultipleReg, which is filled by Modbus_Request_Event, so it needs a decoded write
        /// first. Most items divide by 10, set the warning and over limits to the same value, stamp
        /// the time and assign the standard back to the bank. They then echo the value into ARn at
        /// HoldingReg_Addr + n - 1 and store it through the bank database when one is found. The
        /// Address argument is not read.
        /// </summary>
        public void UpdateAlarm_Reference_Input(ushort Address, string ItemId, Bank bank, ushort HoldingReg_Addr)
        {
            if (bankDbContainer.ToBankArray().Count > maxModbusCount)
            {
                return;
            }

            // The standards are read into locals, changed, then assigned back to
            // bank.AlarmStandards, so the bank sees the change whether these are value or
            // reference types.
            AlarmStandards alarmStandards = bank.AlarmStandards;
            HighLowAlarmStandard dcVoltStandards = alarmStandards.DcVoltage;
            HighLowAlarmStandard dcCurrentStandards = alarmStandards.DcCurrent;
            HighLowAlarmStandard cellVoltStandards = alarmStandards.CellVoltage;
            HighLowAlarmStandard cellTempStandards = alarmStandards.CellTemperature;
            ResistanceAlarmStandard cellResStandards = alarmStandards.CellResistance;
            double warning;
            int Resistwarning;

            BankDb bankDb = null;

            switch (ItemId)
            {
                case "RS01":
                    Console.WriteLine("셀 전압 High 경고 설정값: {0},{1},{2}", WriteMultipleReg[0], WriteMultipleReg[1], WriteMultipleReg[2]);
                    // The register holds tenths. For example, 36 becomes 3.6 for both limits, and
                    // UpdateAlarm_Reference writes 3.6 * 10 = 36 back into AR01.
                    warning = (double)WriteMultipleReg[0] / 10.0;
                    cellVoltStandards.HighWarningLimit = warning;
                    cellVoltStandards.HighOverLimit = warning;
                    cellVoltStandards.Timestamp = TimeConvert.UnixTimestampFromDateTime(DateTime.Now);
                    bank.AlarmStandards.CellVoltage = cellVoltStandards;        //실시간 변경
                    // Writes the new limit to the AR register first, then AlarmRefUpdateApply
                    // passes the cells through again, and only then is the bank database updated.
                    UpdateAlarm_Reference(HoldingReg_Addr, "AR01", bank);
                    this.AlarmRefUpdateApply(bank);


                    //DB변경
                    if (bankDbContainer.TryGetBankDb(bank.Id, out bankDb))
                    {
                        bankDb.SetAlarmStandardOfCellVoltage(cellVoltStandards);
                    }

                    break;

                case "RS02":
                    Console.WriteLine("셀 전압 Low  경고 설정값{0}");
                    // Reads slot 1, which the master filled only if it wrote at least two
                    // registers starting at the block's remote address.
                    warning = (double)WriteMultipleReg[1] / 10.0;
                    cellVoltStandards.LowWarningLimit = warning;
                    cellVoltStandards.LowOverLimit = warning;
                    cellVoltStandards.Timestamp = TimeConvert.UnixTimestampFromDateTime(DateTime.Now);
                    bank.AlarmStandards.CellVoltage = cellVoltStandards;
                    UpdateAlarm_Reference((ushort)(HoldingReg_Addr + 1), "AR02", bank);
                    this.AlarmRefUpdateApply(bank);

                    if (bankDbContainer.TryGetBankDb(bank.Id, out bankDb))
                    {
                        bankDb.SetAlarmStandardOfCellVoltage(cellVoltStandards);
                    }
                    break;

                case "RS03":
                    Console.WriteLine("셀 온도 High 경고 설정값");
                    // Temperature limits use the same tenths scale. For example, 450 becomes 45.0.
                    warning = (double)WriteMultipleReg[2] / 10.0;
                    cellTempStandards.HighWarningLimit = warning;
                    cellTempStandards.HighOverLimit = warning;
                    cellTempStandards.Timestamp = TimeConvert.UnixTimestampFromDateTime(DateTime.Now);
                    bank.AlarmStandards.CellTemperature = cellTempStandards;
                    UpdateAlarm_Reference((ushort)(HoldingReg_Addr + 2), "AR03", bank);
                    this.AlarmRefUpdateApply(bank);

                    if (bankDbContainer.TryGetBankDb(bank.Id, out bankDb))
                    {
                        bankDb.SetAlarmStandardOfCellTemp(cellTempStandards);
                    }
                    break;

                case "RS04":
                    Console.WriteLine("셀 온도 LOW 경고 설정값");
                    warning = (double)WriteMultipleReg[3] / 10.0;
                    cellTempStandards.LowWarningLimit = warning;
                    cellTempStandards.LowOverLimit = warning;
                    cellTempStandards.Timestamp = TimeConvert.UnixTimestampFromDateTime(DateTime.Now);
                    bank.AlarmStandards.CellTemperature = cellTempStandards;
                    UpdateAlarm_Reference((ushort)(HoldingReg_Addr + 3), "AR04", bank);
                    this.AlarmRefUpdateApply(bank);

                    if (bankDbContainer.TryGetBankDb(bank.Id, out bankDb))
                    {
                        bankDb.SetAlarmStandardOfCellTemp(cellTempStandards);
                    }
                    break;

                case "RS05":
                    Console.WriteLine("셀 저항 HIGH 경고 설정값");

                    // Resistance is taken as a whole number with no division, and AR05 echoes it
                    // unscaled, so 850 in stays 850 out.
                    Resistwarning = WriteMultipleReg[4];

                    cellResStandards.OhmWarnLimit = Resistwarning;
                    cellResStandards.OhmFailLimit = Resistwarning;
                    cellResStandards.Timestamp = TimeConvert.UnixTimestampFromDateTime(DateTime.Now);
                    bank.AlarmStandards.CellResistance = cellResStandards;
                    UpdateAlarm_Reference((ushort)(HoldingReg_Addr + 4), "AR05", bank);
                    this.AlarmRefUpdateApply(bank);

                    //DB변경
                    if (bankDbContainer.TryGetBankDb(bank.Id, out bankDb))
                    {
                        bankDb.SetAlarmStandardOfCellResistance(cellResStandards);
                    }
                    break;

                // Only logs; slot 5 is not read and no limit changes, matching the empty AR06
                // branch.
                case "RS06":
                    Console.WriteLine("셀 저항 LOW 경고 설정값");
                    break;

                // RS07 to RS10 change DC voltage and current limits without calling
                // AlarmRefUpdateApply, unlike the cell items.
                case "RS07":
                    Console.WriteLine("배터리 전체 전압 HIGH 경고 설정값");
                    warning = (double)WriteMultipleReg[6] / 10.0;
                    dcVoltStandards.HighWarningLimit = warning;
                    dcVoltStandards.HighOverLimit = warning;
                    dcVoltStandards.Timestamp = TimeConvert.UnixTimestampFromDateTime(DateTime.Now);
                    bank.AlarmStandards.DcVoltage = dcVoltStandards;
                    UpdateAlarm_Reference((ushort)(HoldingReg_Addr + 6), "AR07", bank);

                    //DB변경
                    if (bankDbContainer.TryGetBankDb(bank.Id, out bankDb))
                    {
                        bankDb.SetAlarmStandardOfDcVoltage(dcVoltStandards);
                    }
                    break;

                case "RS08":
                    Console.WriteLine("배터리 전체 전압 LOW 경고 설정값 ");
                    warning = (double)WriteMultipleReg[7] / 10.0;
                    dcVoltStandards.LowWarningLimit = warning;
                    dcVoltStandards.LowOverLimit = warning;
                    dcVoltStandards.Timestamp = TimeConvert.UnixTimestampFromDateTime(DateTime.Now);

                    //BankDb조회
                    if (bankDbContainer.TryGetBankDb(bank.Id, out bankDb))
                    {
                        bank.AlarmStandards.DcVoltage = dcVoltStandards;
                    }
                    UpdateAlarm_Reference((ushort)(HoldingReg_Addr + 7), "AR08", bank);

                    //DB변경
                    if (bankDbContainer.TryGetBankDb(bank.Id, out bankDb))
                    {
                        bankDb.SetAlarmStandardOfDcVoltage(dcVoltStandards);
                    }
                    break;

                // Same tenths scaling for current. For example, register 1500 gives 150.0.
                case "RS09":
                    Console.WriteLine("배터리 전체전류 경보 HIGH 경고 설정값 ");
                    warning = (double)WriteMultipleReg[8] / 10.0;
                    dcCurrentStandards.HighWarningLimit = warning;
                    dcCurrentStandards.HighOverLimit = warning;
                    dcCurrentStandards.Timestamp = TimeConvert.UnixTimestampFromDateTime(DateTime.Now);
                    bank.AlarmStandards.DcCurrent = dcCurrentStandards;
                    UpdateAlarm_Reference((ushort)(HoldingReg_Addr + 8), "AR09", bank);

                    //DB변경
                    if (bankDbContainer.TryGetBankDb(bank.Id, out bankDb))
                    {
                        bankDb.SetAlarmStandardOfDcCurrent(dcCurrentStandards);
                    }
                    break;

                case "RS10":
                    Console.WriteLine("배터리 전체전류 경보 LOW 경고 설정값");
                    warning = (double)WriteMultipleReg[9] / 10.0;
                    dcCurrentStandards.LowWarningLimit = warning;
                    dcCurrentStandards.LowOverLimit = warning;
                    dcCurrentStandards.Timestamp = TimeConvert.UnixTimestampFromDateTime(DateTime.Now);
                    bank.AlarmStandards.DcCurrent = dcCurrentStandards;
                    UpdateAlarm_Reference((ushort)(HoldingReg_Addr + 9), "AR10", bank);

                    //DB변경
                    if (bankDbContainer.TryGetBankDb(bank.Id, out bankDb))
                    {
                        bankDb.SetAlarmStandardOfDcCurrent(dcCurrentStandards);
                    }
                    break;
            }
        }
        /// <summary>
        /// Copies one threshold from the bank into a register, scaled back to the integer form the
        /// master writes. For example, 3.6 * 10 = 36. Fractions left after scaling are truncated by
        /// SetValue's ushort cast. Unknown items and AR06 write nothing.
        /// </summary>
        public void UpdateAlarm_Reference(ushort Address, string ItemId, Bank bank)
        {
            switch (ItemId)
            {
                case "AR01":
                    SetValue(Address, bank.AlarmStandards.CellVoltage.HighOverLimit * 10.0);
                    break;
                case "AR02":
                    SetValue(Address, bank.AlarmStandards.CellVoltage.LowOverLimit * 10.0);
                    break;
                case "AR03":
                    SetValue(Address, bank.AlarmStandards.CellTemperature.HighOverLimit * 10.0);
                    break;
                case "AR04":
                    SetValue(Address, bank.AlarmStandards.CellTemperature.LowOverLimit * 10.0);
                    break;
                case "AR05":
                    // Resistance is not multiplied, so it matches the unscaled value RS05 accepts.
                    SetValue(Address, (double)bank.AlarmStandards.CellResistance.OhmFailLimit);
                    break;
                case "AR06":
                    break;
                case "AR07":
                    SetValue(Address, bank.AlarmStandards.DcVoltage.HighOverLimit * 10.0);
                    break;
                case "AR08":
                    SetValue(Address, bank.AlarmStandards.DcVoltage.LowOverLimit * 10.0);
                    break;
                case "AR09":
                    SetValue(Address, bank.AlarmStandards.DcCurrent.HighOverLimit * 10.0);
                    break;
                case "AR10":
                    SetValue(Address, bank.AlarmStandards.DcCurrent.LowOverLimit * 10.0);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Keeps a per-bank alarm bit word in AlarmStandards.ModAlarmStateFail. Each ADn item whose
        /// alarm count is above 0 sets bit n-1 and writes the whole word to Address, so all items
        /// share one register. AD11 clears the word when the bank state is NORMAL. Items whose
        /// condition is false leave both the word and the register as they are.
        /// </summary>
        public void UpdateAlarm_Data(ushort Address, string ItemId, Bank bank)
        {
            if (bankDbContainer.ToBankArray().Count > maxModbusCount)
            {
                return;
            }

            short value;
            switch (ItemId)
            {
                case "AD01":
                    if (bank.AlarmSummary.CellVolt.NumOfHighOver > 0)
                    {
                        value = bank.AlarmStandards.ModAlarmStateFail;
                        // Clears bit 0 and bit 15, then adds 0x01, so the add cannot carry. For
                        // example, 0x0004 becomes 0x0004 & 0x7FFE = 0x0004, then 0x0005.
                        value &= 0x7FFE;
                        value += 0x01;
                        bank.AlarmStandards.ModAlarmStateFail = value;
                        this.SetValue(Address, bank.AlarmStandards.ModAlarmStateFail);
                    }

                    break;
                case "AD02":
                    if (bank.AlarmSummary.CellVolt.NumOfLowOver > 0)
                    {
                        value = bank.AlarmStandards.ModAlarmStateFail;
                        value &= 0x7FFD;
                        value += 0x02;
                        bank.AlarmStandards.ModAlarmStateFail = value;
                        this.SetValue(Address, bank.AlarmStandards.ModAlarmStateFail);
                    }

                    break;
                case "AD03":
                    if (bank.AlarmSummary.CellTemp.NumOfHighOver > 0)
                    {
                        value = bank.AlarmStandards.ModAlarmStateFail;
                        value &= 0x7FFB;
                        value += 0x04;
                        bank.AlarmStandards.ModAlarmStateFail = value;
                        this.SetValue(Address, bank.AlarmStandards.ModAlarmStateFail);
                    }

                    break;
                case "AD04":
                    if (bank.AlarmSummary.CellTemp.NumOfLowOver > 0)
                    {
                        value = bank.AlarmStandards.ModAlarmStateFail;
                        value &= 0x7FF7;
                        value += 0x08;
                        bank.AlarmStandards.ModAlarmStateFail = value;
                        this.SetValue(Address, bank.AlarmStandards.ModAlarmStateFail);
                    }

                    break;
                // AD05 sets bit 4 (0x10). There is no AD06 case, so bit 5 (0x20) is never set
                // here.
                case "AD05":
                    if (bank.AlarmSummary.CellResistance.NumOfOver > 0)
                    {
                        value = bank.AlarmStandards.ModAlarmStateFail;
                        value &= 0x7FEF;
                        value += 0x10;
                        bank.AlarmStandards.ModAlarmStateFail = value;
                        this.SetValue(Address, bank.AlarmStandards.ModAlarmStateFail);
                    }

                    break;
                case "AD07":
                    if (bank.AlarmSummary.DcVoltage.NumOfHighOver > 0)
                    {
                        value = bank.AlarmStandards.ModAlarmStateFail;
                        value &= 0x7FBF;
                        value += 0x40;
                        bank.AlarmStandards.ModAlarmStateFail = value;
                        this.SetValue(Address, bank.AlarmStandards.ModAlarmStateFail);
                    }

                    break;
                case "AD08":
                    if (bank.AlarmSummary.DcVoltage.NumOfLowOver > 0)
                    {
                        value = bank.AlarmStandards.ModAlarmStateFail;
                        value &= 0x7F7F;
                        value += 0x80;
                        bank.AlarmStandards.ModAlarmStateFail = value;
                        this.SetValue(Address, bank.AlarmStandards.ModAlarmStateFail);
                    }
                    break;
                case "AD09":
                    if (bank.AlarmSummary.DcCurrent.NumOfHighOver > 0)
                    {
                        value = bank.AlarmStandards.ModAlarmStateFail;
                        value &= 0x7EFF;
                        value += 0x100;
                        bank.AlarmStandards.ModAlarmStateFail = value;
                        this.SetValue(Address, bank.AlarmStandards.ModAlarmStateFail);
                    }

                    break;
                case "AD10":
                    if (bank.AlarmSummary.DcCurrent.NumOfLowOver > 0)
                    {
                        value = bank.AlarmStandards.ModAlarmStateFail;
                        value &= 0x7DFF;
                        value += 0x200;
                        bank.AlarmStandards.ModAlarmStateFail = value;
                        this.SetValue(Address, bank.AlarmStandards.ModAlarmStateFail);
                    }

                    break;
                // Only this item writes when nothing is in alarm; when the state is not NORMAL,
                // the word built by AD01 to AD10 stays in the register.
                case "AD11":
                    if (bank.AlarmSummary.State == State.NORMAL)
                    {
                        bank.AlarmStandards.ModAlarmStateFail = 0x00;
                        this.SetValue(Address, bank.AlarmStandards.ModAlarmStateFail);
                    }

                    break;
            }
        }
        /// <summary>
        /// Writes one bank measurement to Address, scaled to an integer register. Cell voltage,
        /// cell temperature, DC voltage, DC current and ambient temperature are multiplied by 10,
        /// and resistance figures by 1000. SM14 writes 1 when the device is online and 0 otherwise.
        /// Unknown items write nothing.
        /// </summary>
        public void UpdateSummary_Data(ushort Address, string ItemId, Bank bank)
        {
            if (bankDbContainer.ToBankArray().Count > maxModbusCount)
            {
                return;
            }

            switch (ItemId)
            {
                case "SM01":
                    SetValue(Address, bank.CellStatistic.CellVolt.High * 10.0);
                    break;
                case "SM02":
                    SetValue(Address, bank.CellStatistic.CellVolt.Average * 10.0);
                    break;
                case "SM03":
                    SetValue(Address, bank.CellStatistic.CellVolt.Low * 10.0);
                    break;
                case "SM04":
                    SetValue(Address, bank.CellStatistic.CellTemp.High * 10.0);
                    break;
                case "SM05":
                    SetValue(Address, bank.CellStatistic.CellTemp.Average * 10.0);
                    break;
                case "SM06":
                    SetValue(Address, bank.CellStatistic.CellTemp.Low * 10.0);
                    break;
                case "SM07":
                    // The factor 1000 keeps three decimals. For example, 0.852 becomes 852.
                    SetValue(Address, bank.CellStatistic.CellResistance.High * 1000.0);
                    break;
                case "SM08":
                    SetValue(Address, bank.CellStatistic.CellResistance.Average * 1000.0);
                    break;
                case "SM09":
                    SetValue(Address, bank.CellStatistic.CellResistance.Low * 1000.0);
                    break;
                case "SM10":
                    SetValue(Address, bank.BankDc.Voltage * 10.0);
                    break;
                case "SM11":
                    SetValue(Address, bank.BankDc.Current * 10.0);
                    break;
                case "SM12":
                    SetValue(Address, bank.AlarmStandards.CellResistance.ResistRef * 1000.0);
                    break;
                case "SM13":
                    SetValue(Address, bank.AmbientTemp.Value * 10.0);
                    break;
                // Online gives 1; every other MonitorState gives 0.
                case "SM14":
                    if (bank.DeviceInfo.MonitorState == MonitorState.Online)
                    {
                        SetValue(Address, (double)1);
                    }
                    else
                    {
                        SetValue(Address, (double)0);
                    }
                    break;
            }
        }
        /// <summary>
        /// Rebuilds the bank's alarm word from zero. Clearing ModAlarmStateFail first drops bits of
        /// alarms that have ended, then AD01 to AD11 run in order against the same register at
        /// 31802 + 50k.
        /// </summary>
        public void UpdateAlarmData(Bank bank)
        {
            List<Bank> bankList = bankDbContainer.ToBankArray();

            if (bankList.Count > maxModbusCount)
            {
                return;
            }

            bankList.Sort(delegate (Bank BankA, Bank BankB)
            {
                return BankA.Name.CompareTo(BankB.Name);
            });

            int index = 0;

            foreach (Bank bank1 in bankList)
            {
                if (bank1 == bank)
                {
                    break;
                }
                else
                {
                    index++;
                }
            }
            bank.AlarmStandards.ModAlarmStateFail = 0;
            // Max_AlarmNumbers + 1 runs 11 times so AD11 is included. It comes last, so a NORMAL
            // bank ends with 0 written.
            for (int i = 0; i < Max_AlarmNumbers + 1; i++)
            {
                UpdateAlarm_Data((ushort)(AlarmDataDefaultAddr + index * 50), "AD" + String.Format("{0:D2}", i + 1), bank);
            }
        }
        /// <summary>
        /// Refreshes DC voltage (offset 13), DC current (offset 14) and the online flag (offset 0)
        /// in the bank's block. For bank index 1 these are 31864, 31865 and 31851.
        /// </summary>
        public void UpdateDcData(Bank bank)
        {
            List<Bank> bankList = bankDbContainer.ToBankArray();

            if (bankList.Count > maxModbusCount)
            {
                return;
            }

            bankList.Sort(delegate (Bank BankA, Bank BankB)
            {
                return BankA.Name.CompareTo(BankB.Name);
            });

            int index = 0;

            foreach (Bank bank1 in bankList)
            {
                if (bank1 == bank)
                {
                    break;
                }
                else
                {
                    index++;
                }
            }
            UpdateSummary_Data((ushort)(DcvDefaultAddr + index * 50), "SM10", bank);
            UpdateSummary_Data((ushort)(DccDefaultAddr + index * 50), "SM11", bank);
            UpdateSummary_Data((ushort)(NetAlarmAddr + index * 50), "SM14", bank);



        }
        /// <summary>
        /// Writes the highest, average and lowest cell voltage to offsets 4 to 6 of the bank's
        /// block, the same places InitDataStore fills with SM01 to SM03.
        /// </summary>
        public void UpdateCellVoltStatistic(Bank bank)
        {
            List<Bank> bankList = bankDbContainer.ToBankArray();

            if (bankList.Count > maxModbusCount)
            {
                return;
            }

            bankList.Sort(delegate (Bank BankA, Bank BankB)
            {
                return BankA.Name.CompareTo(BankB.Name);
            });

            int index = 0;

            foreach (Bank bank1 in bankList)
            {
                if (bank1 == bank)
                {
                    break;
                }
                else
                {
                    index++;
                }
            }
            UpdateSummary_Data((ushort)(SummaryDefaultAddr + index * 50), "SM01", bank);
            UpdateSummary_Data((ushort)(SummaryDefaultAddr + 1 + index * 50), "SM02", bank);
            UpdateSummary_Data((ushort)(SummaryDefaultAddr + 2 + index * 50), "SM03", bank);
        }
        /// <summary>
        /// Writes the resistance statistics SM07 to SM09 to SummaryDefaultAddr + 6 to + 8, which
        /// are offsets 10 to 12 of the bank's block.
        /// </summary>
        public void UpdateCellRegStatistic(Bank bank)
        {
            List<Bank> bankList = bankDbContainer.ToBankArray();

            if (bankList.Count > maxModbusCount)
            {
                return;
            }

            bankList.Sort(delegate (Bank BankA, Bank BankB)
            {
                return BankA.Name.CompareTo(BankB.Name);
            });

            int index = 0;

            foreach (Bank bank1 in bankList)
            {
                if (bank1 == bank)
                {
                    break;
                }
                else
                {
                    index++;
                }
            }
            UpdateSummary_Data((ushort)(SummaryDefaultAddr + 6 + index * 50), "SM07", bank);
            UpdateSummary_Data((ushort)(SummaryDefaultAddr + 7 + index * 50), "SM08", bank);
            UpdateSummary_Data((ushort)(SummaryDefaultAddr + 8 + index * 50), "SM09", bank);
        }
        /// <summary>
        /// Writes the temperature statistics SM04 to SM06 to SummaryDefaultAddr + 3 to + 5, which
        /// are offsets 7 to 9 of the bank's block.
        /// </summary>
        public void UpdateCellTempStatistic(Bank bank)
        {
            List<Bank> bankList = bankDbContainer.ToBankArray();

            if (bankList.Count > maxModbusCount)
            {
                return;
            }

            bankList.Sort(delegate (Bank BankA, Bank BankB)
            {
                return BankA.Name.CompareTo(BankB.Name);
            });

            int index = 0;

            foreach (Bank bank1 in bankList)
            {
                if (bank1 == bank)
                {
                    break;
                }
                else
                {
                    index++;
                }
            }
            UpdateSummary_Data((ushort)(SummaryDefaultAddr + 3 + index * 50), "SM04", bank);
            UpdateSummary_Data((ushort)(SummaryDefaultAddr + 4 + index * 50), "SM05", bank);
            UpdateSummary_Data((ushort)(SummaryDefaultAddr + 5 + index * 50), "SM06", bank);
        }
        /// <summary>
        /// Refreshes SM12, the resistance reference scaled by 1000, at SummaryDefaultAddr + 11,
        /// offset 15 of the bank's block.
        /// </summary>
        public void UpdateCellReg_Ref(Bank bank)
        {
            List<Bank> bankList = bankDbContainer.ToBankArray();

            if (bankList.Count > maxModbusCount)
            {
                return;
            }

            bankList.Sort(delegate (Bank BankA, Bank BankB)
            {
                return BankA.Name.CompareTo(BankB.Name);
            });

            int index = 0;

            foreach (Bank bank1 in bankList)
            {
                if (bank1 == bank)
                {
                    break;
                }
                else
                {
                    index++;
                }
            }

            UpdateSummary_Data((ushort)(SummaryDefaultAddr + 11 + index * 50), "SM12", bank);
        }
        /// <summary>
        /// Refreshes one AR register, chosen by type, at AlarmReferenceAddr + slot + 50 * index,
        /// where slot 0 to 9 follows AR01 to AR10. The 0x05 branch reaches AR06, which writes
        /// nothing. Unmatched types do nothing.
        /// </summary>
        public void UpdateAlarmRef(int type, Bank bank)
        {
            List<Bank> bankList = bankDbContainer.ToBankArray();

            if (bankList.Count > maxModbusCount)
            {
                return;
            }

            bankList.Sort(delegate (Bank BankA, Bank BankB)
            {
                return BankA.Name.CompareTo(BankB.Name);
            });

            int index = 0;

            foreach (Bank bank1 in bankList)
            {
                if (bank1 == bank)
                {
                    break;
                }
                else
                {
                    index++;
                }
            }

            switch (type)
            {
                case AlarmRefType.ALARM_VOLT_HIGH:
                    UpdateAlarm_Reference((ushort)(AlarmReferenceAddr + index * 50), "AR01", bank);
                    break;
                case AlarmRefType.ALARM_VOLT_LOW:
                    UpdateAlarm_Reference((ushort)(AlarmReferenceAddr + 1 + index * 50), "AR02", bank);
                    break;
                case AlarmRefType.ALARM_TEMP_HIGH:
                    UpdateAlarm_Reference((ushort)(AlarmReferenceAddr + 2 + index * 50), "AR03", bank);
                    break;
                case AlarmRefType.ALARM_TEMP_LOW:
                    UpdateAlarm_Reference((ushort)(AlarmReferenceAddr + 3 + index * 50), "AR04", bank);
                    break;
                case AlarmRefType.CELL_RESISTANCE:
                    UpdateAlarm_Reference((ushort)(AlarmReferenceAddr + 4 + index * 50), "AR05", bank);
                    break;
                case 0x05:
                    UpdateAlarm_Reference((ushort)(AlarmReferenceAddr + 5 + index * 50), "AR06", bank);
                    break;
                case AlarmRefType.FLOAT_VOLT_HIGH:
                    UpdateAlarm_Reference((ushort)(AlarmReferenceAddr + 6 + index * 50), "AR07", bank);
                    break;
                case AlarmRefType.FLOAT_VOLT_LOW:
                    UpdateAlarm_Reference((ushort)(AlarmReferenceAddr + 7 + index * 50), "AR08", bank);
                    break;
                case AlarmRefType.FLOAT_CURR_HIGH:
                    UpdateAlarm_Reference((ushort)(AlarmReferenceAddr + 8 + index * 50), "AR09", bank);
                    break;
                case AlarmRefType.FLOAT_CURR_LOW:
                    UpdateAlarm_Reference((ushort)(AlarmReferenceAddr + 9 + index * 50), "AR10", bank);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Refreshes only AR01 for the bank. Each of the private methods below repeats the
        /// name-sorted index lookup and updates one AR slot, as the matching branch of
        /// UpdateAlarmRef does.
        /// </summary>
        private void UpdateCellVolt_HighAlarmRef(Bank bank)
        {
            List<Bank> bankList = bankDbContainer.ToBankArray();

            if (bankList.Count > maxModbusCount)
            {
                return;
            }

            bankList.Sort(delegate (Bank BankA, Bank BankB)
            {
                return BankA.Name.CompareTo(BankB.Name);
            });

            int index = 0;

            foreach (Bank bank1 in bankList)
            {
                if (bank1 == bank)
                {
                    break;
                }
                else
                {
                    index++;
                }
            }

            UpdateAlarm_Reference((ushort)(AlarmReferenceAddr + index * 50), "AR01", bank);
        }
        private void UpdateCellVolt_LowAlarmRef(Bank bank)
        {
            List<Bank> bankList = bankDbContainer.ToBankArray();

            if (bankList.Count > maxModbusCount)
            {
                return;
            }

            bankList.Sort(delegate (Bank BankA, Bank BankB)
            {
                return BankA.Name.CompareTo(BankB.Name);
            });

            int index = 0;

            foreach (Bank bank1 in bankList)
            {
                if (bank1 == bank)
                {
                    break;
                }
                else
                {
                    index++;
                }
            }

            UpdateAlarm_Reference((ushort)(AlarmReferenceAddr + 1 + index * 50), "AR02", bank);
        }
        private void UpdateCellTemp_HighAlarmRef(Bank bank)
        {
            List<Bank> bankList = bankDbContainer.ToBankArray();

            if (bankList.Count > maxModbusCount)
            {
                return;
            }

            bankList.Sort(delegate (Bank BankA, Bank BankB)
            {
                return BankA.Name.CompareTo(BankB.Name);
            });

            int index = 0;

            foreach (Bank bank1 in bankList)
            {
                if (bank1 == bank)
                {
                    break;
                }
                else
                {
                    index++;
                }
            }

            UpdateAlarm_Reference((ushort)(AlarmReferenceAddr + 2 + index * 50), "AR03", bank);
        }
        private void UpdateCellTemp_LowAlarmRef(Bank bank)
        {
            List<Bank> bankList = bankDbContainer.ToBankArray();

            if (bankList.Count > maxModbusCount)
            {
                return;
            }

            bankList.Sort(delegate (Bank BankA, Bank BankB)
            {
                return BankA.Name.CompareTo(BankB.Name);
            });

            int index = 0;

            foreach (Bank bank1 in bankList)
            {
                if (bank1 == bank)
                {
                    break;
                }
                else
                {
                    index++;
                }
            }

            UpdateAlarm_Reference((ushort)(AlarmReferenceAddr + 3 + index * 50), "AR04", bank);
        }
        private void UpdateCellReg_HighAlarmRef(Bank bank)
        {
            List<Bank> bankList = bankDbContainer.ToBankArray();

            if (bankList.Count > maxModbusCount)
            {
                return;
            }

            bankList.Sort(delegate (Bank BankA, Bank BankB)
            {
                return BankA.Name.CompareTo(BankB.Name);
            });

            int index = 0;

            foreach (Bank bank1 in bankList)
            {
                if (bank1 == bank)
                {
                    break;
                }
                else
                {
                    index++;
                }
            }

            UpdateAlarm_Reference((ushort)(AlarmReferenceAddr + 4 + index * 50), "AR05", bank);

        }
        /// <summary>
        /// Targets AR06, which UpdateAlarm_Reference leaves unwritten, so this changes no register.
        /// </summary>
        private void UpdateCellReg_LowAlarmRef(Bank bank)
        {
            List<Bank> bankList = bankDbContainer.ToBankArray();

            if (bankList.Count > maxModbusCount)
            {
                return;
            }

            bankList.Sort(delegate (Bank BankA, Bank BankB)
            {
                return BankA.Name.CompareTo(BankB.Name);
            });

            int index = 0;

            foreach (Bank bank1 in bankList)
            {
                if (bank1 == bank)
                {
                    break;
                }
                else
                {
                    index++;
                }
            }

            UpdateAlarm_Reference((ushort)(AlarmReferenceAddr + 5 + index * 50), "AR06", bank);
        }
        private void UpdateDcVolt_HighAlarmRef(Bank bank)
        {
            List<Bank> bankList = bankDbContainer.ToBankArray();

            if (bankList.Count > maxModbusCount)
            {
                return;
            }

            bankList.Sort(delegate (Bank BankA, Bank BankB)
            {
                return BankA.Name.CompareTo(BankB.Name);
            });

            int index = 0;

            foreach (Bank bank1 in bankList)
            {
                if (bank1 == bank)
                {
                    break;
                }
                else
                {
                    index++;
                }
            }
            UpdateAlarm_Reference((ushort)(AlarmReferenceAddr + 6 + index * 50), "AR07", bank);
        }
        private void UpdateDcVolt_LowAlarmRef(Bank bank)
        {
            List<Bank> bankList = bankDbContainer.ToBankArray();

            if (bankList.Count > maxModbusCount)
            {
                return;
            }

            bankList.Sort(delegate (Bank BankA, Bank BankB)
            {
                return BankA.Name.CompareTo(BankB.Name);
            });

            int index = 0;

            foreach (Bank bank1 in bankList)
            {
                if (bank1 == bank)
                {
                    break;
                }
                else
                {
                    index++;
                }
            }

            UpdateAlarm_Reference((ushort)(AlarmReferenceAddr + 7 + index * 50), "AR08", bank);
        }
        private void UpdateDcCurr_HighAlarmRef(Bank bank)
        {
            List<Bank> bankList = bankDbContainer.ToBankArray();

            if (bankList.Count > maxModbusCount)
            {
                return;
            }

            bankList.Sort(delegate (Bank BankA, Bank BankB)
            {
                return BankA.Name.CompareTo(BankB.Name);
            });

            int index = 0;

            foreach (Bank bank1 in bankList)
            {
                if (bank1 == bank)
                {
                    break;
                }
                else
                {
                    index++;
                }
            }

            UpdateAlarm_Reference((ushort)(AlarmReferenceAddr + 8 + index * 50), "AR09", bank);
        }
        private void UpdateDcCurr_LowAlarmRef(Bank bank)
        {
            List<Bank> bankList = bankDbContainer.ToBankArray();

            if (bankList.Count > maxModbusCount)
            {
                return;
            }

            bankList.Sort(delegate (Bank BankA, Bank BankB)
            {
                return BankA.Name.CompareTo(BankB.Name);
            });

            int index = 0;

            foreach (Bank bank1 in bankList)
            {
                if (bank1 == bank)
                {
                    break;
                }
                else
                {
                    index++;
                }
            }

            UpdateAlarm_Reference((ushort)(AlarmReferenceAddr + 9 + index * 50), "AR10", bank);

        }
        /// <summary>
        /// Single-bank map at low addresses, fed from ServiceBankDb rather than the name-sorted
        /// blocks. Voltage is written in tenths to address 1. Any exception, including a null
        /// ServiceBankDb, is swallowed, so the register just keeps its old value.
        /// </summary>
        public void UpdateDcVoltage()
        {
            try
            {
                this.SetValue(1, this.ServiceBankDb.BankDc.Voltage * 10.0);
            }
            catch (Exception)
            {
                //ignore
            }
        }
        public void UpdateDcCurrent()
        {
            try
            {
                // Current is written without the ×10 scaling used for voltage, so its fraction is
                // truncated by SetValue.
                SetValue(3, this.ServiceBankDb.BankDc.Current);
            }
            catch (Exception)
            {
                //ignore
            }
        }
        public void UpdateAmbientTemp()
        {
            try
            {
                // Ambient temperature is converted by TempMath.ToFahrenheit before writing to
                // address 5.
                SetValue(5, TempMath.ToFahrenheit(this.ServiceBankDb.AmbientTemp.Value));
            }
            catch (Exception)
            {
                //ignore
            }
        }
        public void UpdateCellVolt(int cellNo)
        {
            try
            {
                // Cells use a stride of 2 from address 7. For example, cell 3 maps to (3 - 1) * 2
                // + 7 = 11, and cell 120 to 245, just below the resistance area at 247.
                int address = ((cellNo - 1) * 2) + 7;
                // First throws when no cell has this number; the catch swallows that and nothing
                // is written.
                Cell cell = this.ServiceBankDb.CellList.First(item => item.CellNo == cellNo);
                if (cell == null) return;
                this.SetValue(address, cell.Voltage.Value);

            }
            catch (Exception)
            {
                //ignore
            }
        }
        public void UpdateCellResistance(int cellNo)
        {
            try
            {
                // Resistance uses the same stride of 2, starting at 247. For example, cell 1 maps
                // to 247 and cell 2 to 249.
                int address = ((cellNo - 1) * 2) + 247;
                Cell cell = this.ServiceBankDb.CellList.First(item => item.CellNo == cellNo);
                if (cell == null) return;
                this.SetValue(address, cell.Resistance.Value);

            }
            catch (Exception)
            {
                //ignore
            }
        }
        public void UpdateCellTemperature(int cellNo)
        {
            try
            {
                // Temperature uses the same stride of 2, starting at 487. For example, cell 1 maps
                // to 487.
                int address = ((cellNo - 1) * 2) + 487;
                Cell cell = this.ServiceBankDb.CellList.First(item => item.CellNo == cellNo);
                if (cell == null) return;

                // Readings at or below -20 are written as 0 instead of being converted to
                // Fahrenheit.
                if (cell.Temperature.Value <= -20)
                {
                    this.SetValue(address, 0);
                }
                else
                {
                    this.SetValue(address, TempMath.ToFahrenheit(cell.Temperature.Value));
                }

            }
            catch (Exception)
            {
                //ignore
            }
        }
        /// <summary>
        /// Writes a single overall alarm flag to address 727. It is 0 only when the bank reports no
        /// bank alarms, its state is NORMAL and the AlarmObserver's bank alarm list is empty; any
        /// other case writes 1.
        /// </summary>
        public void UpdateTotalAlarm()
        {
            try
            {
                if (bankDbContainer.ToBankArray().Count > maxModbusCount)
                {
                    return;
                }

                if (this.ServiceBankDb.AlarmSummary.NumOfBankAlarm == 0 && this.ServiceBankDb.AlarmSummary.State == State.NORMAL && Pelbenix.Bms.AlarmService.AlarmObserver.Instance.BankAlarmDb.Items.Count == 0)
                {
                    this.SetValue(727, 0);
                }
                else
                {
                    this.SetValue(727, 1);
                }

            }
            catch (Exception)
            {
                //ignore
            }

        }
        /// <summary>
        /// Only writer of the register store. The address is shifted by one before it indexes the
        /// holding registers, and the value is cast to ushort, which truncates fractions; for
        /// example, 36.9 is stored as 36. Nothing happens before Start has created the store.
        /// </summary>
        private void SetValue(int i, double value)
        {
            if (_dataStore == null) return;

            this._dataStore.HoldingRegisters[i + 1] = (ushort)value;

        }
        /// <summary>
        /// Disposes the slave and clears it, so the next Start builds a new listener and a new
        /// store instead of resuming.
        /// </summary>
        public void Stop()
        {
            if (_modbusSlave != null)
            {
                _modbusSlave.Dispose();
                _modbusSlave = null;
            }
        }
        /// <summary>
        /// Has an empty body, as do the four methods after it, so calls to them never reach the
        /// register store.
        /// </summary>
        public void UpdateCellValue(Bank bank, int cellNumber, double? voltage, double? resistance, double? temperature)
        {
        }
        public void UpdateAmbientTemp(Bank bank)
        {
        }
        public void UpdateAlarmStandardOfCharge(Bank bank)
        {
        }
        public void UpdateAlarmStandardOfDisCharge(Bank bank)
        {
        }
        public void UpdateExternalData(Bank bank)
        {
        }
    }
}
