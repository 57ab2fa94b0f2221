/*
 * Thread-safe list of pending alarms of one kind, with every access guarded by a single private
 * lock. Callers first ask CheckAddable, which rejects an item equal to an existing one in
 * category, subcategory, description type and cell number, and then call Add. TryRemoveByTime
 * later takes out every item made at or before a given time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelbenix.Bms.Domain;
using Pelbenix.Time;

namespace Pelbenix.Bms.DataAccessLayer.Alarm {
	internal class AlarmItems {
		/// <summary>
		/// 若某类警报在提交前重复报送，则直接忽略新报送的警报
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public bool CheckAddable(AlarmItem item) {
			lock (_lock) {
				return _itemList.All(alarmItem => alarmItem.AlarmCategory != item.AlarmCategory ||
					alarmItem.SubCategory != item.SubCategory ||
					alarmItem.DescType != item.DescType ||
					alarmItem.CellNo != item.CellNo);
			}
		}

		private readonly object _lock = new object();
		private readonly List<AlarmItem> _itemList = new List<AlarmItem>();

		public int Count {
			get {
				lock(_lock) {
					return _itemList.Count;
				}
			}
		}

		public void Add(AlarmItem item) {
			lock (_lock) {
				_itemList.Add(item);
			}
		}

		/// <summary>
		/// Returns false with null items when the list is empty, and false with an empty array when
		/// no item is old enough. Matching items are selected and removed under one lock.
		/// </summary>
		public bool TryRemoveByTime(DateTime time, out AlarmItem[] items) {
			if (Count == 0) {
				items = null;
				return false;
			}

			var timeStamp = TimeConvert.UnixTimestampFromDateTime(time);
			lock (_lock) {
				items = _itemList.Where(item => item.MakeTimestamp <= timeStamp).ToArray();
				if (items.Length != 0) {
					foreach (var item in items) {
						_itemList.Remove(item);
					}

					return true;
				}
			}

			return false;
		}
	}
}
