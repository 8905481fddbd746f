using System;
using System.Collections;

namespace ralviro.CRM.Fetch {
	/// <summary>
	/// Typed list of conditions. They are written in list order inside their filter element, and
	/// Add returns the new item's index.
	/// </summary>
	public class FetchConditionCollection : CollectionBase {
		public FetchConditionCollection() {
		}
		public FetchCondition this[int index] {
			get {
				return ((FetchCondition)(List[index]));
			}
			set {
				List[index] = value;
			}
		}

		public int Add(FetchCondition value) {

			

			return List.Add(value);

		}

		public int IndexOf(FetchCondition value) {

			return List.IndexOf(value);

		}

		public void Insert(int index, FetchCondition value) {

			List.Insert(index, value);

		}

		public void Remove(FetchCondition value) {

			List.Remove(value);

		}

		public bool Contains(FetchCondition value) {

			return List.Contains(value);

		}
	}
}
