namespace Pelbenix.Bms.Remote
{
    /// <summary>
    /// 封包消息归属类型
    /// </summary>
    public enum PackMsgCategory
    {
        /// <summary>
        /// 未定义
        /// </summary>
        UNKNOWN,
        /// <summary>
        /// 系统
        /// </summary>
        SYSTEM,
        /// <summary>
        /// 设备
        /// </summary>
        DEVICE_COMMAND,
        /// <summary>
        /// 电池数据查询
        /// </summary>
        BANK_DATA_GET,
        /// <summary>
        /// 电池数据设置
        /// </summary>
        BANK_DATA_SET,
        /// <summary>
        /// 报警
        /// </summary>
        ALARM,
        /// <summary>
        /// 盐图
        /// </summary>
        DRYCON,
        /// <summary>
        /// 권한
        /// </summary>
        Authorization
    }

    /// <summary>
    /// 封包消息类型
    /// </summary>
    public enum PackMsg
    {
        #region 通用
        /// <summary>
        /// 未定义
        /// </summary>
        UNKNOWN,
        #endregion

        #region 系统
        /// <summary>
        /// 系统红外线日志请求
        /// </summary>
        REQ_SYSTEM_LOG,
        /// <summary>
        /// 系统红外线日志响应
        /// </summary>
        RESP_SYSTEM_LOG,
        /// <summary>
        /// 系统初始请求
        /// </summary>
        REQ_INIT_TREE,
        /// <summary>
        /// 系统初始响应
        /// </summary>
        RESP_INIT_TREE,
        /// <summary>
        /// 系统响应 - bank 列表
        /// </summary>
        RESP_INIT_TREE_BANKS,
        /// <summary>
        /// 系统响应/ 设备电池列表- bank 列表
        /// </summary>
        REQ_BANK_LIST,
        /// <summary>
        /// 系统响应/ 设备电池列表- bank 列表
        /// </summary>
        RESP_BANK_LIST,
        /// <summary>
        /// 系统请求 -  站点名称 配置
        /// </summary>
        REQ_SET_SITE_NAME,
        #endregion

        #region 电池数据
        /// <summary>
        /// 电池请求
        /// </summary>
        REQ_BANK,
        /// <summary>
        /// 电池响应
        /// </summary>
        RESP_BANK,
        /// <summary>
        /// 设置电池名称
        /// </summary>
        REQ_SET_BANK_NAME,
        /// <summary>
        /// 电池直流与环境温度请求
        /// </summary>
        REQ_BANK_DC_AMBIENT_TEMP,
        /// <summary>
        /// 电池直流与环境温度响应
        /// </summary>
        RESP_BANK_DC_AMBIENT_TEMP,
        /// <summary>
        /// 电池直流列表请求
        /// </summary>
        REQ_BANK_DC_LIST,
        /// <summary>
        /// 电池直流列表响应
        /// </summary>
        RESP_BANK_DC_LIST,
        /// <summary>
        /// 单体列表请求
        /// </summary>
        REQ_CELL_LIST,
        /// <summary>
        /// 单体列表响应
        /// </summary>
        RESP_CELL_LIST,
        #endregion

        #region 统计
        /// <summary>
        /// 请求历史数据的日期列表
        /// </summary>
        REQ_CELL_LIST_HISTORY,
        /// <summary>
        /// 请求历史数据-电池属性与电池状态
        /// </summary>
        REQ_CELL_LIST_HISTORY_BANKDATA,
        /// <summary>
        /// 请求历史数据-删除
        /// </summary>
        REQ_CELL_LIST_HISTORY_DELETE,
        /// <summary>
        /// 请求历史数据的日期列表，带单体的个数信息
        /// </summary>
        REQ_CELL_LIST_HISTORY_WITH_ALL_CELL_2,
        /// <summary>
        /// 响应历史数据的日期列表
        /// </summary>
        RESP_DATE_LIST_HISTORY,
        /// <summary>
        /// 响应历史数据
        /// </summary>
        RESP_CELL_LIST_HISTORY,
        /// <summary>
        /// 响应历史数据
        /// </summary>
        RESP_CELL_LIST_HISTORY_BANKDATA,
        /// <summary>
        /// 响应历史数据， 带 电池个数
        /// </summary>
        RESP_CELL_LIST_HISTORY_WITH_ALL_CELL_2,
        #endregion

