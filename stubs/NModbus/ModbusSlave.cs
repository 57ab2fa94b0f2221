// Stand-in for the NModbus library (namespaces Modbus.Data / Modbus.Device), written from this project's calls.
using System;
using Modbus.Data;
using Modbus.Message;

namespace Modbus.Device
{
    public class ModbusSlaveRequestEventArgs : EventArgs
    {
        public ModbusSlaveRequestEventArgs(IModbusMessage message)
        {
            Message = message;
        }

        public IModbusMessage Message { get; private set; }
    }

    /// <summary>
    /// Serves read holding registers (3), read input registers (4) and write multiple registers (16)
    /// from <see cref="DataStore"/>. The request event is raised before the request is applied.
    /// </summary>
    public abstract class ModbusSlave : IDisposable
    {
        private const byte ReadHoldingRegisters = 0x03;
        private const byte ReadInputRegisters = 0x04;
        private const byte WriteMultipleRegisters = 0x10;

        protected ModbusSlave(byte unitId)
        {
            UnitId = unitId;
        }

        public byte UnitId { get; set; }

        public DataStore DataStore { get; set; }

        public event EventHandler<ModbusSlaveRequestEventArgs> ModbusSlaveRequestReceived;

        /// <summary>
        /// Starts serving in the background and returns at once.
        /// </summary>
        public abstract void Listen();

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Handles one request frame (unit id + PDU) and returns the response frame (unit id + PDU).
        /// </summary>
        protected byte[] ApplyRequest(byte[] frame)
        {
            var handler = ModbusSlaveRequestReceived;
            if (handler != null)
            {
                handler(this, new ModbusSlaveRequestEventArgs(new ModbusRequest(frame)));
            }

            byte function = frame[1];
            switch (function)
            {
                case ReadHoldingRegisters:
                    return Read(frame, DataStore.HoldingRegisters);
                case ReadInputRegisters:
                    return Read(frame, DataStore.InputRegisters);
                case WriteMultipleRegisters:
                    return Write(frame, DataStore.HoldingRegisters);
                default:
                    return Error(frame, 1);
            }
        }

        private static byte[] Read(byte[] frame, ModbusDataCollection<ushort> registers)
        {
            if (frame.Length < 6)
            {
                return Error(frame, 3);
            }
            int start = (frame[2] << 8) | frame[3];
            int count = (frame[4] << 8) | frame[5];
            if (count < 1 || count > 125)
            {
                return Error(frame, 3);
            }
            if (start + count + 1 > registers.Count)
            {
                return Error(frame, 2);
            }

            var response = new byte[3 + count * 2];
            response[0] = frame[0];
            response[1] = frame[1];
            response[2] = (byte)(count * 2);
            for (int i = 0; i < count; i++)
            {
                ushort value = registers[start + i + 1];
                response[3 + i * 2] = (byte)(value >> 8);
                response[4 + i * 2] = (byte)value;
            }
            return response;
        }

        private static byte[] Write(byte[] frame, ModbusDataCollection<ushort> registers)
        {
            if (frame.Length < 7)
            {
                return Error(frame, 3);
            }
            int start = (frame[2] << 8) | frame[3];
            int count = (frame[4] << 8) | frame[5];
            if (count < 1 || count > 123 || frame[6] != count * 2 || frame.Length < 7 + count * 2)
            {
                return Error(frame, 3);
            }
            if (start + count + 1 > registers.Count)
            {
                return Error(frame, 2);
            }

            for (int i = 0; i < count; i++)
            {
                registers[start + i + 1] = (ushort)((frame[7 + i * 2] << 8) | frame[8 + i * 2]);
            }

            var response = new byte[6];
            Array.Copy(frame, response, 6);
            return response;
        }

        private static byte[] Error(byte[] frame, byte code)
        {
            return new byte[] { frame[0], (byte)(frame[1] | 0x80), code };
        }
    }
}
