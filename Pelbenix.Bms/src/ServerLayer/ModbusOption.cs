namespace Pelbenix.Bms.ServerLayer
{
    /// <summary>
    /// Modbus에 대한 옵션 내용을 기록한다.
    /// </summary>
    public class ModbusOption
    {
        /// <summary>
        /// 사용여부
        /// </summary>
        public bool Off { get; set; }
        /// <summary>
        /// Port
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Defaults: enabled, listening on 502, the standard Modbus TCP port.
        /// </summary>
        public ModbusOption()
        {
            Off = false;
            Port = 502;
        }
    }
}