        #region 设备信息
        /// <summary>
        /// 设备信息请求
        /// </summary>
        REQ_DEVICE_INFO,
        /// <summary>
        /// 设备信息响应
        /// </summary>
        RESP_DEVICE_INFO,
        /// <summary>
        /// 设置设备信息
        /// </summary>
        REQ_SET_DEVICE_INFO,
        /// <summary>
        /// 设置采集周期
        /// </summary>
        REQ_SET_DEVICE_PERIOD,
        /// <summary>
        /// 设置连接信息
        /// </summary>
        REQ_SET_LINK_INFO,
        #endregion

        #region 电池
        /// <summary>
        /// 电池信息请求
        /// </summary>
        REQ_BANK_INFO,
        /// <summary>
        /// 电池信息响应
        /// </summary>
        RESP_BANK_INFO,
        /// <summary>
        /// 设置电池信息
        /// </summary>
        REQ_SET_BANK_INFO,
        /// <summary>
        /// 请求 - bank 的总的报警信息更新
        /// </summary>
        REQ_UPDATED_ALARM_SUMMARY,
        /// <summary>
        /// 响应 - bank 的直流电压总的报警信息
        /// </summary>
        RESP_ALARM_SUMMARY_OF_DC_VOLT,
        /// <summary>
        /// 响应 - bank 的直流电压总的报警信息
        /// </summary>
        RESP_ALARM_SUMMARY_OF_DC_CURR,
        /// <summary>
        /// 响应 - bank 的直流电压总的报警信息
        /// </summary>
        RESP_ALARM_SUMMARY_OF_AMBIENT_TEMP,
        /// <summary>
        /// 响应 - bank 的单体电压总的报警信息
        /// </summary>
        RESP_ALARM_SUMMARY_OF_CELL_VOLT,
        /// <summary>
        /// 响应 - bank 的单体温度总的报警信息
        /// </summary>
        RESP_ALARM_SUMMARY_OF_CELL_TEMP,
        /// <summary>
        /// 响应 - bank 的单体内阻总的报警信息
        /// </summary>
        RESP_ALARM_SUMMARY_OF_CELL_RESIST,
        /// <summary>
        /// 请求 - bank 的报警值设置实时更新
        /// </summary>
        REQ_UPDATED_ALARM_STANDARD,
        /// <summary>
        /// 响应 - bank 的直流电压总的报警标准
        /// </summary>
        RESP_ALARM_STANDARD_OF_DC_VOLT,
        /// <summary>
        /// 响应 - bank 的直流电流总的报警标准
        /// </summary>
        RESP_ALARM_STANDARD_OF_DC_CURR,
        /// <summary>
        /// 响应 - bank 的浮充电流总的报警标准
        /// </summary>
        RESP_ALARM_STANDARD_OF_CHARGE,
        /// <summary>
        /// 响应 - bank 的放点电流总的报警标准
        /// </summary>
        RESP_ALARM_STANDARD_OF_DISCHARGE,
        /// <summary>
        /// 响应 - bank 的单体电压总的报警信息
        /// </summary>
        RESP_ALARM_STANDARD_OF_CELL_VOLT,
        /// <summary>
        /// 响应 - bank 的单体温度总的报警信息
        /// </summary>
        RESP_ALARM_STANDARD_OF_CELL_TEMP,
        /// <summary>
        /// 响应 - bank 的单体内阻总的报警信息
        /// </summary>
        RESP_ALARM_STANDARD_OF_CELL_RESIST,
        /// <summary>
        /// 响应 - bank 的环境温度总的报警标准
        /// </summary>
        RESP_ALARM_STANDARD_OF_AMBIENT_TEMP,
        /// <summary>
        /// 响应 - bank 的单体电导总的报警标准
        /// </summary>
        RESP_ALARM_STANDARD_OF_CELL_SIEMENS,
        /// <summary>
        /// 响应 - bank 的浮充 总的报警标准
        /// </summary>
        RESP_ALARM_STANDARD_OF_EQUALIZING_CHARGE,
        /// <summary>
        /// 请求报警状态
        /// </summary>
        REQ_BQMS_MODULE_STATUS,
        /// <summary>
        /// 响应报警状态
        /// </summary>
        RESP_BQMS_MODULE_STATUS,
        /// <summary>
        /// 请求 - bank 的直流电压总的报警标准
        /// </summary>
        REQ_SET_ALARM_STANDARD_OF_DC_VOLT,
        /// <summary>
        /// 请求 - bank 的直流电压总的报警标准
        /// </summary>
        REQ_SET_ALARM_STANDARD_OF_DC_CURR,
        /// <summary>
        /// 请求 - bank 的浮充电流总的报警标准
        /// </summary>
        REQ_SET_ALARM_STANDARD_OF_CHARGE,
        /// <summary>
        /// 请求 - bank 的放电电流总的报警标准
        /// </summary>
        REQ_SET_ALARM_STANDARD_OF_DISCHARGE,
        /// <summary>
        /// 请求 - bank 的单体电压总的报警标准
        /// </summary>
        REQ_SET_ALARM_STANDARD_OF_CELL_VOLT,
        /// <summary>
        /// 请求 - bank 的单体温度总的报警标准
        /// </summary>
        REQ_SET_ALARM_STANDARD_OF_CELL_TEMP,
        /// <summary>
        /// 请求 - bank 的单体电阻总的报警标准
        /// </summary>
        REQ_SET_ALARM_STANDARD_OF_CELL_RESIST,
        /// <summary>
        /// 请求 - bank 的环境温度总的报警标准
        /// </summary>
        REQ_SET_ALARM_STANDARD_OF_AMBIENT_TEMP,
        /// <summary>
        /// 请求 - bank 的单体温度总的报警标准
        /// </summary>
        REQ_SET_ALARM_STANDARD_OF_CELL_SIEMENS,
        /// <summary>
        /// 请求 - bank 的 浮充 总的报警标准
        /// </summary>
        REQ_SET_ALARM_STANDARD_OF_EQUALIZING_CAHRGE,
        /// <summary>
        /// 请求 - bank 的单体 更新的统计数据
        /// </summary>
        REQ_UPDATE_CELL_STATISTIC,
        /// <summary>
        /// 响应 - bank 的单体电压的统计
        /// </summary>
        RESP_STATISTIC_OF_CELL_VOLT,
        /// <summary>
        /// 响应 - bank 的单体温度的统计
        /// </summary>
        RESP_STATISTIC_OF_CELL_TEMP,
        /// <summary>
        /// 响应 - bank 的单体内阻的统计
        /// </summary>
        RESP_STATISTIC_OF_CELL_RESIST,
        /// <summary>
        /// 请求单体内阻测量
        /// </summary>
        REQ_MESURING_RESISTANCE,
        /// <summary>
        /// 取消单体内阻测量
        /// </summary>
        REQ_STOP_MESURING,
        #endregion

