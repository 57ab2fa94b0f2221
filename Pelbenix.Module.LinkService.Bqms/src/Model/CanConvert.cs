/*
 * Translates between raw CAN payloads held in CanBuffer and the BQMS model types, in both
 * directions. Decoders open buffer.GetReader() and consume fields in wire order, scaling
 * fixed-point integers by the Factor constants. Most ref overloads update an existing value and
 * report whether it moved by more than one scale step, while the plain overloads build a fresh
 * value. Encoders set CanID from BqmsSendId or BqmsReceiveId, sometimes plus a module number, and
 * write through GetWriter() in the order the matching decoder reads. The static TempT and TempR
 * fields carry state between ToStringVc2(CanBuffer) calls.
 */
namespace Pelbenix.Module.LinkService.Bqms.Model
{
    using System;
    using Pelbenix.Can;

    /// <summary>
    /// CAN ID ÇÊÇËBQMSÇÃÉfÅ[É^Ç…ïœä∑Ç∑ÇÈÅB
    /// </summary>
    public static class CanConvert
    {
        // AD
        // véçÌÇÃ   î{ó¶
        public const double FactorR10 = 0.1;
        /// <summary>
        /// FactorR* multiply raw counts into units when decoding, Factor* turn units back into
        /// counts when encoding, and RountR* give the decimals kept by Math.Round. For example, a
        /// raw 1234 read with FactorR10 becomes 123.4, and 123.4 times Factor10 writes 1234.
        /// </summary>
        public const double Factor10 = 10.0;
        public const int RountR10 = 1;

        public const double FactorR100 = 0.01;
        public const double Factor100 = 100.0;
        public const int RountR100 = 2;

        public const double FactorR1000 = 0.001;
        public const double Factor1000 = 1000.0;
        public const int RountR1000 = 3;

        /// <summary>
        /// These hold the last ambient temperature and the last ripple decoded by
        /// ToStringVc2(CanBuffer). Each frame carries only one of the two, so the other is filled
        /// from here. Being static, they are shared by every caller in the process and start at 0.
        /// </summary>
        public static double TempT = 0;
        public static double TempR = 0;

        /// <summary>
        /// StringVcÇ÷îΩâfÅB
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ToStringVc(CanBuffer buffer, ref StringVc value)
        {
            // The previous values are captured before the reader overwrites them, so the return
            // can report whether any field changed by more than 0.1.
            double voltage = value.Voltage;
            double current = value.Current;
            double ambientTemp = value.AmbientTemp;
            double ripple = value.Ripple;

            using (var reader = buffer.GetReader())
            {
                // Frame layout: four signed 16-bit counts of 0.1 units, in the order voltage,
                // current, ambient temperature, ripple.
                value.Voltage = reader.ReadInt16() * FactorR10;
                value.Current = reader.ReadInt16() * FactorR10;
                short V_Ta = reader.ReadInt16();
                //é¸àÕâ∑ìx(ÅÊÇP:-20deg)
                double V_Ta2 = -20.0;
                // 0x7FFF (Int16.MaxValue) is treated as a no-reading marker and maps to -20.0
                // instead of 3276.7.
                if (V_Ta != Int16.MaxValue) //32767=0x7FFF1'Cçv•Ë ỲÔÃùî°Ct
                {
                    V_Ta2 = V_Ta * FactorR10;
                }

                value.AmbientTemp = V_Ta2;
                //ìdóÏèdêU
                value.Ripple = Math.Round(reader.ReadInt16() * FactorR10, RountR10);
            }

            // Returns true when any of the four fields differs from its previous value by more
            // than 0.1. A change of 0.1 or less reports false, even though the new value is still
            // stored.
            return Math.Abs(value.Voltage - voltage) > FactorR10
                   || Math.Abs(value.Current - current) > FactorR10
                   || Math.Abs(value.AmbientTemp - ambientTemp) > FactorR10
                   || Math.Abs(value.Ripple - ripple) > FactorR10;
        }

