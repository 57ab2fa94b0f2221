using System.Collections.ObjectModel;

namespace Midarel.A2A.Models
{
    /// <summary>
    /// Remrak :       <ReportChartDataCollection.cs File>
    ///                 1.ReportChartDataCollection
    /// Class Name:     <ReportChartDataCollection Class>.
    /// Creation Date:  <09.06.2012>
    /// </summary>
    public class ReportChartDataCollection : ObservableCollection<ReportChartDataPoint>
    {
        /// <summary>
        /// Summary   : Get the property
        /// Default constructor
        /// </summary>
        public ReportChartDataCollection()
        {
        }
    }
}
