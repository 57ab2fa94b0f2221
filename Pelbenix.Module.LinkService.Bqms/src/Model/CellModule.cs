using NLog;
using System;
using Pelbenix.Can;
using Pelbenix.IO;

namespace Pelbenix.Module.LinkService.Bqms.Model
{
    /// <summary>
    /// Holds one battery module's latest decoded cell values; the four-slot arrays are sized for
    /// four cells per module.
    /// </summary>
    public sealed class CellModule
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        #region 캔아이디 값 분류
        public const double VoltFactor = 0.001;     // 1mV = Output * 0.001 * 전지전압 스파이시스101 최대출력 
        public const double TempFactor = 0.1;       // 1도 = Output * 0.1 온도 최대출력 3600
        public const double RCorrectFactor = 0.01;  // Module rst correction값 % : outoput *0.01 rsc보정출력*0.01 최대값은 166 * 0.01
        #endregion

        public DateTime UpdateDateTime;
        public int ModuleNo { get; set; }
        public int Channel { get; set; }
        public int StartCellNo { get; set; }
        /// <summary>
        /// Example: StartCellNo 5 with Channel 4 gives 9, the first cell number of the following
        /// module.
        /// </summary>
        public int NextCellNo => StartCellNo + Channel;
        public bool IsOnline { get; set; }

        private double[] _voltages;                 //# 전지 전압
        private double[] _temperatures;             //# 전지 온도
        private BqmsResistance[] _resistance;       //# 전지의 내부저항
        private BqmsCellVoltPhase _cellVoltPhase;   //# 전지 Offset Phase 값
        private double[] _cellResistCorrections;    //# 전지 저항 보정값
        private BqmsTestData[] _testDatas;

        public BqmsCellVoltPhase CellVoltPhase
        {
            get => _cellVoltPhase;
            set => _cellVoltPhase = value;
        }

        public double[] Voltages
        {
            // Lazily creates four slots on first read, so an unset array reads as zeros rather
            // than null.
            get => _voltages ?? (_voltages = new double[4]);
            set => _voltages = value;
        }

        public double[] Temperatures
        {
            get => _temperatures ?? (_temperatures = new double[4]);
            set => _temperatures = value;
        }

        /// <summary>
        /// Read-only, so slots are replaced only through SetResistance, indexed by channel.
        /// </summary>
        public BqmsResistance[] Resistance => _resistance ?? (_resistance = new BqmsResistance[4]);

        public double[] CellResistCorrections
        {
            get => _cellResistCorrections ?? (_cellResistCorrections = new double[4]);
            set => _cellResistCorrections = value;
        }

