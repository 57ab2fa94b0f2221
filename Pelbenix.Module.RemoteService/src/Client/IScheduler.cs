/*
 * Declares the remote scheduler contract with a settable RemoteScheduleMode, plus a separate
 * SchduleMode enum.
 */
namespace Pelbenix.Module.RemoteService.Protobuf.Client
{
    internal interface IRemoteScheduler
    {
        RemoteScheduleMode Mode { get; set; }

        void Run();

        void Stop();
    }

    public enum RemoteScheduleMode
    {
        Stop,
        BatteryView,
        AlarmView,
        SystemManagement,
    }

    public enum SchduleMode
    {
        Normal,
        PridenixDams
    }
}