        /// <summary>
        /// StringVcÇ÷îΩâfÅB
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ToStringVc2(CanBuffer buffer, ref StringVc value)
        {
            // Only the fields present in this frame take part in the change test below; the field
            // the frame does not carry keeps its previous value.
            double voltage = value.Voltage;
            double current = value.Current;
            double ambientTemp = value.AmbientTemp;
            double ripple = value.Ripple;

            using (var reader = buffer.GetReader())
            {
                var newVoltage = reader.ReadInt16() * FactorR10;
                // Current is a 24-bit signed count in this frame, not the 16-bit field ToStringVc
                // reads. It is set before Voltage, whose setter works out Soc from Current.
                value.Current = reader.ReadInt24() * FactorR10;
                value.Voltage = newVoltage;
                // FuncCode selects the meaning of the last two bytes: 0 means ambient temperature,
                // anything else means ripple.
                value.FuncCode = reader.ReadByte();
                if (value.FuncCode == 0x00)
                {
                    short V_Ta = reader.ReadInt16();
                    //é¸àÕâ∑ìx(ÅÊÇP:-20deg)
                    double V_Ta2 = -20.0;
                    if (V_Ta != Int16.MaxValue) //32767=0x7FFF1'Cçv•Ë ỲÔÃùî°Ct
                    {
                        V_Ta2 = V_Ta * FactorR10;
                    }

                    value.AmbientTemp = V_Ta2;
                }
                else
                {
                    // ìdóÏèdêU
                    value.Ripple = Math.Round(reader.ReadInt16() * FactorR10, RountR10);
                }
            }

            // Compares voltage, current, and whichever of ambient temperature or ripple this
            // FuncCode delivered, each against a 0.1 threshold.
            return value.FuncCode == 0x00 
                ? Math.Abs(value.Voltage - voltage) > FactorR10
                       || Math.Abs(value.Current - current) > FactorR10
                       || Math.Abs(value.AmbientTemp - ambientTemp) > FactorR10
                : Math.Abs(value.Voltage - voltage) > FactorR10
                       || Math.Abs(value.Current - current) > FactorR10
                                     || Math.Abs(value.Ripple - ripple) > FactorR10;
        }

        /// <summary>
        /// StringVcÇ÷îΩâfÅB
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static StringVc ToStringVc(CanBuffer buffer)
        {
            // Uses the same layout and scaling as the ref overload, but with no change test.
            // Voltage, Current and AmbientTemp are left unrounded; only Ripple is rounded to one
            // decimal.
            var value = new StringVc();
            using (var reader = buffer.GetReader())
            {
                value.Voltage = reader.ReadInt16() * FactorR10;
                value.Current = reader.ReadInt16() * FactorR10;
                short V_Ta = reader.ReadInt16();
                // é¸àÕâ∑ìx(ÅÊÇP:-20deg)
                value.AmbientTemp = (V_Ta == Int16.MaxValue ? -20.0 : V_Ta * FactorR10);
                // ìdóÏèdêU
                value.Ripple = Math.Round(reader.ReadInt16() * FactorR10, RountR10);
            }

            return value;
        }

        /// <summary>
        /// StringVcÇ÷îΩâfÅB
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static StringVc ToStringVc2(CanBuffer buffer)
        {
            // Builds a complete value from a half frame: the field this FuncCode carries is read
            // and cached in TempT or TempR, and the other field is copied from the cache. Example:
            // a frame with FuncCode 0 and raw 253 sets AmbientTemp and TempT to 25.3, and Ripple
            // comes from TempR, which stays 0 until a frame with a nonzero FuncCode has been
            // decoded.
            var value = new StringVc();
            using (var reader = buffer.GetReader())
            {
                var newVoltage = reader.ReadInt16() * FactorR10;
                // Current first: the Voltage setter works out Soc from Current.
                value.Current = reader.ReadInt24() * FactorR10;
                value.Voltage = newVoltage;
                // function code
                value.FuncCode = reader.ReadSByte();
                if (value.FuncCode == 0x00)
                {
                    short V_Ta = reader.ReadInt16();
                    // é¸àÕâ∑ìx(ÅÊÇP:-20deg)
                    value.AmbientTemp = (V_Ta == Int16.MaxValue ? -20.0 : V_Ta * FactorR10);
                    TempT = value.AmbientTemp;
                    value.Ripple = CanConvert.TempR;
                }
                else
                {
                    // ìdóÏèdêU
                    value.Ripple = Math.Round(reader.ReadInt16() * FactorR10, RountR10);
                    CanConvert.TempR = value.Ripple;
                    value.AmbientTemp = CanConvert.TempT;
                }
            }

            return value;
        }

