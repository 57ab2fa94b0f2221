// Stand-in for the NModbus library (namespaces Modbus.Data / Modbus.Device), written from this project's calls.
namespace Modbus.Message
{
    public interface IModbusMessage
    {
        byte FunctionCode { get; }

        byte SlaveAddress { get; }

        /// <summary>
        /// Unit id followed by the protocol data unit (function code, then its data).
        /// </summary>
        byte[] MessageFrame { get; }
    }

    internal class ModbusRequest : IModbusMessage
    {
        public ModbusRequest(byte[] frame)
        {
            MessageFrame = frame;
        }

        public byte FunctionCode
        {
            get { return MessageFrame[1]; }
        }

        public byte SlaveAddress
        {
            get { return MessageFrame[0]; }
        }

        public byte[] MessageFrame { get; private set; }
    }
}
