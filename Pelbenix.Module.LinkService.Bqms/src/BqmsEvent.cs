/*
 * Declares a nested delegate type taking a link handle, three integer ids and a byte payload.
 */
namespace Pelbenix.Module.LinkService.Bqms
{
    public class BqmsEvent
    {
        public delegate void DataRecevHandler(int linkeHandle , int titleId , int moduleNo , int canID, byte[] data);
    }
}
