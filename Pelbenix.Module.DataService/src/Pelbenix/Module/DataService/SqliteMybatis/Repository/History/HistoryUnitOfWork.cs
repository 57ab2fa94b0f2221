using IBatisNet.DataMapper;
using Pelbenix.Bms.DataAccessLayer;
using Pelbenix.Bms.Domain;

namespace Pelbenix.Module.DataService.MariadbMybatis.Repository.History
{
    /// <summary>
    /// Unit of work for the history database; each table's create and drop statements are looked up
    /// in the SQL map by "&lt;Entity&gt;.CreateTable" and "&lt;Entity&gt;.DropTable".
    /// </summary>
    internal sealed class HistoryUnitOfWork : MariadbMybatis.Repository.UnitOfWork
    {
        public HistoryUnitOfWork(ISqlMapper sqlMapper) : base(sqlMapper)
        {
        }

        public override void CreateTable()
        {
            SqlMapper.Update("BankData.CreateTable", null);
            SqlMapper.Update("Cell.CreateTable", null);
            SqlMapper.Update("AlarmItem.CreateTable", null);
            SqlMapper.Update("AlarmTag.CreateTable", null);
            SqlMapper.Update("ExternalAlarm.CreateTable", null);
            SqlMapper.Update("ResistanceAlarmCount.CreateTable", null);
        }

        public override void DropTable()
        {
            // Drops AlarmTag before AlarmItem, the reverse of the create order, so tag rows go
            // away before the items they belong to.
            SqlMapper.Update("BankData.DropTable", null);
            SqlMapper.Update("Cell.DropTable", null);
            SqlMapper.Update("AlarmTag.DropTable", null);
            SqlMapper.Update("AlarmItem.DropTable", null);
            SqlMapper.Update("ExternalAlarm.DropTable", null);
            SqlMapper.Update("ResistanceAlarmCount.DropTable", null);
        }
    }
}