        /// <summary>
        /// CVTPeriodÇ÷îΩâfÅB
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static CVTPeriod GetPeriod(CanBuffer buffer)
        {
            // Layout: a function-code byte that is skipped, then the period in seconds as a signed
            // 16-bit value with no scaling.
            var period = new CVTPeriod();
            using (var reader = buffer.GetReader())
            {
                // ignored function code
                reader.ReadSByte();
                var seconds = reader.ReadInt16();
                period.Value = seconds;
            }

            return period;
        }

        /// <summary>
        /// IRPeriodÇ÷îΩâfÅB
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static IRPeriod GetIrPeriod(CanBuffer buffer)
        {
            // Same layout as GetPeriod; SetPeriodBuffer with function code 1 writes this shape.
            var period = new IRPeriod();
            using (var reader = buffer.GetReader())
            {
                // ignored function code
                reader.ReadSByte();
                var seconds = reader.ReadInt16();
                period.Value = seconds;
            }

            return period;
        }

        /// <summary>
        /// CCUVersionÇ÷îΩâfÅB
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static CCUVersion GetVersion(CanBuffer buffer)
        {
            // There is no function-code byte here: the first two bytes are the major and minor
            // numbers, each read as a signed byte.
            var version = new CCUVersion();
            using (var reader = buffer.GetReader())
            {
                version.Major = reader.ReadSByte();
                version.Minor = reader.ReadSByte();
            }

            return version;
        }

        /// <summary>
        /// DisAlarmÇ÷îΩâfÅB
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static DisAlarm GetDisAlarm(CanBuffer buffer)
        {
            // After the skipped function code come two signed 24-bit counts of 0.1 units;
            // DischargeBuffer with function 1 writes the same layout.
            var disAlarm = new DisAlarm();
            using (var reader = buffer.GetReader())
            {
                reader.ReadSByte(); // function code
                disAlarm.disrecog = reader.ReadInt24() * FactorR10;
                disAlarm.disfree = reader.ReadInt24() * FactorR10;
            }

            return disAlarm;
        }

        public static int GetUnitMax(CanBuffer buffer)
        {
            using (var reader = buffer.GetReader())
            {
                reader.ReadSByte(); // function code
                // The value is a single unsigned byte, so results lie in 0 to 255.
                return reader.ReadByte();
            }
        }

        public static Deadband GetDeadband(CanBuffer buffer)
        {
            // Six unsigned bytes follow the function code: the first four in 0.1 steps (0 to
            // 25.5), the last two in 0.01 steps (0 to 2.55).
            var db = new Deadband();
            using (var reader = buffer.GetReader())
            {
                reader.ReadSByte(); // function code
                db.stringVoltage = reader.ReadByte() * FactorR10;
                db.stringCurrent = reader.ReadByte() * FactorR10;
                db.temperature = reader.ReadByte() * FactorR10;
                db.rippleCurrent = reader.ReadByte() * FactorR10;
                db.cellVoltage = reader.ReadByte() * FactorR100;
                db.cellInternal = reader.ReadByte() * FactorR100;
            }

            return db;
        }

        public static void Write(CanBuffer buffer, ref StringVc value)
        {
            // The layout matches what ToStringVc2 reads (the frame the proxy decodes), so writing
            // and then reading returns the values rounded to 0.1: FuncCode 0 carries the ambient
            // temperature, any other FuncCode the ripple.
            buffer.CanID = BqmsReceiveId.STRING_VC;  // StringVc
            using (var writer = buffer.GetWriter())
            {
                // Values are rounded to the nearest count before narrowing; for example, Voltage
                // 12.34 becomes 123 and reads back as 12.3.
                writer.Write((short)Math.Round((value.Voltage * Factor10)));
                writer.WriteInt24((int)Math.Round((value.Current * Factor10)));
                writer.Write((byte)value.FuncCode);
                // FuncCode decides which one of AmbientTemp or Ripple is sent; the other is not
                // transmitted.
                writer.Write((short)Math.Round(((value.FuncCode == 0x00 ? value.AmbientTemp : value.Ripple) * Factor10)));
            }
        }


        /// <summary>
        /// Creates a fresh buffer on each call; Write sets both the CAN ID and the payload.
        /// </summary>
        public static CanBuffer GetBuffer(ref StringVc value)
        {
            var buffer = new CanBuffer();
            Write(buffer, ref value);
            return buffer;
        }

