/*
 * Result of one resistance measurement, holding two cell resistances, formatted as a single mO
 * line.
 */
using System.Text;

namespace Pelbenix.Module.LinkService.Dnpms.Model
{
    public struct MeasuringResistance
    {
        public double Cell1Resistance { get; set; }
        public double Cell2Resistance { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("cr : {0}mO, {1}mO", Cell1Resistance, Cell2Resistance)
              .AppendLine();
            return sb.ToString();
        }
    }
}
