using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Bms.ServerLayer
{
    /// <summary>
    /// 통신
    /// </summary>
    public interface IModbusService
    {
        /// <summary>
        /// ModbusService에서 사용할 DB임
        /// </summary>
        BankDb ServiceBankDb { get; set; }

        /// <summary>
        /// 통신 시작
        /// </summary>
        void Start();

        /// <summary>
        /// 데이터 스토어 초기화
        /// </summary>
        void InitDataStore();

        /// <summary>
        /// DC 전압 데이터 갱신
        /// </summary>
        void UpdateDcVoltage();

        /// <summary>
        /// DC 전류 데이터 갱신
        /// </summary>
        void UpdateDcCurrent();

        /// <summary>
        /// 주변온도 갱신
        /// </summary>
        void UpdateAmbientTemp();
        
        /// <summary>
        /// 전체 경보 갱신
        /// </summary>
        void UpdateTotalAlarm();

        /// <summary>
        /// Cell 전압 갱신
        /// </summary>
        void UpdateCellVolt(int cellNo);

        /// <summary>
        /// Cell 저항 갱신
        /// </summary>
        void UpdateCellResistance(int cellNo);

        /// <summary>
        /// Cell 온도 갱신
        /// </summary>
        void UpdateCellTemperature(int cellNo);
        
        /// <summary>
        /// 통신 중지
        /// </summary>
        void Stop();

        /// <summary>
        /// 주변온도 갱신
        /// </summary>
        /// <param name="bank">뱅크</param>
        void UpdateAmbientTemp(Bank bank);

        /// <summary>
        /// 충전 경보기준 갱신
        /// </summary>
        /// <param name="bank">뱅크</param>
        void UpdateAlarmStandardOfCharge(Bank bank);

        /// <summary>
        /// 방전 경보기준 갱신
        /// </summary>
        /// <param name="bank">뱅크</param>
        void UpdateAlarmStandardOfDisCharge(Bank bank);

        /// <summary>
        /// Updates an alarm reference for a bank. The meaning of each type value is defined by the
        /// implementation, and this interface does not restrict the range.
        /// </summary>
        void UpdateAlarmRef(int type, Bank bank);

        /// <summary>
        /// DC 데이터 갱신
        /// </summary>
        /// <param name="bank">뱅크</param>
        void UpdateDcData(Bank bank);

        /// <summary>
        /// Cell 전압 통계 갱신
        /// </summary>
        /// <param name="bank">뱅크</param>
        void UpdateCellVoltStatistic(Bank bank);

        /// <summary>
        /// Cell 온도 통계 갱신
        /// </summary>
        /// <param name="bank">뱅크</param>
        void UpdateCellTempStatistic(Bank bank);

        /// <summary>
        /// Cell 저항 통계 갱신
        /// </summary>
        /// <param name="bank">뱅크</param>
        void UpdateCellRegStatistic(Bank bank);

        /// <summary>
        /// Cell 저항 갱신
        /// </summary>
        /// <param name="bank">뱅크</param>
        void UpdateCellReg_Ref(Bank bank);

        /// <summary>
        /// 경보정보 갱신
        /// </summary>
        /// <param name="bank">뱅크</param>
        void UpdateAlarmData(Bank bank);

        /// <summary>
        /// 경보정보 갱신
        /// </summary>
        /// <param name="bank"></param>
        void UpdateExternalData(Bank bank);
        /// <summary>
        /// Updates the network state of the given bank.
        /// </summary>
        void UpdateNetState(Bank bank);

        /// <summary>
        /// Writes one cell's measurements. A null argument means that quantity has no value in this
        /// call; how a null is applied is left to the implementation.
        /// </summary>
        void UpdateCellValue(Bank bank, int cellNumber, double? volt = null, double? resistance = null, double? temp = null);
    }
}