        public static bool ToStringGain(CanBuffer buffer, ref StringGain value)
        {
            // Cocflag is stored but left out of the change test; only the two gains and the offset
            // are compared.
            var volGain = value.VoltageGain;
            var currentGain = value.CurrentGain;
            var currentOffset = value.CurrentOffset;

            using (var reader = buffer.GetReader())
            {
                value.Cocflag = reader.ReadByte();
                value.VoltageGain = reader.ReadByte();
                value.CurrentGain = reader.ReadByte();
                // The offset is a signed byte of 0.1 units, covering -12.8 to 12.7. This overload
                // does not round it; the non-ref overload does.
                value.CurrentOffset = reader.ReadSByte() * FactorR10;
            }

            return value.VoltageGain != volGain
                   || value.CurrentGain != currentGain
                   || Math.Abs(value.CurrentOffset - currentOffset) > FactorR10;
        }

        public static StringGain ToStringGain(CanBuffer buffer)
        {
            var value = new StringGain();
            using (var reader = buffer.GetReader())
            {
                value.Cocflag = reader.ReadByte();
                value.VoltageGain = reader.ReadByte();
                value.CurrentGain = reader.ReadByte();
                value.CurrentOffset = Math.Round(reader.ReadSByte() * FactorR10, RountR10);
            }

            return value;
        }

        public static void Write(CanBuffer buffer, ref StringGain value)
        {
            buffer.CanID = BqmsSendId.GET_STRING_GAIN; // ä›ê´ílê›íËóp
            using (var writer = buffer.GetWriter())
            {
                writer.Write(value.Cocflag);
                writer.Write(value.VoltageGain);
                writer.Write(value.CurrentGain);
                // The offset is truncated toward zero rather than rounded: 1.25 becomes 12 counts,
                // which reads back as 1.2.
                writer.Write((sbyte)(value.CurrentOffset * Factor10));
            }
        }

        public static CanBuffer GetBuffer(ref StringGain value)
        {
            var buffer = new CanBuffer();
            Write(buffer, ref value);
            return buffer;
        }

        /// <summary>
        /// ÉhÉâÉCà⁄ï˚ê⁄ì_ÅAÉqÉÖÅ[ÉYägí£ÅAìÆçÏédólÅAãNìÆéÊìæÅB
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="dryContact"></param>
        /// <param name="inputSignal"></param>
        /// <param name="led"></param>
        /// <returns></returns>
        public static bool ToOutContract(CanBuffer buffer, out OnOffFlag16 dryContact, out OnOffFlag8 inputSignal,
            out OnOffFlag8 led)
        {
            using (var reader = buffer.GetReader())
            {
                // Layout: 16-bit dry-contact flags, then one byte of input-signal flags and one
                // byte of LED flags. The method reports true whatever the contents.
                dryContact = new OnOffFlag16 { Value = reader.ReadUInt16() } ;
                inputSignal = new OnOffFlag8 { Value = reader.ReadByte() } ;
                led = new OnOffFlag8 { Value = reader.ReadByte() } ;
            }
            return true;
        }

        /// <summary>
        /// Writes the same three fields in the order ToOutContract reads them, addressed to
        /// BqmsSendId.SET_OUT_CONTRACT.
        /// </summary>
        public static CanBuffer GetBuffer(ref OnOffFlag16 dryContact, ref OnOffFlag8 inputSignal, ref OnOffFlag8 ledFlag)
        {
            var buffer = new CanBuffer();
            buffer.CanID = BqmsSendId.SET_OUT_CONTRACT;
            using (var writer = buffer.GetWriter())
            {
                writer.Write(dryContact.Value);
                writer.Write(inputSignal.Value);
                writer.Write(ledFlag.Value);
            }

            return buffer;
        }

        public static double[] ToCellVoltages(CanBuffer buffer)
        {
            // There are always four readings per frame, each a signed 16-bit count in 0.001 steps
            // (raw 3312 gives 3.312). No marker value is checked here.
            var retVals = new double[4];
            using (var reader = buffer.GetReader())
            {
                for (int i = 0; i < retVals.Length; i++)
                {
                    retVals[i] = Math.Round(reader.ReadInt16() * FactorR1000, RountR1000);
                }
            }
            return retVals;
        }

        public static double[] ToCellTemperatures(CanBuffer buffer)
        {
            var retVals = new double[4];
            using (var reader = buffer.GetReader())
            {
                for (int i = 0; i < retVals.Length; i++)
                {
                    short V_Ta = reader.ReadInt16();
                    // The same 0x7FFF marker used for the string ambient temperature yields -20.0
                    // for that slot only; the other slots are still decoded.
                    if (V_Ta == Int16.MaxValue)
                    {
                        retVals[i] = -20.0;
                    }
                    else
                    {
                        retVals[i] = Math.Round(V_Ta * FactorR10, RountR10);
                    }
                }
            }
            return retVals;
        }