        public BqmsTestData[] TestDatas
        {
            get
            {
                if (_testDatas == null)
                {
                    // Channels are 1 to 4 so that SetCellGain can index with channel - 1.
                    _testDatas = new[]
                    {
                        new BqmsTestData {Channel =1},
                        new BqmsTestData {Channel =2},
                        new BqmsTestData {Channel =3},
                        new BqmsTestData {Channel =4}
                    };
                }
                return _testDatas;
            }
        }
        #region SoundReady
        //BQMS에서 정상 수신 :  vdaNo = 1122048
        //vdaNo # Voltage data
        //camera.svdf.vdal/vda2 : 전지 셀 전압 Cocflag, Offset, Phase, board,Vcell1~64
        //return 전지 전압이 변했으면 true. 아니면 false.  
        #endregion
        public bool SetVoltage(CanBuffer buffer)
        {
            bool changed = false;
            // Cell 전압 정보 저장
            using (var reader = buffer.GetReader())
            {
                // Reading Voltages before the loop forces the backing array to exist, which the
                // loop then uses directly through _voltages; a voltages array assigned with fewer
                // than four items changes how many words are read.
                int length = Voltages.Length;
                for (int i = 0; i < length; i++)
                {
                    // Each cell is a signed 16-bit word in millivolts; 3300 becomes 3.3 V.
                    double value = reader.ReadInt16() * VoltFactor; //## 전지전압[V] = Data[Byte] * 0.001 : 즉 0 ~ 0.101V가 가능 
                    log.Trace("BqmsModule({0}) Cell({1}) Volt {2}V", ModuleNo, i + 1, value);
                    // A change counts only beyond one step of 0.001 V, so tiny jitter does not
                    // report a change; later cells are still stored after the first change is
                    // found.
                    if (!changed && Math.Abs(value - _voltages[i]) > VoltFactor)
                    {
                        changed = true;
                    }
                    _voltages[i] = value;
                }
            }
            return changed;
        }
        #region SoundReady
        //BQMS에서 정상 수신 :  tempNo = 1123072
        //tempNo  # temp data
        //camera.stmp.sts/등온도값 : 전지 셀 온도 Cell Temp1~4
        //return 전지 온도가 변했으면 true. 아니면 false.  
        #endregion
        public bool SetTemperature(CanBuffer buffer)
        {
            bool changed = false;
            // Cell 온도 정보 저장
            using (var reader = buffer.GetReader())
            {
                // Touching Temperatures first ensures _temperatures exists before the loop indexes
                // it.
                int length = Temperatures.Length;
                for (int i = 0; i < length; i++)
                {
                    short temp = reader.ReadInt16();
                    // short.MaxValue marks a missing reading and is stored as -20, which StringVc
                    // also treats as "no value" for ambient temperature.
                    double value = -20;
                    if (temp != short.MaxValue)
                    {
                        // Tenths of a degree: 253 becomes 25.3.
                        value = temp * TempFactor;  //## 온도 = data[Byte] * 0.1 : 즉 -20 ~ 360도가 가능
                    }

                    if (!changed && Math.Abs(value - _temperatures[i]) > TempFactor)
                    {
                        changed = true;
                    }
                    _temperatures[i] = value;
                }
            }
            return changed;
        }
        #region SoundReady
        //resultNo  # result 온라인 계측법에서 값을 읽어옴
        //camera.trst/나 camera.srst //전지 셀에서 축정된 내부저항
        //고정저항으로 계측하였음 Resistance Factor = 0.01 데이터변환할 필요 있음 test.fsrfc.r_correctionn가 각각 채널별로 한 개씩 더 존재함
        //그외 리턴 값 BMS정상
        #endregion
        public bool SetResistance(CanBuffer buffer, out BqmsResistance resistance)
        {
            using (var reader = buffer.GetReader())
            {
                // The first four bytes pack the channel in the low byte and a 24-bit value above
                // it.
                uint id = reader.ReadUInt32();
                byte channel = (byte)(id & 0xFF);
                // Example: 0x0012D001 gives channel 1 and raw 0x12D0, that is 4816 * 0.001 =
                // 4.816.
                uint val = (id >> 8) & 0x00FFFFFF;

                // 0x7FFFFF is the overflow code and is stored as 100, which BqmsResistance shows
                // as "O.F".
                resistance = new BqmsResistance
                {
                    Channel = channel,
                    // 100이면 measuring deadband범위를 벗어난 것임 : OverFlow를 의미
                    Value = val == ConstCanValue.OVER_FLOW ? 100 : Math.Round(val * VoltFactor, 3),   //## 전지의 내부저항[Ohm] = Data[Byte] * 0.001
                    Correction = reader.ReadInt16() * RCorrectFactor //보정값백분율로 뿌림 : 온도에 따라 value 값이 변화하는 것 보정 중간값은 1으로  값에 곱하기로 계산 됨 
                };

                // The channel byte must be 1 to 4; 0 or anything above 4 throws
                // IndexOutOfRangeException after the out value is already set.
                Resistance[channel - 1] = resistance;
            }
            return true;
        }

