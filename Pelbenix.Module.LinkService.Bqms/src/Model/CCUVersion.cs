/*
 * Holds a two-part version number and formats it as Major.Minor, so 3 and 12 print as "3.12".
 */
namespace Pelbenix.Module.LinkService.Bqms.Model
{
    public struct CCUVersion
    {
        public int Major { get; set; }
        public int Minor { get; set; }

        public override string ToString()
        {
            return $"{Major.ToString()}.{Minor.ToString()}";
        }
    }
}