        public static CanBuffer GetMeasuringResistanceBuffer(MeasuringOption option)
        {
            var buffer = new CanBuffer();
            buffer.CanID = BqmsSendId.MEASURE_RESISTANCE;
            using (var writer = buffer.GetWriter())
            {
                // The payload is just the option cast to a byte.
                writer.Write((byte)option);
            }

            return buffer;
        }

        public static BqmsResistance ToResistance(CanBuffer buffer, Bms.Domain.DeviceType deviceType)
        {
            var retVal = new BqmsResistance();
            using (var reader = buffer.GetReader())
            {
                retVal.Channel = reader.ReadByte();
                // This is an unsigned 24-bit count of 0.001 units. The OVER_FLOW marker becomes
                // 100.0, with Factor100 used as a value; otherwise, for example, raw 12345 gives
                // 12.345.
                var val = reader.ReadUint24();
                retVal.Value = val == ConstCanValue.OVER_FLOW ? Factor100 : Math.Round(val * FactorR1000, RountR1000);
                retVal.Correction = Math.Round(reader.ReadInt16() * FactorR100, RountR100);
                // Only BQMS_V2_1 frames carry a trailing key byte; for other device types,
                // MeasuringResistanceKeyValue keeps whatever new BqmsResistance() gave it.
                if (deviceType == Bms.Domain.DeviceType.BQMS_V2_1)
                {
                    retVal.MeasuringResistanceKeyValue = reader.ReadByte();
                }
            }

            return retVal;
        }

        public static byte ToChannel(CanBuffer buffer)
        {
            // Returns byte 0 of the payload as is, without opening a reader.
            return buffer[0];
        }

        public static bool ToCellVoltPhase(CanBuffer buffer, ref BqmsCellVoltPhase value)
        {
            using (var reader = buffer.GetReader())
            {
                // Layout: one flag byte, a signed 16-bit offset and a signed 24-bit phase, both in
                // 0.001 units. The return is always true.
                value.Cocflag = reader.ReadByte();
                value.Offset = reader.ReadInt16() * FactorR1000;
                value.Phase = reader.ReadInt24() * FactorR1000;
            }

            return true;
        }

        public static BqmsCellVoltPhase ToCellVoltPhase(CanBuffer buffer)
        {
            var value = new BqmsCellVoltPhase();
            // Delegates to the ref overload, so both share one layout.
            ToCellVoltPhase(buffer, ref value);
            return value;
        }

        public static void Write(CanBuffer buffer, int moduleNo, ref BqmsCellVoltPhase value, bool isRequest)
        {
            // isRequest picks the identifier set: the BqmsSendId.VOLT_PHASE_MASK base when true,
            // otherwise the BqmsReceiveId.CELL_VOLT_PHASE base, each plus moduleNo.
            if (isRequest)
            {
                buffer.CanID = BqmsSendId.VOLT_PHASE_MASK + moduleNo;
            }
            else
            {
                buffer.CanID = BqmsReceiveId.CELL_VOLT_PHASE + moduleNo;
            }

            using (var writer = buffer.GetWriter())
            {
                writer.Write(value.Cocflag);
                // Rounded to the nearest count; an Offset of -0.004 is written as -4.
                writer.Write((short)Math.Round(value.Offset * Factor1000));
                writer.WriteInt24((int)Math.Round(value.Phase * Factor1000));
            }
        }

        public static CanBuffer GetBuffer(int moduleNo, ref BqmsCellVoltPhase value, bool isRequest = false)
        {
            var buffer = new CanBuffer();
            Write(buffer, moduleNo, ref value, isRequest);
            return buffer;
        }

        public static bool ToCellResistanceCorrections(CanBuffer buffer, ref double[] value)
        {
            var changed = false;
            using (var reader = buffer.GetReader())
            {
                // The number of corrections read equals the caller's array length, so the array
                // must be sized for the frame. Each entry is a signed 16-bit count of 0.01 units.
                var retLen = value.Length;
                for (var i = 0; i < retLen; i++)
                {
                    var corr = reader.ReadInt16() * FactorR100;
                    // Once one entry has moved by more than 0.01, the comparison is skipped, but
                    // every entry is still overwritten with the new value.
                    if (!changed)
                    {
                        if (Math.Abs(corr - value[i]) > FactorR100)
                        {
                            changed = true;
                        }
                    }

                    value[i] = corr;
                }
            }

            return changed;
        }