        #region 报警
        /// <summary>
        /// 告警通知
        /// </summary>
        NOTIFY_ALARM,
        /// <summary>
        /// bank 告警信息请求
        /// </summary>
        REQ_BANK_ALARM_LIST,
        /// <summary>
        /// bank 告警信息响应
        /// </summary>
        RESP_ALARM_LIST_OF_BANK,
        /// <summary>
        /// cell 告警信息响应
        /// </summary>
        RESP_ALARM_LIST_OF_CELL,
        /// <summary>
        /// 请求 - 电池报警列表
        /// </summary>
        REQ_BANK_CELL_ALARM_DELETE,

        /// <summary>
        /// 请求的告警历史 - bank 告警信息请求
        /// </summary>
        REQ_BANK_HISTORY_ALARM_LIST,
        /// <summary>
        /// 响应的告警历史 - bank 告警信息请求
        /// </summary>
        RESP_ALARM_LIST_OF_BANK_HISTORY,
        /// <summary>
        /// 请求的告警历史 - cell 告警信息请求
        /// </summary>
        REQ_CELL_HISTORY_ALARM_LIST,
        /// <summary>
        /// 响应的告警历史 - cell 告警信息请求
        /// </summary>
        RESP_ALARM_LIST_OF_CELL_HISTORY,