        public void SetVoltPhase(CanBuffer buffer)
        {
            // Parses into the field by ref, so the struct stored in this module is updated in
            // place.
            BqmsCellVoltPhase.Parse(buffer, ref _cellVoltPhase);
            log.Trace("BqmsModule({0}) VoltPhase coc({1}) offset({2}) Phase({3})", ModuleNo,
                _cellVoltPhase.Cocflag, _cellVoltPhase.Offset, _cellVoltPhase.Phase);
        }
        #region SoudReady
        //BQMS에서 정상 수신 Keep모드에서 자동보정:  correctionNo = 1126272
        //correctionNo  # 고정 저항 보정값 data
        //test.fsrfc.r_correctionn : 각 채널 [0] = Module rst correction값, [1] = rsc1 correction값, [2] = rsc2 correction값~
        //전지 셀에 연결된 rscng값이 시스템 목표의 rst 범위를 벗어나면 자동으로 rscng값을 가변 시킨 후 각 전지셀의 저항 즉 rst를 보정 시킴
        //최종적으로 전체 100% 보정이 완료되면 수동/자동으로 확정 가능함
        //보정 진행 중 CURRENT PRESSENT 기능이 수행 되어 보정이 종료되면 이상기 전지셀 저항은 음수값 증가, 이상기 전지셀 저항 이상에 따른
        //교체시점을 알려주는 기능으로 module에서 engine으로 전달. engine은 table에 저장하며 engine 껏다 켜도 table에 이력남김
        #endregion
        public bool SetResistCorrection(CanBuffer buffer)
        {
            bool changed = false;
            using (var reader = buffer.GetReader())
            {
                // CellResistCorrections is read first so that _cellResistCorrections is not null
                // in the loop.
                int length = CellResistCorrections.Length;
                for (int i = 0; i < length; i++)
                {
                    // Hundredths: 150 becomes 1.5.
                    double correction = reader.ReadInt16() * RCorrectFactor;

                    log.Trace("BqmsModule({0}) Cell({1}) Resistance correction {2}", ModuleNo, i + 1, correction);
                    if (!changed && Math.Abs(correction - _cellResistCorrections[i]) > RCorrectFactor)
                    {
                        changed = true;
                    }
                    _cellResistCorrections[i] = correction;
                }
            }
            return changed;
        }
        #region SoundReady
        //BQMS에서 정상 수신 :  testNo = 70464
        //testNo  # test data(module 전지 저항측정에 쓰면 됨
        //filter1_volt, filter1Current, gcomp, r 값 취득 파형 얻으면 해당 채널의 gain 값 m_test[i].r_gain 만 따로 저장 소프트웨어에서 쓰지 않음 
        //Filtered_I, Filtered_V, 는 변환 필요 
        #endregion
        public bool SetCellGain(CanBuffer buffer, out byte channel)
        {
            // The channel comes from the high nibble of byte 1; it must be 1 to 4 or indexing
            // throws.
            channel = BqmsTestData.GetChannel(buffer);
            int index = channel - 1;
            BqmsTestData testData = TestDatas[index];
            // Only the fields of the received section are overwritten, so the values from the
            // other section stay as they were.
            BqmsTestData.Parse(buffer, ref testData);
            TestDatas[index] = testData;

            return true;
        }
        #region SoundReady
        //CCU에게 저항 보정값 보내기 모듈의 주기마다 보내줌 
        //模块周期性发送送至CCU：1134592 + moduleNo
        #endregion
        public static CanBuffer GetRequestResisCorrCanBuffer(int moduleNo, double[] resistCorrections)
        {
            // One request ID per module: module 3 gives 0x115003.
            var buffer = new CanBuffer { CanID = BqmsSendId.SET_RESIST_CORRECT_MASK + moduleNo };
            //BQMS에서 CCU로 전송하는 Frame:  correction_state = 0x115000(1134592), BqmsResistCorrReqNo
            //CCU 받은 후 바로 변환하여 고정저항기로 보냄

            using (var writer = buffer.GetWriter())
            {
                foreach (var correct in resistCorrections)
                {
                    // Inverse of RCorrectFactor; 1.5 is sent as 150. The value is rounded to the
                    // nearest step, and values beyond the short range are not checked.
                    writer.Write((short)Math.Round(correct * 100));
                }
            }
            return buffer;
        }
    }
}