        public static double[] ToCellResistanceCorrections(CanBuffer buffer)
        {
            var retVals = new double[4];
            using (var reader = buffer.GetReader())
            {
                for (int i = 0; i < retVals.Length; i++)
                {
                    // The count is fixed at four entries, each rounded to two decimals, unlike the
                    // ref overload, which uses the array length and does not round.
                    retVals[i] = Math.Round(reader.ReadInt16() * FactorR100, RountR100);
                }
            }
            return retVals;
        }

        public static void WriteResistanceCorrections(CanBuffer buffer, int moduleNo, ref double[] value)
        {
            // The identifier is the BqmsSendId.SET_RESIST_CORRECT_MASK base plus moduleNo, and one
            // 16-bit value is written per array element (1.23 becomes 123).
            buffer.CanID = BqmsSendId.SET_RESIST_CORRECT_MASK + moduleNo;
            using (var writer = buffer.GetWriter())
            {
                foreach (var t in value)
                {
                    // Hundredths, rounded to the nearest count.
                    writer.Write((short)Math.Round(t * Factor100)); // îΩâfílÇ),Ç…Ç»ÇÈÇÃÇ≈ÇPÇO
                }
            }
        }

        public static CanBuffer GetResistanceCorrectionBuffer(int moduleNo, ref double[] value)
        {
            var buffer = new CanBuffer();
            WriteResistanceCorrections(buffer, moduleNo, ref value);
            return buffer;
        }

        /// <summary>
        /// TestDataÇ÷îΩâfÅB
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ToTestData(CanBuffer buffer, ref BqmsTestData value)
        {
            using (var reader = buffer.GetReader())
            {
                // The first byte names the section. The second packs the channel into the high
                // nibble and the gain into the low nibble, so 0x23 gives channel 2 and gain 3.
                var sectionNo = reader.ReadByte();
                var work = reader.ReadByte();
                value.Channel = (byte)((work >> 4) & 0x0F);
                value.Gain = (byte)(work & 0x0F);
                // SECTION1 fills impedance voltage and current, and SECTION2 fills phase and
                // resistance, each as a signed 24-bit count of 0.001 units. Any other section
                // number updates only Channel and Gain, and the method returns true in every case.
                if (sectionNo == (byte)TestDataSection.SECTION1)
                {
                    value.ImpVoltage = reader.ReadInt24() * FactorR1000;
                    value.ImpCurrent = reader.ReadInt24() * FactorR1000;
                }
                else if (sectionNo == (byte)TestDataSection.SECTION2)
                {
                    value.Phase = reader.ReadInt24() * FactorR1000;
                    value.Resistance = reader.ReadInt24() * FactorR1000;
                }
            }
            return true;
        }

        public static void Write(CanBuffer buffer, int moduleNo, ref BqmsTestData value, TestDataSection section)
        {
            // Uses the BqmsReceiveId test-mode base plus moduleNo, so the frame has the shape
            // ToTestData decodes.
            buffer.CanID = BqmsReceiveId.GET_TEST_MODE_MASK + moduleNo;
            using (var writer = buffer.GetWriter())
            {
                writer.Write((byte)section);
                // Only the low four bits of Channel and Gain survive the packing: Channel 0x12
                // shifts to 0x120 and masks to 0x20.
                var work = (byte)(((value.Channel << 4) & 0xF0) | (value.Gain & 0x0F));
                writer.Write(work);
                if (section == TestDataSection.SECTION1)
                {
                    // These values are truncated toward zero, not rounded, so 1.2349 is written as
                    // 1234.
                    writer.WriteInt24((int)(value.ImpVoltage * Factor1000));
                    writer.WriteInt24((int)(value.ImpCurrent * Factor1000));
                }
                else if (section == TestDataSection.SECTION2)
                {
                    writer.WriteInt24((int)(value.Phase * Factor1000));
                    writer.WriteInt24((int)(value.Resistance * Factor1000));
                }
            }
        }

