using IBatisNet.DataMapper;

namespace Pelbenix.Module.DataService.MariadbMybatis.Repository.Discharge
{
    /// <summary>
    /// Unit of work for the discharge-log database: bank rows and cell rows per discharge log id.
    /// </summary>
    internal sealed class DisLogUnitOfWork : UnitOfWork
    {
        public DisLogUnitOfWork(ISqlMapper sqlMapper) : base(sqlMapper)
        {
        }

        public override void CreateTable()
        {
            SqlMapper.Update("LogBankData.CreateTable", null);
            SqlMapper.Update("LogCell.CreateTable", null);
        }

        public override void DropTable()
        {
            SqlMapper.Update("LogBankData.DropTable", null);
            SqlMapper.Update("LogCell.DropTable", null);
        }
    }
}
