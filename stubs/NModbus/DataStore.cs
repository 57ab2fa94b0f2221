// Stand-in for the NModbus library (namespaces Modbus.Data / Modbus.Device), written from this project's calls.
namespace Modbus.Data
{
    /// <summary>
    /// Register collection. Index 0 is a placeholder, so the register at wire address N is at index N + 1.
    /// </summary>
    public class ModbusDataCollection<T>
    {
        private readonly T[] _items;

        public ModbusDataCollection(int size)
        {
            _items = new T[size + 1];
        }

        public int Count
        {
            get { return _items.Length; }
        }

        public T this[int index]
        {
            get { return _items[index]; }
            set { _items[index] = value; }
        }
    }

    public class DataStore
    {
        private readonly object _syncRoot = new object();

        public DataStore(ushort holdingRegistersCount, ushort inputRegistersCount)
        {
            HoldingRegisters = new ModbusDataCollection<ushort>(holdingRegistersCount);
            InputRegisters = new ModbusDataCollection<ushort>(inputRegistersCount);
        }

        public ModbusDataCollection<ushort> HoldingRegisters { get; private set; }

        public ModbusDataCollection<ushort> InputRegisters { get; private set; }

        public object SyncRoot
        {
            get { return _syncRoot; }
        }
    }

    public static class DataStoreFactory
    {
        /// <summary>
        /// Coils and discrete inputs are not served by this stand-in; their counts are accepted and ignored.
        /// </summary>
        public static DataStore CreateDefaultDataStore(ushort coilsCount, ushort inputsCount, ushort holdingRegistersCount, ushort inputRegistersCount)
        {
            return new DataStore(holdingRegistersCount, inputRegistersCount);
        }
    }
}