        public static CanBuffer GetMeasuringTestModeBuffer(MeasuringOption option)
        {
            var buffer = new CanBuffer();
            // Sends a single option byte addressed to BqmsSendId.GET_TEST_MODE_DATA.
            buffer.CanID = BqmsSendId.GET_TEST_MODE_DATA;
            using (var writer = buffer.GetWriter())
            {
                writer.Write((byte)option);
            }

            return buffer;
        }

        public static byte GetTestDataChannel(CanBuffer buffer)
        {
            // Reads the channel nibble straight from byte 1, the same bits ToTestData unpacks,
            // without decoding the rest of the frame.
            return (byte)((buffer[1] >> 4) & 0x0F);
        }

        public static CanBuffer SetPeriodBuffer(int canid, int functionCode, int Period)
        {
            // The CAN identifier comes from the caller, so one builder serves every period request
            // with this layout, such as the ones GetPeriod and GetIrPeriod decode.
            var buffer = new CanBuffer { CanID = canid};
            
            // Function code 1 with a non-negative Period writes the code and the period as a
            // 16-bit value. Function code 1 with a negative Period writes nothing, leaving the
            // buffer as new CanBuffer() made it. Any other code writes the code byte alone.
            if (functionCode == 0x01)
            {
                if (Period >= 0)
                {
                    using (var writer = buffer.GetWriter())
                    {
                        writer.Write((byte)functionCode);
                        writer.Write((Int16)Period);
                    }
                }
            }
            else
            {
                using (var writer = buffer.GetWriter())
                {
                    writer.Write((byte)functionCode);
                }
            }

            return buffer;
        }

        public static CanBuffer DischargeBuffer(int function, double dischSet, double dischFree)
        {
            var buffer = new CanBuffer();
            buffer.CanID = BqmsSendId.DISCHARGE_ALARM_GETSET;

            // Function 1 appends the two thresholds as 24-bit counts of 0.1 units, truncated
            // toward zero (12.37 becomes 123); any other function sends only its byte.
            if (function == 1)
            {
                using (var writer = buffer.GetWriter())
                {
                    writer.Write((byte)function);
                    writer.WriteInt24((int)(dischSet * Factor10));
                    writer.WriteInt24((int)(dischFree * Factor10));
                }
            }
            else
            {
                using (var writer = buffer.GetWriter())
                {
                    writer.Write((byte)function);
                }
            }

            return buffer;
        }

        public static CanBuffer UnitMaxBuffer(int function, int unitMax)
        {
            var buffer = new CanBuffer();
            buffer.CanID = BqmsSendId.UnitMax;

            if (function == 1)
            {
                using (var writer = buffer.GetWriter())
                {
                    writer.Write((byte)function);
                    // Cast to a byte, so only values in 0 to 255 come back unchanged through
                    // GetUnitMax.
                    writer.Write((byte)unitMax);
                }
            }
            else
            {
                using (var writer = buffer.GetWriter())
                {
                    writer.Write((byte)function);
                }
            }

            return buffer;
        }

        public static CanBuffer DeadBandBuffer(int function, double stringVoltage, double stringCurrent, double rippleCurrent, double temperature, double cellVoltage, double cellInternal)
        {
            var buffer = new CanBuffer();
            buffer.CanID = BqmsSendId.Deadband;

            if (function == 1)
            {
                using (var writer = buffer.GetWriter())
                {
                    // The byte order is voltage, current, temperature, ripple, which differs from
                    // the parameter order but matches the order GetDeadband reads. The first four
                    // are truncated to 0.1 steps and the last two rounded to 0.01 steps, so
                    // cellVoltage 0.05 becomes 5.
                    writer.Write((byte)function);
                    writer.Write((byte)(int)(stringVoltage * Factor10));
                    writer.Write((byte)(int)(stringCurrent * Factor10));
                    writer.Write((byte)(int)(temperature * Factor10));
                    writer.Write((byte)(int)(rippleCurrent * Factor10));
                    writer.Write((byte)(int)Math.Round(cellVoltage * Factor100));
                    writer.Write((byte)(int)Math.Round(cellInternal * Factor100));
                }
            }
            else
            {
                using (var writer = buffer.GetWriter())
                {
                    writer.Write((byte)function);
                }
            }

            return buffer;
        }

        /// <summary>
        /// Values of the first payload byte of a test-data frame; they tell ToTestData and Write
        /// which pair of measurements follows.
        /// </summary>
        public enum TestDataSection : byte
        {
            SECTION1 = 0x01,
            SECTION2 = 0xFF,
        }
    }
}
