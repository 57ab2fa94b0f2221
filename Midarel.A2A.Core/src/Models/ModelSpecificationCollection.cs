/*
 * Holds the loaded model specifications and finds them by model ID. GetSelectModelAirflow first
 * finds the model by ID, then asks that model for the airflow matching a frequency and fan speed,
 * so an unknown model and an unknown combination both come back as null.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Midarel.A2A.Models
{
    /// <summary>
    /// Remrak :       <ModelSpecificationCollection.cs File>
    ///                 モデル仕様一覧
    ///                 管理するオブジェクトは、ModelSpecificationクラス。
    /// Class Name:     <ModelSpecificationCollection Class>.
    /// Creation Date:  <2012.07.20>
    /// </summary>
    [XmlRootAttribute("ModelSpecificationCollection")]
    public class ModelSpecificationCollection : Collection<ModelSpecification>
    {
        /// <summary>
        /// 選択されているモデル情報を取得
        /// </summary>
        /// <param name="modelID">モデルID</param>
        /// <returns>モデル情報</returns>
        public ModelSpecification GetSelectModel(int modelID)
        {
            // Scans in insertion order, so if two models share an ID the first one wins.
            foreach (ModelSpecification model in this)
            {
                if (model.ID == modelID)
                {
                    return model;
                }
            }

            // Reached when no model has the ID, including when the collection is empty.
            return null;
        }

        /// <summary>
        /// 選択されているモデル風量情報を取得
        /// </summary>
        /// <param name="modelID">モデルID</param>
        /// <param name="frequency">周波数</param>
        /// <param name="fanSpeed">風速</param>
        /// <returns>風量情報</returns>
        public ModelAirflow GetSelectModelAirflow(int modelID, FrequencyTypes frequency, FanSpeedTypes fanSpeed)
        {
            ModelSpecification modelSpec = GetSelectModel(modelID);

            if (modelSpec == null)
            {
                return null;
            }

            // This can still be null if the model has no airflow entry for this frequency and fan
            // speed.
            return modelSpec.GetModelAirFlow(frequency, fanSpeed);
        }
    }
}
