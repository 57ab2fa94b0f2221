using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Midarel.A2A.Models
{
    /// <summary>
    /// Remrak :       <ModelSpecification.cs File>
    ///                 モデル仕様情報
    /// Class Name:     <ModelSpecification Class>.
    /// Creation Date:  <2012.07.20>
    /// </summary>
    public class ModelSpecification
    {
        /// <summary>
        /// Summary   : Get the property
        /// Default constructor
        /// </summary>
        public ModelSpecification()
        {
            // Collections start empty so a specification missing a section in the XML still
            // iterates safely and the efficiency sums come out as 0.
            this.Frequencies = new Collection<ModelFrequency>();
            this.PqCurveHeatExchanger = new Collection<ModelPqCurveFormula>();
            this.PqCurveEnthalpyHeating = new Collection<ModelPqCurveFormula>();
            this.PqCurveEnthalpyCooling = new Collection<ModelPqCurveFormula>();
        }

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        [XmlAttribute]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        /// <value>モデル名</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        /// <value>The image.</value>
        [DefaultValue("")]
        public string Image { get; set; }

        /// <summary>
        /// Gets or sets the Weight.
        /// </summary>
        /// <value>重量</value>
        [DefaultValue(0)]
        public double Weight { get; set; }

        /// <summary>
        /// Gets or sets the heat exchanger efficiency.
        /// </summary>
        /// <value>
        /// 顕熱交換効率
        /// </value>
        [DefaultValue(0)]
        public double HeatExchangerEfficiency { get; set; }

        /// <summary>
        /// Gets or sets the enthalpy exchanger efficiency.
        /// </summary>
        /// <value>
        /// 全熱交換効率
        /// </value>
        [DefaultValue(0)]
        public double EnthalpyExchangerEfficiencyHeating { get; set; }

        /// <summary>
        /// Gets or sets the enthalpy exchanger efficiency cooling.
        /// </summary>
        /// <value>The enthalpy exchanger efficiency cooling.</value>
        [DefaultValue(0)]
        public double EnthalpyExchangerEfficiencyCooling { get; set; }

        /// <summary>
        /// Gets or sets the frequencies.
        /// </summary>
        /// <value>The frequencies.</value>
        [System.Xml.Serialization.XmlArrayItem("Frequencey")]
        public Collection<ModelFrequency> Frequencies { get; set; }

        /// <summary>
        /// Gets or sets the pq curve heat exchanger.
        /// </summary>
        /// <value>P-Q特性1(顕熱)</value>
        [System.Xml.Serialization.XmlArrayItem("Formula")]
        public Collection<ModelPqCurveFormula> PqCurveHeatExchanger { get; set; }

        /// <summary>
        /// Gets or sets the pq curve enthalpy heating.
        /// </summary>
        /// <value>P-Q特性2(全熱_暖房)</value>
        [System.Xml.Serialization.XmlArrayItem("Formula")]
        public Collection<ModelPqCurveFormula> PqCurveEnthalpyHeating { get; set; }

        /// <summary>
        /// Gets or sets the pq curve enthalpy cooling.
        /// </summary>
        /// <value>P-Q特性3(全熱_冷房)</value>
        [System.Xml.Serialization.XmlArrayItem("Formula")]
        public Collection<ModelPqCurveFormula> PqCurveEnthalpyCooling { get; set; }

        /// <summary>
        /// 機内静圧、周波数、風速から、風量を取得
        /// </summary>
        /// <param name="frequency">周波数</param>
        /// <param name="fanSpeed">風速</param>
        /// <returns>風量情報</returns>
        public ModelAirflow GetModelAirFlow(FrequencyTypes frequency, FanSpeedTypes fanSpeed)
        {
            // Returns the first airflow matching both frequency and fan speed; null if either has
            // no entry.
            foreach (ModelFrequency freq in this.Frequencies)
            {
                if (freq.Frequency == frequency)
                {
                    foreach (ModelAirflow airflow in freq.Airflows)
                    {
                        if (airflow.FanSpeed == fanSpeed)
                        {
                            return airflow;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the heat exchanger efficiency.
        /// </summary>
        /// <param name="externalStaticPressure">External static pressure.</param>
        /// <param name="frequency">The frequency.</param>
        /// <param name="fanSpeed">The fan speed.</param>
        /// <returns>
        /// Heat Exchanger Efficiency
        /// </returns>
        public double GetHeatExchangerEfficiency(int externalStaticPressure, FrequencyTypes frequency, FanSpeedTypes fanSpeed)
        {
            // Efficiency is evaluated at the real airflow for the given pressure, not at the
            // pressure itself.
            ModelAirflow modelFlow = this.GetModelAirFlow(frequency, fanSpeed);

            if (modelFlow == null)
            {
                // 0 stands for "no data" and cannot be told apart from a genuine zero efficiency.
                return 0;
            }

            double y = modelFlow.GetRealAirVolume(externalStaticPressure);

            double ans = 0;

            // An empty curve list gives 0.
            foreach (ModelPqCurveFormula formula in this.PqCurveHeatExchanger)
            {
                // Polynomial in airflow: with terms (Slope 80, Exponent 0) and (Slope -0.05,
                // Exponent 1) and y = 200, the result is 80 - 10 = 70.
                ans += formula.Slope * Math.Pow(y, formula.Exponent);
            }

            return ans;
        }

        /// <summary>
        /// Gets the Enthalpy heating exchanger efficiency.
        /// </summary>
        /// <param name="externalStaticPressure">External static pressure.</param>
        /// <param name="frequency">The frequency.</param>
        /// <param name="fanSpeed">The fan speed.</param>
        /// <returns>
        /// Heat Exchanger Efficiency
        /// </returns>
        public double GetEnthalpyExchangerEfficiencyHeating(int externalStaticPressure, FrequencyTypes frequency, FanSpeedTypes fanSpeed)
        {
            ModelAirflow modelFlow = this.GetModelAirFlow(frequency, fanSpeed);

            if (modelFlow == null)
            {
                return 0;
            }

            double y = modelFlow.GetRealAirVolume(externalStaticPressure);

            double ans = 0;

            // Same polynomial form as the sensible curve, but using the heating enthalpy terms.
            foreach (ModelPqCurveFormula formula in this.PqCurveEnthalpyHeating)
            {
                ans += formula.Slope * Math.Pow(y, formula.Exponent);
            }

            return ans;
        }

        /// <summary>
        /// Gets the Enthalpy cooling exchanger efficiency.
        /// </summary>
        /// <param name="externalStaticPressure">External static pressure.</param>
        /// <param name="frequency">The frequency.</param>
        /// <param name="fanSpeed">The fan speed.</param>
        /// <returns>
        /// Heat Exchanger Efficiency
        /// </returns>
        public double GetEnthalpyExchangerEfficiencyCooling(int externalStaticPressure, FrequencyTypes frequency, FanSpeedTypes fanSpeed)
        {
            ModelAirflow modelFlow = this.GetModelAirFlow(frequency, fanSpeed);

            if (modelFlow == null)
            {
                return 0;
            }

            double y = modelFlow.GetRealAirVolume(externalStaticPressure);

            double ans = 0;

            // Same polynomial form, using the cooling enthalpy terms.
            foreach (ModelPqCurveFormula formula in this.PqCurveEnthalpyCooling)
            {
                ans += formula.Slope * Math.Pow(y, formula.Exponent);
            }

            return ans;
        }
    }
}