        /// <summary>
        /// 请求的告警历史信息
        /// </summary>
        REQ_HISTORY_ALARM_LIST,
        /// <summary>
        /// 响应的告警历史信息
        /// </summary>
        RESP_HISTORY_ALARM_LIST,
        #endregion

        #region 设备
        /// <summary>
        /// 未注册设备请求
        /// </summary>
        REQ_SYSTEM_DEVICES_NOT_REGISTED,
        /// <summary>
        /// 未注册设备响应
        /// </summary>
        RESP_SYSTEM_DEVICES_NOT_REGISTED,
        /// <summary>
        /// 已注册设备请求
        /// </summary>
        REQ_SYSTEM_DEVICES_REGISTED,
        /// <summary>
        /// 已注册设备响应
        /// </summary>
        RESP_SYSTEM_DEVICES_REGISTED,
        /// <summary>
        /// 电池增加
        /// </summary>
        REQ_ADD_NEW_BANK,
        /// <summary>
        /// 电池增加响应
        /// </summary>
        RESP_ADD_NEW_BANK,
        /// <summary>
        /// 电池删除
        /// </summary>
        REQ_DELETE_BANK,
        /// <summary>
        /// 电池删除响应
        /// </summary>
        RESP_DELETE_BANK,
        /// <summary>
        /// OID 列表请求
        /// </summary>
        REQ_OID_LIST,
        /// <summary>
        /// OID 列表响应
        /// </summary>
        RESP_OID_LIST,
        /// <summary>
        /// 设置 OID 列表
        /// </summary>
        REQ_SET_OID_LIST,
        #endregion

        #region 站点
        /// <summary>
        /// 站点增加
        /// </summary>
        REQ_ADD_NEW_SITE,   
        /// <summary>
        /// 站点增加响应
        /// </summary>
        RESP_ADD_NEW_SITE,
                          
        /// <summary>
        /// 站点删除
        /// </summary>
        REQ_DELETE_SITE,  
         /// <summary>
        /// 站点删除响应
        /// </summary>
        RESP_DELETE_SITE,
        #endregion

        #region 放电日志
        /// <summary>
        /// 盐图放电日志请求 
        /// </summary>
        REQ_GET_DISLOG_LIST,
        /// <summary>
        /// 盐图放电日志响应 
        /// </summary>
        RESP_DISLOG_LIST,
        /// <summary>
        /// 盐图放电日志  数据请求
        /// </summary>
        REQ_GET_DISLOG_DATAS,
        /// <summary>
        /// 盐图放电日志  数据响应
        /// </summary>
        RESP_DISLOG_DATAS,
        #endregion

        #region 单体历史
        /// <summary>
        /// 请求单体号的历史数据
        /// </summary>
        REQ_Cell_history_by_no,
        /// <summary>
        /// 请求单体号的历史数据
        /// </summary>
        RESP_Cell_history_by_no,
        #endregion

        #region Email 报警报告
        /// <summary>
        /// 设置EMail信息
        /// </summary>
        REQ_SET_EMAIL_INFO,
        /// <summary>
        /// 应答设置EMail消息
        /// </summary>
        RESP_EMAIL_INFO,
        /// <summary>
        /// 请求EMail信息
        /// </summary>
        REQ_GET_EMAIL_INFO,
        /// <summary>
        /// 请求发送测试Email信息
        /// </summary>
        REQ_SEND_TEST_EMAIL,
        /// <summary>
        /// 回复发送测试NEmail信息
        /// </summary>
        RESP_SEND_TEST_EMAIL,
        #endregion

