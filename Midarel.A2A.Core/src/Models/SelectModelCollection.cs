using System.Collections.ObjectModel;
using System.Xml.Serialization;

using Midarel.A2A.Framework;

namespace Midarel.A2A.Models
{
	/// <summary>
	/// 型式データコレクション。
	/// </summary>
	public class SelectModelCollection : ObservableCollection<SelectModelData> {

	}
}
