/*
 * Exposes a single IUnitOfWork for performing storage operations.
 */
namespace Pelbenix.Bms.DataAccessLayer
{
    public interface ISessionFactory
    {
        IUnitOfWork UnitOfWork { get; }
    }
}
