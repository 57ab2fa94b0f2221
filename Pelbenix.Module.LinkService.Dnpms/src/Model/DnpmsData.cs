/*
 * One set of readings from a device: pack voltage, ambient temperature, and voltage and resistance
 * for two cells. Each Has* flag marks whether its group is present.
 */
using System.Text;

namespace Pelbenix.Module.LinkService.Dnpms.Model
{
    public struct DnpmsData
    {
        public double TotalVoltage  { get; set; }
        public double AmbientTemp   { get; set; }
        public double Cell1Voltage  { get; set; }
        public double Cell2Voltage  { get; set; }
        public double Cell1Resistance  { get; set; }
        public double Cell2Resistance  { get; set; }
        public bool   HasTotalVoltage    { get; set; }
        public bool   HasAmbientTemp { get; set; }

        public bool HasCellVoltage    { get; set; }

        public bool HasCellResistance    { get; set; }

        /// <summary>
        /// Writes one line per group, showing the flag, then the value or values with their unit: V
        /// for voltage, C for temperature, mO for resistance. A trailing newline follows each line.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("tv : {0} - {1}V", HasTotalVoltage, TotalVoltage)
              .AppendLine()
              .AppendFormat("at : {0} - {1}C", HasAmbientTemp, AmbientTemp)
              .AppendLine()
              .AppendFormat("cv : {0} - {1}V,  {2}V", HasCellVoltage, Cell1Voltage, Cell2Voltage)
              .AppendLine()
              .AppendFormat("cr : {0} - {1}mO, {2}mO", HasCellResistance, Cell1Resistance, Cell2Resistance)
              .AppendLine();
            return sb.ToString();
        }
    }
}
