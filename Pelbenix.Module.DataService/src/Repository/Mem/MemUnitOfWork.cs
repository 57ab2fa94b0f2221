using IBatisNet.DataMapper;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Module.DataService.MariadbMybatis.Repository.Mem
{
    /// <summary>
    /// Creates Cell, AlarmItem, then AlarmTag, and drops the two alarm tables in reverse order,
    /// with tags dropped before the items they refer to.
    /// </summary>
    internal sealed class MemUnitOfWork : UnitOfWork
    {
        public MemUnitOfWork(ISqlMapper sqlMapper) : base(sqlMapper)
        {
        }

        public override void CreateTable()
        {
            SqlMapper.Update("Cell.CreateTable", null);
            SqlMapper.Update("AlarmItem.CreateTable", null);
            SqlMapper.Update("AlarmTag.CreateTable", null);
        }

        public override void DropTable()
        {
            SqlMapper.Update("Cell.DropTable", null);
            SqlMapper.Update("AlarmTag.DropTable", null);
            SqlMapper.Update("AlarmItem.DropTable", null);
        }
    }
}
