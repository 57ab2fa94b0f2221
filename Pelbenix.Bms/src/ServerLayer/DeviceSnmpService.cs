/*
 * Polls battery-bank monitors over SNMP v1 and writes thresholds and commands back to them with
 * SETs. RequestSnmp runs a loop for one bank: it first loads the device's period, alarm limits and
 * ripple samples, then on each pass calls RequestBank for bank status and DC values and
 * GetCellData for batches of cell readings, storing everything on the BankDb. When the device
 * reports the resistance-measuring status, UpdateHistoryDb reads every cell one by one and saves
 * the values to the database. The device type picks the OID subtree through OidHeader, and each
 * reply is a comma-separated string read by field position. All SETs from every thread share one
 * lock and one static ManualResetEvent, so that GETs wait while any SET is in flight.
 */
namespace Pelbenix.Bms.ServerLayer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using Lextm.SharpSnmpLib;
    using Lextm.SharpSnmpLib.Messaging;
    using Pelbenix.Bms.DataAccessLayer;
    using Pelbenix.Bms.Domain;
    using Pelbenix.Bms.Util;

    /// <summary>
    /// Every member is static, so the lock, the event and the batch sizes are shared by all bank
    /// loops in the process.
    /// </summary>
    public class DeviceSnmpService
    {
        /// <summary>
        /// Number of cell OIDs asked for in one GET during normal polling, chosen per device type
        /// in RequestSnmp. For example, an IPQMS unit with 10 channels is read in batches of 4, 4
        /// and 2 cells.
        /// </summary>
        private static int requestIpqmsNumberOfCells = 4, requestBdsNumberOfCells = 4, requestBms3gNumberOfCells = 1, requestBqms12l = 1;

        /// <summary>
        /// Starts signaled so that GETs pass straight through. SetSnmp resets it for the length of
        /// a SET and signals it again in its finally block, and GetSnmp waits on it before sending.
        /// It is process-wide, so a SET to one device holds back GETs to every device.
        /// </summary>
        private static ManualResetEvent manualResetEvent = new ManualResetEvent(true);

        /// <summary>
        /// Lets only one SET run at a time across all devices and threads, so one SET cannot signal
        /// the event while another is still in progress.
        /// </summary>
        private static readonly object setLock = new object();

        /// <summary>
        /// Single-OID GET that checks the offline state. It returns the text of the first variable
        /// in the reply, or null when GetSnmp returns null or an empty list. Callers that split the
        /// result must handle null themselves.
        /// </summary>
        private static string GetSnmp(DeviceInfo deviceInfo, string oid)
        {
            var results = GetSnmp(deviceInfo, new List<string> { oid });

            if (results == null || results.Count == 0)
            {
                return null;
            }

            return results.First().Data.ToString();
        }

        /// <summary>
        /// Shortcut that skips the request when the device is already marked Offline.
        /// </summary>
        private static IList<Variable> GetSnmp(DeviceInfo deviceInfo, List<string> oids)
        {
            return GetSnmp(deviceInfo, oids, true);
        }

        /// <summary>
        /// Sends one SNMP v1 GET for all the OIDs to UDP port 161 of the address in LinkInfo, using
        /// the shared community string and a 4000 ms timeout. It returns null, without sending
        /// anything, when checkOffline is set and the device is Offline. On any exception, such as
        /// an unparsable address or a timeout, it waits one second and returns null. Callers
        /// therefore only need to check for null or for too few variables.
        /// </summary>
        private static IList<Variable> GetSnmp(DeviceInfo deviceInfo, List<string> oids, bool checkOffline)
        {
            string tempOids = string.Empty;
            // Builds the log text with the common enterprise prefix stripped, so that only the
            // device-specific part of each OID is logged.
            oids.ForEach(oid => tempOids = tempOids + oid.Replace("1.3.6.1.4.1.33558.", string.Empty) + "  -------  ");

            try
            {
                if (checkOffline && deviceInfo.MonitorState == MonitorState.Offline)
                {
                    return null;
                }

                string ipString = deviceInfo.LinkInfo.Trim();

                List<Variable> listVariable = new List<Variable>();

                oids.ForEach(oid => listVariable.Add(new Variable(new ObjectIdentifier(oid))));

                WriteConsoleLine("get - " + deviceInfo.LinkInfo + " - " + tempOids);

                // Blocks here while a SET to any device is in progress. The Reset in SetSnmp
                // closes this gate and its finally block opens it again.
                manualResetEvent.WaitOne();

                return Messenger.Get(
                    VersionCode.V1,
                    new IPEndPoint(IPAddress.Parse(ipString.Trim()), 161),
                    new OctetString(Definitions.DeviceCommunity),
                    listVariable,
                    4000);
            }
            catch (Exception ex)
            {
                // The one-second pause slows down callers that loop and retry at once after a
                // failed GET.
                Thread.Sleep(1000);
                WriteConsoleLine("DeviceSnmpService.GetSnmp - " + ex.Message + " - " + deviceInfo.LinkInfo + " - " + tempOids);
                return null;
            }
        }

        private static string SetSnmp(DeviceInfo deviceInfo, Variable variable)
        {
            return SetSnmp(deviceInfo, variable, true);
        }

        /// <summary>
        /// Sends one SNMP v1 SET with a 1000 ms timeout while holding setLock, and returns the text
        /// of the first returned variable. It returns null if the device is Offline with
        /// checkOffline set, if the reply is empty, or on any exception. GETs are held back by
        /// resetting the event, and the finally block releases them again on every exit path,
        /// including early returns inside the lock.
        /// </summary>
        private static string SetSnmp(DeviceInfo deviceInfo, Variable variable, bool checkOffline)
        {
            try
            {
                lock (setLock)
                {
                    WriteConsoleLine(string.Format("set - {0} - {1}", deviceInfo.LinkInfo, variable.Id));
                    if (checkOffline && deviceInfo.MonitorState == MonitorState.Offline)
                    {
                        return null;
                    }

                    string ipString = deviceInfo.LinkInfo.Trim();
                    // From this point, new GETs block in GetSnmp. The one-second pause that
                    // follows happens while they are held back, before the SET is sent.
                    manualResetEvent.Reset();
                    Sleep(1000);
                    var results = Messenger.Set(
                        VersionCode.V1,
                        new IPEndPoint(IPAddress.Parse(ipString.Trim()), 161),
                        new OctetString(Definitions.DeviceCommunity),
                        new List<Variable> { variable },
                        1000);

                    if (results == null || results.Count == 0)
                    {
                        return null;
                    }

                    return results.First().Data.ToString();
                }
            }
            catch (Exception ex)
            {
                WriteConsoleLine("DeviceSnmpService.SetSnmp - " + ex.Message);
                return null;
            }
            finally
            {
                // Runs after success, after an early return and after an exception, so GETs are
                // never left blocked.
                manualResetEvent.Set();
            }
        }

        /// <summary>
        /// Maps a device type to its OID subtree under the shared enterprise prefix. Both BMS3G
        /// variants share one subtree. Any other type yields null, which IsSnmpDevice uses to tell
        /// SNMP devices from the rest.
        /// </summary>
        private static string OidHeader(DeviceType deviceType)
        {
            const string BaseOid = "1.3.6.1.4.1.33558.";

            switch (deviceType)
            {
                case DeviceType.IPQMS_SNMP:
                    return BaseOid + "2";
                case DeviceType.BDS_SNMP:
                    return BaseOid + "1";
                case DeviceType.BMS3G_SNMP:
                case DeviceType.BMS3G_SNMP_Ripple:
                    return BaseOid + "11";
                case DeviceType.BQMS12L:
                    return BaseOid + "10";
                default:
                    return null;
            }
        }

        /// <summary>
        /// The types polled here, those with an OID subtree; they take their commands as SETs.
        /// </summary>
        public static bool IsSnmpDevice(DeviceType deviceType) => OidHeader(deviceType) != null;

        /// <summary>
        /// Writes "M" to .2.11.13 without the offline check, so it is sent even when the device is
        /// marked Offline. GetRipple calls it and then waits four seconds before reading the
        /// samples.
        /// </summary>
        public static string SetRipple(DeviceInfo device)
        {
            return SetSnmp(device, new Variable(new ObjectIdentifier(OidHeader(device.DeviceType) + ".2.11.13"), new OctetString("M")), false);
        }

        /// <summary>
        /// Runs only for devices with UseRipple set. It triggers a ripple capture, waits, then
        /// reads OIDs .4.1.81 to .4.1.120 (40 GETs). Each reply holds up to five comma-separated
        /// numbers, stored at slot i*5+j of a 200-slot array; for example, the third value of the
        /// fourth OID goes to slot 3*5+2 = 17. Missing replies, unparsable values and exceptions
        /// leave their slots at 0. The arrays are replaced even if every read failed.
        /// </summary>
        private static void GetRipple(BankDb bankDb)
        {
            if (!bankDb.DeviceInfo.UseRipple)
            {
                return;
            }

            // Pause of 100 ms before each GET, despite the name, since Thread.Sleep takes
            // milliseconds.
            int SleepSecond = 100;

            Thread.Sleep(SleepSecond);
            SetRipple(bankDb.DeviceInfo);
            Thread.Sleep(4000);

            double[] values = new double[200];

            for (int i = 0; i < 40; i++)
            {
                try
                {
                    Thread.Sleep(SleepSecond);
                    // The offline check is skipped so that ripple is read even when the bank was
                    // marked Offline.
                    var results = GetSnmp(bankDb.DeviceInfo, new List<string>() { $"{OidHeader(bankDb.DeviceInfo.DeviceType)}.4.1.{81 + i}" }, false);

                    if (results == null || results.Count == 0 || results[0].Data == null)
                    {
                        continue;
                    }

                    string[] subValues = results[0].Data.ToString().Split(',');

                    int count = subValues.Count();

                    // Caps each OID at five values so that extra fields cannot overwrite the slots
                    // that belong to the next OID.
                    if (count > 5)
                    {
                        count = 5;
                    }

                    for (int j = 0; j < count; j++)
                    {
                        double result = 0d;

                        if (double.TryParse(subValues[j].Trim(), out result))
                        {
                            values[(i * 5) + j] = result;
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteConsoleLine($"GetRipple {i} - {ex.Message}");
                }
            }

            // Slots 0–99 (OIDs 81–100) become the voltage samples and slots 100–199 (OIDs 101–120)
            // the current samples. RequestBank then attaches both arrays to each BankDc it builds.
            bankDb.RippleVoltage = values.Take(100).ToArray();
            bankDb.RippleCurrent = values.Skip(100).ToArray();
        }

        /// <summary>
        /// Reads .2.3 (a status letter) and .4.21 (a timestamp string) as two separate GETs, each
        /// after a 200 ms pause, without the offline check. It returns the pair as [status, time],
        /// or null if either read fails. Skipping the offline check lets RequestBank notice when an
        /// Offline device answers again.
        /// </summary>
        private static List<string> GetBankStatus(DeviceInfo device)
        {
            int SleepSecond = 200;
            Sleep(SleepSecond);
            var results = GetSnmp(device, new List<string>() { OidHeader(device.DeviceType) + ".2.3" }, false);
            if (results == null || results.Count == 0)
            {
                return null;
            }

            Sleep(SleepSecond);
            var results1 = GetSnmp(device, new List<string>() { OidHeader(device.DeviceType) + ".4.21" }, false);
            if (results1 == null || results1.Count == 0)
            {
                return null;
            }
            return new List<string>() { results[0].Data.ToString(), results1[0].Data.ToString() };
        }

        /// <summary>
        /// Reads the period at .2.4.1 and calls bank.SetPeriod only when it differs from
        /// DeviceInfo.Period. Any failure, including a non-numeric reply, is silently ignored and
        /// the stored period stays as it was.
        /// </summary>
        public static void GetPeriod(BankDb bank)
        {
            Sleep(100);
            try
            {
                var results = GetSnmp(bank.DeviceInfo, new List<string>() { OidHeader(bank.DeviceInfo.DeviceType) + ".2.4.1" }, false);
                Sleep(100);
                if (results == null)
                {
                    return;
                }

                // The reply is converted twice: once for the comparison and once for the update.
                if (bank.DeviceInfo.Period != Convert.ToInt32(results[0].Data.ToString()))
                {
                    bank.SetPeriod(Convert.ToInt32(results[0].Data.ToString()));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies the device's alarm thresholds into the bank's alarm standards, calling a setter
        /// only when a value differs. The bank block and the cell block each have their own
        /// try/finally, so a parse failure in one still lets the other run, and each block ends
        /// with a 200 ms pause. The device holds one value per limit, so the warning limit and the
        /// over limit are both set to it.
        /// </summary>
        public static void GetAlarmSetting(BankDb bank)
        {
            int SleepSecond = 200;
            try
            {
                // Bank alarm reply fields in order: DC over-voltage, DC low voltage, DC
                // overcurrent. If there are fewer than three fields, indexing throws and the catch
                // logs it.
                var bankValue = DeviceSnmpService.GetBankAlarmValue(bank.DeviceInfo);

                if (bankValue != null)
                {
                    var alarmStandard = bank.AlarmStandards;
                    string[] values = bankValue.Split(',');
                    double dcOverVoltage = Convert.ToDouble(values[0].Trim());
                    double dcLowVoltage = Convert.ToDouble(values[1].Trim());
                    double dcOvercurrent = Convert.ToDouble(values[2].Trim());

                    if (alarmStandard.DcVoltage.HighOverLimit != dcOverVoltage ||
                        alarmStandard.DcVoltage.HighWarningLimit != dcOverVoltage ||
                        alarmStandard.DcVoltage.LowOverLimit != dcLowVoltage ||
                        alarmStandard.DcVoltage.LowWarningLimit != dcLowVoltage)
                    {
                        bank.SetAlarmStandardOfDcVoltage(new HighLowAlarmStandard()
                        { IsEnable = true, HighOverLimit = dcOverVoltage, HighWarningLimit = dcOverVoltage, LowOverLimit = dcLowVoltage, LowWarningLimit = dcLowVoltage });
                    }

                    if (alarmStandard.DcCurrent.HighOverLimit != dcOvercurrent ||
                        alarmStandard.DcCurrent.HighWarningLimit != dcOvercurrent)
                    {
                        bank.SetAlarmStandardOfDcCurrent(new HighLowAlarmStandard()
                        { IsEnable = true, HighOverLimit = dcOvercurrent, HighWarningLimit = dcOvercurrent, LowOverLimit = -100.0, LowWarningLimit = -100.0 });
                    }
                }
            }
            catch (Exception ex)
            {
                WriteConsoleLine("DeviceSnmpService.RequestBankStatus " + ex.Message);
            }
            finally
            {
                Sleep(SleepSecond);
            }

            try
            {
                var cellValue = DeviceSnmpService.GetCellAlarmValue(bank.DeviceInfo);

                if (cellValue != null)
                {
                    var alarmStandard = bank.AlarmStandards;
                    // Cell alarm reply fields in order: over-voltage, low voltage, resistance
                    // warning, resistance fail, temperature. Fewer than five fields makes indexing
                    // throw into the catch.
                    string[] values = cellValue.Split(',');
                    double cellOverVoltage = Convert.ToDouble(values[0].Trim());
                    double cellLowVoltage = Convert.ToDouble(values[1].Trim());
                    double cellWarningLimit = Convert.ToDouble(values[2].Trim());
                    double cellFailLimit = Convert.ToDouble(values[3].Trim());
                    double cellTemp = Convert.ToDouble(values[4].Trim());

                    if (alarmStandard.CellVoltage.HighOverLimit != cellOverVoltage ||
                        alarmStandard.CellVoltage.HighWarningLimit != cellOverVoltage ||
                        alarmStandard.CellVoltage.LowOverLimit != cellLowVoltage ||
                        alarmStandard.CellVoltage.LowWarningLimit != cellLowVoltage)
                    {
                        bank.SetAlarmStandardOfCellVoltage(new HighLowAlarmStandard()
                        { IsEnable = true, HighOverLimit = cellOverVoltage, HighWarningLimit = cellOverVoltage, LowOverLimit = cellLowVoltage, LowWarningLimit = cellLowVoltage });
                    }

                    if (alarmStandard.CellResistance.OhmFailLimit != cellFailLimit ||
                        alarmStandard.CellResistance.OhmWarnLimit != cellWarningLimit)
                    {
                        // The device reports resistance limits in ohms, while the standard stores
                        // them as a whole percentage of ResistRef. For example, ResistRef 5.0 with
                        // a fail value of 7.5 gives (7.5/5.0)*100 = 150. A ResistRef of zero makes
                        // the division infinite, so Convert.ToInt32 throws and the catch logs it.
                        bank.SetAlarmStandardOfCellResistance(new ResistanceAlarmStandard()
                        { IsEnable = true, ResistRef = bank.AlarmStandards.CellResistance.ResistRef, OhmFailLimit = Convert.ToInt32((cellFailLimit / bank.AlarmStandards.CellResistance.ResistRef) * 100), OhmWarnLimit = Convert.ToInt32((cellWarningLimit / bank.AlarmStandards.CellResistance.ResistRef) * 100) });
                    }

                    if (alarmStandard.CellTemperature.HighOverLimit != cellTemp ||
                        alarmStandard.CellTemperature.HighWarningLimit != cellTemp)
                    {
                        // Only the high temperature limit comes from the device. The low limits
                        // are fixed at -10.0.
                        bank.SetAlarmStandardOfCellTemp(new HighLowAlarmStandard()
                        { IsEnable = true, HighOverLimit = cellTemp, HighWarningLimit = cellTemp, LowOverLimit = -10.0, LowWarningLimit = -10.0 });
                    }
                }
            }
            catch (Exception ex)
            {
                WriteConsoleLine("DeviceSnmpService.RequestBankStatus " + ex.Message);
            }
            finally
            {
                Sleep(SleepSecond);
            }
        }

        /// <summary>
        /// Writes the period as text to .2.4.1, the same OID that GetPeriod reads, with the offline
        /// check applied.
        /// </summary>
        public static string SetPeriod(DeviceInfo device, int period)
        {
            return SetSnmp(device, new Variable(new ObjectIdentifier(OidHeader(device.DeviceType) + ".2.4.1"), new OctetString(period.ToString())));
        }

        /// <summary>
        /// Writes "1" to .2.6 and returns the device's echoed value, or null.
        /// </summary>
        public static string SetReset(DeviceInfo device)
        {
            return SetSnmp(device, new Variable(new ObjectIdentifier(OidHeader(device.DeviceType) + ".2.6"), new OctetString("1")));
        }

        /// <summary>
        /// Writes a status letter to .2.3, the OID that GetBankStatus reads back. STOP sends "T",
        /// MEASURING_RESISTANCE sends "S", and every other state sends "W".
        /// </summary>
        public static string SetStatus(DeviceInfo device, DeviceState state)
        {
            string value = "W";
            switch (state)
            {
                case DeviceState.STOP:
                    value = "T";
                    break;
                case DeviceState.MEASURING_RESISTANCE:
                    value = "S";
                    break;
            }

            return SetSnmp(device, new Variable(new ObjectIdentifier(OidHeader(device.DeviceType) + ".2.3"), new OctetString(value)));
        }

        /// <summary>
        /// IPQMS devices get the limits once per unit, in subtrees .2.11 to .2.(10+NumOfUnit); for
        /// example, NumOfUnit 3 writes under .2.11, .2.12 and .2.13. Other types are written only
        /// under .2.11. Leaf .1.1 takes the high limit and .1.2 the low limit. Every SET includes
        /// SetSnmp's one-second pause, so the IPQMS loop takes about 2 s per unit.
        /// </summary>
        public static void SetDcVolt(DeviceInfo device, HighLowAlarmStandard value)
        {
            try
            {
                if (device.DeviceType == DeviceType.IPQMS_SNMP)
                {
                    for (int i = 11; i < device.NumOfUnit + 11; i++)
                    {
                        SetSnmp(device, new Variable(new ObjectIdentifier($"{OidHeader(device.DeviceType)}.2.{i}.1.1"), new OctetString(value.HighOverLimit.ToString())));
                        SetSnmp(device, new Variable(new ObjectIdentifier($"{OidHeader(device.DeviceType)}.2.{i}.1.2"), new OctetString(value.LowOverLimit.ToString())));
                    }
                }
                else
                {
                    SetSnmp(device, new Variable(new ObjectIdentifier($"{OidHeader(device.DeviceType)}.2.11.1.1"), new OctetString(value.HighOverLimit.ToString())));
                    SetSnmp(device, new Variable(new ObjectIdentifier($"{OidHeader(device.DeviceType)}.2.11.1.2"), new OctetString(value.LowOverLimit.ToString())));
                }
            }
            catch (Exception ex)
            {
                WriteConsoleLine("DeviceSnmpService.SetDcVolt " + ex.Message);
            }
        }

        /// <summary>
        /// Same unit layout as SetDcVolt, but only the high limit is written, to leaf .1.3.
        /// </summary>
        public static void SetDcCurr(DeviceInfo device, HighLowAlarmStandard value)
        {
            try
            {
                if (device.DeviceType == DeviceType.IPQMS_SNMP)
                {
                    for (int i = 11; i < device.NumOfUnit + 11; i++)
                    {
                        SetSnmp(device, new Variable(new ObjectIdentifier($"{OidHeader(device.DeviceType)}.2.{i}.1.3"), new OctetString(value.HighOverLimit.ToString())));
                    }
                }
                else
                {
                    SetSnmp(device, new Variable(new ObjectIdentifier($"{OidHeader(device.DeviceType)}.2.11.1.3"), new OctetString(value.HighOverLimit.ToString())));
                }
            }
            catch (Exception ex)
            {
                WriteConsoleLine("DeviceSnmpService.SetDcCurr " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the high limit to .2.11.1.4 only, with no per-unit loop even for IPQMS devices.
        /// </summary>
        public static void SetAmbientTemp(DeviceInfo device, HighLowAlarmStandard value)
        {
            try
            {
                SetSnmp(device, new Variable(new ObjectIdentifier($"{OidHeader(device.DeviceType)}.2.11.1.4"), new OctetString(value.HighOverLimit.ToString())));
            }
            catch (Exception ex)
            {
                WriteConsoleLine("DeviceSnmpService.SetDcCurr " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the cell temperature high limit to leaf .2.5, once per IPQMS unit or once under
        /// .2.11 for other types.
        /// </summary>
        public static void SetCellTemp(DeviceInfo device, HighLowAlarmStandard value)
        {
            try
            {
                if (device.DeviceType == DeviceType.IPQMS_SNMP)
                {
                    for (int i = 11; i < device.NumOfUnit + 11; i++)
                    {
                        SetSnmp(device, new Variable(new ObjectIdentifier($"{OidHeader(device.DeviceType)}.2.{i}.2.5"), new OctetString(value.HighOverLimit.ToString())));
                    }
                }
                else
                {
                    SetSnmp(device, new Variable(new ObjectIdentifier($"{OidHeader(device.DeviceType)}.2.11.2.5"), new OctetString(value.HighOverLimit.ToString())));
                }
            }
            catch (Exception ex)
            {
                WriteConsoleLine("DeviceSnmpService.SetCellTemp " + ex.Message);
            }
        }

        /// <summary>
        /// Cell voltage limits go to leaf .2.1 (high) and .2.2 (low), using the same unit layout as
        /// the DC setters.
        /// </summary>
        public static void SetCellVolt(DeviceInfo device, HighLowAlarmStandard value)
        {
            try
            {
                if (device.DeviceType == DeviceType.IPQMS_SNMP)
                {
                    for (int i = 11; i < device.NumOfUnit + 11; i++)
                    {
                        SetSnmp(device, new Variable(new ObjectIdentifier($"{OidHeader(device.DeviceType)}.2.{i}.2.1"), new OctetString(value.HighOverLimit.ToString())));
                        SetSnmp(device, new Variable(new ObjectIdentifier($"{OidHeader(device.DeviceType)}.2.{i}.2.2"), new OctetString(value.LowOverLimit.ToString())));
                    }
                }
                else
                {
                    SetSnmp(device, new Variable(new ObjectIdentifier($"{OidHeader(device.DeviceType)}.2.11.2.1"), new OctetString(value.HighOverLimit.ToString())));
                    SetSnmp(device, new Variable(new ObjectIdentifier($"{OidHeader(device.DeviceType)}.2.11.2.2"), new OctetString(value.LowOverLimit.ToString())));
                }
            }
            catch (Exception ex)
            {
                WriteConsoleLine("DeviceSnmpService.SetCellVolt " + ex.Message);
            }
        }

        /// <summary>
        /// Turns the percentage limits back into ohms with two decimals, the inverse of the
        /// conversion in GetAlarmSetting. For example, ResistRef 5.0 with OhmWarnLimit 120 sends
        /// "6.00". Leaf .2.3 takes the warning value and .2.4 the fail value, and a 500 ms pause
        /// comes before each SET on top of SetSnmp's own pause.
        /// </summary>
        public static void SetCellResistance(DeviceInfo device, ResistanceAlarmStandard value)
        {
            try
            {
                if (device.DeviceType == DeviceType.IPQMS_SNMP)
                {
                    for (int i = 11; i < device.NumOfUnit + 11; i++)
                    {
                        DeviceSnmpService.Sleep(500);
                        SetSnmp(device, new Variable(new ObjectIdentifier($"{OidHeader(device.DeviceType)}.2.{i}.2.3"), new OctetString((value.ResistRef * Convert.ToDouble(value.OhmWarnLimit) * 0.01).ToString("0.00"))));
                        DeviceSnmpService.Sleep(500);
                        SetSnmp(device, new Variable(new ObjectIdentifier($"{OidHeader(device.DeviceType)}.2.{i}.2.4"), new OctetString((value.ResistRef * Convert.ToDouble(value.OhmFailLimit) * 0.01).ToString("0.00"))));
                    }
                }
                else
                {
                    DeviceSnmpService.Sleep(500);
                    SetSnmp(device, new Variable(new ObjectIdentifier($"{OidHeader(device.DeviceType)}.2.11.2.3"), new OctetString((value.ResistRef * Convert.ToDouble(value.OhmWarnLimit) * 0.01).ToString("0.00"))));
                    DeviceSnmpService.Sleep(500);
                    SetSnmp(device, new Variable(new ObjectIdentifier($"{OidHeader(device.DeviceType)}.2.11.2.4"), new OctetString((value.ResistRef * Convert.ToDouble(value.OhmFailLimit) * 0.01).ToString("0.00"))));
                }
            }
            catch (Exception ex)
            {
                WriteConsoleLine("DeviceSnmpService.SetCellResistance " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the combined bank alarm string at .2.11.1.10 without the offline check. It returns
        /// null when the GET fails, and the catch also turns an empty reply list into null.
        /// </summary>
        public static string GetBankAlarmValue(DeviceInfo device)
        {
            try
            {
                var results = GetSnmp(device, new List<string>() { OidHeader(device.DeviceType) + ".2.11.1.10" }, false);
                if (results == null)
                {
                    return null;
                }

                return results[0].Data.ToString();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the combined cell alarm string at .2.11.2.10, handling failures the same way as
        /// GetBankAlarmValue.
        /// </summary>
        public static string GetCellAlarmValue(DeviceInfo device)
        {
            try
            {
                var results = GetSnmp(device, new List<string>() { OidHeader(device.DeviceType) + ".2.11.2.10" }, false);
                if (results == null)
                {
                    return null;
                }

                return results[0].Data.ToString();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the bank data string at .4.1.70 with the offline check, so it returns null for a
        /// device marked Offline.
        /// </summary>
        public static string GetBankData(DeviceInfo device)
        {
            return GetSnmp(device, OidHeader(device.DeviceType) + ".4.1.70");
        }

        /// <summary>
        /// Single-cell form of the batch read below. It returns the first string, or null.
        /// </summary>
        public static string GetCellData(DeviceInfo device, int channelNumber, int startCellNumber)
        {
            var results = GetCellData(device, channelNumber, startCellNumber, 1);
            if (results == null || results.Count == 0)
            {
                return null;
            }

            return results.First();
        }

        /// <summary>
        /// Builds consecutive OIDs .4.{channel}.{cell}; for example, channel 2, start 5 and three
        /// cells give .4.2.5, .4.2.6 and .4.2.7. They are fetched in one GET with the offline
        /// check. It returns null if the GET fails or returns fewer variables than asked for;
        /// otherwise it returns the texts in reply order.
        /// </summary>
        public static List<string> GetCellData(DeviceInfo device, int channelNumber, int startCellNumber, int numberOfCells)
        {
            List<string> OIDs = new List<string>();
            for (int i = 0; i < numberOfCells; i++)
            {
                OIDs.Add($"{OidHeader(device.DeviceType)}.4.{channelNumber}.{startCellNumber + i}");
            }

            var results = GetSnmp(device, OIDs);
            if (results == null || results.Count() < numberOfCells)
            {
                return null;
            }

            List<string> retLst = new List<string>();
            foreach (var variable in results)
            {
                retLst.Add(variable.Data.ToString());
            }

            return retLst;
        }

        /// <summary>
        /// Looks up the bank for a proxy id in the device-to-bank map, using key 1 alongside the
        /// proxy id. It returns that bank's DeviceInfo, or null if no entry exists.
        /// </summary>
        public static DeviceInfo DeviceInfoFromProxyId(ServerContext serverContext, Guid proxy)
        {
            BankDb bank = null;
            if (serverContext.DeviceToBankMap.TryGet(proxy, 1, out bank))
            {
                return bank.DeviceInfo;
            }

            return null;
        }

        /// <summary>
        /// Wraps the raw numbers in domain value objects. dbUpdate is passed through: false during
        /// normal polling and true during UpdateHistoryDb's measuring pass.
        /// </summary>
        private static void SetCell(BankDb bank, int cellNumber, double voltage, double resistance, double temp, bool dbUpdate)
        {
            bank.SetCellValue3(cellNumber, new Voltage() { Value = voltage }, new Resistance() { Value = resistance }, new Temperature() { Value = temp }, dbUpdate);
        }

        /// <summary>
        /// Loop for one bank, given its id as an object and unboxed to Guid. Period, alarm limits
        /// and ripple are loaded once, and only if the bank is found at start. The loop then runs
        /// until the bank is no longer in the container. Exceptions inside a pass are logged and
        /// the loop continues.
        /// </summary>
        public static void RequestSnmp(object obankId)
        {
            Guid bankId = (Guid)obankId;
            BankDb bank = null;
            if (ServerContext.Instance.BankDbContainer.TryGetBankDb(bankId, out bank))
            {
                DeviceSnmpService.GetPeriod(bank);
                DeviceSnmpService.GetAlarmSetting(bank);

                Thread.Sleep(100);
                GetRipple(bank);
            }

            Sleep(1000);
            while (true)
            {
                try
                {
                    BankDb currentBank = null;
                    if (ServerContext.Instance.BankDbContainer.TryGetBankDb(bankId, out currentBank))
                    {
                        // This 1.5 s pause starts every pass, including passes cut short by the
                        // continue statements below, so those retries are spaced out too.
                        Sleep(1500);
                        int requestMultiNumberOfcells = 0;
                        switch (currentBank.Bank.DeviceInfo.DeviceType)
                        {
                            case DeviceType.IPQMS_SNMP:
                                requestMultiNumberOfcells = requestIpqmsNumberOfCells;
                                break;
                            case DeviceType.BDS_SNMP:
                                requestMultiNumberOfcells = requestBdsNumberOfCells;
                                break;
                            case DeviceType.BMS3G_SNMP:
                            case DeviceType.BMS3G_SNMP_Ripple:
                                requestMultiNumberOfcells = requestBms3gNumberOfCells;
                                break;
                            case DeviceType.BQMS12L:
                                requestMultiNumberOfcells = requestBqms12l;
                                break;
                            default:
                                // Unknown types fall back to the IPQMS batch size.
                                requestMultiNumberOfcells = requestIpqmsNumberOfCells;
                                break;
                        }

                        if (currentBank.Bank.DeviceChannel == null || currentBank.Bank.DeviceChannel.UnitChannels == null)
                        {
                            continue;
                        }

                        // Running 1-based cell number across all units of the bank. Each batch
                        // adds its size before reading, so cell k of the batch is cellNumber -
                        // batchSize + k. For example, with batches of 4, the first batch moves it
                        // to 5 and fills cells 1–4, and the next moves it to 9 and fills cells
                        // 5–8.
                        int cellNumber = 1;

                        var unitList = currentBank.Bank.DeviceChannel.UnitChannels.OrderBy(r => r.UnitNo).ToList();
                        // One timestamp that groups all discharge log rows written in this pass.
                        var keyTime = DateTime.Now;

                        // With more than one unit, link health is rechecked when the last check
                        // was more than 30 s ago or when the link is already flagged down. Each
                        // unit's .4.{unitNo}.70 is read without the offline check, and a fourth
                        // field other than "0" marks the link down. Units that do not answer do
                        // not count against it.
                        if (unitList.Count > 1)
                        {
                            if (!currentBank.MasterSlaveConnectionCheckTime.HasValue)
                            {
                                currentBank.MasterSlaveConnectionCheckTime = DateTime.Now;
                            }

                            if (!currentBank.IsMasterSlaveOnline ||
                                (DateTime.Now - currentBank.MasterSlaveConnectionCheckTime.Value).TotalSeconds > 30)
                            {
                                currentBank.MasterSlaveConnectionCheckTime = DateTime.Now;
                                bool isMasterSlaveOnline = true;
                                foreach (var unit in unitList)
                                {
                                    var results = GetSnmp(currentBank.DeviceInfo, new List<string>() { $"{OidHeader(currentBank.DeviceInfo.DeviceType)}.4.{unit.UnitNo}.70" }, false);
                                    if (results != null && results.Count > 0)
                                    {
                                        string[] bankValues = results.First().Data.ToString().Split(',');
                                        if (bankValues.Count() >= 4 && bankValues[3].Trim() != "0")
                                        {
                                            isMasterSlaveOnline = false;
                                            break;
                                        }
                                    }
                                }

                                currentBank.IsMasterSlaveOnline = isMasterSlaveOnline;

                                if (isMasterSlaveOnline)
                                {
                                    currentBank.DeviceInfo.MonitorState = MonitorState.Online;
                                }
                                else
                                {
                                    currentBank.DeviceInfo.MonitorState = MonitorState.Offline;
                                    // While the link is down, the bank is marked Offline and cell
                                    // polling is skipped for this pass. Because the flag is down,
                                    // the next pass checks again, so the bank can come back
                                    // Online.
                                    continue;
                                }
                            }
                        }

                        for (int i = 0; i < unitList.Count; i++)
                        {
                            UnitChannel unit = unitList[i];
                            int unitNo = unit.UnitNo;

                            // j is the 0-based start of each batch within the unit, and the
                            // device's cell OIDs are 1-based, hence j + 1 below.
                            for (int j = 0; j < unit.NumOfChannel; j += requestMultiNumberOfcells)
                            {
                                try
                                {
                                    Sleep(150);

                                    // Bank status and DC values are refreshed before every batch.
                                    // This call can also start the long UpdateHistoryDb pass when
                                    // the device reports "s".
                                    RequestBank(currentBank);

                                    Sleep(150);

                                    int numOfrequestedCells = unit.NumOfChannel - j;
                                    if (numOfrequestedCells > requestMultiNumberOfcells)
                                    {
                                        numOfrequestedCells = requestMultiNumberOfcells;
                                    }

                                    // Advanced before the read, so a failed batch still uses up
                                    // its cell numbers and later cells keep their correct
                                    // positions.
                                    cellNumber += numOfrequestedCells;
                                    var cellStatuses = GetCellData(currentBank.DeviceInfo, unitNo, j + 1, numOfrequestedCells);

                                    if (cellStatuses == null)
                                    {
                                        // On a failed batch, those cells keep their previous
                                        // values, and after a one-second pause the next batch is
                                        // tried.
                                        System.Threading.Thread.Sleep(1000);
                                        continue;
                                    }

                                    for (int k = 0; k < cellStatuses.Count; k++)
                                    {
                                        // Each cell reply is read as
                                        // "voltage,resistance[,temperature]".
                                        string[] values = cellStatuses[k].Split(',');
                                        double voltage = Convert.ToDouble(values[0].Trim());

                                        double resistance = 0.0;
                                        // The markers "o/f" and "u/f" are stored as resistance
                                        // 999.999 and 0. Any other text must parse as a number, or
                                        // the batch's catch is reached.
                                        if (values[1].Trim().ToLower() == "o/f")
                                        {
                                            resistance = 999.999;
                                        }
                                        else if (values[1].Trim().ToLower() == "u/f")
                                        {
                                            resistance = 0;
                                        }
                                        else
                                        {
                                            resistance = Convert.ToDouble(values[1].Trim());
                                        }

                                        double temp = 0.0;
                                        int currentCellNumber = cellNumber - numOfrequestedCells + k;

                                        if (currentBank.DeviceInfo.DeviceType == DeviceType.BQMS12L)
                                        {
                                            // Only cells 1–4 get a temperature on BQMS12L: field
                                            // currentCellNumber-1 of a separate read of .4.1.13.
                                            // Other cells, and any failed read, keep 0.
                                            if (currentCellNumber < 5)
                                            {
                                                try
                                                {
                                                    temp = Convert.ToDouble(DeviceSnmpService.GetSnmp(currentBank.DeviceInfo, DeviceSnmpService.OidHeader(currentBank.DeviceInfo.DeviceType) + ".4.1.13").Split(',')[currentCellNumber - 1]);
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (currentBank.DeviceInfo.DeviceType == DeviceType.BMS3G_SNMP ||
                                                currentBank.DeviceInfo.DeviceType == DeviceType.BMS3G_SNMP_Ripple)
                                            {
                                                try
                                                {
                                                    // The BMS3G batch size is one, so the first reply is
                                                    // the current cell's own reply.
                                                    temp = Convert.ToDouble(cellStatuses[0].Split(',')[2]);
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    temp = Convert.ToDouble(values[2].Trim());
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }

                                        // dbUpdate is false here, so normal polling only updates
                                        // the bank in memory.
                                        SetCell(currentBank, currentCellNumber, voltage, resistance, temp, false);

                                        // During a discharge, every polled cell is logged under
                                        // the current DischargeId and keyTime.
                                        if (currentBank.DeviceInfo.IsDischarging)
                                        {
                                            var disChargeLogRepository = ServerContext.Instance.RepositoryContainer.DisLogRepository;

                                            // On the first cell of a new discharge id, a snapshot
                                            // of every known cell is logged first. keyTime is then
                                            // moved forward after a one-second pause, so the
                                            // snapshot and the new readings are stored under
                                            // different keys.
                                            if (!currentBank.LastCellUpdateDischargeId.HasValue || currentBank.LastCellUpdateDischargeId.Value != currentBank.Bank.DischargeId)
                                            {
                                                currentBank.LastCellUpdateDischargeId = currentBank.Bank.DischargeId;

                                                if (currentBank.CellList != null)
                                                {
                                                    foreach (var cell in currentBank.CellList)
                                                    {
                                                        disChargeLogRepository.AddOrUpdate(new LogCell()
                                                        {
                                                            Voltage = cell.Voltage,
                                                            Temperature = cell.Temperature,
                                                            KeyTime = keyTime,
                                                            CellNo = cell.CellNo,
                                                            UpdateTime = DateTime.Now,
                                                            LogId = currentBank.Bank.DischargeId
                                                        });
                                                    }

                                                    System.Threading.Thread.Sleep(1000);
                                                    keyTime = DateTime.Now;
                                                }
                                            }

                                            disChargeLogRepository.AddOrUpdate(new LogCell()
                                            {
                                                Voltage = new Voltage() { Value = voltage },
                                                Temperature = new Temperature() { Value = temp },
                                                KeyTime = keyTime,
                                                CellNo = currentCellNumber,
                                                UpdateTime = DateTime.Now,
                                                LogId = currentBank.Bank.DischargeId
                                            });
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    WriteConsoleLine("DeviceSnmpService.RequestCellStatus " + ex.Message);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The bank was removed from the container, which ends this loop.
                        break;
                    }
                }
                catch (Exception ex)
                {
                    WriteConsoleLine("DeviceSnmpService.RequestCellStatus " + ex.Message);
                }
            }
        }

        private static void RequestBank(BankDb bank)
        {
            RequestBank(bank, false);
        }

        /// <summary>
        /// Two phases, each followed by a 400 ms pause. The first reads the status pair and updates
        /// the online state, the stop timer, the measuring time and the device state. The second
        /// reads the bank data string into BankDc and AmbientTemp. isMeasuring is true only when
        /// UpdateHistoryDb calls this, and it keeps an "s" status from starting that pass again
        /// from inside itself.
        /// </summary>
        private static void RequestBank(BankDb bank, bool isMeasuring)
        {
            int SleepSecond = 400;
            try
            {
                var statuses = GetBankStatus(bank.DeviceInfo);

                if (statuses != null && statuses.Count >= 2)
                {
                    // Any status reply, even after earlier failures, brings the device back Online
                    // and clears the failure count.
                    bank.DeviceInfo.MonitorState = MonitorState.Online;
                    bank.DisConnectionCount = 0;

                    if (statuses[0].ToLower().Trim() == "t")
                    {
                        if (!bank.StopDateTime.HasValue)
                        {
                            // Records when the device was first seen stopped. Any status other
                            // than "t" clears this below.
                            bank.StopDateTime = DateTime.Now;
                        }
                        else if ((DateTime.Now - bank.StopDateTime.Value).TotalMinutes > 720 && !bank.DeviceInfo.IsDischarging)
                        {
                            // If the device has been stopped for more than 720 minutes and is not
                            // discharging, it is told to start measuring. Moving the stop time
                            // forward 10 minutes means that, if it stays stopped, the command is
                            // sent again about 10 minutes later: 721 minutes of elapsed time
                            // becomes 711. The early return skips the rest of the status handling
                            // and the bank data read, but the finally pause still runs.
                            DeviceSnmpService.SetStatus(bank.DeviceInfo, DeviceState.MEASURING_RESISTANCE);
                            bank.StopDateTime = bank.StopDateTime.Value.AddMinutes(10);
                            return;
                        }
                    }
                    else
                    {
                        bank.StopDateTime = null;
                    }

                    // The second status field holds the last measuring time, except on BMS3G and
                    // BQMS12L, which instead get DateTime.Now when "s" is seen outside a measuring
                    // pass.
                    if (bank.DeviceInfo.DeviceType != DeviceType.BMS3G_SNMP && bank.DeviceInfo.DeviceType != DeviceType.BMS3G_SNMP_Ripple && bank.DeviceInfo.DeviceType != DeviceType.BQMS12L)
                    {
                        string dateString = statuses[1];

                        if (dateString == null || dateString.Equals("00-00-00 00:00:00"))
                        {
                            bank.DeviceInfo.LastMeasuringResistanceTime = DateTime.MinValue;
                        }
                        else
                        {
                            try
                            {
                                // Only the first 17 characters are parsed, in the form yy-MM-dd
                                // HH:mm:ss. The all-zero value, a shorter string or an unparsable
                                // string all give DateTime.MinValue.
                                bank.DeviceInfo.LastMeasuringResistanceTime = DateTime.ParseExact(dateString.Substring(0, 17), "yy-MM-dd HH:mm:ss", null);
                            }
                            catch
                            {
                                bank.DeviceInfo.LastMeasuringResistanceTime = DateTime.MinValue;
                            }
                        }
                    }

                    // The device state is left unchanged while discharging.
                    if (!bank.DeviceInfo.IsDischarging)
                    {
                        switch (statuses[0].ToLower().Trim())
                        {
                            case "s":
                                bank.DeviceInfo.DeviceState = DeviceState.MEASURING_RESISTANCE;

                                if (!isMeasuring)
                                {
                                    if (bank.DeviceInfo.DeviceType == DeviceType.BMS3G_SNMP ||
                                        bank.DeviceInfo.DeviceType == DeviceType.BMS3G_SNMP_Ripple ||
                                        bank.DeviceInfo.DeviceType == DeviceType.BQMS12L)
                                    {
                                        bank.DeviceInfo.LastMeasuringResistanceTime = DateTime.Now;
                                    }

                                    // Starts the full measuring pass on this thread. That pass
                                    // calls RequestBank with isMeasuring set, so it cannot start
                                    // itself again.
                                    UpdateHistoryDb(bank);
                                }

                                break;
                            case "t":
                                bank.DeviceInfo.DeviceState = DeviceState.STOP;
                                break;
                            default:
                                bank.DeviceInfo.DeviceState = DeviceState.NORMAL;
                                break;
                        }
                    }
                }
                else
                {
                    // A failed status read waits 2 s and raises the failure count. The count goes
                    // 1, 2, 3, 4, and the fifth failure in a row, seeing 4 > 3, marks the device
                    // Offline. GetBankStatus skips the offline check, so polling goes on and a
                    // later reply brings it back.
                    DeviceSnmpService.Sleep(2000, isMeasuring);
                    if (bank.DisConnectionCount > 3)
                    {
                        bank.DeviceInfo.MonitorState = MonitorState.Offline;
                    }
                    else
                    {
                        bank.DisConnectionCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteConsoleLine("DeviceSnmpService.RequestBankStatus " + ex.Message);
            }
            finally
            {
                Sleep(SleepSecond, isMeasuring);
            }

            try
            {
                if (bank.DeviceInfo.DeviceType == DeviceType.BQMS12L)
                {
                    // BQMS12L bank data needs at least three fields. If the first field is "off",
                    // the voltage comes from the first field of .4.1.14 and the current is 0.
                    // Otherwise fields 1 and 2 give voltage and current. Ambient temperature is
                    // the fourth field of .4.1.13.
                    string strAll = GetBankData(bank.DeviceInfo);

                    if (strAll != null)
                    {
                        string[] values = strAll.Split(',');
                        if (values.Count() >= 3)
                        {
                            if (values[0].Trim().ToLower() == "off")
                            {
                                try
                                {
                                    string[] bankInfo = GetSnmp(bank.DeviceInfo, OidHeader(bank.DeviceInfo.DeviceType) + ".4.1.14").Split(',');
                                    double volt = 0.0;
                                    try
                                    {
                                        volt = Convert.ToDouble(bankInfo[0]);
                                    }
                                    catch
                                    {
                                    }

                                    bank.BankDc = new BankDc() { Voltage = volt, Current = 0.0, Time = DateTime.Now };
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                try
                                {
                                    bank.BankDc = new BankDc() { Voltage = Convert.ToDouble(values[1]), Current = Convert.ToDouble(values[2]), Time = DateTime.Now };
                                }
                                catch
                                {
                                }
                            }

                            try
                            {
                                string[] bankInfo = GetSnmp(bank.DeviceInfo, OidHeader(bank.DeviceInfo.DeviceType) + ".4.1.13").Split(',');
                                bank.AmbientTemp = new AmbientTemp() { Value = Convert.ToDouble(bankInfo[3]), Time = DateTime.Now };
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                else
                {
                    // GetBankData checks the offline state, so a bank marked Offline keeps its
                    // last DC values.
                    string strAll = GetBankData(bank.DeviceInfo);

                    if (strAll != null)
                    {
                        string[] values = strAll.Split(',');

                        // With four fields (voltage, current, float current, temperature), field 1
                        // is used as the current when it is at least 10, otherwise field 2. For
                        // example, "53.2,12.5,0.8,24" gives 12.5 and "53.2,3.0,0.8,24" gives 0.8.
                        // FloatCurrent is always field 2.
                        if (values.Count() == 4)
                        {
                            double filotCurrent = 0.0;

                            if (Convert.ToDouble(values[1]) >= 10)
                            {
                                filotCurrent = Convert.ToDouble(values[1]);
                            }
                            else
                            {
                                filotCurrent = Convert.ToDouble(values[2]);
                            }

                            bank.BankDc = new BankDc() { Voltage = Convert.ToDouble(values[0]), Current = filotCurrent, RippleVoltage = bank.RippleVoltage, RippleCurrent = bank.RippleCurrent, FloatCurrent = Convert.ToDouble(values[2]), Time = DateTime.Now };

                            if (values.Count() == 4)
                            {
                                try
                                {
                                    double temp = Convert.ToDouble(values[3]);
                                    bank.AmbientTemp = new AmbientTemp() { Value = temp, Time = DateTime.Now };
                                }
                                catch
                                {
                                }
                            }
                        }
                        else
                        {
                            // Any other field count is read as voltage and current, plus
                            // temperature when there are exactly three fields. A single field
                            // makes indexing throw into the outer catch.
                            bank.BankDc = new BankDc() { Voltage = Convert.ToDouble(values[0]), Current = Convert.ToDouble(values[1]), RippleVoltage = bank.RippleVoltage, RippleCurrent = bank.RippleCurrent, Time = DateTime.Now };

                            if (values.Count() == 3)
                            {
                                try
                                {
                                    double temp = Convert.ToDouble(values[2]);
                                    bank.AmbientTemp = new AmbientTemp() { Value = temp, Time = DateTime.Now };
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteConsoleLine("DeviceSnmpService.RequestBankStatus " + ex.Message);
            }
            finally
            {
                Sleep(SleepSecond, isMeasuring);
            }
        }

        /// <summary>
        /// Full measuring pass that saves each cell to the database. After a 7 s wait
        /// ((4000*2)-1000) and a status refresh, it reloads ripple and then reads cells in rows:
        /// row i takes cell i+1 of every unit that has that many channels. After each row the
        /// status is read again and the pass ends once the device reports STOP. An empty unit list
        /// makes Max throw, which the outermost catch logs.
        /// </summary>
        private static void UpdateHistoryDb(BankDb bank)
        {
            try
            {
                int SleepSecond = 4000;

                if (bank.Bank.DeviceChannel == null || bank.Bank.DeviceChannel.UnitChannels == null)
                {
                    return;
                }

                Sleep((SleepSecond * 2) - 1000, true);

                RequestBank(bank, true);

                Sleep(1000, true);

                var unitList = bank.Bank.DeviceChannel.UnitChannels.OrderBy(r => r.UnitNo).ToList();
                int numOfMaxCell = unitList.Max(r => r.NumOfChannel);

                GetRipple(bank);

                try
                {
                    for (int i = 0; i < numOfMaxCell; i++)
                    {
                        for (int j = 0; j < unitList.Count; j++)
                        {
                            var unit = unitList[j];
                            int unitNo = unit.UnitNo;

                            // Turns a unit-local index into a bank-wide cell number by adding the
                            // channel counts of the earlier units. For example, with units of 10
                            // and 8 channels, row i=2 of the second unit becomes 3 + 10 = 13.
                            int currentCell = i + 1;
                            if (unit.NumOfChannel < currentCell)
                            {
                                continue;
                            }

                            for (int k = 0; k < j; k++)
                            {
                                currentCell += unitList[k].NumOfChannel;
                            }

                            try
                            {
                                var cellStatus = GetCellData(bank.DeviceInfo, unitNo, i + 1);

                                if (cellStatus == null)
                                {
                                    continue;
                                }

                                string[] values = cellStatus.Split(',');

                                double voltage = Convert.ToDouble(values[0].Trim());
                                double resistance = 0.0;
                                if (values[1].Trim().ToLower() == "o/f")
                                {
                                    resistance = 999.999;
                                }
                                else if (values[1].Trim().ToLower() == "u/f")
                                {
                                    resistance = 0;
                                }
                                else
                                {
                                    resistance = Convert.ToDouble(values[1].Trim());
                                }

                                // Starts at -20.0 here rather than 0 as in normal polling, so a
                                // temperature that cannot be read is stored as -20.0.
                                double temp = -20.0;
                                if (bank.DeviceInfo.DeviceType == DeviceType.BQMS12L)
                                {
                                    if (currentCell < 5)
                                    {
                                        try
                                        {
                                            temp = Convert.ToDouble(DeviceSnmpService.GetSnmp(bank.DeviceInfo, DeviceSnmpService.OidHeader(bank.DeviceInfo.DeviceType) + ".4.1.13").Split(',')[currentCell - 1]);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        temp = Convert.ToDouble(values[2].Trim());
                                    }
                                    catch
                                    {
                                    }
                                }

                                // dbUpdate is true here, so each reading is written through to the
                                // database.
                                SetCell(bank, currentCell, voltage, resistance, temp, true);

                                WriteConsoleLine($"insert db ip : {bank.DeviceInfo.LinkInfo},  unitno : {unitNo}, cellNo : {currentCell}, time : {bank.DeviceInfo.LastMeasuringResistanceTime}");
                            }
                            catch (Exception ex)
                            {
                                WriteConsoleLine("DeviceSnmpService.UpdateHistoryDb " + ex.Message);
                            }
                            finally
                            {
                                Sleep(300, true);
                            }
                        }

                        // Status is refreshed after each row, and STOP ends the pass early. The
                        // finally block below still pauses before returning.
                        RequestBank(bank, true);

                        if (bank.DeviceInfo.DeviceState == DeviceState.STOP)
                        {
                            return;
                        }

                        // Rows are spaced 3.5 s apart, and the finally block adds one more 3.5 s
                        // pause when the loop ends.
                        Sleep(SleepSecond - 500, true);
                    }
                }
                catch (Exception ex)
                {
                    WriteConsoleLine("DeviceSnmpService.UpdateHistoryDb " + ex.Message);
                }
                finally
                {
                    Sleep(SleepSecond - 500, true);
                }
            }
            catch (Exception ex)
            {
                WriteConsoleLine("DeviceSnmpService.UpdateHistoryDb " + ex.Message);
            }
        }

        private static void WriteConsoleLine(string message)
        {
        }

        /// <summary>
        /// Pause helper that forwards with isMeasuring set to false.
        /// </summary>
        private static void Sleep(int sleepTime)
        {
            Sleep(sleepTime, false);
        }

        private static void Sleep(int sleepTime, bool isMeasuring)
        {
            Thread.Sleep(sleepTime);
        }
    }
}
