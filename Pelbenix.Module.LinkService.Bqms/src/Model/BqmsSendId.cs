namespace Pelbenix.Module.LinkService.Bqms.Model
{
    /// <summary>
    /// Send Can id
    /// </summary>
    public static class BqmsSendId
    {
        /// <summary>
        /// IR 상수를 읽는 CAN ID이다.
        /// </summary>
        public const int GET_STRING_GAIN = 0x11_20_00;

        /// <summary>
        /// 셀간 저항값을 측정한다.
        /// </summary>
        public const int MEASURE_RESISTANCE = 0x10_30_00;

        /// <summary>
        /// 수신 접점의 출력 설정
        /// </summary>
        public const int SET_OUT_CONTRACT = 0x10_50_00;

        /// <summary>
        /// 채널을  Get하기 위한 can id
        /// </summary>
        public const int GET_CHANNEL = 0x11_10_00;

        /// <summary>
        /// Test모드 상태에서 Data를 읽기 위한 Can id
        /// </summary>
        public const int GET_TEST_MODE_DATA = 0x1A_A0_00;

        /// <summary>
        /// BQMS이 리셋
        /// </summary>
        public const int REMOTE_RESET = 0x3B_B0_00;

        /// <summary>
        /// 측정 정지
        /// </summary>
        public const int SEND_STOP = 0x3E_E0_00;

        /// <summary>
        /// 측정 시작
        /// </summary>
        public const int SEND_START = 0x3F_F0_00;

        /// <summary>
        /// cell module volt phase를 BQMS에 전체 Request한다.
        /// </summary>
        public const int VOLT_PHASE_ALL = 0x11_30_00;

        /// <summary>
        /// cell module volt phase를 BQMS에 mask Request한다.
        /// </summary>
        public const int VOLT_PHASE_MASK = 0x11_30_00;

        /// <summary>
        /// 저항 보정치를 읽음
        /// </summary>
        public const int GET_RESIST_CORRECT = 0x11_40_00;

        /// <summary>
        /// 저항 보정치를 세트
        /// </summary>
        public const int SET_RESIST_CORRECT_MASK = 0x11_50_00;

        /// <summary>
        /// modbus 모드를 설정한다.
        /// </summary>
        public const int MODE_MODBUS_SET = 0x3C_10_00;

        /// <summary>
        /// normal 모드를 설정한다.
        /// </summary>
        public const int MODE_NORMAL_SET = 0x3C_20_00;

        /// <summary>
        /// RTU(USB) 모드를 설정한다.
        /// </summary>
        public const int MODE_RTU_SET = 0x3C_70_00;

        /// <summary>
        /// change or send period
        /// </summary>
        public const int PERIOD_GETSET = 0x3C_30_00;

        /// <summary>
        /// change or send IR Period
        /// </summary>
        public const int IRPERIOD_GETSET = 0x3C_40_00;

        /// <summary>
        /// change or send Discharge Alarm
        /// </summary>
        public const int DISCHARGE_ALARM_GETSET = 0x3C_50_00;

        /// <summary>
        /// DNP 모드를 설정한다.
        /// </summary>
        public const int MODE_DNP_SET = 0x3C_60_00;

        /// <summary>
        /// Version GET
        /// </summary>
        public const int VERSION_GET = 0x3C_00_00;

        /// <summary>
        /// Change, Send UnitMax
        /// </summary>
        public const int UnitMax = 0x3C_70_00;

        /// <summary>
        /// Change, Send Deadband
        /// </summary>
        public const int Deadband = 0x3C_80_00;


    }
}
