using System.Collections.ObjectModel;
namespace Midarel.A2A.Models
{
    /// <summary>
    /// Remrak :       <PsychrometricDataCollection.cs File>
    ///                 1.Psychrometric Chart Data Collection
    /// Class Name:     <PsychrometricDataCollection Class>.
    /// Creation Date:  <2012.05.10>
    /// </summary>
    public class PsychrometricDataCollection : ObservableCollection<PsychrometricDataPoint>
    {
        /// <summary>
        /// Summary   : Get the property
        /// Default constructor
        /// </summary>
        public PsychrometricDataCollection()
        {
        }
    }
}
