namespace Pelbenix.Module.LinkService.Bqms.Model
{
    /// <summary>
    /// First data byte of the volt-phase and string-gain frames: 0 asks the module for its
    /// setting, 1 carries values to apply (see BqmsCellVoltPhase.GetRequestCanBuffer).
    /// </summary>
    public static class CocFlag
    {
        public const byte REQUEST = 0x00;
        public const byte COMMAND = 0x01;

        public static string ToString(byte flag)
        {
            switch (flag)
            {
                case REQUEST:
                    return "REQUEST";
                case COMMAND:
                    return "COMMAND";
                default:
                    return string.Format("0x{0:X2}", flag);
            }
        }
    }
}