        #region 环境监测仪
        /// <summary>
        /// 环境监测仪
        /// </summary>
        REQ_DRYIO,

        /// <summary>
        /// 响应环境监测仪
        /// </summary>
        RESP_DRYIO,
        #endregion
        #region 권한
        /// <summary>
        /// SignIn
        /// </summary>
        REQ_SignIn,
        /// <summary>
        /// Sign-in reply; it takes the next implicit value after REQ_SignIn, so each reply sits one
        /// above its request.
        /// </summary>
        RESP_SignIn,
        /// <summary>
        /// SignOut
        /// </summary>
        REQ_SignOut,
        /// <summary>
        /// Sign-out reply. Members here have no explicit numbers, so inserting or removing any
        /// member earlier in the enum shifts this value and every one after it.
        /// </summary>
        RESP_SignOut,
        /// <summary>
        /// ChangePassword
        /// </summary>
        REQ_ChangePassword,
        /// <summary>
        /// Reply to a password change, paired with REQ_ChangePassword just above.
        /// </summary>
        RESP_ChangePassword,
        /// <summary>
        /// Users
        /// </summary>
        REQ_ListUser,
        /// <summary>
        /// Reply carrying the user list, paired with REQ_ListUser.
        /// </summary>
        RESP_ListUser,
        /// <summary>
        /// User management requests and replies follow as REQ/RESP pairs. Keep each reply directly
        /// after its request so the ordering pattern holds.
        /// </summary>
        REQ_AddUser,
        /// <summary>
        /// Reply to adding a user.
        /// </summary>
        RESP_AddUser,
        /// <summary>
        /// Request to delete a user.
        /// </summary>
        REQ_DeleteUser,
        /// <summary>
        /// Reply to deleting a user.
        /// </summary>
        RESP_DeleteUser,
        /// <summary>
        /// Request to update a user.
        /// </summary>
        REQ_UpdateUser,
        /// <summary>
        /// Reply to updating a user.
        /// </summary>
        RESP_UpdateUser,
        /// <summary>
        /// Group management uses the same REQ/RESP pairing as the user entries above.
        /// </summary>
        REQ_AddGroup,
        /// <summary>
        /// Reply to adding a group.
        /// </summary>
        RESP_AddGroup,
        /// <summary>
        /// Request to delete a group.
        /// </summary>
        REQ_DeleteGroup,
        /// <summary>
        /// Reply to deleting a group.
        /// </summary>
        RESP_DeleteGroup,
        /// <summary>
        /// Request to update a group.
        /// </summary>
        REQ_UpdateGroup,
        /// <summary>
        /// Reply to updating a group. This is the last member of the authorization block.
        /// </summary>
        RESP_UpdateGroup,
        #endregion
        #region Drycon Db Log
        /// <summary>
        /// Drycon Db Log
        /// </summary>
        REQ_RecordData,
        /// <summary>
        /// Reply to REQ_RecordData.
        /// </summary>
        RESP_RecordData,
        /// <summary>
        /// Request for external history. It sits in the Drycon Db Log region, not the External
        /// region below.
        /// </summary>
        REQ_ExternalHistory,
        /// <summary>
        /// Reply to REQ_ExternalHistory.
        /// </summary>
        RESP_ExternalHistory,
        #endregion

        #region External
        /// <summary>
        /// Request for the list of external settings. PackType has a ListExternalSetting member of
        /// the same name.
        /// </summary>
        REQ_ListExternalSetting,
        /// <summary>
        /// Reply carrying the external settings list.
        /// </summary>
        RESP_ListExternalSetting,

