/*
 * A typed collection of FetchCondition items built on CollectionBase, with each member casting to
 * or from the untyped inner list.
 */
using System.Collections;

namespace Ralviro.Crm.Fetch
{
	public class FetchConditionCollection : CollectionBase
	{
		public FetchConditionCollection()
		{

		}

		public FetchCondition this[int index]
		{
			get { return (FetchCondition) List[index]; }
			set { List[index] = value; }
		}

		public int Add(FetchCondition value)
		{
			// Returns the index of the new item, which equals the count before the add.
			return List.Add(value);
		}

		public int IndexOf(FetchCondition value)
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, FetchCondition value)
		{
			List.Insert(index, value);
		}

		public void Remove(FetchCondition value)
		{
			List.Remove(value);
		}

		public bool Contains(FetchCondition value)
		{
			return (List.Contains(value));
		}
	}
}
