using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Midarel.A2A.Models
{
    /// <summary>
    /// 風量情報
    /// </summary>
    public class ModelAirflow
    {
        /// <summary>
        /// Summary   : Get the property
        /// Default constructor
        /// </summary>
        public ModelAirflow()
        {
            this.PqCurveAirVolume = new Collection<ModelPqCurveFormula>();
        }

        /// <summary>
        /// Gets or sets the fan speed.
        /// </summary>
        /// <value>風速</value>
        [XmlAttribute]
        public FanSpeedTypes FanSpeed { get; set; }

        /// <summary>
        /// Gets or sets the power consumption.
        /// </summary>
        /// <value>消費電力</value>
        [DefaultValue(0)]
        public double PowerConsumption { get; set; }

        /// <summary>
        /// Gets or sets the real air volume.
        /// </summary>
        /// <value>換気風量</value>
        [DefaultValue(0)]
        public double RealAirVolume { get; set; }

        /// <summary>
        /// Gets or sets the external static pressure.
        /// </summary>
        /// <value>外部静圧抵抗</value>
        [DefaultValue(0)]
        public double ExternalStaticPressure { get; set; }

        /// <summary>
        /// Gets or sets the max external static pressure.
        /// </summary>
        /// <value>最大外部静圧</value>
        [DefaultValue(0)]
        public double MaxExternalStaticPressure { get; set; }

        /// <summary>
        /// Gets or sets the sound level.
        /// </summary>
        /// <value>騒音</value>
        [DefaultValue(0)]
        public double SoundLevel { get; set; }

        /// <summary>
        /// Gets or sets the pq curve air volume.
        /// </summary>
        /// <value>PQ特性(機内静圧⇔排/給ファン風量)</value>
        [System.Xml.Serialization.XmlArrayItem("Formula")]
        public Collection<ModelPqCurveFormula> PqCurveAirVolume { get; set; }

        /// <summary>
        /// 機内静圧から換気風量を取得
        /// </summary>
        /// <param name="externalStaticPressure">機内静圧</param>
        /// <returns>換気風量</returns>
        public double GetRealAirVolume(int externalStaticPressure)
        {
            double result = 0;

            // An empty formula list gives an airflow of 0.
            foreach (ModelPqCurveFormula pqCurve in PqCurveAirVolume)
            {
                // Polynomial in pressure: terms (Slope 300, Exponent 0) and (Slope -2, Exponent 1)
                // at pressure 50 give 300 - 100 = 200.
                result += pqCurve.Slope * Math.Pow(externalStaticPressure, pqCurve.Exponent);
            }

            // Past the curve's zero crossing the polynomial turns negative; it is clamped to 0 so
            // the efficiency curves never get a negative airflow.
            if (result < 0)
            {
                return 0;
            }

            return result;
        }
    }

    /// <summary>
    /// PQ特性数式情報
    /// </summary>
    public class ModelPqCurveFormula
    {
        /// <summary>
        /// Gets or sets the exponent.
        /// </summary>
        /// <value>指数</value>
        [XmlAttribute]
        [DefaultValue(0)]
        public int Exponent { get; set; }

        /// <summary>
        /// Gets or sets the slope.
        /// </summary>
        /// <value>係数</value>
        [XmlAttribute]
        [DefaultValue(0)]
        public double Slope { get; set; }
    }
}