        /// <summary>
        /// Request to add an external setting. PackType has an AddExternalSetting member of the
        /// same name.
        /// </summary>
        REQ_AddExternalSetting,
        /// <summary>
        /// Reply to adding an external setting.
        /// </summary>
        RESP_AddExternalSetting,
        /// <summary>
        /// Request to update a cell memo. It is grouped under External even though it concerns a
        /// cell.
        /// </summary>
        REQ_UpdateCellMemo,
        /// <summary>
        /// Reply to a cell memo update.
        /// </summary>
        RESP_UpdateCellMemo,
        /// <summary>
        /// Request to delete a cell memo.
        /// </summary>
        REQ_DeleteCellMemo,
        /// <summary>
        /// Reply to a cell memo deletion.
        /// </summary>
        RESP_DeleteCellMemo,
        #endregion
        /// <summary>
        /// Reset request. It has no RESP_ counterpart in this enum, and it sits outside any region,
        /// so its number depends on every member above it.
        /// </summary>
        REQ_Reset,
        /// <summary>
        /// 设置环境温度单体号
        /// </summary>
        REQ_AmbientTempCellNumber,
        /// <summary>
        /// 应答设置环境温度单体号
        /// </summary>
        RESP_AmbientTempCellNumber,
        /// <summary>
        /// 请求Alarm Db信息
        /// </summary>
        REQ_AlarmDbInfo,
        /// <summary>
        /// 响应Alarm Db信息
        /// </summary>
        RESP_AlarmDbInfo,
        /// <summary>
        /// 请求删除插入Alarm Db信息
        /// </summary>
        REQ_DeleteInsertAlarmDb,
        /// <summary>
        /// 响应删除插入Alarm Db信息
        /// </summary>
        RESP_DeleteInsertAlarmDb
    }

    /// <summary>
    /// 响应状态
    /// </summary>
    public enum ResponseState
    {
        /// <summary>
        /// 成功
        /// </summary>
        SUCCESS,
        /// <summary>
        /// 无数据
        /// </summary>
        EMPTY,
        /// <summary>
        /// 未找到电池
        /// </summary>
        NOT_FOUND_BANK,
        /// <summary>
        /// 不支持该服务
        /// </summary>
        NOT_SUPPORT_SERVICE,
        /// <summary>
        /// 不支持该封包类型
        /// </summary>
        NOT_SUPPORT_PACK_TYPE,
        /// <summary>
        /// 错误
        /// </summary>
        ERROR,
        /// <summary>
        /// 冲突的连接信息
        /// </summary>
        ERROR_CONFLICT_LINK_INFO,
        /// <summary>
        /// 不匹配
        /// </summary>
        NOT_MATCHING,       
        /// <summary>
        /// 存在
        /// </summary>
        EXISTS,

    }

