/*
 * Extends the generic repository with bank and device configuration: first-time bank setup, alarm
 * standards per bank, field-by-field updates of DeviceInfo, Bank and DischargeInfo, and device
 * channel upkeep. It also covers user lookup and password change, external settings by bank, cell
 * memo deletion and AlarmDb replacement.
 */
namespace Pelbenix.Bms.DataAccessLayer
{
    using Pelbenix.Bms.DataAccessLayer.Alarm;
    using System;
    using System.Collections.Generic;
    using Domain;

    public interface IInfoRepository : IRepository
    {
        //Site 첫 설정 시
        void AddBankAtFirst(Bank bank);
        //해당 Bank의 알람 기준 가져오기
        IList<AlarmStandardsDbItem> FindAlarmStandards(Guid bankId);
        void UpdateMeasuringResistanceTime(DeviceInfo deviceInfo);

        void UpdatePeriod(DeviceInfo deviceInfo);
        void UpdateDeviceNo(DeviceInfo deviceInfo);
        void UpdateLinkInfo(DeviceInfo deviceInfo);
        void UpdateDisChargeMode(DeviceInfo deviceInfo);
        void UpdateDischargeId(Bank bank);
        void UpdateAmbientTempCellNumber(Guid bankId, int? AmbientTempCellNumber);
        void UpdateDisChageEnd(DischargeInfo dischargeInfo);
        void UpdateNeedEqualizingCharge(Bank bank);
        
        void AddOrUpdateDeviceChannel(DeviceChannel deviceChannel);
        void DeleteDeviceChannel(DeviceChannel deviceChannel);

        IList<User> GetUser(string name);
        void ChangePassword(int id, string password);
        User SelectById(int id);
        void DeleteUser(int id);
        void ExternalDeleteByBank(Guid bankId);
        IList<ExternalSetting> ExternalSelectByBank(Guid bankId);
        void DeleteCellMemo(Guid bankId, int cellNumber);
        void DeleteInsertAlarmDb(AlarmDb alarmDb);


    }
}
