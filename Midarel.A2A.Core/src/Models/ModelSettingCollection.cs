/*
 * Observable list of ModelSetting that adds a lookup by model ID.
 */
using System.Collections.ObjectModel;

namespace Midarel.A2A.Models
{
	/// <summary>
	/// 型式設定値コレクション。
	/// </summary>
	public class ModelSettingCollection : ObservableCollection<ModelSetting>
	{
		/// <summary>
		/// IDで設定オブジェクトを取得します。
		/// </summary>
		/// <param name="modelID">型式ID。</param>
		/// <returns>型式設定値。</returns>
		public ModelSetting GetModelSetting(int modelID)
		{
			// Linear scan in list order; if two entries share an ID, the first is returned.
			foreach( ModelSetting setting in this ) {
				if( setting.ID == modelID ) {
					return setting;
				}
			}

			// An ID with no match yields null rather than an exception.
			return null;
		}
	}
}