    /// <summary>
    /// 封包类型
    /// </summary>
    public enum PackType
    {
        /// <summary>
        /// 空
        /// </summary>
        Null,
        /// <summary>
        /// 响应应答
        /// </summary>
        PackResponseAck,
        /// <summary>
        /// 时间载体
        /// </summary>
        PackTimeArg,
        /// <summary>
        /// 采集周期
        /// </summary>
        PackPeriod,
        /// <summary>
        /// int32 值
        /// </summary>
        PackInt32,
        /// <summary>
        /// int64 值
        /// </summary>
        PackInt64,
        /// <summary>
        /// 字符串
        /// </summary>
        PackString,
        /// <summary>
        /// 带时间戳的系统红外线日志
        /// </summary>
        PackTimestampOfSystemLog,
        /// <summary>
        /// 带时间戳的报警标准
        /// </summary>
        PackTimestampOfAlarmStandards,
        /// <summary>
        /// 带时间戳的报警统计
        /// </summary>
        PackTimestampOfAlarmSummary,
        /// <summary>
        /// 带时间戳的单体统计
        /// </summary>
        PackTimestampOfCellStatistic,
        /// <summary>
        /// 站点
        /// </summary>
        Site,
        /// <summary>
        /// List of sites, the collection counterpart of Site. Because PackType values are implicit
        /// and sequential, appending new members at the end is the only change that leaves existing
        /// values unchanged.
        /// </summary>
        SiteList,
        /// <summary>
        /// 电池
        /// </summary>
        Bank,
        /// <summary>
        /// 电池列表
        /// </summary>
        BankList,
        /// <summary>
        /// 电池直流
        /// </summary>
        BankDc,
        /// <summary>
        /// 电池直流列表
        /// </summary>
        BankDcList,
        /// <summary>
        /// 环境温度
        /// </summary>
        AmbientTemp,
        /// <summary>
        /// 单体 包含了 Voltage 和 Resistance 和 Temperature
        /// </summary>
        Cell,
        /// <summary>
        /// 单体列表
        /// </summary>
        CellList,
        /// <summary>
        /// 电池阵列
        /// </summary>
        BankInfo,
        /// <summary>
        /// 日期列表
        /// </summary>
        DateList,
        /// <summary>
        /// 日期列表 - 带单体个数
        /// </summary>
        DateWithCell2,
        /// <summary>
        /// Bank data
        /// </summary>
        BankData,
        /// <summary>
        /// 高低报警统计
        /// </summary>
        HighLowAlarmSummary,
        /// <summary>
        /// 超高警告统计
        /// </summary>
        OverWarnAlarmSummary,
        /// <summary>
        /// 高低 n个 标准
        /// </summary>
        HighLowAlarmStandard,
        /// <summary>
        /// 浮充、放电
        /// </summary>
        DetectStandard,
        /// <summary>
        /// 内阻报警标准
        /// </summary>
        ResistanceAlarmStandard,
        /// <summary>
        /// 西门子报警标准
        /// </summary>
        SiemensAlarmStandard,
        /// <summary>
        /// 低一个标准
        /// </summary>
        LowAlarmStandard,
        /// <summary>
        /// 统计通用
        /// </summary>
        Statistic,
        /// <summary>
        /// 告警条目
        /// </summary>
        AlarmItem,
        /// <summary>
        /// 告警条目列表
        /// </summary>
        AlarmItemList,
        /// <summary>
        /// 设备信息
        /// </summary>
        DeviceInfo,
        /// <summary>
        /// List of device info entries, the collection counterpart of DeviceInfo.
        /// </summary>
        DeviceInfoList,
        /// <summary>
        /// 站点日志, 要转为 BankLog[]
        /// </summary>
        SystemLogOfBankList,
        /// <summary>
        /// 放电日志
        /// </summary>
        DischargeInfoList,
        /// <summary>
        /// 电池数据
        /// </summary>
        BankDataList,
        /// <summary>
        /// 包含了设备Id，周期和单体No
        /// </summary>
        PackCellNoPeriod,
        /// <summary>
        /// Email 报警报告
        /// </summary>
        EmailInfo,
        /// <summary>
        /// Test Email 发送
        /// </summary>
        SendEmailPack,
        /// <summary>
        /// 环境监测仪
        /// </summary>
        DryContact,
        /// <summary>
        /// 권한
        /// </summary>
        Authorization,
        /// <summary>
        /// Module status payload, named to match the REQ_BQMS_MODULE_STATUS and
        /// RESP_BQMS_MODULE_STATUS messages.
        /// </summary>
        BqmsModuleStatus,
        /// <summary>
        /// DryCon
        /// </summary>
        RecordData,
        /// <summary>
        /// List of external entries.
        /// </summary>
        ExternalList,
        /// <summary>
        /// External
        /// </summary>
        ListExternalSetting,
        /// <summary>
        /// Payload used to add an external setting, named to match REQ_AddExternalSetting.
        /// </summary>
        AddExternalSetting,
        /// <summary>
        /// Alarm Db
        /// </summary>
        AlarmDb,
    }

    /// <summary>
    /// 站点日志数据类型
    /// </summary>
    public enum TypeOfBankLogData
    {
        /// <summary>
        /// 未定义
        /// </summary>
        UNKNOWN,
        /// <summary>
        /// 电池
        /// </summary>
        BANK,
        /// <summary>
        ///  字符串
        /// </summary>
        STRING,
        /// <summary>
        /// 站点
        /// </summary>
        SITE
    }
}
