using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Midarel.A2A.Models
{
    /// <summary>
    /// 周波数
    /// </summary>
    public class ModelFrequency
    {
        /// <summary>
        /// 風量情報のリストコレクション
        /// </summary>
        private Collection<ModelAirflow> airflowCollection;

        /// <summary>
        /// Summary   : Get the property
        /// Default constructor
        /// </summary>
        public ModelFrequency()
        {
            // The collection is created once and exposed read-only; XmlSerializer fills it through
            // the getter, so there is no setter to replace it.
            airflowCollection = new Collection<ModelAirflow>();
        }

        /// <summary>
        /// Gets or sets the frequency.
        /// </summary>
        /// <value>周波数</value>
        [XmlAttribute]
        public FrequencyTypes Frequency { get; set; }

        /// <summary>
        /// Gets the airflows.
        /// </summary>
        /// <value>風量情報のリスト</value>
        [XmlElement("Airflow")]
        public Collection<ModelAirflow> Airflows
        {
            get
            {
                return this.airflowCollection;
            }
        }
    }
}
