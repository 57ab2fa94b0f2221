using System.Collections.ObjectModel;

namespace Midarel.A2A.Models
{
    /// <summary>
    /// Remrak :       <ChartDataCollection.cs File>
    ///                 1.ChartDataCollection
    /// Class Name:     <ChartDataCollection Class>.
    /// Creation Date:  <2012.05.10>
    /// </summary>
    public class ChartDataCollection : ObservableCollection<ChartDataPoint>
    {
        /// <summary>
        /// Summary   : Get the property.
        /// Default constructor
        /// </summary>
        public ChartDataCollection()
        {
        }
    }
}
