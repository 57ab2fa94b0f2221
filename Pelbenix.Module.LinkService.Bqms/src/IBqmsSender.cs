/*
 * Declares the request operations sent to the device over a linker: run/stop, reset, ID info,
 * string gain, cell voltage phase, resistance measurement and corrections, communication mode
 * switches, and periodic or alarm settings. Each one returns a bool.
 */
using Pelbenix.Linkers;
using Pelbenix.Module.LinkService.Bqms.Model;

namespace Pelbenix.Module.LinkService.Bqms
{
	public interface IBqmsSender
	{
	    bool SendByKey(int linkHandle, int type);
		bool SendByKey(ILinker linker, int type);
		bool Send(ILinker linker, Can.CanBuffer buffer);
		bool RequestSetState(ILinker linker, bool isRun);
        bool RequestReset(ILinker linker);
	    bool RequestIdInfo(ILinker linker);
		bool RequestStringGain(ILinker linker);
		bool RequestSetStringGain(ILinker linker, ref StringGain data);
        /// <summary>
        /// option is one of MeasuringOption's three values: ALL, ODD or EVEN.
        /// </summary>
        bool RequestMeasuringResistance(ILinker linker, MeasuringOption option);
        bool RequestAllCellVoltPhase(ILinker linker);
        bool RequestCellVoltPhase(ILinker linker, int moduleNo);
        bool RequestSetCellVoltPhase(ILinker linker, int moduleNo, ref BqmsCellVoltPhase data);
        bool RequestAllCellResistanceCorrections(ILinker linker);
        bool RequestSetCellResistanceCorrections(ILinker linker, int moduleNo, ref double[] corrections);
        bool RequestMeasuringTestMode(ILinker linker, MeasuringOption option, int moduleNumber);
        bool RequestNormalModeSet(ILinker linker);
        bool RequestModbusModeSet(ILinker linker);
	    bool RequestDNPModeSet(ILinker linker);
	    bool RequestRTUModeSet(ILinker linker);
	    /// <summary>
	    /// BqmsProxyProcessor stores incoming frames whose ids equal BqmsSendId.PERIOD_GETSET,
	    /// IRPERIOD_GETSET, DISCHARGE_ALARM_GETSET, VERSION_GET, UnitMax and Deadband on the proxy,
	    /// so the replies to these settings show up there.
	    /// </summary>
	    bool RequestSetPeriodGet(ILinker linker, int Function, int Period);
	    bool RequestVersionGet(ILinker linker);
	    bool RequestIRPeriodGetSet(ILinker linker, int Function, int Period);
	    bool RequestDischargeAlarmSetGet(ILinker linker, int Function, double DichargeRecogValue, double DischargeFreeValue);
        bool RequestUnitMax(ILinker linker, int function, int unitMax);
        bool RequestDeadBand(ILinker linker, int function, double stringVoltage, double stringCurrent, double rippleCurrent, double temperature, double cellVoltage, double cellInternal);
    }
}
