namespace Pelbenix.BMS
{
    /// <summary>
    /// How a connected device is matched to a registered one in ServerContext.KeyDeviceIdMap.
    /// ModeBank (LorraVan) and IP (Pelbenix.Module.RemoteService) both key a device by its IP
    /// alone, without the port the device happens to connect from; being the default, this is
    /// the mode a server runs in.
    /// </summary>
    public enum LinkKeyMode
    {
        ModeBank = 0,
        IP = ModeBank
    }
}
